/*
 * Runs the live multiplayer presence panel. After Initalize supplies the managers, a coroutine
 * refreshes the list of player rows and the total player count every second. Pub/sub signals play
 * a join sound and close a "contacting server" dialog once the subscription succeeds. Screen input
 * is routed to row highlighting, opening a player's profile, sending emotes, and toggling the
 * panel. Incoming emotes are passed to the row whose player name matches.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

using static PresenceLeaderboard;

public sealed class LivePresenceUI : MonoBehaviour
{
    [SerializeField] private Transform entryRoot;
    [SerializeField] private TMP_Text totalPlayersLabel;

    [SerializeField] private SpriteSwapper toggleIcon;

    [SerializeField, LocalizedTextKey(false)] private string totalPlayersFormatKey;

    [SerializeField] private List<EmoteButton> emoteButtons;

    private PubSubManager pubsubManager;
    private SaveManager saveManager;
    private PreferencesManager preferencesManager;
    private BattleModeManager battleModeManager;
    private ScreenManager screenManager;
    private GameStateManager gameStateManager;

    private List<LivePresenceEntry> entries;
    private Dialog waitingDialog;

    private bool isOpen;
    private bool entriesInitialized;
    private Coroutine updateCoroutine;

    /// <summary>
    /// Seconds between refreshes of the player rows and the total count.
    /// </summary>
    private const float secondsBetweenLiveLeaderboardUpdates = 1f;
    /// <summary>
    /// Stays true until the subscription succeeds. The waiting-dialog callback checks it so a
    /// dialog that arrives after success closes at once.
    /// </summary>
    private bool showWaitingDialog = true;

    void OnEnable()
    {
        // Initalize may have run while the object was inactive, so the update loop starts here.
        if (pubsubManager != null)
        {
            // Stopping the old loop first keeps two refresh loops from running together after
            // repeated enable cycles.
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
            }
            updateCoroutine = StartCoroutine(UpdateLivePresence());
        }
    }

    void OnDestroy()
    {
        // The null-conditionals cover the case where Initalize never ran, so there are no
        // listeners to remove.
        pubsubManager?.PresenceLeaderboard?.PlayerJoinedSignal.RemoveListener(HandlePlayerJoined);
        pubsubManager?.SubscribeSuccessfulSignal.RemoveListener(HandleSuccessfulSubscribe);
    }

    public void ToggleVisibility()
    {
        // This does nothing before Initalize supplies the preferences manager.
        if (preferencesManager != null)
        {
            preferencesManager.LivePresenceUIEnabled = !preferencesManager.LivePresenceUIEnabled;
            SetEnabled(preferencesManager.LivePresenceUIEnabled);
        }
    }

    public void Initalize(PubSubManager pubsubManager, SaveManager saveManager, PreferencesManager preferencesManager,
        BattleModeManager battleModeManager, ScreenManager screenManager, GameStateManager gameStateManager)
    {
        this.pubsubManager = pubsubManager;
        this.saveManager = saveManager;
        this.preferencesManager = preferencesManager;
        this.battleModeManager = battleModeManager;
        this.screenManager = screenManager;
        this.gameStateManager = gameStateManager;

        // The saved preference decides whether the panel starts open.
        SetEnabled(preferencesManager.LivePresenceUIEnabled);
        // If the object is inactive now, OnEnable starts the loop later, since pubsubManager is
        // already set by then.
        if (isActiveAndEnabled)
        {
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
                updateCoroutine = null;
            }
            updateCoroutine = StartCoroutine(UpdateLivePresence());
        }

        pubsubManager.PresenceLeaderboard.PlayerJoinedSignal.AddListener(HandlePlayerJoined);
        pubsubManager.SubscribeSuccessfulSignal.AddListener(HandleSuccessfulSubscribe);

        // The dialog is shown only while not subscribed and a non-blank channel is saved.
        if (!pubsubManager.Subscribed && !string.IsNullOrWhiteSpace(saveManager.GetPubSubChannel()))
        {
            screenManager.ShowWaitingDialog("Message_ContactingServer".Localize(), (Dialog dialog) =>
            {
                this.waitingDialog = dialog;
                // This covers a subscription that succeeded before the dialog instance was handed
                // back.
                if (!showWaitingDialog)
                {
                    waitingDialog?.Close(false);
                }
            }, () =>
            {
                // Cancelling the wait leaves the game and then returns to the main menu.
                gameStateManager.LeaveGame();
                screenManager.ReturnToMainMenu();
            });
        }
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The return value tells the caller whether the input was used here. An inactive panel
        // uses nothing.
        if (!isActiveAndEnabled)
        {
            return false;
        }

        switch (triggeredMappingID)
        {
            case InputManager.Controls.PointerEnter:
                HighlightEntry(triggeredUI);
                break;
            case InputManager.Controls.PointerExit:
                // In navigation mode the highlight stays on the selected row, so it is only
                // cleared on pointer exit from a row when navigation is not in use.
                if (triggeredUI?.GetUISubComponent<LivePresenceEntry>() != null && !InputManager.Inst.currentInputModeUsesNavigation)
                {
                    HighlightEntry(null);
                }
                break;
            case InputManager.Controls.Submit:
                // An emote button takes priority. Otherwise a row with data highlights itself and
                // opens that player's profile by PlayerId.
                EmoteButton emoteButton = triggeredUI?.GetUISubComponent<EmoteButton>();
                if (emoteButton != null)
                {
                    BroadcastEmote(emoteButton.AssociatedEmote);
                    emoteButton.CloseEmoteOptions();
                    return true;
                }
                else
                {
                    LivePresenceEntry livePresenceEntry = triggeredUI?.GetUISubComponent<LivePresenceEntry>();
                    if (livePresenceEntry?.data != null)
                    {
                        HighlightEntry(triggeredUI);
                        AppManager.PlatformServices.OpenUserInfo(livePresenceEntry.data.PlayerId);
                        return true;
                    }
                }
                break;
            case InputManager.Controls.LivePresenceToggle:
                ToggleVisibility();
                return true;
            // Each of the five emote keys reports the input as used, even when no button is bound
            // to it.
            case InputManager.Controls.Emote01:
            case InputManager.Controls.Emote02:
            case InputManager.Controls.Emote03:
            case InputManager.Controls.Emote04:
            case InputManager.Controls.Emote05:
                SelectEmoteButtonByInput(triggeredMappingID);
                return true;
            default:
                break;
        }
        return false;
    }
    private void SelectEmoteButtonByInput(InputManager.Controls input)
    {

        // Only the first non-null button bound to the input sends its emote.
        foreach (EmoteButton button in emoteButtons)
        {
            if (button != null && button.Input == input)
            {
                BroadcastEmote(button.AssociatedEmote);
                button.CloseEmoteOptions();
                break;
            }
        }
    }

    private void HandleSuccessfulSubscribe()
    {
        showWaitingDialog = false;
        // The dialog reference may still be null here if it has not been created yet. The flag
        // then closes it in the creation callback.
        waitingDialog?.Close(false);
    }

    private void HighlightEntry(IGameUIComponent triggeredUI)
    {
        if (entries != null)
        {
            // The triggering component is traced up to the row that contains it. When there is
            // none, every row is unhighlighted.
            LivePresenceEntry triggeredUIComponent = triggeredUI?.component.GetComponentInParent<LivePresenceEntry>();
            foreach (LivePresenceEntry entry in entries)
            {
                // Rows are compared by reference, so exactly the matching row is highlighted and
                // every other row is cleared.
                entry?.SetHighlighted(entry == triggeredUIComponent);
            }

            if (triggeredUIComponent != null)
            {
                // When a row is under the pointer, the default cursor style is requested.
                InputManager.cursorStyleRequest.Dispatch(InputManager.CursorStyle.Default);
            }
        }
    }

    public void SetNamesVisible(bool visible)
    {
        if (entries != null)
        {
            foreach (LivePresenceEntry entry in entries)
            {
                entry?.SetNameVisible(visible);
            }
        }
    }

    private void SetEnabled(bool enabled)
    {
        entryRoot.gameObject.SetActive(enabled);
        // The toggle icon shows its alternative sprite while the panel is closed.
        toggleIcon.SetAlternativeSprite(!enabled);
        // isOpen controls whether the refresh loop rebuilds the rows.
        isOpen = enabled;
    }

    private void HandlePlayerJoined(string uuid)
    {
        // The join sound is skipped in Class runs and before Initalize.
        if (saveManager != null && saveManager.GetRunType() != RunType.Class)
        {
            SoundManager.PlaySfxSignal.Dispatch("UI_MultiplayerJoin");
        }
    }

    private IEnumerator UpdateLivePresence()
    {
        while (true)
        {
            // The rows are rebuilt every tick while the panel is open, and once at the start even
            // if it is closed, so entries exists for highlighting and emotes.
            if (isOpen || !entriesInitialized)
            {
                entriesInitialized = true;

                // Only the first page of presence entries is shown.
                List<PlayerPresence> entriesToShow = pubsubManager.PresenceLeaderboard.GetPagePresenceEntries(1);
                entries = entryRoot.PopulateViewList<PlayerPresence, LivePresenceEntry, SaveManager>(entriesToShow, saveManager);
            }

            // The total count updates on every tick, even while the panel is closed.
            totalPlayersLabel.SetTextSafe(LocalizationUtil.LocalizeWithNumberPlural(totalPlayersFormatKey, pubsubManager.PresenceLeaderboard.GetTotalPlayerCount()));

            yield return CoreUtil.WaitForSecondsOrBreak(secondsBetweenLiveLeaderboardUpdates);
        }
    }

    public void BroadcastEmote(Emote emote)
    {
        // The sender is named by the analytics friendly name, which EmoteMessageReceived on other
        // clients compares against unmasked player names.
        string currentPlayerName = saveManager.GetAnalyticsUserFriendlyName();
        pubsubManager.PublishEmoteMessage(new EmoteMessage(emote, currentPlayerName));
    }

    public void EmoteMessageReceived(Sprite sprite, string playerName)
    {
        if (entries == null)
        {
            return;
        }
        foreach (LivePresenceEntry entry in entries)
        {
            // Names are compared unmasked, and only the first matching row plays the emote.
            if (entry.data != null && entry.data.GetPlayerName(false) == playerName)
            {
                entry.AnimateEmote(sprite);
                break;
            }
        }
    }
}
