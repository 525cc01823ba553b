/*
 * Draws the player's covenant rank on a segmented meter, with friend avatars placed beside it in
 * columns. Initialize sets the player's level, tooltip and indicator and clears the friend list.
 * ShowFriends places friends later, once their stats arrive. SetChangeData rewinds the meter to
 * the old level. AnimateChangeCoroutine then grows the player indicator and moves it up one level
 * at a time to the new level. Clicking an indicator opens that player's profile through the
 * platform services.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;
using TMPro;

public class CovenantRankMeter : MonoBehaviour
{
    [SerializeField] private SegmentedMeter segmentedMeter = null;
    [SerializeField] private AvatarProgressIndicator playerIndicator = null;
    [SerializeField] private RectTransform friendIndicatorRoot = null;
    [SerializeField] private TooltipProviderComponent tooltipProvider = null;

    [SerializeField, Space] private int minLevelDifferenceBetweenIndicators = 0;
    [SerializeField] private int indicatorColumns = 0;

    [SerializeField, LocalizedTextKey] private string tooltipTitleFormatKey = null;
    [SerializeField, LocalizedTextKey] private string tooltipMaxLevelTitleKey = null;
    [SerializeField, LocalizedTextKey] private string tooltipDescriptionKey = null;

    private int maxLevel;
    private ChecklistChangeData changeData = null;
    private List<AvatarProgressIndicator> friendIndicators = null;
    private string currentPlayerId;
    private int currentPlayerLevel;

    public void Initialize(int currentLevel, int maxLevel, string currentPlayerId)
    {
        // A player at level zero or below hides the meter and leaves every other field as it was.
        gameObject.SetActive(currentLevel > 0);
        if (currentLevel <= 0)
            return;

        this.maxLevel = maxLevel;
        // The meter gets one more segment than the max level, so a level above max still has a
        // place to sit.
        segmentedMeter.Initialize(currentLevel, maxLevel + 1);

        if (tooltipProvider)
        {
            // Above the max level the tooltip shows the max-level title rather than the current of
            // max text.
            var rank = currentLevel > maxLevel ?
                tooltipMaxLevelTitleKey.Localize() :
                string.Format(tooltipTitleFormatKey.Localize(), (currentLevel), (maxLevel));
            tooltipProvider.SetTooltipLocalized(rank, $"<i>{tooltipDescriptionKey.Localize()}</i>");
        }

        this.currentPlayerId = currentPlayerId;
        this.currentPlayerLevel = currentLevel;

        changeData = null;

        playerIndicator.Set(
            new AvatarProgressIndicator.Data { playerId = currentPlayerId, level=currentLevel, isAboveMaxLevel = currentLevel > maxLevel },
            0);
        segmentedMeter.PositionIndicator(playerIndicator);

        friendIndicatorRoot.ClearViewList<AvatarProgressIndicator>();
    }

    public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if(friendIndicators!=null)
        {
            // Friend indicators are checked before the player's own indicator, and the first one
            // that takes the input opens its player's profile.
            foreach(var indicator in friendIndicators)
            {
                if(indicator.TryTrigger(triggeredUI, triggeredMappingID))
                {
                    AppManager.PlatformServices.OpenUserInfo(indicator.data.playerId);
                    return true;
                }
            }
        }
        if(playerIndicator != null && playerIndicator.TryTrigger(triggeredUI, triggeredMappingID))
        {
            AppManager.PlatformServices.OpenUserInfo(playerIndicator.data.playerId);
            return true;
        }
        return false;
    }

    public void SetChangeData(ChecklistChangeData change)
    {
        changeData = change;
        // Shows the old level so the animation can play forward from it to the new value.
        UpdateCurrentLevel(change.oldValue);        
    }

    private void UpdateCurrentLevel(int level)
    {
        segmentedMeter.SetCurrentLevel(level);
        if (playerIndicator)
        {
            playerIndicator.SetLevel(level);
            segmentedMeter.PositionIndicator(playerIndicator);
        }
    }

    public void ShowFriends(List<PlayerStats> friendStats)
    {
        // Holds, for each column, the level of the last friend placed there. It starts at 99 so an
        // empty column is free for any normal level.
        var reservedColumns = new int[indicatorColumns];
        for(int i=0; i<indicatorColumns; i++)
        {
            reservedColumns[i] = 99;
        }

        var friendData = new List<AvatarProgressIndicator.Data>();
        foreach(var friend in friendStats)
        {
            // The player's own entry only supplies avatar and name for the player indicator; it is
            // never placed as a friend.
            if (friend.PlayerId == currentPlayerId)
            {
                playerIndicator?.SetSocialData(friend.AvatarTexture, friend.PlayerFriendlyName);
                continue;
            }

            var level = friend.MaxAscensionLevelOverall + 1;

            int column = 0;
            // Column 0 is skipped when the friend is within minLevelDifferenceBetweenIndicators of
            // the player, so the two do not overlap. With a difference of 2 and the player at 10,
            // a friend at 8 starts at column 1 and one at 7 starts at column 0.
            if (Mathf.Abs(currentPlayerLevel-level)< minLevelDifferenceBetweenIndicators + 1)
            {
                column++;
            }
            // Moves right past any column whose last placed level is less than the minimum
            // difference above this friend's level. A friend above that level gives a negative gap
            // and is pushed right as well. With a difference of 2, a friend at 7 skips a column
            // holding 8.
            while (column < indicatorColumns &&
                reservedColumns[column] - level < minLevelDifferenceBetweenIndicators)
            {
                column++;
            }

            // A friend that finds no free column is not shown.
            if (column < indicatorColumns)
            {
                friendData.Insert(0,
                    new AvatarProgressIndicator.Data
                    {
                        playerId = friend.PlayerId,
                        playerFriendlyName = friend.PlayerFriendlyName,
                        level = level,
                        isAboveMaxLevel = level > maxLevel,
                        avatarTexture = friend.AvatarTexture,
                        column = column,
                    });
                reservedColumns[column] = level;
            }
        }

        friendIndicators = friendIndicatorRoot.PopulateViewList<AvatarProgressIndicator.Data, AvatarProgressIndicator>(friendData);
        segmentedMeter.PositionIndicators(friendIndicators);
    }

    public void UpdateAvatar(PlayerStats stats)
    {
        // The player's own avatar is handled first; otherwise only the first friend indicator with
        // a matching id is updated.
        if(stats.PlayerId == currentPlayerId)
        {
            playerIndicator?.SetAvatar(stats.AvatarTexture);
            return;
        }

        if(friendIndicators!=null)
        {
            foreach(var friendIndicator in friendIndicators)
            {
                if(friendIndicator.data!=null && friendIndicator.data.playerId==stats.PlayerId)
                {
                    friendIndicator.SetAvatar(stats.AvatarTexture);
                    return;
                }
            }
        }
    }

    public void UpdatePlayerAvatar(Texture2D avatar)
    {
        playerIndicator?.SetAvatar(avatar);
    }

    public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
    {
        if (changeData == null || playerIndicator==null)
        {
            yield break;
        }

        var scale = 1.25f;
        // Each scale or move tween takes a third of the change duration.
        var duration = timing.changeAnimationDuration / 3f;

        // A player starting from level 0 has no indicator yet, so it appears at the level 1
        // position at zero scale and grows in from there.
        if (changeData.oldValue == 0)
        {
            playerIndicator.gameObject.SetActive(true);
            segmentedMeter.PositionAtLevel(playerIndicator.transform, 1);
            playerIndicator.transform.SetScale(0, 0);

        }

        yield return playerIndicator.transform.DOScale(scale, duration).SetEase(Ease.InOutQuad).WaitForCompletion();

        // Steps one level at a time. The callback fires with the target position before the
        // indicator moves there, and levels with no position are skipped without moving or firing.
        for(var level = changeData.oldValue+1; level<=changeData.newValue; level++)
        {
            segmentedMeter.SetCurrentLevel(level);
            playerIndicator.SetLevel(level);

            var position = segmentedMeter.GetPosition(level);
            if (position != null)
            {
                changeAppliedCallback?.Invoke((Vector3)position);
                yield return playerIndicator.transform.DOMoveY(((Vector3)position).y, duration).SetEase(Ease.InOutQuad).WaitForCompletion();
            }
        }

        // Shrinks the indicator back to normal size after the climb, then waits one spacing
        // interval.
        yield return playerIndicator.transform.DOScale(1f, duration).SetEase(Ease.OutBack).WaitForCompletion();

        yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
    }
}
