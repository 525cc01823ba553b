/*
 * Renders one leaderboard entry as a row with rank, player name, score, run time, a victory icon,
 * a striped background and a multiplayer highlight. Set fills the row from an entry, or clears and
 * hides it for null. RefreshForPlayer then restyles the row for the viewing player and configures
 * the run-summary button. The two TryTrigger methods let a caller test this row's buttons against
 * an input.
 */
using System;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class LeaderboardRow : MonoBehaviour, IDataView<ChallengeLeaderboardData.LeaderEntry>, IDataViewBase
{
    [SerializeField] ColorSwapper background;
    [SerializeField] TMP_Text rankLabel;
    [SerializeField] TMP_Text nameLabel;
    [SerializeField] TMP_Text timeLabel;
    [SerializeField] TMP_Text scoreLabel;
    [SerializeField] Image victoryIcon;
    [SerializeField] LeaderboardRunSummaryButton leaderboardRunSummaryButton;

    [Space]
    [SerializeField] GameUISelectableButton userInfoButton;
    [SerializeField] GameObject multiplayerHighlightRoot;

    private ChallengeLeaderboardData.LeaderEntry entryData;

    public ChallengeLeaderboardData.LeaderEntry GetEntryData()
    {
        return entryData;
    }

    public void Set(ChallengeLeaderboardData.LeaderEntry data, int index)
    {
        if(data == null)
        {
            Clear();
        }
        else
        {
            gameObject.SetActive(true);

            entryData = data;

            // The stripe alternates between colour 0 and colour 1 by row: index 4 gives 0 and
            // index 5 gives 1.
            background.SetColor(index % 2);

            TextMeshProHelper.SetTextSafe(rankLabel, data.GetRank().ToString());
            // The displayed name depends on the streamer-mode preference.
            TextMeshProHelper.SetTextSafe(nameLabel, data.GetPlayerName(data.SaveManager.GetPreferencesManager().StreamerModeEnabled));
            TextMeshProHelper.SetTextSafe(scoreLabel, LocalizationUtil.FormatNumber(data.GetScore()));
            TextMeshProHelper.SetTextSafe(timeLabel, LocalizationUtil.FormatTimeSpan(data.GetRunTime(), false));

            victoryIcon.gameObject.SetActive(data.GetVictory());

            var isPlayerMultiplayer = AppManager.PlatformServices.ShouldHighlightPlayerInMultiplayer(data.GetPlayerId());
            multiplayerHighlightRoot.SetActive(isPlayerMultiplayer);
            // The user info button is interactable only for highlighted multiplayer players.
            userInfoButton.interactable = isPlayerMultiplayer;
        }
    }

    public void RefreshForPlayer(string playerId, bool leaderboardHasPlayerEntry)
    {
        // Bold styling applies when the entry's player ID equals the viewer's ID.
        SetPlayerRowStyle(entryData?.GetPlayerId() == playerId);

        // The run-summary button shows only when there is both a viewer ID and an entry.
        leaderboardRunSummaryButton.gameObject.SetActive(!String.IsNullOrEmpty(playerId) && entryData != null);
        leaderboardRunSummaryButton.EnableInfoButton(leaderboardHasPlayerEntry);
        leaderboardRunSummaryButton.TrySetupToolTips(leaderboardHasPlayerEntry);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        entryData = null;
    }

    public bool TryTriggerRunSummaryButton(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        return leaderboardRunSummaryButton.InfoButton.TryTrigger(triggeredUI, triggeredMappingID);
    }

    public bool TryTriggerUserInfoButton(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // A context action while the run-summary button is selected also counts as a user-info
        // trigger.
        return userInfoButton.TryTrigger(triggeredUI, triggeredMappingID) ||
                (triggeredMappingID == InputManager.Controls.ContextAction && InputManager.Inst.IsGameUIComponentSelected(leaderboardRunSummaryButton));
    }

    /////////////////////////////////////////////////////////////////
    private void SetPlayerRowStyle(bool isPlayer)
    {
        // One style is applied to all four text labels.
        var style = isPlayer ? FontStyles.Bold : FontStyles.Normal;

        if(isPlayer)
        {
            TextMeshProHelper.SetTextSafe(nameLabel, entryData.GetPlayerName(false)); // <-- make sure it shows actual name if player
        }

        rankLabel.fontStyle = style;
        nameLabel.fontStyle = style;
        timeLabel.fontStyle = style;
        scoreLabel.fontStyle = style;
        if (isPlayer)
        {
            // The viewer's row uses colour 2, which replaces the 0/1 stripe set in Set.
            background.SetColor(2);
        }
    }
}
