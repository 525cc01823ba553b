/*
 * Reward of a single card: granting adds it to the deck and reports its asset key. The card comes
 * either from a pool through SetDataFromPool or from a serialized id through LoadFromFile, and
 * SetIdFromData writes the id back. Its merchant cost is drawn at random from the balance data's
 * draft cost range for the card's rarity and then rounded to a multiple of five. The reward can be
 * skipped in exchange for the individual-card gold amount.
 */
using System;
using UnityEngine;
using LansaLix.Logging;

[Serializable]
public sealed class CardRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
    [Header("Card Reward Data"), SerializeField] private CardData _cardData;
    [SerializeField, HideInInspector] string _cardDataId;
    public CardData GetCardData()
    {
        return _cardData;
    }

    public override string GetPoolDataID()
    {
        // Returns an empty string when no card is set, so callers get a string instead of null.
        return GetCardData()?.GetID() ?? string.Empty;
    }

    public override bool CanBeSkipped { get { return true; } }

    public override int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data)
    {
        return data.individualCard;
    }

    public override bool IsContentUnlocked(SaveManager saveManager, bool skipClassUnlockedCheck = false)
    {
        // ForceContentUnlocked turns a locked result into unlocked, but IsUnlocked is still
        // evaluated first.
        return saveManager.IsUnlocked(GetCardData(), skipClassUnlockedCheck) || ForceContentUnlocked;
    }

    public override void SetDataFromPool<T>(T poolData, Sprite poolSprite)
    {
        _rewardSprite = poolSprite;

        // The as cast leaves _cardData null when the pool item is not a CardData.
        _cardData = poolData as CardData;
    }

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        _cardData = allGameData.FindCardData(_cardDataId);
        return _cardData != null;
    }
    public void SetIdFromData()
    {
        _cardDataId = _cardData.GetID();
    }

    public override int[] Costs
    {
        get
        {
            // Looks up the gold draft cost range for a card of this rarity; when there is none,
            // the base class cost is used instead.
            var drawCosts = saveManager.GetBalanceData().GetDraftCost(RewardType.Card, GetCardData().GetRarity(), MerchantData.Currency.Gold);
            if (drawCosts != BalanceData.DraftCostNotFound)
            {
                // round to a multiple of 5
                var randomValue = RandomManager.Range(drawCosts.x, (drawCosts.y + 1), RngId.Rewards);
                // Example: 13 / 5 = 2.6 rounds to 3, giving 15, and 12 / 5 = 2.4 rounds to 2,
                // giving 10. An integer divided by 5 never ends in .5, so rounding ties cannot
                // occur. Each read of Costs draws a new random value.
                randomValue = Mathf.FloorToInt(Mathf.Round((float)randomValue / 5f) * 5);
                return new[] { randomValue };
            }
            return base.Costs;
        }
    }

    public override void GrantReward(GrantParams grantParams)
    {
        Log.Verbose(LogGroups.Gameplay, "Granted card reward " + GetCardData().GetAssetKey());

        // Whether the add is animated follows ShowRewardAnimationInEvent.
        grantParams.saveManager.AddCardToDeck(GetCardData(), null, showAnimation: ShowRewardAnimationInEvent);

        grantParams.rewardGrantedCallback?.Invoke(new GrantResult(GetCardData().GetAssetKey(), "CardReward"));
        grantParams.interactionCompleteCallback?.Invoke();
    }

    public override string GetFallbackRewardTitle()
    {
        return GetCardData().GetName();
    }

    public override Sprite GetFallbackRewardSprite()
    {
        return GetCardData().GetSprite();
    }

    public override FloatingRewardUI.Data GetFloatingReward()
    {
        return new FloatingRewardUI.Data {type = RewardType.Card, count = 1};
    }
    public override void MarkDiscoveredWhenVisible(MetagameSaveData metagameSave)
    {
        metagameSave.MarkCardDiscovered(_cardData);
    }
}
