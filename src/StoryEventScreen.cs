/*
 * Runs a story event screen from the train's arrival, through an Ink story shown line by line with
 * typed-out text and choice buttons, to the departure back to the map. SetupStory stores the event
 * data and tries to initialize once the four required managers have been injected. BeginEvent,
 * fired by a static signal, or an early FastForward moves the state from Arriving to Showing and
 * starts the story with this screen as the reader. The writer then calls OnContentReady to buffer
 * text, and OnChoicesPresented or OnStoryFinished to reveal that text and then the buttons. Input
 * either picks a choice or calls Leave, which plays the door-close animation. The return to the
 * map comes from a delayed tween, which fast-forward skips and game over cancels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Audio;
using LansaLix.Loading;
using LansaLix.Logging;
using CharTween;
using Ink.Runtime;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StoryEventScreen : UIScreen, IInkReader
{
    /// <summary>
    /// Static signals are shared by every instance; Awake subscribes and OnDestroy unsubscribes, so
    /// a destroyed screen no longer reacts.
    /// </summary>
    public static Signal OnBeginEvent = new Signal();
    public static Signal OnDoorOpenEvent = new Signal();

    [SerializeField]
    private AllGameData allGameData;

    [SerializeField]
    private RectTransform contentContainer;
    [SerializeField]
    private TextMeshProUGUI contentLabel;
    [SerializeField]
    private GameObject choiceButtonContainer;
    [SerializeField]
    private Image buttonBg;
    [SerializeField]
    private CanvasGroup contentCanvasGroup;
    [SerializeField]
    private GameUISelectableButton continueButton;
    [SerializeField]
    private ChoiceRewardPreview rewardPreview;

    [Space]
    [SerializeField]
    private StoryEventAssetController assetController;

    [Space]
    [SerializeField]
    private GameObject storySectionRoot;
    [SerializeField]
    private Image contentBg;
    [SerializeField]
    private Sprite speechBubbleBgSprite;
    [SerializeField]
    private Sprite narrationBgSprite;
    [SerializeField]
    private GameObject speechBubbleTail;

    [SerializeField]
    Camera viewCamera;

    [Space]
    [SerializeField]
    private StoryEventData testStoryEvent;

    private Animator animator;
    private StoryManager storyManager;
    private StoryEventData storyContent;
    private BalanceData.StoryEventTiming timing;
    private List<StoryChoiceItem> currentChoiceItems;
    /// <summary>
    /// Holds localized lines not yet pushed to the label. RevealTextContent reads its length before
    /// AppendTextContent empties it.
    /// </summary>
    private StringBuilder currentTextContent = new StringBuilder(200);
    /// <summary>
    /// The designed background color, captured before anything fades it. HideButtons sets its alpha
    /// to 0 and RevealButtons tweens back to this value.
    /// </summary>
    private Color buttonBgColor;
    /// <summary>
    /// Non-null while the typing tween runs. RevealButtons clears it and FastForward completes it.
    /// </summary>
    private Tween textAppearTween;
    private Tween virtualStartTween;
    /// <summary>
    /// The delayed ReturnToMap call. It is killed on fast-forward, on game over and on destroy.
    /// </summary>
    private Tween doorCloseTween;
    private Sequence buttonAppearSequence;
    /// <summary>
    /// Gates clicks and hover previews on choices. It turns true when the reveal sequence starts,
    /// while raycasts stay off until the sequence completes.
    /// </summary>
    private bool buttonsVisible = false;

    private SaveManager saveManager;
    private RelicManager relicManager;
    private StatusEffectManager statusEffectManager;
    private FloatingRewardManager floatingRewardManager;
    private AudioHandle scribbleAudioHandle;

    private EventState currentEventState;
    /// <summary>
    /// Set by FastForward. RevealButtons reads it to drop all durations and delays when it is
    /// reached through a forced tween completion.
    /// </summary>
    private bool fastForward;
    private enum EventState
    {
        Arriving,
        Showing,
        Leaving
    }

    private void Awake()
    {
        timing = allGameData.GetBalanceData().GetStoryEventTimingData();
        animator = GetComponent<Animator>();

        // Captured before Reset or HideButtons can change the image's alpha.
        buttonBgColor = buttonBg.color;

        rewardPreview.Hide();
        OnBeginEvent.AddListener(BeginEvent);
        OnDoorOpenEvent.AddListener(AnimationEvent_OpenDoor);

        Reset();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        OnBeginEvent.RemoveListener(BeginEvent);
        OnDoorOpenEvent.RemoveListener(AnimationEvent_OpenDoor);

        soundManager?.StopSfx(scribbleAudioHandle);

        textAppearTween?.Kill();
        virtualStartTween?.Kill();
        doorCloseTween?.Kill();
        // Kills tweens targeting the image, such as the DOColor fade started in RevealButtons.
        buttonBg.DOKill();
        contentCanvasGroup?.DOKill();
        buttonAppearSequence?.Kill();
    }

    public override ScreenName GetScreenName() { return ScreenName.StoryEvent; }
    public override Hud.State GetHudState() { return Hud.State.Normal; }
    public override ScreenManager.ScreenPriority GetScreenPriority() { return ScreenManager.ScreenPriority.Bottom; }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        // With the continue button hidden, focus goes to the first choice's button. If there is no
        // choice list, it yields null.
        if (!continueButton.gameObject.activeSelf)
        {
            return currentChoiceItems?.GetValueOrDefault(0)?.button;
        }

        return continueButton;
    }

    protected override bool CanInitialize()
    {
        return base.CanInitialize()
            && storyManager != null
            && saveManager != null
            && statusEffectManager != null
            && relicManager != null;
    }

    protected override void Initialize()
    {
        Log.Verbose(LogGroups.Gameflow, "Entered Story Event");
        base.Initialize();

        // Each entry restarts the lifecycle at Arriving with buttons treated as hidden.
        buttonsVisible = false;
        currentEventState = EventState.Arriving;

        rewardPreview.SetUp(saveManager, statusEffectManager, relicManager);
        soundManager.PlaySfx("UI_Event_TrainStop", AudioSfxPriority.Normal);
        soundManager.TransitionToSnapshot("Event");

        saveManager.gameSequenceChangedSignal.AddListener(HandleGameSequenceChange);

        Reset();
        ResetDisplay();
        // Without story data the arrival plays, but analytics and the background/asset setup are
        // skipped.
        if (storyContent != null)
        {
            AnalyticsTrackStoryStart();
            SetUpDisplay(storyContent);
        }
    }

    protected void Reset()
    {
        ResetCurrentContent();
        continueButton.gameObject.SetActive(false);
        storySectionRoot.SetActive(false);
    }

    protected void ResetCurrentContent()
    {
        contentLabel.SetTextSafe("");
        contentLabel.RemoveCharTweenerUGUI();
        contentLabel.gameObject.SetActive(false);

        rewardPreview.Hide();

        // Pooled choice children are only deactivated, not destroyed.
        for (int index = choiceButtonContainer.transform.childCount - 1; index >= 0; index--)
        {
            choiceButtonContainer.transform.GetChild(index).gameObject.SetActive(false);
        }

        choiceButtonContainer.SetActive(false);

        // Drops the old reference so a later FastForward cannot complete a tween from previous
        // content.
        textAppearTween = null;
        contentCanvasGroup.alpha = 0;
    }

    public override void NewProviderAvailable(IProvider provider)
    {
        base.NewProviderAvailable(provider);

        // Fields fill as providers arrive. CanInitialize waits for four of them, but
        // floatingRewardManager is not one it checks.
        DepInjector.MapProvider(provider, ref storyManager);
        DepInjector.MapProvider(provider, ref statusEffectManager);
        DepInjector.MapProvider(provider, ref saveManager);
        DepInjector.MapProvider(provider, ref relicManager);
        DepInjector.MapProvider(provider, ref floatingRewardManager);
    }

    public void SetupStory(StoryEventData storyData)
    {
        // Initialize runs only once CanInitialize holds, so the story may start later, when the
        // last manager is injected.
        storyContent = storyData;
        TryInitialize();
    }

    #region IInkReader

    public void OnChoicesPresented(List<StoryChoiceData> choices)
    {
        choiceButtonContainer.SetActive(true);
        // The created choice items' CanvasGroups are handed to RevealContent, so choices appear
        // only after the buffered text finishes typing.
        currentChoiceItems = GameObjectUtil.PopulateViewList<StoryChoiceData, StoryChoiceItem>(choiceButtonContainer.transform, choices);
        RevealContent(currentChoiceItems.Select(item => item.GetComponent<CanvasGroup>()).ToList());
    }

    public void OnContentReady(string line, StoryCharacterData speaker, List<string> tags, List<Choice> choices)
    {
        if (line.Length <= 0 && choices.Count <= 0)
        {
            // If there's no text and there are no choices,
            // then we should continue the story just to be safe - something is probably wrong if we hit this.
            storyManager.InkWriter.AdvanceStory();
            return;
        }

        line = line.LocalizeInk(storyManager.StateInspector);

        // Two line breaks leave a blank line between consecutive lines: "A" then "B" becomes
        // "A\n\nB".
        if (currentTextContent.Length > 0)
        {
            currentTextContent.AppendLine();
            currentTextContent.AppendLine();
        }

        currentTextContent.Append(line);

        // The text is not displayed here. It waits in the buffer until OnChoicesPresented or
        // OnStoryFinished calls RevealContent.
        AdvanceStory();
    }

    public void OnStoryFinished(List<RewardData> pendingRewards)
    {
        // If there's nothing to continue this story, just leave.
        // This should only happen if the Ink story doesn't have anything to say.
        if (!contentLabel.gameObject.activeInHierarchy && !choiceButtonContainer.activeInHierarchy && currentTextContent.Length <= 0)
        {
            Leave();
            return;
        }

        // Otherwise the continue button fades in after any buffered text has typed out.
        continueButton.gameObject.SetActive(true);
        RevealContent(new List<CanvasGroup>() { continueButton.GetComponent<CanvasGroup>() });
    }

    #endregion

    public void SetUpDisplay(StoryEventData storyEventData)
    {
        contentBg.sprite = storyEventData.UseSpeechBubble ? speechBubbleBgSprite : narrationBgSprite;
        speechBubbleTail.SetActive(storyEventData.UseSpeechBubble);

        StoryEventAssetFrame assetList = storyEventData.EventPrefab;
        assetController.Setup(assetList);
    }

    private void ResetDisplay()
    {
        assetController.Reset();
    }

    private void ReturnToMap()
    {
        // Start to turn off music
        soundManager.StopSfx(scribbleAudioHandle);
        soundManager.TransitionToSnapshot("Map");
       
        // When deactivate callbacks exist, the screen closes through an instant loading task.
        // Otherwise it opens the map screen directly.
        if (screenManager.HasDeactivateCallbacks(GetScreenName())) // If we were previously on the map scene, then closing will return us to the map 
        {
            LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.FullScreen, Close));
        }
        else
        {
            screenManager.ShowScreen(ScreenName.Map);
        }
    }

    private void Leave()
    {
        // The story is saved before the leaving animation starts.
        storyManager.InkWriter.SaveCurrentStory();
        // Clear the story graphics if animation hasn't triggered it
        storySectionRoot.SetActive(false);

        // In the Leaving state, a further FastForward skips straight to ReturnToMap.
        currentEventState = EventState.Leaving;
        animator.SetTrigger("DoorClose");
        soundManager.PlaySfx("UI_Event_TrainStart", AudioSfxPriority.Normal);
    }

    #region Input

    public override bool ApplyScreenInput(
        CoreInputControlMapping mapping,
        IGameUIComponent triggeredUI,
        InputManager.Controls triggeredMappingID)
    {
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Cheat:
            case InputManager.Controls.Settings:
            case InputManager.Controls.Escape:
                // Let the default system handle the input.
                screenManager.HandleCommonInputs(triggeredMappingID);
                break;
            case InputManager.Controls.Clicked:
            case InputManager.Controls.Submit:
                // Choice items and the continue button act only once buttons are visible. Any
                // click not consumed here falls through to FastForward.
                if (buttonsVisible)
                {
                    StoryChoiceItem choiceItem = triggeredUI?.component?.GetComponent<StoryChoiceItem>();
                    if (choiceItem != null)
                    {
                        SoundManager.PlayButtonActivatedSfxSignal.Dispatch(triggeredUI);

                        // Deck rewards hide the preview and select the choice only through the
                        // callback after presentation. Other rewards show the preview and select
                        // at once.
                        if (choiceItem.IsDeckReward())
                        {
                            rewardPreview.Hide();
                            choiceItem.PresentDeckReward(saveManager, storyManager, () => OnChoicePresented(choiceItem));
                        }
                        else
                        {
                            rewardPreview.Show(choiceItem);
                            OnChoicePresented(choiceItem);
                        }

                        return true;
                    }
                    else if (continueButton.TryTrigger(triggeredUI, triggeredMappingID))
                    {
                        Leave();
                        return true;
                    }
                }

                // What fast-forward does depends on the state: during arrival it starts the story,
                // while typing it finishes the text, and while leaving it returns to the map.
                FastForward();
                break;
            case InputManager.Controls.Close:
                FastForward();
                break;
            case InputManager.Controls.PointerEnter:
            {
                StoryChoiceItem choiceItem = triggeredUI?.component?.GetComponent<StoryChoiceItem>();
                // Hover previews only appear once buttons are visible, but leaving any choice
                // hides the preview regardless.
                if (buttonsVisible && choiceItem != null)
                {
                    rewardPreview.Show(choiceItem);
                }
                break;
            }
            case InputManager.Controls.PointerExit:
            {
                StoryChoiceItem choiceItem = triggeredUI?.component?.GetComponent<StoryChoiceItem>();
                if (choiceItem != null)
                {
                    rewardPreview.Hide();
                }
                break;
            }
        }

        // Every path returns true, so this screen consumes all input it receives.
        return true;
    }

    #endregion

    protected void RevealContent(List<CanvasGroup> buttonsToReveal)
    {
        // Returns null when the buffer is empty, which sends the buttons straight to the reveal
        // below.
        textAppearTween = RevealTextContent();

        // If a text animation is playing, delay button reveals until text is done animating
        if (textAppearTween != null)
        {
            scribbleAudioHandle = soundManager.PlaySfx("UI_Event_WriteScribble", AudioSfxPriority.Normal);
            // Buttons stay transparent and ignore raycasts while the text types.
            HideButtons(buttonsToReveal);
            // This also runs when FastForward completes the tween with callbacks, which stops the
            // scribble sound and reveals the buttons.
            textAppearTween.OnComplete(() =>
            {
                soundManager.StopSfx(scribbleAudioHandle);
                RevealButtons(buttonsToReveal);
            });
        }
        // If there's no text animation then just reveal buttons instantly
        else
        {
            RevealButtons(buttonsToReveal);
        }
    }

    /// <summary>Appends currently-pending text to the text label.</summary>
    protected void AppendTextContent()
    {
        if (currentTextContent.Length > 0)
        {
            contentLabel.gameObject.SetActive(true);

            CustomRichTextUtil.AdditionalParams customParams = new CustomRichTextUtil.AdditionalParams();
            customParams.textLabel = contentLabel;

            string processedTextContent = CustomRichTextUtil.Parse(currentTextContent.ToString(), customParams);

            contentLabel.SetTextSafe(processedTextContent);

            currentTextContent.Clear();
        }
    }

    protected Tween RevealTextContent()
    {
        // do not preprocess the text, so that we have the correct number of chars in here
        float totalTextLength = currentTextContent.Length;

        if (totalTextLength > 0)
        {
            AppendTextContent();

            // The content fade restarts from fully transparent after a pause.
            contentCanvasGroup.alpha = 0;
            contentCanvasGroup.DOFade(1, timing.contentAppearDuration).SetDelay(timing.pause);

            // For example, 120 buffered characters at a 0.02 s delay each take 2.4 s. Typing
            // starts after pause plus contentAppearDuration, once the fade has ended.
            float revealDuration = timing.textCharacterDelay * totalTextLength;

            // No characters are visible during the start delay, so the text does not flash before
            // typing begins.
            contentLabel.maxVisibleCharacters = 0;

            Tween textTween = DOVirtual.Float(0, totalTextLength, revealDuration,
                (float t) =>
                {
                    // The cast truncates, so each character appears only when t passes its index.
                    // At t equal to the length, all characters are visible.
                    contentLabel.maxVisibleCharacters = ((int)t);
                }).SetDelay(timing.pause + timing.contentAppearDuration).SetEase(Ease.Linear);

            return textTween;
        }

        return null;
    }

    protected void HideButtons(List<CanvasGroup> buttons)
    {
        foreach (CanvasGroup button in buttons)
        {
            if (button != null)
            {
                button.alpha = 0;
                button.blocksRaycasts = false;
            }
        }

        buttonBg.color = buttonBg.color.SetAlpha(0);
        buttonsVisible = false;
    }

    protected void RevealButtons(List<CanvasGroup> buttons)
    {
        // Typing is over, so FastForward has nothing left to complete.
        textAppearTween = null;

        float buttonAppearDuration = timing.contentAppearDuration;
        float buttonDelayStart = timing.pause;
        float buttonDelayIncrement = timing.pause;
        // On fast-forward, all buttons and the background appear together with zero duration and
        // delay.
        if (fastForward)
        {
            buttonAppearDuration = 0.0f;
            buttonDelayStart = 0.0f;
            buttonDelayIncrement = 0.0f;
        }

        buttonAppearSequence = DOTween.Sequence();
        // The background fade starts together with the first button.
        buttonAppearSequence.Insert(buttonDelayStart, buttonBg.DOColor(buttonBgColor, buttonAppearDuration));
        foreach (CanvasGroup button in buttons)
        {
            buttonAppearSequence.Insert(buttonDelayStart, button.DOFade(1, buttonAppearDuration));
            // Buttons are staggered by the pause: with a pause of 0.5, three buttons start at 0.5,
            // 1.0 and 1.5 s.
            buttonDelayStart += buttonDelayIncrement;
        }

        // Clicks reach the buttons only after the whole sequence, including the last staggered
        // fade, has finished.
        buttonAppearSequence.OnComplete(() => EnableButtonInteractivity(buttons));

        buttonsVisible = true;
    }

    private void EnableButtonInteractivity(List<CanvasGroup> buttons)
    {
        foreach (CanvasGroup button in buttons)
        {
            button.blocksRaycasts = true;
        }

        // Force a refocus on the first button
        // So that keyboard/controller users can immediately press the next button
        PreviouslySelectedUI = null;
        screenManager.SelectDefaultGameObject();

        // The reward preview for the focused choice is shown only in navigation input modes.
        // Pointer users get it on hover instead.
        StoryChoiceItem defaultButton = GameObjectUtil.OrNull(GetDefaultGameUISelectable()?.component)?.GetComponent<StoryChoiceItem>();
        if (defaultButton != null && inputManager.currentInputModeUsesNavigation)
        {
            rewardPreview.Show(defaultButton);
        }
    }

    protected void FastForward()
    {
        fastForward = true;

        // Skipping the arrival starts the story just as BeginEvent does, but without the StopShake
        // trigger.
        if (currentEventState == EventState.Arriving)
        {
            currentEventState = EventState.Showing;
            storySectionRoot.SetActive(true);
            storyManager.InkWriter.BeginStory(storyContent, this);
            return;
        }

        if (textAppearTween != null && textAppearTween.IsActive())
        {
            // Jumping to the end fires OnComplete immediately, so RevealButtons runs while
            // fastForward is still true.
            textAppearTween.Complete(true);
            textAppearTween = null;
        }

        // The pending delayed return is cancelled so the map is not opened twice.
        if (currentEventState == EventState.Leaving)
        {
            doorCloseTween?.Kill();
            ReturnToMap();
        }

        fastForward = false;
    }

    private void AdvanceStory()
    {
        storyManager.InkWriter.AdvanceStory();
    }

    private void OnChoicePresented(StoryChoiceItem choiceItem)
    {
        AnalyticsTrackStoryChoice(choiceItem);
        SelectChoice(choiceItem.choiceIndex);
    }

    private void SelectChoice(int choiceIndex)
    {
        // The previewed reward is handed to the floating reward manager before the buttons are
        // reset.
        rewardPreview.SelectReward(floatingRewardManager);

        Choice chosenResponse = null;

        // Play Anims and hide other buttons
        foreach (StoryChoiceItem item in currentChoiceItems)
        {
            // Every item is disabled. The second argument marks the one that was chosen, so it can
            // be treated differently from the rest.
            item.SetInteractable(false, item.choiceIndex == choiceIndex);

            if (item.choiceIndex == choiceIndex)
            {
                chosenResponse = item.choice;
            }
        }

        // Clearing the list keeps GetDefaultGameUISelectable from pointing at stale items.
        currentChoiceItems = null;

        // Old text and buttons are cleared before the story moves on, so the next lines build a
        // fresh display.
        ResetCurrentContent();

        // If no item's index matches, chosenResponse stays null.
        storyManager.SelectChoice(chosenResponse);
    }

    private void AnalyticsTrackStoryStart()
    {
        string storyKnotName = storyContent != null ? storyContent.KnotName : "Unknown";

        if (saveManager == null)
        {
            Log.Warning(
                LogGroups.Analytics,
                $"AnalyticsTrackStoryEventStart: Story [{storyKnotName}] not tracked because saveManager is null");
            return;
        }

        AnalyticsProps customProps = saveManager.CreateCommonAnalyticsProps();
        customProps["StoryEvent"] = new AnalyticsValueString(storyKnotName);

        Analytics.Track("StoryEventStart", customProps);
    }

    private void AnalyticsTrackStoryChoice(StoryChoiceItem choiceItem)
    {
        string storyKnotName = storyContent != null ? storyContent.KnotName : "Unknown";
        // A null item is reported as "<QuitConversation>" instead of a choice id.
        string choice = choiceItem != null ? choiceItem.choice.choiceId : "<QuitConversation>";

        if (saveManager == null)
        {
            Log.Warning(
                LogGroups.Analytics,
                $"AnalyticsTrackStoryChoice: choice [{choice}] in story [{storyKnotName}] not tracked because saveManager is null");
            return;
        }

        AnalyticsProps customProps = saveManager.CreateCommonAnalyticsProps();
        customProps["StoryEvent"] = new AnalyticsValueString(storyKnotName);
        customProps["ChoiceText"] = new AnalyticsValueString(choice);

        Analytics.Track("StoryChoice", customProps);
    }

    private void AnimationEvent_OpenDoor()
    {
        animator.SetTrigger("DoorOpen");
    }

    private void BeginEvent()
    {
        // The story starts only if the state is still Arriving, so a fast-forward that already
        // began it is not repeated.
        animator.SetTrigger("StopShake");

        if (currentEventState == EventState.Arriving)
        {
            currentEventState = EventState.Showing;
            storySectionRoot.SetActive(true);
            storyManager.InkWriter.BeginStory(storyContent, this);
        }
    }

    private void AnimationEvent_DoorClosed()
    {
        animator.SetTrigger("StartShake");

        doorCloseTween?.Kill();
        // Returns to the map after one second. The third argument ignores Time.timeScale, so the
        // delay runs even when game time is scaled or paused.
        doorCloseTween = DOVirtual.DelayedCall(1f, ReturnToMap, true);
    }

    private void HandleGameSequenceChange()
    {
        if (saveManager == null)
        {
            return;
        }

        // Reaching game over cancels the scheduled return to the map.
        if (saveManager.GetGameSequence() == SaveData.GameSequence.GameOver)
        {
            // Stops the pending return to the map
            doorCloseTween?.Kill();
        }
    }
}
