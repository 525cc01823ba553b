/*
 * Grants one card to the deck and then upgrades it with entries chosen by integer variables read
 * from the story's ink state. Each InkUpgradeKey pairs a variable name with a list of upgrades.
 * GetUpgradeDatas reads each variable and, unless it holds -1, takes the upgrade at that index, so
 * each key contributes at most one upgrade. GrantReward adds the card, applies those upgrades in
 * key order, and then fires the granted and completion callbacks. LoadFromFile and SetIdFromData
 * convert between the serialized card id and the CardData reference.
 */
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using System.Collections.Generic;
using UnityEngine;

public class BuildCardRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
    [System.Serializable]
    public struct InkUpgradeKey
    {
        public string inkIndexVariableName;
        public List<CardUpgradeData> upgradeList;
    }


    /// <summary>
    /// Value of an ink variable meaning that its key adds no upgrade.
    /// </summary>
    const int NULL_UPGRADE_INDEX = -1;
    [Header("GrantUpgradedCached CardReward")]
    [SerializeField] private CardData _cardData;
    [SerializeField, HideInInspector] string _cardDataId;
    [SerializeField]
    List<InkUpgradeKey> upgradeKeys;
    

    public override void GrantReward(GrantParams grantParams)
    {
        Log.Verbose(LogGroups.Gameplay, "Granted BuildCardRewardData reward " + GetCardData().GetAssetKey());

        // The returned CardState is kept so that the upgrades below go onto this exact copy rather
        // than another copy of the same card.
        CardState cardState = grantParams.saveManager.AddCardToDeck(GetCardData(), null, true, false, false, false, true);
        var upgradeDatas = GetUpgradeDatas(grantParams.saveManager);
        foreach (var upgradeData in upgradeDatas)
        {
            var cardUpgrade = new CardUpgradeState();
            cardUpgrade.Setup(upgradeData);
            cardState.Upgrade(cardUpgrade, grantParams.saveManager);
        }

        grantParams.rewardGrantedCallback?.Invoke(new GrantResult( GetCardData().GetAssetKey(), "CardReward" ));
        grantParams.interactionCompleteCallback?.Invoke();
    }

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        // Resolves the card from its stored id and returns false when the id matches no card.
        _cardData = allGameData.FindCardData(_cardDataId);
        return _cardData != null;
    }
    public void SetIdFromData()
    {
        // Needs _cardData to be set; stores its id so that a later LoadFromFile can resolve the
        // reference again.
        _cardDataId = _cardData.GetID();
    }

    public CardData GetCardData()
    {
        return _cardData;
    }

    public List<CardUpgradeData> GetUpgradeDatas(SaveManager saveManager)
    {
        List<CardUpgradeData> upgradeTier = new List<CardUpgradeData>();
        foreach (var upgradeIndexKey in upgradeKeys)
        {
            // Example: a variable holding 2 selects upgradeList[2] of that key, while -1 adds
            // nothing for it.
            var index = saveManager.StoryManager.InkWriter.GetVariable<int>(upgradeIndexKey.inkIndexVariableName);
            if (index != NULL_UPGRADE_INDEX)
            {
                upgradeTier.Add(upgradeIndexKey.upgradeList[index]);
            }
        }
        return upgradeTier;
    }
}
