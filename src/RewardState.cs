/*
 * Holds the saved progress of one grantable reward: whether it was seen or claimed, how many uses
 * remain, which map node locations it is active for, and whether it is interactable. Only the
 * reward id is serialized, so after loading LoadRewardData must resolve RewardData again before
 * GrantReward, which logs and returns when the data is missing. GrantReward reseeds the rewards
 * RNG, then hands a GrantParams to the reward data, whose granted and skipped callbacks come back
 * here to update claimed state. The nested Location is a distance/branch/index triple with value
 * equality, and -1 in any query coordinate acts as a wildcard.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

[Serializable]
public class RewardState : IMapStateClaimable, IRewardDisplayable
{
    public RewardNodeData FromRewardNode { get; set; }

    public PregeneratedRewardID PregenRewardId { get; set; }

    [Serializable]
    public sealed class Location
    {
        public const int ALL_INDICES = -1;
        
        [SerializeField]
        private int distance;
        [SerializeField]
        private int branch;
        [SerializeField]
        private int index;

        public Vector3 CurrentViewportPoint;
        public int Distance => distance;
        public int Branch => branch;
        public int Index => index;

        public Location(int distance, int branch, int index)
        {
            this.distance = distance;
            this.branch = branch;
            this.index = index;
        }

        /// <summary>
        /// Uses one identifier for both branch and index, so Location(4, 2) equals Location(4, 2,
        /// 2).
        /// </summary>
        public Location(int distance, int identifier)
        {
            this.distance = distance;
            this.branch = identifier;
            this.index = identifier;
        }

        public Location Copy()
        {
            return new Location(distance, branch, index);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Location;
            return other != null && distance == other.distance && branch == other.branch && index == other.index;
        }

        public override int GetHashCode()
        {
            // Combines all three fields so locations that are equal under Equals also hash alike,
            // as hashed collections require.
            var hashCode = 1417857594;
            hashCode = hashCode * -1521134295 + distance.GetHashCode();
            hashCode = hashCode * -1521134295 + branch.GetHashCode();
            hashCode = hashCode * -1521134295 + index.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return $"{distance}.{branch}.{index}";
        }
    }

    public const int ALL_REWARDS = -1;
    public const int POST_BATTLE_REWARD_INDEX = -2;

    [SerializeField]
    protected string rewardId;
    [SerializeField]
    protected bool claimed;
    [SerializeField]
    protected bool seen;
    [SerializeField]
    private string fromTrialID;
    [SerializeField]
    private List<Location> activeForNodeLocations = new List<Location>();
    [SerializeField]
    private List<string> relicIds = new List<string>();
    [SerializeField]
    private int totalUses = 1;
    [SerializeField]
    private int remainingUses = 1;
    [SerializeField]
    protected bool unlocked = true;
    /// <summary>
    /// Not serialized; set through SetFloatingRewardScreenPos and copied onto the floating reward
    /// data in GetFloatingReward.
    /// </summary>
    private Vector3 floatingRewardScreenPos;

    public int TotalUses { get => totalUses; }
    public int RemainingUses
    {
        // Service merchant rewards always report one remaining use, whatever the stored count.
        get => RewardData.IsSerivceMerchantReward ? 1 : remainingUses;
        set => remainingUses = value;
    }

    /// <summary>
    /// Has no SerializeField, so after a save is loaded it stays null until LoadRewardData looks it
    /// up from rewardId.
    /// </summary>
    public GrantableRewardData RewardData { get; private set; }

    public bool Claimed => claimed;
    public bool Seen => seen;
    public bool CanBeSkipped => RewardData?.CanBeSkipped ?? false;
    public bool CanBeSkippedOverride => RewardData?.CanBeSkippedOverride ?? false;
    public bool RewardRequiresPlayerInput => RewardData?.RequiresPlayerInput ?? false;
    public bool UnobtainableAfterShown => RewardData?.UnobtainableAfterShown ?? false;
    public bool Unlocked => unlocked;
    public bool FromTrial => !string.IsNullOrEmpty(fromTrialID);

    public string CollectButtonLabelKey => unlocked ? "ScreenReward_Collect" : "CardLocked_TooltipTitle";

    public string CollectSFXCueName => RewardData?.CollectSFXCueName;

    public RewardState(GrantableRewardData rewardData, SaveManager saveManager)
    {
        RewardData = rewardData;
        // A null rewardData throws here; the id and use counts are copied so the state can later
        // be rebuilt from the id alone.
        rewardData.SetSaveManager(saveManager);
        rewardId = rewardData.GetID();
        totalUses = rewardData.NumUses;
        remainingUses = rewardData.NumUses;
    }

    public bool LoadRewardData(SaveManager saveManager)
    {
        // Skips the lookup when data is already loaded and still matches the saved id.
        if (RewardData != null && RewardData.GetID() == rewardId)
        {
            return true;
        }

        RewardData = saveManager.GetAllGameData().FindRewardData(rewardId);
        if (RewardData == null)
        {
            Log.Error(LogGroups.Gameplay, "Couldn't find any RewardData with id " + rewardId);
            return false;
        }
        RewardData.SetSaveManager(saveManager);
        return true;
    }

    public void MarkNonInteractable()
    {
        unlocked = false;
    }

    public void MarkAsSeen()
    {
        seen = true;
    }

    public virtual void GrantReward(SaveManager saveManager, PlayerManager playerManager, ScreenManager screenManager, Action<GrantResult> rewardGrantedCallback = null, Action interactionCompleteCallback = null, GrantableRewardData.Source source = GrantableRewardData.Source.Map, int cost = 0, bool prepaid = false)
    {
        if (RewardData == null)
        {
            Log.Error(LogGroups.Gameplay, "Cannot grant reward from RewardState " + rewardId + " because its RewardData is missing or hasn't been loaded!");
            return;
        }

        seen = true;

        // Reseeding before the grant makes any random picks the reward makes draw from a stream
        // fixed for this reward.
        ResetRNGBeforeGrantingReward(source);

        var grantParams = new GrantableRewardData.GrantParams()
        {
            saveManager=saveManager,
            playerManager=playerManager,
            screenManager=screenManager,
            source=source,
            displayedCost=cost,
            interactionCompleteCallback=interactionCompleteCallback,
            prepaid=prepaid,
            correspondingReward = this,
            pregenRewardId = PregenRewardId,

            rewardGrantedCallback = (GrantResult grantResult) => {
                // Runs the claim check with increment before the caller's callback and again
                // without it afterwards, so uses changed inside the callback are reflected in
                // claimed; in MerchantGoodState only the first call bumps the purchase count.
                ClaimReward(true);
                rewardGrantedCallback?.Invoke(grantResult);
                ClaimReward(false);
            },

            rewardSkippedCallback = () => {
                // Unpaid merchant goods skip the claim check when skipped, so they stay available
                // to buy; every other skip, and prepaid merchant goods, run it.
                if (prepaid || source != GrantableRewardData.Source.Merchant)
                {
                    ClaimReward(false);
                }
                // Merchant skips also refresh the goods shown on the merchant screen.
                if (source == GrantableRewardData.Source.Merchant)
                {
                    (screenManager.GetScreen(ScreenName.Merchant) as MerchantScreen).RefreshGoods(false, false);
                }
            }
        };
        RewardData.GrantReward(grantParams);
    }

    public virtual void ClaimReward(bool increment = true)
    {
        // Does not decrement uses and ignores increment; claimed only mirrors remainingUses, which
        // callers lower through the RemainingUses setter.
        claimed = remainingUses <= 0;
    }

    public virtual void UnclaimReward()
    {
        claimed = false;
        seen = false;
        // Restores the full use count so the reward can be granted again from scratch.
        remainingUses = totalUses;
    }

    public bool IsActive(Location location)
    {
        if (location == null)
            return false;

        return IsActive(location.Distance, location.Branch, location.Index);
    }

    public bool IsActive(int distance, int branch, int index)
    {
        foreach (var location in activeForNodeLocations)
        {
            // -1 in any argument matches every stored value of that coordinate; IsActive(3, -1,
            // -1) is true if any location has distance 3.
            if (location.Distance == distance || distance == Location.ALL_INDICES)
                if (location.Branch == branch || branch == Location.ALL_INDICES)
                    if (location.Index == index || index == Location.ALL_INDICES)
                        return true;
        }

        return false;
    }

    public void SetActive(int distance, int branch, int index)
    { 
        // Prevents duplicate entries for coordinates that are already active.
        if (!IsActive(distance, branch, index))
            activeForNodeLocations.Add(new Location(distance, branch, index));
    }

    public void RemoveFromLocation(Location removeLocation)
    {
        // Removes at most one entry, the last one equal to removeLocation; wildcards do not apply
        // here.
        for(int i = activeForNodeLocations.Count - 1; i >= 0; --i)
        {
            var checkLocation = activeForNodeLocations[i];

            if(checkLocation.Equals(removeLocation))
            {
                activeForNodeLocations.RemoveAt(i);
                break;
            }
        }
    }

    public void SetUpDisplay(RewardDetailsUI rewardDetailsUI, SaveManager saveManager)
    {
        rewardDetailsUI.Set(RewardData, 0);
    }

    public bool CanGrantWithoutRewardSequence(SaveManager saveManager, GrantableRewardData.Source source)
    {
        // Missing or locked content never skips the reward sequence.
        if (RewardData == null || !RewardData.IsContentUnlocked(saveManager, false))
            return false;

        if (RewardData.RequiresPlayerInput)
        {
            // Input-requiring rewards granted from the map or a battle bypass the sequence.
            if (source == GrantableRewardData.Source.Map || source == GrantableRewardData.Source.Battle)
                return true;
        }

        // Rewards that can't be skipped shouldn't have their sequence played in battles
        if (!RewardData.CanBeSkipped && source == GrantableRewardData.Source.Battle)
            return true;

        return false;
    }

    public void RefreshStateWhenDisplayed(SaveManager saveManager)
    {
        // Recomputed on every display, so content unlocked since the last showing becomes
        // interactable again.
        unlocked = RewardData != null && RewardData.IsContentUnlocked(saveManager, true);

        if (!unlocked)
        {
            MarkNonInteractable();
            return;
        }

        // Only unlocked rewards are marked as discovered.
        RewardData?.MarkDiscoveredWhenVisible(saveManager.GetMetagameSave());
    }

    public int GetGoldForSkipping(BalanceData balanceData)
    {
        // Returns 0 when no reward data is loaded.
        return RewardData?.GetGoldForSkipping(balanceData.GetGoldForSkippingRewards()) ?? 0;
    }

    public FloatingRewardUI.Data GetFloatingReward()
    {
        var floatingReward = RewardData?.GetFloatingReward();
        if (floatingReward != null)
        {
            // Starts the floating reward animation at the screen position recorded for this
            // reward.
            floatingReward.startPos = floatingRewardScreenPos;
        }
        return floatingReward;
    }

    public void SetTrialID(string trialID)
    {
        fromTrialID = trialID;
    }

    public void SetFloatingRewardScreenPos(Vector3 pos)
    {
        floatingRewardScreenPos = pos;
    }

    protected virtual void ResetRNGBeforeGrantingReward(GrantableRewardData.Source source)
    {
        // Seeds from the reward id, the word reward and the source name, so the same reward
        // granted from the same source draws the same sequence each time; an id X granted from Map
        // hashes XrewardMap.
        RandomManager.ResetRng(RngId.Rewards, RandomManager.GetMurmurHash($"{RewardData.GetID()}reward{source.ToString()}"));
    }
}
