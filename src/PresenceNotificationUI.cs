/*
 * A single notification widget built on NotificationUI. CanNotify decides which presence events
 * are worth showing. Show turns a presence event into a localized, formatted label with an icon
 * and an optional sound. ShowLocText displays any localized key. Both store a release callback,
 * and the overridden Release calls it after the base release so the owner can pool the widget
 * again.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class PresenceNotificationUI : NotificationUI
{
    //===============================================================
    // Fields
    //===============================================================

    [SerializeField] Image icon = null;

    [SerializeField] Sprite battleCompleteSprite = null;
    [SerializeField] Sprite winRunSprite = null;
    [SerializeField] Sprite loseRunSprite = null;

    [Space]
    [LocalizedTextKey, SerializeField] string battleCompleteKey = "";
    [LocalizedTextKey, SerializeField] string battleAbandonKey = "";
    [LocalizedTextKey, SerializeField] string winRunKey = "";
    [LocalizedTextKey, SerializeField] string winRunHellforgedKey = "";
    [LocalizedTextKey, SerializeField] string survivedRunKey = "";
    [LocalizedTextKey, SerializeField] string loseRunKey = "";

    System.Action<PresenceNotificationUI> releaseCallback;

    //===============================================================
    // Public
    //===============================================================
    public static bool CanNotify(PubSubPresence presence)
    {
        // A null presence or a negative BattleIndex is rejected before the event is examined.
        if (presence == null || presence.BattleIndex < 0)
        {
            return false;
        }

        // Only BattleEnd and GameOver events are shown; every other event returns false.
        switch (presence.Event)
        {
            case PubSubPresence.PresenceEvent.BattleEnd:
            case PubSubPresence.PresenceEvent.GameOver:
                return true;
            default:
                return false;
        }
    }

    public void Show(PubSubPresence presence, BalanceData.AnimationTimingData timing, System.Action<PresenceNotificationUI> releaseCallback, SaveManager saveManager, SoundManager soundManager = null)
    {
        this.releaseCallback = releaseCallback;
        // The player name depends on the streamer mode preference read from saveManager and is
        // then passed through ColorText.
        string name = ColorText(presence.GetPlayerName(saveManager.GetPreferencesManager().StreamerModeEnabled));
        // This is BattleIndex plus one; for example, BattleIndex 0 is passed to the format as 1.
        int battleIndexZeroBased = presence.BattleIndex + 1;
        string score = LocalizationUtil.FormatNumber(presence.Score);

        switch (presence.Event)
        {
            case PubSubPresence.PresenceEvent.BattleEnd:
                soundManager?.PlaySfx("UI_MultiplayerNotif");
                // Format arguments are {0} for the name and {1} for the battle number.
                label.SetTextSafe(string.Format(battleCompleteKey.Localize(), name, battleIndexZeroBased));
                icon.sprite = battleCompleteSprite;
                break;
            case PubSubPresence.PresenceEvent.GameOver:
                soundManager?.PlaySfx("UI_MultiplayerNotif");
                if (presence.IsVictorious)
                {
                    icon.sprite = winRunSprite;

                    // A victory at BattleIndex 99 uses a win key with {0} for the name and {1} for
                    // the score. The Hellforged variant is used when that DLC is enabled for the
                    // current run. A victory at any other index uses the survived key with the
                    // name only.
                    if (presence.BattleIndex == 99)
                    {
                        string winKey = saveManager.IsDlcEnabledForCurrentRun(DLC.Hellforged) ? winRunHellforgedKey : winRunKey;
                        label.SetTextSafe(string.Format(winKey.Localize(), name, score));
                    }
                    else
                    {
                        label.SetTextSafe(string.Format(survivedRunKey.Localize(), name));
                    }
                }
                else if (presence.IsAbandonNonCombat)
                {
                    label.SetTextSafe(string.Format(battleAbandonKey.Localize(), name));
                    icon.sprite = loseRunSprite;
                }
                else
                {
                    // Format arguments are {0} for the name, {1} for the battle number and {2} for
                    // the formatted score.
                    label.SetTextSafe(string.Format(loseRunKey.Localize(), name, battleIndexZeroBased, score));
                    icon.sprite = loseRunSprite;
                }
                break;
            default:
                break;
        }

        // Runs for every event. Other events leave the label and icon as they were, but CanNotify
        // keeps them from reaching this point in the handler.
        Show(timing);
    }

    public void ShowLocText(string key, BalanceData.AnimationTimingData timing, System.Action<PresenceNotificationUI> releaseCallback)
    {
        this.releaseCallback = releaseCallback;
        label.SetTextSafe(key.Localize());
        Show(timing);
    }

    //===============================================================
    // Private
    //===============================================================

    protected override void Release()
    {
        base.Release();
        // Runs after base.Release(), so the owner receives the widget only once the base class has
        // finished releasing it.
        releaseCallback?.Invoke(this);
    }
}
