/*
 * A selectable leaderboard control that provides its own tooltip and turns a nested info button
 * and its control hint on or off together. TrySetupToolTips rebuilds the tooltip list on each call
 * and adds a single localized "run summary blocked" message only when the leaderboard has no entry
 * for the player. With a player entry, the list stays empty.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public class LeaderboardRunSummaryButton : GameUISelectable, ITooltipProvider
{
    [SerializeField] private GameUISelectableButton infoButton;
    [SerializeField] private GameUIControlMapping infoButtonHint;
    public List<TooltipContent> tooltips { get; } = new List<TooltipContent>();
    public bool tooltipsEnabled => true;
    public TooltipSide tooltipSide => TooltipSide.Top;
    public float tooltipSidePivot => 1f;
    public float tooltipDelay => 0f;
    public Signal clearTooltipsSignal { get; } = new Signal();

    public GameUISelectableButton InfoButton => infoButton;

    public void TrySetupToolTips(bool leaderboardHasPlayerEntry)
    {
        // Clearing first means repeated calls replace the tooltip instead of stacking copies.
        tooltips.Clear();

        if (!leaderboardHasPlayerEntry)
        {
            tooltips.Add(new TooltipContent(null, "ScreenChallengeDetails_Leaderboard_RunSummaryBlocked".Localize(),
                TooltipDesigner.TooltipDesignType.Default, null));
        }
    }

    public void EnableInfoButton(bool enabled)
    {
        infoButton.SetState(enabled ? GameUISelectableButton.State.Enabled : GameUISelectableButton.State.Disabled);
        infoButtonHint.SetActive(enabled);
    }
}
