/*
 * Plays a queue of unlock entries one page at a time. SetUnlockedItems stores the queue, and
 * initialization waits until a save manager has arrived and the queue is not empty. Initialize
 * hides the content, fades the overlay in, then calls ShowNextUnlock. Each page is filled by
 * SetUnlockContent and animated in by DoUnlockSequence. Submitting on the collect button runs
 * DoAnimateOut, which ends by calling ShowNextUnlock again. Past the last entry, Close clears the
 * queue and fades the overlay out. The static builders turn a clan level-up or a list of unlocked
 * features into entries for this queue.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using LansaLix.Loading;
using Logging = LansaLix.Logging;
using UnityEngine;

public class UnlockScreen : UIScreen
{
    /// <summary>
    /// Picks the header localization key in SetUnlockContent. DivineCardMastery also sets the
    /// divine flag passed to the card mastery panel. NONE matches no case, so the header string
    /// stays null.
    /// </summary>
    public enum UnlockSource
    {
        NONE = 0,
        ClanLevelUp,
        CovenantUnlocked,
        ChallengeLevelUp,
        NewClan,
        CardMastery,
        FeatureUnlocked,
        MasteryCardFrameUnlocked,
        DivineCardMastery
    }

    /// <summary>
    /// One page of the screen. Which optional fields are set decides what the page shows: a card or
    /// relic, a feature, mastered cards or a card frame. headerLevel keeps -1 unless set, and the
    /// level meter only shows for values above zero.
    /// </summary>
    public class UnlockDisplayData
    {
        public UnlockSource source;
        public string headerTextContent;
        public Sprite headerIcon;
        public int headerLevel = -1;
        public string instructions;
        public CardData unlockedCardData;
        public RelicData unlockedRelicData;
        public UnlockDetailsUI.Data unlockedFeatureData;
        public List<CardData> masteredCardDatas;
        public OneTimeMessage tryShowMessage = OneTimeMessage.NONE;
        public MasteryFrameType masteryFrameType = MasteryFrameType.None;

        /// <summary>
        /// A null neighbour counts as different, so the first page always animates its header in.
        /// Level is left out on purpose. Consecutive pages from the same clan can then keep the
        /// header still while HasDifferentLevel decides on the meter alone.
        /// </summary>
        public bool HasDifferentHeader(UnlockDisplayData other)
        {
            return other == null
                   || source != other.source
                   || headerTextContent != other.headerTextContent
                   || headerIcon != other.headerIcon;
        }

        public bool HasDifferentLevel(UnlockDisplayData other)
        {
            return other == null || !(headerLevel == other.headerLevel);
        }
    }

    /// <summary>
    /// Neighbours are looked up by offset from currentIndex. DoUnlockSequence compares each page
    /// with previousItem, and DoAnimateOut compares it with nextItem.
    /// </summary>
    private UnlockDisplayData currentItem => unlockedItems.GetValueOrDefault(currentIndex);
    private UnlockDisplayData previousItem => unlockedItems.GetValueOrDefault(currentIndex - 1);
    private UnlockDisplayData nextItem => unlockedItems.GetValueOrDefault(currentIndex + 1);

    [SerializeField] private FaderUI overlay;

    [SerializeField] private CanvasGroup headerCanvasGroup;
    [SerializeField] private TMPro.TMP_Text headerLabel;
    [SerializeField] private UnityEngine.UI.Image clanIcon;
    [SerializeField] private ClassLevelMeterUI classLevelMeter;
    [SerializeField] private TMPro.TMP_Text unlockedLabel;
    [SerializeField] private TMPro.TMP_Text instructionsLabel;

    [Space]
    [SerializeField] private CanvasGroup contentCanvasGroup;
    [SerializeField] private RewardDetailsUI rewardDetailsUI;
    [SerializeField] private UnlockDetailsUI unlockDetailsUI;
    [SerializeField] private CardMasteryUI cardMasteryUI;

    [SerializeField] private CardFramePreviewUI cardFrameUI;

    [SerializeField] private GameUISelectableButton collectButton;

    [SerializeField] private ProgressDisplay progressDisplay;

    [SerializeField] private CardTooltipHelper cardTooltipHelper;

    [Space]
    [SerializeField] private float tweenDuration;

    /// <summary>
    /// clanLevelUpFormatKey and the other keys are localized per page. The result is used as a
    /// format string whenever the page has headerTextContent.
    /// </summary>
    [SerializeField, LocalizedTextKey] private string featureUnlockedKey;
    [SerializeField, LocalizedTextKey] private string clanLevelUpFormatKey;
    [SerializeField, LocalizedTextKey] private string newClanUnlockedKey;
    [SerializeField, LocalizedTextKey] private string challengeLevelUpKey;
    [SerializeField, LocalizedTextKey] private string covenantUnlockedKey;
    [SerializeField, LocalizedTextKey] private string cardMasteryKey;
    [SerializeField, LocalizedTextKey] private string divineCardMasteryKey;
    [SerializeField, LocalizedTextKey] private string masteryCardFrameUnlockedKey;

    /// <summary>
    /// Large variants of header icons, matched to the page's icon by sprite name.
    /// </summary>
    [SerializeField] private List<Sprite> largeHeaderIcons;

    private List<UnlockDisplayData> unlockedItems = new List<UnlockDisplayData>();

    /// <summary>
    /// -1 means nothing is shown yet. ShowNextUnlock increments before use, so the first page shown
    /// is index 0.
    /// </summary>
    private int currentIndex = -1;

    private SaveManager saveManager;

    /// <summary>
    /// Holds the one running page sequence. KillTweens stops it before any new sequence is built.
    /// </summary>
    private Sequence sequence;

    public override ScreenName GetScreenName()
    {
        return ScreenName.Unlock;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.NONE;
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return collectButton;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Killing the tweens here stops pending callbacks such as ShowNextUnlock from running
        // after the screen is destroyed.
        KillTweens();
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        // The save manager is picked up from providers here. CanInitialize holds initialization
        // back until it is set.
        DepInjector.MapProvider(newProvider, ref saveManager);

        if (newProvider is StatusEffectManager statusEffectManager)
        {
            rewardDetailsUI.SetStatusEffectManager(statusEffectManager);
        }
    }

    /// <summary>
    /// The caller's list is kept by reference, not copied. ResetData later clears this same list,
    /// so the caller's list is emptied too.
    /// </summary>
    public void SetUnlockedItems(List<UnlockDisplayData> unlockedItems)
    {
        this.unlockedItems = unlockedItems;
        TryInitialize(true);
    }

    protected override bool CanInitialize()
    {
        // Needs both a save manager and at least one queued entry. An empty queue never starts the
        // screen.
        return base.CanInitialize() && saveManager != null && unlockedItems.Count > 0;
    }

    protected override void Initialize()
    {
        base.Initialize();
        // Content stays hidden while the overlay fades in. The first page only starts once the
        // fade has completed.
        HideContent();

        if (overlay)
        {
            overlay.FadeOn().OnComplete(ShowNextUnlock);
        }
        else
        {
            ShowNextUnlock();
        }
    }

    public override void Close()
    {
        // Clearing the data first resets currentIndex to -1 for the next use. Hiding the button
        // stops further submits during the fade-out.
        ResetData();
        collectButton.gameObject.SetActive(false);

        if (overlay)
        {
            overlay.FadeOff().OnComplete(base.Close);
        }
        else
        {
            base.Close();
        }
    }

    private void HideContent()
    {
        headerCanvasGroup.alpha = 0f;
        contentCanvasGroup.alpha = 0f;
        collectButton.gameObject.SetActive(false);
    }

    private void ResetData()
    {
        unlockedItems.Clear();
        currentIndex = -1;
    }

    /// <summary>
    /// Kills the page sequence and any stray tweens on each animated target, including pop-ins made
    /// outside the sequence by TweenInTransform.
    /// </summary>
    private void KillTweens()
    {
        sequence?.Kill();
        headerCanvasGroup.transform.DOKill();
        classLevelMeter.transform.DOKill();
        unlockedLabel.DOKill();
        rewardDetailsUI.rewardContainer.DOKill();
        unlockDetailsUI.ImageRoot.DOKill();
        collectButton.transform.DOKill();
        headerCanvasGroup.DOKill();
        contentCanvasGroup.DOKill();
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI,
        InputManager.Controls triggeredMappingID)
    {
        // Every input also reaches the tooltip helper, and the method always reports the input as
        // handled.
        switch (triggeredMappingID)
        {
            case InputManager.Controls.Submit:
                // && binds tighter than ||. Submit advances either in mouse mode when the collect
                // button can be activated, or from any device when the triggered UI is the collect
                // button itself.
                if (InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse && collectButton.CanBeActivated() ||
                    triggeredUI != null && triggeredUI.IsGameUIComponent(collectButton))
                {
                    SoundManager.PlayButtonActivatedSfxSignal.Dispatch(collectButton);
                    DoAnimateOut();
                }

                break;
            case InputManager.Controls.Cheat:
            case InputManager.Controls.Deck:
            case InputManager.Controls.AccessHud:
                screenManager.HandleCommonInputs(triggeredMappingID);
                break;
        }

        cardTooltipHelper.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);

        return true;
    }

    /// <summary>
    /// With three entries, indexes 0, 1 and 2 are shown and the stinger plays only on 0. The fourth
    /// call reaches 3 and closes the screen.
    /// </summary>
    private void ShowNextUnlock()
    {
        currentIndex++;

        if (currentIndex == 0)
        {
            soundManager.PlaySfx("Unlock_Stinger");
        }

        if (currentIndex >= unlockedItems.Count)
        {
            Close();
            return;
        }

        RefreshProgressDisplay();

        SetUnlockContent(currentItem);
        DoUnlockSequence();
    }

    /// <summary>
    /// Fills every widget from one entry. The panels given empty data are expected to hide
    /// themselves, and DoUnlockSequence later checks their activeSelf to decide what to animate.
    /// </summary>
    private void SetUnlockContent(UnlockDisplayData data)
    {
        string headerString = null;
        switch (data.source)
        {
            case UnlockSource.ClanLevelUp:
                headerString = clanLevelUpFormatKey.Localize();
                break;
            case UnlockSource.NewClan:
                headerString = newClanUnlockedKey.Localize();
                break;
            case UnlockSource.CovenantUnlocked:
                headerString = covenantUnlockedKey.Localize();
                break;
            case UnlockSource.ChallengeLevelUp:
                headerString = challengeLevelUpKey.Localize();
                break;
            case UnlockSource.CardMastery:
                headerString = cardMasteryKey.Localize();
                break;
            case UnlockSource.DivineCardMastery:
                headerString = divineCardMasteryKey.Localize();
                break;
            case UnlockSource.FeatureUnlocked:
                headerString = featureUnlockedKey.Localize();
                break;
            case UnlockSource.MasteryCardFrameUnlocked:
                headerString = masteryCardFrameUnlockedKey.Localize();
                break;
        }

        // The localized text is a format string. For example, a clan level-up puts the clan title
        // into its {0}. Without headerTextContent the localized text is used unchanged.
        if (!string.IsNullOrEmpty(data.headerTextContent))
        {
            headerString = string.Format(headerString, data.headerTextContent);
        }

        headerLabel.SetTextSafe(headerString);

        instructionsLabel.SetTextSafe(data.instructions);

        // The icon only shows when the page has one. If a large icon with the same sprite name
        // exists, it replaces the page's sprite; otherwise the page's own sprite stays.
        clanIcon.gameObject.SetActive(data.headerIcon != null);
        if (clanIcon.gameObject.activeSelf)
        {
            clanIcon.sprite = data.headerIcon;
            foreach (var largeHeaderIcon in largeHeaderIcons)
            {
                if (largeHeaderIcon.name == data.headerIcon.name)
                {
                    clanIcon.sprite = largeHeaderIcon;
                    break;
                }
            }
        }

        // The meter shows only for levels above zero, so the default -1 hides it. It is drawn at
        // that level with 0 XP.
        classLevelMeter.gameObject.SetActive(data.headerLevel > 0);
        if (classLevelMeter.gameObject.activeSelf)
        {
            classLevelMeter.ShowXP(data.headerLevel, 0, saveManager.GetBalanceData());
        }

        rewardDetailsUI.SetCardOrRelic(data.unlockedCardData, data.unlockedRelicData, saveManager);

        // A null unlockedFeatureData hides the feature panel.
        unlockDetailsUI.Set(data.unlockedFeatureData);

        cardMasteryUI.Set(data.masteredCardDatas, saveManager, data.source == UnlockSource.DivineCardMastery);
        cardFrameUI.Set(data.masteryFrameType, true);

        // The unlocked label appears only for card or relic pages.
        unlockedLabel.gameObject.SetActive(data.unlockedCardData != null || data.unlockedRelicData != null);
    }

    /// <summary>
    /// Rebuilds the page's intro sequence from scratch. For example, three cards from one clan
    /// level-up share source, title, icon and level, so only the first page pops its header and
    /// meter. A later level-4 page of the same clan pops only the meter.
    /// </summary>
    private void DoUnlockSequence()
    {
        KillTweens();

        sequence = DOTween.Sequence();

        var headerChanged = currentItem.HasDifferentHeader(previousItem);
        var headerLevelChanged = headerChanged || currentItem.HasDifferentLevel(previousItem);
        headerCanvasGroup.alpha = 1f;
        contentCanvasGroup.alpha = 1f;

        // For example, with tweenDuration 0.4 the header scales over 0.6s. The unlocked label then
        // fades in from 0.6s to 1.0s, because Insert places it at that absolute time.
        var headerTweenDelay = tweenDuration * 1.5f;

        if (headerChanged)
        {
            headerCanvasGroup.transform.SetScale(0f, 0.9f, float.NaN);
            sequence.Append(headerCanvasGroup.transform.DOScale(1f, headerTweenDelay).SetEase(Ease.OutBack));
        }

        if (headerLevelChanged && classLevelMeter.gameObject.activeSelf)
        {
            classLevelMeter.transform.SetScale(0f, 0f, float.NaN);
            sequence.Append(classLevelMeter.transform.DOScale(1f, tweenDuration * 1.5f).SetEase(Ease.OutBack));
        }

        if (headerChanged)
        {
            unlockedLabel.alpha = 0f;
            sequence.Insert(headerTweenDelay, unlockedLabel.DOFade(1f, tweenDuration));
        }

        // The button pop-in is appended after the header and meter. The detail panels below Join
        // it, so they animate in together with the button.
        collectButton.gameObject.SetActive(true);
        sequence.Append(TweenInTransform(collectButton.transform));

        if (rewardDetailsUI.gameObject.activeSelf)
        {
            rewardDetailsUI.JoinTweenInToSequence(sequence, tweenDuration);
        }

        if (unlockDetailsUI.gameObject.activeSelf)
        {
            // The image root is put back to its starting position before it animates in.
            unlockDetailsUI.ResetImageRootPosition();
            unlockDetailsUI.JoinTweenInToSequence(sequence, tweenDuration);
        }

        if (cardMasteryUI.gameObject.activeSelf)
        {
            cardMasteryUI.JoinTweenInToSequence(sequence, tweenDuration);
        }

        if (cardFrameUI.gameObject.activeSelf)
        {
            cardFrameUI.JoinTweenInToSequence(sequence, tweenDuration);
        }

        // Appended last, so focus is reselected once every tween has finished. The tutorial
        // message follows only if the save says it has not been seen.
        sequence.AppendCallback(() => { inputManager.ReselectSelectedUI(); });

        if (currentItem.tryShowMessage != OneTimeMessage.NONE
            && !saveManager.HasSeenOneTimeMessage(currentItem.tryShowMessage))
        {
            sequence.AppendCallback(() => { ShowTutorialMessage(currentItem.tryShowMessage); });
        }
    }

    /// <summary>
    /// Fades the content and shrinks the visible panels together, then moves to the next page. The
    /// header fades only when the next page's header differs. A null next item counts as different,
    /// so the header fades out after the last page.
    /// </summary>
    private void DoAnimateOut()
    {
        KillTweens();

        sequence = DOTween.Sequence();

        collectButton.gameObject.SetActive(false);
        sequence.Append(contentCanvasGroup.DOFade(0f, tweenDuration));

        if (rewardDetailsUI.gameObject.activeSelf)
        {
            sequence.Join(rewardDetailsUI.rewardContainer.DOScale(0f, tweenDuration));
        }

        if (cardMasteryUI.gameObject.activeSelf)
        {
            cardMasteryUI.JoinTweenOutToSequence(sequence, tweenDuration);
        }

        if (cardFrameUI.gameObject.activeSelf)
        {
            sequence.Join(cardFrameUI.transform.DOScale(new Vector2(0f, 1f), tweenDuration));
        }

        // Both log lines guard against a missing item with a null check.
        Logging.Log.Verbose(Logging.LogGroups.UI, $"Currently showing unlock item source: {currentItem?.source.ToString() ?? "item is null"}, currentIndex: {currentIndex}, item count: {unlockedItems.Count}");

        if (currentItem.HasDifferentHeader(nextItem))
        {
            Logging.Log.Verbose(Logging.LogGroups.UI, $"Next item source: {nextItem?.source.ToString() ?? "item is null"}");

            sequence.Join(headerCanvasGroup.DOFade(0f, tweenDuration));
        }

        sequence.AppendCallback(ShowNextUnlock);
    }

    private void RefreshProgressDisplay()
    {
        // Passes the zero-based current index and the total entry count.
        progressDisplay.Set(currentIndex, unlockedItems.Count);
    }

    /// <summary>
    /// Stops earlier tweens on the transform and restarts its pop-in from zero scale, so repeated
    /// calls do not stack.
    /// </summary>
    private Tween TweenInTransform(Transform transform)
    {
        transform.DOKill();
        transform.SetScale(0f, 0f, float.NaN);
        return transform.DOScale(1f, tweenDuration).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// The collect button is locked until the dialog closes, so the page cannot be skipped while
    /// the message is open. The message is marked seen as soon as it is shown.
    /// </summary>
    private void ShowTutorialMessage(OneTimeMessage message)
    {
        if (collectButton)
        {
            collectButton.interactable = false;
        }
        
        var content = OneTimeMessageUtil.GetLocalizedText(message);
        var dialogData = new Dialog.Data()
        {
            content = content,
            anchor = Dialog.Anchor.Top,
            showOverlay = false,
            callbackClose = () =>
            {
                if (collectButton)
                {
                    collectButton.interactable = true;
                }
            }
        };
        screenManager.ShowDialog(dialogData, null);

        saveManager.MarkOneTimeMessageComplete(message);
    }

    /// <summary>
    /// Builds one clan level-up page carrying a card or a relic. Every page from one call shares
    /// the same header, so pages after the first keep it still.
    /// </summary>
    private static UnlockDisplayData GetUnlockedCardOrRelicForClan(ClassData classData, int level, CardData card,
        RelicData relic)
    {
        return new UnlockDisplayData
        {
            source = UnlockSource.ClanLevelUp,
            headerTextContent = classData.GetTitle(),
            headerIcon = classData.GetIconLarge(),
            headerLevel = level,
            unlockedCardData = card,
            unlockedRelicData = relic
        };
    }

    /// <summary>
    /// Adds one page per card unlocked between newLevel - 1 and newLevel, then one page per relic.
    /// When newLevel equals the balance data's alternate champion unlock level, a cropped-image
    /// page for the alternate champion is added last. The DLC check is bypassed when the class
    /// itself requires a DLC.
    /// </summary>
    public static List<UnlockDisplayData> GetClanLevelUpUnlockItems(SaveManager saveManager, ClassData classData,
        int newLevel)
    {
        var results = new List<UnlockDisplayData>();

        var allGameData = saveManager.GetAllGameData();
        var cards = CardPoolHelper.GetCardsUnlockedByClassLevelUp(new CardPoolHelper.CardUnlockParameters()
        {
            saveManager = saveManager,
            allCards = allGameData.GetAllCardData(),
            classData = classData,
            prevLevel = newLevel - 1,
            nextLevel = newLevel,
            bypassDlcCheck = classData.GetRequiredDlc() != DLC.None
        });

        foreach (var card in cards)
        {
            results.Add(GetUnlockedCardOrRelicForClan(classData, newLevel, card, null));
        }

        var relics = RelicPoolHelper.GetRelicsUnlockedByClassLevelUp(new RelicPoolHelper.RelicUnlockParameters()
        {
            saveManager = saveManager,
            allRelics = allGameData.GetAllCollectableRelicData(),
            classData = classData,
            prevLevel = newLevel - 1,
            nextLevel = newLevel,
            bypassDlcCheck = classData.GetRequiredDlc() != DLC.None
        });

        foreach (var relic in relics)
        {
            results.Add(GetUnlockedCardOrRelicForClan(classData, newLevel, null, relic));
        }

        if (newLevel == allGameData.GetBalanceData().GetAlternateChampionUnlockLevel())
        {
            // Champion index 1 is used as the alternate champion.
            var alternateChampionData = classData.GetChampionData(1);

            results.Add(new UnlockDisplayData
            {
                source = UnlockSource.ClanLevelUp,
                headerTextContent = classData.GetTitle(),
                headerIcon = classData.GetIconLarge(),
                headerLevel = newLevel,
                unlockedFeatureData = new UnlockDetailsUI.Data()
                {
                    sprite = alternateChampionData.championIcon,
                    title = alternateChampionData.championCardData.GetName(),
                    description = "ScreenUnlock_AlternateChampion_Description".Localize(),
                    useCroppedImage = true
                }
            });
        }

        return results;
    }

    /// <summary>
    /// Goes through the features in order and adds a page for each class, covenant, SP challenges
    /// or mastery card frame feature. Class and covenant features whose data cannot be found are
    /// skipped. All card mastery and divine mastery features are merged into one page added at the
    /// end.
    /// </summary>
    public static List<UnlockDisplayData> GetFeatureUnlockItems(AllGameData allGameData,
        List<MetagameSaveData.UnlockedFeatureData> unlockedFeatures)
    {
        var results = new List<UnlockDisplayData>();

        var masteredCardIds = new List<string>();
        var isDivineMastered = false;
        foreach (var unlockedFeatureData in unlockedFeatures)
        {
            if (unlockedFeatureData.feature == MetagameSaveData.UnlockedFeature.Class)
            {
                var classData = allGameData.FindClassData(unlockedFeatureData.dataId);
                if (classData == null)
                {
                    continue;
                }

                results.Add(new UnlockDisplayData
                {
                    source = UnlockSource.NewClan,
                    headerIcon = classData.GetIconLarge(),
                    unlockedFeatureData = new UnlockDetailsUI.Data()
                    {
                        sprite = classData.GetChampionIcon(0),
                        title = classData.GetTitle(),
                        description = classData.GetDescription(),
                        useCroppedImage = true
                    }
                });
            }
            else if (unlockedFeatureData.feature == MetagameSaveData.UnlockedFeature.Covenant)
            {
                var covenantData = allGameData.FindCovenantData(unlockedFeatureData.dataId);
                if (covenantData == null)
                {
                    continue;
                }

                var covenantState = new CovenantState(covenantData);
                var challengeCovenantData = allGameData.GetChallengeCovenantDisplayData();
                // An ascension level of 1 is shown as a newly unlocked covenant. Any other level
                // is shown as a challenge level-up with the covenant's own description.
                var isNewCovenant = covenantState.AscensionLevel == 1;
                results.Add(new UnlockDisplayData
                {
                    source = isNewCovenant ? UnlockSource.CovenantUnlocked : UnlockSource.ChallengeLevelUp,
                    unlockedFeatureData = new UnlockDetailsUI.Data()
                    {
                        sprite = challengeCovenantData.GetIcon(ChallengeCovenantDisplayData.IconSize.Large,
                            disabled: false, empty: false),
                        title = challengeCovenantData.GetChallengeLevelString(covenantState),
                        description = isNewCovenant
                            ? challengeCovenantData.GetUnlockDescription()
                            : covenantState.GetDescription()
                    }
                });
            }
            else if (unlockedFeatureData.feature == MetagameSaveData.UnlockedFeature.CardMastery ||
                     unlockedFeatureData.feature == MetagameSaveData.UnlockedFeature.DivineMastery)
            {
                // Duplicate ids collapse into one entry. A card reported for both card mastery and
                // divine mastery appears once.
                if (!masteredCardIds.Contains(unlockedFeatureData.dataId))
                {
                    masteredCardIds.Add(unlockedFeatureData.dataId);
                }

                // One divine mastery in the batch makes the whole merged mastery page divine.
                if (unlockedFeatureData.feature == MetagameSaveData.UnlockedFeature.DivineMastery)
                {
                    isDivineMastered = true;
                }
            }
            else if (unlockedFeatureData.feature == MetagameSaveData.UnlockedFeature.SpChallenges)
            {
                var challengeCovenantData = allGameData.GetChallengeCovenantDisplayData();
                results.Add(new UnlockDisplayData
                {
                    source = UnlockSource.FeatureUnlocked,
                    unlockedFeatureData = new UnlockDetailsUI.Data()
                    {
                        sprite = challengeCovenantData.spChallengesUnlockIcon,
                        title = challengeCovenantData.spChallengesUnlockTitleKey.Localize(),
                        description = challengeCovenantData.spChallengesUnlockDescriptionKey.Localize()
                    }
                });
            }else if (unlockedFeatureData.feature == MetagameSaveData.UnlockedFeature.MasteryCardFrame)
            {
                results.Add(new UnlockDisplayData
                {
                    source = UnlockSource.MasteryCardFrameUnlocked,
                    masteryFrameType = (MasteryFrameType)unlockedFeatureData.index,
                    instructions = "ScreenUnlock_MasteryCardFrame_Instructions".Localize()
                });
            }
        }

        // The merged mastery page is added only if any mastery feature was seen. Each stored id is
        // turned back into card data.
        if (masteredCardIds.Count > 0)
        {
            results.Add(new UnlockDisplayData
            {
                source = isDivineMastered ? UnlockSource.DivineCardMastery : UnlockSource.CardMastery,
                masteredCardDatas = masteredCardIds.Select(id => allGameData.FindCardData(id)).ToList()
            });
        }

        return results;
    }
}
