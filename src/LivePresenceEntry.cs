/*
 * Fills one row of the live multiplayer presence list from a player's presence data. Set turns the
 * row on and fills in the name, score, distance, health or death state, rank, colours and avatar.
 * Streamer mode then hides other players' avatars and changes how their names are shown. The row
 * also moves input selection, shows emote buttons for the local player's own row, and plays a
 * received emote animation over the avatar.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class LivePresenceEntry : MonoBehaviour, IDataView<PresenceLeaderboard.PlayerPresence, SaveManager>, IGameUISubComponent
{
    /// <summary>
    /// Holds the background sprites for three cases: the local player's row, another living
    /// player's row, and a dead player's row.
    /// </summary>
    [System.Serializable]
    private class LivePresenceBackgroundSprites
    {
        [SerializeField] private Sprite current;
        [SerializeField] private Sprite other;
        [SerializeField] private Sprite dead;

        public Sprite Current => current;
        public Sprite Other => other;
        public Sprite Dead => dead;
    }

    [SerializeField] private CanvasGroup nameSection;
    [SerializeField] private TMP_Text nameLabel;
    [SerializeField] private TMP_Text scoreLabel;
    [SerializeField] private Image avatarBackground;
    [SerializeField] private RawImage avatarImage;
    [SerializeField] private Image backgroundImage;
    [SerializeField, FormerlySerializedAs("defaultPlayerBackgroundSprites")] private LivePresenceBackgroundSprites backgroundSprites;

    [Space]
    [SerializeField] private TowerHPUI healthUI;
    [SerializeField] private Image deathIndicator;
    [SerializeField] private RunDistanceDisplay distanceDisplay;
    [SerializeField] private RankIndicator rankIndicator;
    [SerializeField] private GameObject multiplayerHighlightRoot;

    [Space]
    [SerializeField] private ColorSwapper avatarFrame;
    [SerializeField] private GameObject emoteButtonsRoot;
    [SerializeField] private Image emoteImage;

    [Space]
    [SerializeField, LocalizedTextKey(false)] private string scoreFormatKey;

    public PubSubPresence data { get; private set; }

    /// <summary>
    /// Because this is true, SetNameVisible always sets the name section's alpha to 1, whatever
    /// argument it receives.
    /// </summary>
    private const bool ALWAYS_SHOW_NAME = true;
    private CoroutineController animateEmoteImageCoroutine;

    void Start()
    {
        if (emoteImage)
        {
            // The emote image starts fully transparent and is only seen while AnimateEmote's
            // coroutine runs.
            emoteImage.color = Color.clear;
        }

        SetNameVisible(false);
        SetEmotesVisible(false);
    }

    void OnDestroy()
    {
        animateEmoteImageCoroutine?.Stop();
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        // Clearing data also keeps SetEmotesVisible from showing emote buttons on a hidden row.
        this.data = null;
    }

    public void Set(PresenceLeaderboard.PlayerPresence playerPresenceData, SaveManager saveManager, int index)
    {
        gameObject.SetActive(true);

        PubSubPresence data = playerPresenceData.Presence;
        this.data = data;

        nameLabel.SetTextSafe(data.GetPlayerName(false));
        scoreLabel.SetTextSafe(LocalizationUtil.LocalizeWithNumber(scoreFormatKey, data.Score));

        // A battle index of 99 is replaced with the number of distances in the local run data
        // before it is passed to the distance display.
        int battleIndex = data.BattleIndex == 99
            ? saveManager.GetRunData().GetNumDistances()
            : data.BattleIndex;
        distanceDisplay.SetFromPresenceEvent(battleIndex, data.Event);

        // A player counts as dead only after a GameOver or Leave event without victory. A
        // victorious player who left still shows health.
        bool isDead = (data.Event == PubSubPresence.PresenceEvent.GameOver || data.Event == PubSubPresence.PresenceEvent.Leave)
            && !data.IsVictorious;
        (deathIndicator as Behaviour).enabled = isDead;
        healthUI.gameObject.SetActive(!isDead);

        if (!isDead)
        {
            // The max is raised to at least the current HP. For example, TrainHP 12 and MaxTrainHP
            // 10 gives SetHP(12, 12).
            healthUI.SetHP(data.TrainHP, Mathf.Max(data.TrainHP, data.MaxTrainHP));
        }

        // The local player's row always uses the Current sprite, even when that player is dead.
        if (data.IsCurrentPlayer)
        {
            backgroundImage.sprite = backgroundSprites.Current;
        }
        else
        {
            backgroundImage.sprite = isDead ? backgroundSprites.Dead : backgroundSprites.Other;
        }

        multiplayerHighlightRoot.gameObject.SetActive(AppManager.PlatformServices.ShouldHighlightPlayerInMultiplayer(data.PlayerId));
        rankIndicator.Set(playerPresenceData.BattleModeRank);

        avatarFrame.SetAlternativeColor(data.IsCurrentPlayer, 0.0f);
        avatarBackground.color = data.GetPlayerColor();
        // When there is no texture, the image is disabled and its old texture is left in place but
        // hidden.
        avatarImage.enabled = playerPresenceData.AvatarTexture != null;

        if (playerPresenceData.AvatarTexture != null)
        {
            avatarImage.texture = playerPresenceData.AvatarTexture;
        }

        // This runs last so its streamer-mode changes override the name and avatar state set
        // above.
        SetPlayerInformation(saveManager.GetPreferencesManager().StreamerModeEnabled);
    }

    private void SetPlayerInformation(bool streamerMode)
    {
        // The local player's own row is never masked.
        if (data.IsCurrentPlayer)
        {
            return;
        }

        // The avatar is only switched off here, never on, so a row already hidden for lack of a
        // texture stays hidden.
        avatarImage.enabled &= !streamerMode;
        nameLabel.SetTextSafe(data.GetPlayerName(streamerMode));
    }

    public void SetNameVisible(bool show)
    {
        nameSection.alpha = show || ALWAYS_SHOW_NAME ? 1.0f : 0.0f;
    }

    public void SetEmotesVisible(bool visible)
    {
        // Before the emote buttons are hidden in navigation input mode, selection moves from any
        // button under emoteButtonsRoot to this row's own component, so focus is not left on an
        // inactive object.
        if (!visible && InputManager.Inst.currentInputModeUsesNavigation)
        {
            IGameUIComponent selectedGameUIComponent = InputManager.Inst.GetSelectedGameUIComponent();
            if (selectedGameUIComponent != null && selectedGameUIComponent.component.transform.IsChildOf(emoteButtonsRoot.transform))
            {
                InputManager.Inst.SelectGameUIComponent(GetComponent<IGameUIComponent>());
            }
        }

        // Emote buttons only appear on the local player's row, and never before Set has given the
        // row data.
        emoteButtonsRoot.SetActive(visible && data != null && data.IsCurrentPlayer);
    }
    public void SetHighlighted(bool highlighted)
    {
        SetNameVisible(highlighted);
        SetEmotesVisible(highlighted);
    }

    public void AnimateEmote(Sprite sprite)
    {
        // A new emote stops the previous animation first, so only one runs on the image at a time.
        animateEmoteImageCoroutine?.Stop();
        animateEmoteImageCoroutine = this.StartCoroutineController(EmoteAnimationHelper.EmoteAnimationCoroutine(emoteImage, sprite));
    }
}
