/*
 * Configures a merchant map node: its currency, screen content prefab, character, and the ordered
 * list of rewards it can offer. Per-location goods state is not stored here; it is read from
 * SaveManager by location. When triggered, the node plays the base selection sound and picks a
 * screen: the synthesis screen for crystal merchants, the merchant screen for any other currency.
 * It then passes itself and the location to that screen through an activation callback. The
 * synthesis path first queues a full-screen task that loads extra assets and opens the screen only
 * when that task runs its action. The caller's callback fires when the opened screen completes.
 */
using System.Collections.Generic;
using UnityEngine;

using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using LansaLix.Analytics;
using Malee;

/// <summary>
/// One configured reward entry. The fields can only be read through the properties below.
/// </summary>
[System.Serializable]
public sealed class MerchantRewardData
{
    [SerializeField]
    RewardData rewardData;

    [SerializeField]
    MutatorData requiredMutator;

    [SerializeField]
    bool oncePerVisit;

    public RewardData RewardData => rewardData;
    public MutatorData RequiredMutator => requiredMutator;
    public bool OncePerVisit => oncePerVisit;
}

[System.Serializable]
[CreateAssetMenu(fileName = "MerchantData", menuName = "Hades/MerchantData", order = 2105)]
public sealed class MerchantData : MapNodeData, IRewardGiver
{
    /// <summary>
    /// GetScreenNameAndType treats any value other than Crystals as Gold.
    /// </summary>
    public enum Currency
    {
        Gold = 0,
        Crystals = 1,
    }

    [Space]
    [Header("Merchant Data")]
    [SerializeField]
    Currency currency;

    [SerializeField]
    GameObject merchantScreenContentPrefab;

    [SerializeField]
    MerchantCharacterData characterData;

    public Currency GetCurrency()
    {
        return currency;
    }

    public GameObject GetContentPrefab()
    {
        return merchantScreenContentPrefab;
    }

    public MerchantCharacterData GetCharacter()
    {
        return characterData;
    }

    [SerializeField, Reorderable]
    MerchantRewardDataList rewards;

    [System.Serializable]
    class MerchantRewardDataList : ReorderableArray<MerchantRewardData> { }

    public string GetRewardGiverID()
    {
        return GetID();
    }

    public int GetNumRewards()
    {
        return rewards.Count;
    }

    /// <summary>
    /// Bounds-checked: index -1, or an index equal to the count, returns null instead of throwing.
    /// </summary>
    public MerchantRewardData GetReward(int index)
    {
        if (index < 0 || index >= GetNumRewards()) return null;
        return rewards[index];
    }

    /// <summary>
    /// Gold merchants can always be triggered. Crystal merchants can be triggered only while at
    /// least one good at this location is unclaimed, so an empty goods list returns false.
    /// </summary>
    public override bool CanBeTriggered(RewardState.Location location, SaveManager saveManager)
    {
        // Always display the merchant to the player. 
        // Additionally, if merchant is for crystals instead of gold, then check to see if at least one thing is claimable.
        if (GetCurrency() == Currency.Crystals)
        {
            List<MerchantGoodState> states = saveManager.GetMerchantGoodsAtDistance(location);
            foreach (MerchantGoodState state in states)
            {
                if (state.Claimed == false)
                {
                    return true;
                }
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// TrueForAll returns true on an empty list, so a location with no goods counts as visited.
    /// </summary>
    public override bool HasBeenVisited(RewardState.Location location, SaveManager saveManager)
    {
        return saveManager.GetMerchantGoodsAtDistance(location).TrueForAll(g => g.Seen);
    }

    /// <summary>
    /// The caller's callback is passed through unchanged and runs only when the opened screen
    /// reports completion.
    /// </summary>
    public override void TriggerNode(RewardState.Location location, SaveManager saveManager, ScreenManager screenManager, System.Action callback = null)
    {
        base.TriggerNode(location, saveManager, screenManager, callback);
        ScreenName screenName = GetScreenNameAndType(location, out ScreenManager.ScreenActiveCallback screenCallback);

        // Unit synthesis needs extra assets loaded behind a loading screen
        System.Action loadAction = () =>
        {
            LoadRelevantMerchantScreen(screenManager, screenName, screenCallback, callback);
        };

        // The synthesis screen opens only after LoadUnitSynthesisAssets runs loadAction. Every
        // other screen opens at once.
        if(screenName == ScreenName.UnitSynthesis)
        {
            LoadingScreen.AddTask(new LoadUnitSynthesisAssets(LoadingScreen.DisplayStyle.FullScreen, loadAction));
        }
        else
        {
            loadAction?.Invoke();
        }
    }

    /// <summary>
    /// Shows the screen with screenCallback, which receives the screen instance to configure, then
    /// registers the completion handler that forwards to the caller's callback.
    /// </summary>
    private void LoadRelevantMerchantScreen(ScreenManager screenManager, ScreenName screenName, ScreenManager.ScreenActiveCallback screenCallback, System.Action callback)
    {
        screenManager.ShowScreen(screenName, screenCallback);
        screenManager.OnScreenCompleted(screenName, screen =>
        {
            callback?.Invoke();
        });
    }

    /// <summary>
    /// Returns the screen name and, through the out parameter, an action that passes this data and
    /// the location to the matching screen's SetData.
    /// </summary>
    private ScreenName GetScreenNameAndType(RewardState.Location location, out ScreenManager.ScreenActiveCallback callback)
    {
        switch (GetCurrency())
        {
            case Currency.Crystals:
                callback = screen => (screen as SynthesisScreen).SetData(this, location);
                return ScreenName.UnitSynthesis;
            case Currency.Gold:
            default:
                callback = screen => (screen as MerchantScreen).SetData(this, location);
                return ScreenName.Merchant;
        }
    }

	/// <summary>
	/// Each entry's RewardData adds every reward it could grant to the shared set, so duplicates
	/// across entries merge.
	/// </summary>
	public override void CollectAllPossibleRewardDatas(HashSet<GrantableRewardData> intoSet)
	{
        foreach (MerchantRewardData rewardData in rewards)
        {
            rewardData.RewardData.GatherAllPossibleRewards(intoSet);
        }
	}
}
