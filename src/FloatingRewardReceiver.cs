/*
 * Base class for HUD elements that catch floating rewards of one type. A reward counts as pending
 * from PrepareToReceiveFloatingReward until ReceiveFloatingReward. Subclasses can call
 * GetAdjustedDisplayCount to subtract pending amounts, so the shown count only rises when the icon
 * lands. Refresh and DoReceiveRewardAnimation are empty hooks for subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloatingRewardReceiver : MonoBehaviour
{
    public static float RECEIVE_REWARD_ANIMATION_DURATION = 0.2f;
    
    public virtual RewardType rewardType => default;

    protected List<FloatingRewardUI> pendingFloatingRewards = new();

    public virtual Vector3 PrepareToReceiveFloatingReward(FloatingRewardUI rewardUI)
    {
        pendingFloatingRewards.Add(rewardUI);
        Refresh();
        return GetFloatingRewardTargetPoint(rewardUI);
    }

    public virtual void ReceiveFloatingReward(FloatingRewardUI rewardUI)
    {
        ApplyFloatingAward(rewardUI);
        DoReceiveRewardAnimation();
    }

    protected virtual Vector3 GetFloatingRewardTargetPoint(FloatingRewardUI rewardUI)
    {
        return transform.position;
    }

    protected virtual void ApplyFloatingAward(FloatingRewardUI rewardUI)
    {
        pendingFloatingRewards.Remove(rewardUI);
        Refresh();
    }

    protected virtual void Refresh()
    {
    }

    protected virtual void DoReceiveRewardAnimation()
    {
    }

    protected virtual int GetAdjustedDisplayCount(int count)
    {
        // Only pending rewards with a positive count and showCount set are subtracted. For
        // example, a true count of 10 with pending rewards of 3 and 4 displays 3; the result never
        // drops below 0.
        foreach (var pendingFloatingReward in pendingFloatingRewards)
        {
            if (pendingFloatingReward.count > 0 && pendingFloatingReward.showCount)
            {
                count -= GetAdjustedRewardCount(pendingFloatingReward.count);
            }
        }
        return Mathf.Max(count, 0);
    }

    /// <summary>
    /// Hook for subclasses to convert a reward's count into display units; here it returns the
    /// count unchanged.
    /// </summary>
    protected virtual int GetAdjustedRewardCount(int count)
    {
        return count;
    }
}
