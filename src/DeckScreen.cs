/*
 * Shows a grid of cards taken from the run deck, a combat pile or a given list of card data, and
 * in selectable modes lets the player pick cards to purge, upgrade, duplicate, convert or hand
 * back to callers. Setup stores the params and mode and then asks the base class to initialize.
 * Initialize copies the params, sets up the banners and instructions, gathers and sorts card
 * states through GetCardsSorted, GetCards and FilterCards, and binds them to pooled CardUI
 * instances in ApplyStateToCachedCards. Input handling keeps _selectedIndices and
 * _focusedCardIndex, which are indexes into cardUIs and line up with cardStates, and
 * UpdateSelected redraws highlights and previews after each change. Confirming runs a
 * mode-specific Do method that changes save data, fires the registered chosen delegates and closes
 * the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Malee;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Audio;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class DeckScreen : UIScreen
{
  /// <summary>
  /// The card states on screen. After ApplyStateToCachedCards, entry i is bound to cardUIs[i]. When
  /// Params.cardDatas is given, this list is filled before GetCards runs, and GetCards then returns
  /// it as is.
  /// </summary>
  private List<CardState> cardStates = new List<CardState>();
  /// <summary>
  /// Scratch list rebuilt by DisplayCardStatesWithUpgrade. It holds upgraded preview states in
  /// selected slots and the plain states everywhere else, so cardStates itself is never replaced by
  /// previews.
  /// </summary>
  private List<CardState> upgradeCardStates = new List<CardState>();
  private CardPoolUtility _cardPool = new CardPoolUtility();
  /// <summary>
  /// Indexes of selected cards in cardUIs and cardStates. AddSelectedIndex prevents duplicates, so
  /// Count is the number of distinct selected cards.
  /// </summary>
  private List<int> _selectedIndices = new List<int>();
  /// <summary>
  /// -1 means no card has focus. SetFocusedCard ignores out-of-range values, so this is either -1
  /// or a valid cardUIs index at the time it is set.
  /// </summary>
  private int _focusedCardIndex = -1;
  /// <summary>
  /// With a value of 1, clicking an unselected card replaces the current selection. With larger
  /// values, clicks add cards until this count is reached.
  /// </summary>
  private int numCardsSelectable = 1;
  /// <summary>
  /// Spawned cards are inserted at the front of this list. ApplyStateToCachedCards then reorders
  /// their siblings so that the on-screen order matches cardStates.
  /// </summary>
  private List<CardUI> cardUIs = new List<CardUI>(20);

  [SerializeField]
  private CardUI cardPrefab;
  [SerializeField]
  private LayoutGroupReplacementElement cardRootLayoutReplacer;
  [SerializeField]
  private GridLayoutGroup cardGrid;
  [SerializeField]
  private AllGameData allGameData;
  [SerializeField]
  private UnitSynthesisMapping unitSynthesisMapping;

  [Space]
  [SerializeField]
  private GameObject deckBanner;
  [SerializeField]
  private GameObject drawPileBanner;
  [SerializeField]
  private GameObject discardPileBanner;
  [SerializeField]
  private GameObject exhaustedPileBanner;
  [SerializeField]
  private GameObject eatenPileBanner;
  [SerializeField]
  private TMP_Text noCardsMessage;
  [SerializeField]
  private GameUISelectableButton synthesisTooltipsButton;

  [Space]
  [SerializeField]
  private GameObject instructionsRoot;
  [SerializeField]
  private TMP_Text instructionsTitleLabel;
  [SerializeField]
  private TMP_Text instructionsDescriptionLabel;
  [SerializeField]
  private Image instructionsIcon;
  [SerializeField]
  private GameUISelectableButton cancelButton;

  [Space]
  [SerializeField]
  private Transform selectionConfirmRoot;
  [SerializeField]
  private GameUISelectableButton confirmButton;
  [SerializeField]
  private TMP_Text selectionConfirmButtonLabel;

  [Space]
  [SerializeField]
  private Vector2 normalGridSpacing;
  [SerializeField]
  private Vector2 selectionGridSpacing;
  [SerializeField]
  private Sprite synthesisIcon;

  [LocalizedTextKey]
  [SerializeField]
  private string selectInstructionsKey;
  [LocalizedTextKey]
  [SerializeField]
  private string deckScreenPrepaidWarningKey;

  /// <summary>
  /// Localized with a plural form of remainingUses and appended to the instructions text by
  /// RefreshUsesRemainingInstructions.
  /// </summary>
  [LocalizedTextKey]
  [SerializeField]
  private string usesRemainingKey;
  [LocalizedTextKey]
  [SerializeField]
  private string synthesisPurgeInstructionsFormatKey;
  [LocalizedTextKey]
  [SerializeField]
  private string synthesisPurgeLeadingDescriptionFormatKey;

  [Space]
  [LocalizedTextKey]
  [SerializeField]
  private string purgeActionKey;
  [LocalizedTextKey]
  [SerializeField]
  private string upgradeActionKey;
  [LocalizedTextKey]
  [SerializeField]
  private string duplicateActionKey;
  [LocalizedTextKey]
  [SerializeField]
  private string duplicateActionWithCrystalsCostKey;
  [LocalizedTextKey]
  [SerializeField]
  private string selectActionKey;
  [LocalizedTextKey]
  [SerializeField]
  private string synthesisPurgeActionKey;

  [Space]
  [LocalizedTextKey]
  [SerializeField]
  private string generalNoCardsKey;
  [LocalizedTextKey]
  [SerializeField]
  private string noCardsToUpgradeKey;

  [Space]
  [Reorderable]
  [SerializeField]
  private ModeToMaskList defaultFilters;

  /// <summary>
  /// Copied from the grid's constraintCount after RefreshMode sets it to 4 or 5. All row and column
  /// math for scrolling and the staggered appear animation uses this value.
  /// </summary>
  private int columnCount;
  private Mode mode;
  /// <summary>
  /// Map changes the purge sound and triggers skip analytics. Merchant sets goldForSkip to zero.
  /// Event skips the upgrade-slot check and the crystal cost.
  /// </summary>
  private GrantableRewardData.Source rewardSource;
  private TargetMode targetMode;
  private CardType cardTypeFilter;
  private CardUpgradeMaskData cardUpgradeMaskData;
  /// <summary>
  /// Removed by reference equality in FilterCards, so only that exact instance is excluded.
  /// </summary>
  private CardState forceExcludeCard;
  /// <summary>
  /// Returning true removes the card, and only in GetCardsForSelection.
  /// </summary>
  private FilterCardStateDelegate filterFunc;
  /// <summary>
  /// When false, Cancel reports null to the card-state delegates so callers still get an answer.
  /// </summary>
  private bool showCancel;
  private bool showSynthesisOverlay;
  /// <summary>
  /// baseTitle and baseInstructions hold the text chosen in Initialize.
  /// RefreshSynthesisPurgeInstructions restores them when the synthesis selection is cleared.
  /// </summary>
  private string baseTitle;
  private string baseInstructions;
  /// <summary>
  /// Instructions body without the uses-remaining suffix. RefreshUsesRemainingInstructions appends
  /// the suffix each time it writes the label.
  /// </summary>
  private string currentInstructions;
  private int totalUses;
  /// <summary>
  /// Decreased once per confirmed card. DoCardRemoval closes the screen when this reaches zero, and
  /// clicks stop adding cards at zero.
  /// </summary>
  private int remainingUses;
  private ScrollRect scrollRect;
  private List<CardChosenDelegate> cardChosenDelegates = new List<CardChosenDelegate>();
  private List<CardStateChosenDelegate> cardStateChosenDelegates = new List<CardStateChosenDelegate>();
  private RelicData relicData;
  private RelicEffectData relicEffectData;
  /// <summary>
  /// cardUpgradeData and cardUpgradeState are kept in step by SetCardUpgradeData. The state drives
  /// previews, and the data drives the real upgrade on confirm.
  /// </summary>
  private CardUpgradeData cardUpgradeData;
  private CardUpgradeState cardUpgradeState;
  /// <summary>
  /// Both come from RelicEffectCardDuplicator in SetupRelicDataModes.
  /// </summary>
  private int numberOfCopies;
  private bool removeOriginal;
  /// <summary>
  /// Passed to AdjustGold when the player cancels. Initialize sets it to zero for Merchant rewards.
  /// </summary>
  private int goldForSkip;
  private bool prepaid;
  /// <summary>
  /// Looping hover sound that plays while any card is selected. Handle equal to
  /// AudioHandle.INVALID_HANDLE means nothing is playing, and UpdateSelected relies on that to
  /// avoid starting a second loop.
  /// </summary>
  private AudioHandle cardHighlightLoop;
  /// <summary>
  /// Holds the delayed purge callback. Killing it in Close or OnDestroy stops the deck change and
  /// the delegate calls from happening after the screen is gone.
  /// </summary>
  private Tween cardAnimationDelayTween;
  /// <summary>
  /// While true, ApplyScreenInput consumes every input without acting, so no second purge can start
  /// during the animation.
  /// </summary>
  private bool waitingForAnimation;
  /// <summary>
  /// Shared by the appear and disappear animations. Each one kills the previous sequence before
  /// building its own, so the two never fight over card scale.
  /// </summary>
  private Sequence cardAppearAnimationSequence;
  /// <summary>
  /// Non-null only from Setup until Initialize sets it back to null. CanInitialize needs it, so
  /// each opening needs a fresh Setup call.
  /// </summary>
  private DeckScreen.Params setupParams;
  private SaveManager saveManager;
  private CardManager cardManager;
  private RelicManager relicManager;
  private CardStatistics cardStatistics;
  private FloatingRewardManager floatingRewardManager;

  /// <summary>
  /// Last valid index into cardUIs, or -1 when the list is null. An empty list gives -1 through
  /// Count - 1.
  /// </summary>
  private int maxIndex
  {
    get
    {
      return this.cardUIs == null ? -1 : this.cardUIs.Count - 1;
    }
  }

  /// <summary>
  /// ApplyUpgrade maps to ScreenUpgrade, SpellMergeSelection maps to SpellMergeSelection, and every
  /// other mode maps to Screen. It is applied both when cards are pooled and each time they are
  /// bound.
  /// </summary>
  private CardUI.CardUIState cardUIState
  {
    get
    {
      Mode mode = this.mode;
      if (mode == DeckScreen.Mode.ApplyUpgrade)
        return CardUI.CardUIState.ScreenUpgrade;
      return mode == DeckScreen.Mode.SpellMergeSelection ? CardUI.CardUIState.SpellMergeSelection : CardUI.CardUIState.Screen;
    }
  }

  private void Awake()
  {
    // ScrollToRow drives this ScrollRect, which is the first one found among the children.
    this.scrollRect = this.GetComponentInChildren<ScrollRect>();
  }

  /// <summary>
  /// Kills the scroll tween and both pending tweens so that no delayed callback touches this screen
  /// after destruction. OrNull also treats a destroyed ScrollRect as null.
  /// </summary>
  protected override void OnDestroy()
  {
    base.OnDestroy();
    this.scrollRect.OrNull<ScrollRect>()?.DOKill();
    this.cardAnimationDelayTween?.Kill();
    this.cardAppearAnimationSequence?.Kill();
  }

  /// <summary>
  /// Only deactivation animates the cards out. Appearing is started by Initialize through
  /// AnimateCardsIn.
  /// </summary>
  public override void SetScreenActive(bool active)
  {
    base.SetScreenActive(active);
    if (active)
      return;
    this.AnimateCardsOut();
  }

  /// <summary>
  /// Always goes through UpdateSelected, so the highlights, the confirm button, the loop sound and
  /// the previews all match the empty selection.
  /// </summary>
  private void ClearSelectedIndices()
  {
    this._selectedIndices.Clear();
    this.UpdateSelected();
  }

  /// <summary>
  /// Focuses and scrolls to the card first when it is not already focused. This matters because
  /// UpdateSelected places the confirm button at cardUIs[_focusedCardIndex], which must be valid
  /// once anything is selected.
  /// </summary>
  private void AddSelectedIndex(int index)
  {
    if (this._selectedIndices.Contains(index))
      return;
    if (index != this._focusedCardIndex)
    {
      this.SetFocusedCard(index, true);
      this.ScrollToCard(index);
    }
    this._selectedIndices.Add(index);
    this.UpdateSelected();
  }

  private void RemoveSelectedIndex(int index)
  {
    // Removing an index that is not present changes nothing, but the display is still refreshed.
    this._selectedIndices.Remove(index);
    this.UpdateSelected();
  }

  /// <summary>
  /// Each MapProvider call fills the matching reference once its provider appears. CanInitialize
  /// waits for the managers that the current mode needs.
  /// </summary>
  public override void NewProviderAvailable(IProvider provider)
  {
    base.NewProviderAvailable(provider);
    DepInjector.MapProvider<SaveManager>(provider, ref this.saveManager);
    DepInjector.MapProvider<CardManager>(provider, ref this.cardManager);
    DepInjector.MapProvider<RelicManager>(provider, ref this.relicManager);
    DepInjector.MapProvider<CardStatistics>(provider, ref this.cardStatistics);
    DepInjector.MapProvider<FloatingRewardManager>(provider, ref this.floatingRewardManager);
  }

  /// <summary>
  /// The mode is stored before initializing because CanInitialize uses it to decide which managers
  /// must be present.
  /// </summary>
  public void Setup(DeckScreen.Params setParams)
  {
    this.setupParams = setParams;
    this.mode = this.setupParams.mode;
    this.TryInitialize(true);
  }

  private void RefreshMode()
  {
    // The deck banner shows for Deck and None, and each pile banner shows only for its own mode.
    this.deckBanner.SetActive(this.mode == DeckScreen.Mode.Deck || this.mode == DeckScreen.Mode.None);
    // The synthesis tooltip button needs all three: the Hellforged DLC enabled for this run, a
    // mode listed in ModeAllowsSynthesisTooltipButton, and at least one covenant.
    this.synthesisTooltipsButton.gameObject.SetActive(this.saveManager.IsDlcEnabledForCurrentRun(DLC.Hellforged) && this.ModeAllowsSynthesisTooltipButton() && this.saveManager.GetCovenantCount() > 0);
    this.ResetSynthesisOverlay();
    this.drawPileBanner.SetActive(this.mode == DeckScreen.Mode.DrawPile);
    this.discardPileBanner.SetActive(this.mode == DeckScreen.Mode.DiscardPile);
    this.exhaustedPileBanner.SetActive(this.mode == DeckScreen.Mode.ExhaustedPile);
    this.eatenPileBanner.SetActive(this.mode == DeckScreen.Mode.EatenPile);
    // The start-of-run showcase uses 5 columns and every other mode uses 4. Initialize later
    // copies this value into columnCount.
    this.cardGrid.constraintCount = this.mode != DeckScreen.Mode.StartOfRunRandomShowcase ? 4 : 5;
    this.cardGrid.spacing = this.ModeAllowsSelect() ? this.selectionGridSpacing : this.normalGridSpacing;
    this.instructionsRoot.SetActive(this.ModeHasInstructions());
    // Initialize may replace this label afterwards when Params.overrideActionKey is set.
    this.selectionConfirmButtonLabel.SetLocKey(this.GetConfirmButtonKey());
  }

  /// <summary>
  /// Turns the overlay off and asks every card to reset its synthesis preview.
  /// </summary>
  private void ResetSynthesisOverlay()
  {
    this.showSynthesisOverlay = false;
    this.cardUIs.ForEach(cardUI => cardUI.ResetSyntheisPreview());
  }

  /// <summary>
  /// Both branches end by refocusing the current card so the focus visuals are reapplied over the
  /// changed previews. SetFocusedCard ignores the call when no card has focus (-1).
  /// </summary>
  private void ToggleSynthesisOverlay()
  {
    this.showSynthesisOverlay = !this.showSynthesisOverlay;
    if (!this.showSynthesisOverlay)
    {
      this.ResetSynthesisOverlay();
      this.SetFocusedCard(this._focusedCardIndex, false);
    }
    else
    {
      DeckScreen.ShowcaseSynthesisOverlay(this.cardUIs, this.unitSynthesisMapping);
      this.SetFocusedCard(this._focusedCardIndex, false);
    }
  }

  /// <summary>
  /// Static and working only on the lists it is given. Only spawner cards that do not yet carry a
  /// unit synthesis upgrade get preview data, looked up from their spawned character. All other
  /// cards are passed null.
  /// </summary>
  public static void ShowcaseSynthesisOverlay(List<CardUI> cardUIs, UnitSynthesisMapping unitSynthesisMapping)
  {
    foreach (CardUI cardUI in cardUIs)
    {
      CardState cardState = cardUI.GetCardState();
      CardUpgradeData previewUpgradeData = (CardUpgradeData) null;
      if (cardState.IsSpawnerCard())
      {
        bool canPreviewSynthesis = true;
        foreach (CardUpgradeState cardUpgrade in cardState.GetCardStateModifiers().GetCardUpgrades())
        {
          if (cardUpgrade.IsUnitSynthesisUpgrade())
          {
            canPreviewSynthesis = false;
            break;
          }
        }
        if (canPreviewSynthesis)
        {
          CharacterData spawnCharacterData = cardState.GetSpawnCharacterData();
          previewUpgradeData = unitSynthesisMapping.GetUpgradeData(spawnCharacterData);
        }
      }
      cardUI.SetSynthesisPreview(previewUpgradeData);
    }
  }

  /// <summary>
  /// PurgeToExhaust and both upgrade modes share the upgrade label. Modes without their own case,
  /// including CardEffectSelection and SpellMergeSelection, use the generic select label.
  /// </summary>
  private string GetConfirmButtonKey()
  {
    switch (this.mode)
    {
      case DeckScreen.Mode.Purge:
        return this.purgeActionKey;
      case DeckScreen.Mode.ApplyUpgrade:
      case DeckScreen.Mode.PurgeToExhaust:
      case DeckScreen.Mode.SynthesisSelectionUpgrade:
        return this.upgradeActionKey;
      case DeckScreen.Mode.CardDuplication:
        return this.duplicateActionKey;
      case DeckScreen.Mode.SynthesisSelectionPurge:
        return this.synthesisPurgeActionKey;
      default:
        return this.selectActionKey;
    }
  }

  /// <summary>
  /// Delegates add up until Close clears them, so callers must register again for each opening.
  /// </summary>
  public void AddDeckScreenCardChosenDelegate(CardChosenDelegate setCardChosenDelegate)
  {
    this.cardChosenDelegates.Add(setCardChosenDelegate);
  }

  public void AddDeckScreenCardStateChosenDelegate(CardStateChosenDelegate setCardStateChosenDelegate)
  {
    this.cardStateChosenDelegates.Add(setCardStateChosenDelegate);
  }

  /// <summary>
  /// Selection is cleared before focus so that UpdateSelected runs with an empty selection. The
  /// sound handle is marked invalid so the next selection starts the loop again. Killing the delay
  /// tween drops any purge still waiting on its animation.
  /// </summary>
  public override void Close()
  {
    base.Close();
    this.ClearSelectedIndices();
    this.ResetFocusedCard();
    this.cardUpgradeData = (CardUpgradeData) null;
    this.cardChosenDelegates.Clear();
    this.cardStateChosenDelegates.Clear();
    // Stops the hover loop if it is still running.
    this.soundManager.StopSfx(this.cardHighlightLoop);
    this.cardHighlightLoop.Handle = AudioHandle.INVALID_HANDLE;
    this.cardAnimationDelayTween?.Kill();
  }

  public override ScreenName GetScreenName()
  {
    return ScreenName.Deck;
  }

  public override ScreenManager.ScreenPriority GetScreenPriority()
  {
    return ScreenManager.ScreenPriority.AboveHud;
  }

  public override Hud.State GetHudState()
  {
    return Hud.State.NONE;
  }

  public override IGameUIComponent GetDefaultGameUISelectable()
  {
    // Sorting puts disabled cards last, so a disabled first card means that no card can be used.
    // In that case the cancel button is returned when it can be navigated, otherwise null.
    return this.cardUIs.Count <= 0 || this.cardStates.Count <= 0 || this.cardStates[0].IsCurrentlyDisabled() ? (!this.cancelButton.CanBeNavigated() ? (IGameUIComponent) null : (IGameUIComponent) this.cancelButton) : (IGameUIComponent) this.cardUIs[0].SelectableUI;
  }

  /// <summary>
  /// Two switches run on each input. The first keys on triggeredMappingID and covers cancel, pile
  /// hotkeys, scrolling, deselect and the synthesis toggle. The second keys on the mapping's own ID
  /// and covers clicks, submit and pointer hover. The method always returns true, so every input
  /// counts as handled.
  /// </summary>
  public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
  {
    if (this.waitingForAnimation)
      return true;
    switch (triggeredMappingID)
    {
      case InputManager.Controls.Cancel:
      case InputManager.Controls.Close:
      case InputManager.Controls.Escape:
        // Cancel only works while the cancel button is visible, so screens that must end in a
        // choice ignore it.
        if (this.cancelButton.gameObject.activeSelf)
        {
          this.TryWarnCancel();
          break;
        }
        break;
      case InputManager.Controls.ExhaustPile:
      case InputManager.Controls.DrawPile:
      case InputManager.Controls.DiscardPile:
      case InputManager.Controls.Deck:
        // Pile hotkeys close the screen directly, with no prepaid warning, gold refund or null
        // callback.
        if (this.cancelButton.gameObject.activeSelf)
        {
          this.soundManager.PlaySfx("UI_Cancel", AudioSfxPriority.Normal, false);
          this.Close();
          break;
        }
        break;
      case InputManager.Controls.ScrollUp:
        // Scrolling moves the grid transform by 400 local units rather than going through the
        // ScrollRect.
        Vector3 scrolledUpPosition = this.cardGrid.transform.localPosition;
        scrolledUpPosition.y -= 400f;
        this.cardGrid.transform.localPosition = scrolledUpPosition;
        break;
      case InputManager.Controls.ScrollDown:
        Vector3 scrolledDownPosition = this.cardGrid.transform.localPosition;
        scrolledDownPosition.y += 400f;
        this.cardGrid.transform.localPosition = scrolledDownPosition;
        break;
      case InputManager.Controls.Deselect:
        this.ClearSelectedIndices();
        break;
      case InputManager.Controls.ToggleSynthesisTooltips:
        if (this.synthesisTooltipsButton.gameObject.activeSelf)
        {
          this.ToggleSynthesisOverlay();
          break;
        }
        break;
    }
    switch ((InputManager.Controls) (int) mapping.GetID())
    {
      case InputManager.Controls.Clicked:
        if (this.ModeAllowsSelect() && triggeredUI != null)
        {
          // The confirm button only confirms when something is selected. Otherwise the click falls
          // through the remaining checks and does nothing.
          if (triggeredUI.IsGameUIComponent(this.confirmButton) && this.IsAnyCardSelected())
          {
            this.ConfirmSelectedCard();
            break;
          }
          if (triggeredUI.GetUISubComponent<CardUI>() != null)
          {
            CardUI clickedCard = triggeredUI.GetUISubComponent<CardUI>();
            if (clickedCard != null && this.cardUIs.Contains(clickedCard))
            {
              int index = this.cardUIs.IndexOf(clickedCard);
              // Clicking a card that is already selected deselects it.
              if (this._selectedIndices.Contains(index))
              {
                this.RemoveSelectedIndex(index);
                break;
              }
              if (this.numCardsSelectable == 1)
                this.ClearSelectedIndices();
              // New cards are added only below the selection limit and while uses remain. Example:
              // with numCardsSelectable 2 and [3] selected, clicking 5 adds it; clicking 7 next is
              // ignored because Count is 2.
              if (this.numCardsSelectable > this._selectedIndices.Count && this.remainingUses > 0)
              {
                this.AddSelectedIndex(index);
                break;
              }
              break;
            }
            break;
          }
          break;
        }
        break;
      case InputManager.Controls.Submit:
        if (this.ModeAllowsSelect() && triggeredUI != null)
        {
          // Submit confirms when anything is selected. Otherwise it selects the focused card, if
          // there is one.
          if (this.IsAnyCardSelected())
          {
            this.ConfirmSelectedCard();
            break;
          }
          if (this.cardUIs.HasIndex<CardUI>(this._focusedCardIndex))
          {
            this.AddSelectedIndex(this._focusedCardIndex);
            break;
          }
          break;
        }
        break;
      case InputManager.Controls.PointerEnter:
        CardUI hoveredCard = triggeredUI.GetUISubComponent<CardUI>();
        if (hoveredCard != null)
        {
          int index = this.cardUIs.IndexOf(hoveredCard);
          // Re-entering the focused card is ignored, so selection does not toggle while the
          // pointer moves around inside it.
          if (index > -1 && index != this.GetFocusedCard())
          {
            this.HandleCardFocusInput(index);
            break;
          }
          break;
        }
        break;
      case InputManager.Controls.PointerExit:
        if (triggeredUI.GetUISubComponent<CardUI>() != null)
        {
          // In navigation select modes ResetFocusedCard also clears the selection.
          this.ResetFocusedCard();
          break;
        }
        break;
    }
    return true;
  }

  /// <summary>
  /// The sound plays first for every mode. Modes without a case here, such as Deck and the pile
  /// views, then do nothing else. ApplyUpgrade runs as a coroutine so it can wait for the upgrade
  /// effect before closing.
  /// </summary>
  private void ConfirmSelectedCard()
  {
    this.PlayConfirmSFX();
    switch (this.mode)
    {
      case DeckScreen.Mode.ApplyUpgrade:
        this.StartCoroutine(this.DoCardUpgrade());
        break;
      case DeckScreen.Mode.CardEffectSelection:
      case DeckScreen.Mode.SpellMergeSelection:
      case DeckScreen.Mode.SynthesisSelectionUpgrade:
        this.DoCardSelection(this.mode);
        break;
      case DeckScreen.Mode.StartOfRunRandomShowcase:
        this.Close();
        break;
      case DeckScreen.Mode.Purge:
      case DeckScreen.Mode.SynthesisSelectionPurge:
        this.DoCardRemoval();
        break;
      case DeckScreen.Mode.PurgeToExhaust:
        this.DoPurgeToExhaust();
        break;
      case DeckScreen.Mode.CardDuplication:
        this.DoCardDuplication();
        break;
    }
  }

  private void PlayConfirmSFX()
  {
    string sfxName = "UI_Click";
    switch (this.mode)
    {
      case DeckScreen.Mode.Purge:
      case DeckScreen.Mode.SynthesisSelectionPurge:
        sfxName = "UI_ClickHeavy";
        // Purges that come from a map reward use a distinct collect sound in place of the heavy
        // click.
        if (this.rewardSource == GrantableRewardData.Source.Map)
        {
          sfxName = "Collect_Purge";
          break;
        }
        break;
      case DeckScreen.Mode.ApplyUpgrade:
      case DeckScreen.Mode.CardEffectSelection:
      case DeckScreen.Mode.PurgeToExhaust:
      case DeckScreen.Mode.SpellMergeSelection:
        sfxName = "UI_ClickHeavy";
        break;
      case DeckScreen.Mode.CardDuplication:
        // Duplication returns without playing any confirm sound here.
        return;
    }
    this.soundManager.PlaySfx(sfxName, AudioSfxPriority.Normal);
  }

  private void TryWarnCancel()
  {
    // The warning appears only when the cancel button is showing, the skip-merchant message has
    // not been seen before, and the upgrade was prepaid.
    bool showPrepaidWarning = true & this.cancelButton.gameObject.activeSelf && !this.saveManager.HasSeenOneTimeMessage(OneTimeMessage.SkipMerchantUpgrade) && this.prepaid;
    this.soundManager.PlaySfx("UI_Cancel", AudioSfxPriority.Normal, false);
    if (showPrepaidWarning)
      this.screenManager.ShowConfirmationDialog(this.deckScreenPrepaidWarningKey.Localize(), () =>
    {
      // The message is marked as seen only when the player accepts the dialog, and the cancel then
      // proceeds.
      this.saveManager.MarkOneTimeMessageComplete(OneTimeMessage.SkipMerchantUpgrade);
      this.Cancel();
    }, (Action) null, Dialog.Anchor.Center, false);
    else
      this.Cancel();
  }

  /// <summary>
  /// The gold refund comes first and shows a floating reward only when AdjustGold reports a
  /// positive amount. For Merchant rewards goldForSkip is zero.
  /// </summary>
  private void Cancel()
  {
    int goldRefunded = this.saveManager.AdjustGold(this.goldForSkip, true);
    if (goldRefunded > 0)
      this.floatingRewardManager.CreateFloatingReward(new FloatingRewardUI.Data()
      {
        type = RewardType.Gold,
        count = goldRefunded,
        startPos = this.cancelButton.transform.position
      }, (Action) null);
    // In this file the button is only turned on despite showCancel being false when no cards are
    // shown. In that case the card-state callers receive null as the outcome.
    if (!this.showCancel)
    {
      foreach (CardStateChosenDelegate stateChosenDelegate in this.cardStateChosenDelegates)
        stateChosenDelegate?.Invoke((CardState) null);
    }
    // A skipped map purge is still reported, with "None" as the purged card.
    if (this.mode == DeckScreen.Mode.Purge && this.rewardSource == GrantableRewardData.Source.Map)
    {
      AnalyticsProps commonAnalyticsProps = this.saveManager.CreateCommonAnalyticsProps();
      commonAnalyticsProps["CardPurged"] = (AnalyticsValue) new AnalyticsValueString("None");
      Analytics.Track("PurgeCard", commonAnalyticsProps);
    }
    this.soundManager.PlaySfx("UI_Cancel", AudioSfxPriority.Normal, false);
    this.Close();
  }

  private int GetFocusedCard()
  {
    return this._focusedCardIndex;
  }

  /// <summary>
  /// Scrolling follows focus only for navigation input. Pointer users scroll themselves. In select
  /// modes under navigation, moving focus also selects the card.
  /// </summary>
  private void HandleCardFocusInput(int focusedIndex)
  {
    this.SetFocusedCard(focusedIndex, false);
    if (this.inputManager.currentInputModeUsesNavigation)
      this.ScrollToCard(focusedIndex);
    if (!this.ShouldSelectOnFocus())
      return;
    this.AddSelectedIndex(focusedIndex);
  }

  private void SetFocusedCard(int focusedIndex, bool isSelected = false)
  {
    // Out-of-range indexes, including -1, are ignored, so callers may pass _focusedCardIndex
    // without checking it.
    if (!CoreUtil.INRANGE(focusedIndex, 0, this.cardUIs.Count - 1))
      return;
    // Moving focus to a different card resets the old one first, and that reset may clear the
    // selection in navigation select modes.
    if (focusedIndex != this._focusedCardIndex)
    {
      this.ResetFocusedCard();
      this._focusedCardIndex = focusedIndex;
    }
    // UI siblings draw in order, so moving the confirm root to the end keeps it above the focused
    // card.
    this.selectionConfirmRoot.SetAsLastSibling();
    CardUI cardUi = this.cardUIs[this._focusedCardIndex];
    UIScreen.FocusCardInLayoutGroup(cardUi, this.cardRootLayoutReplacer, this.GetLoreTooltipSetting(), false);
    // The focused card is scaled to 1.2. ResetFocusedCard and ApplyStateToCachedCards undo this.
    cardUi.SetFocusedScale(1.2f);
    if (this._selectedIndices.Contains(focusedIndex) | isSelected)
      this.selectionConfirmRoot.SetAsLastSibling();
    // The examine cursor is only applied in view-only modes.
    if (this.ModeAllowsSelect())
      return;
    this.inputManager.ApplyCursorStyle(InputManager.CursorStyle.Examine);
  }

  private void ResetFocusedCard()
  {
    if (CoreUtil.INRANGE(this._focusedCardIndex, 0, this.cardUIs.Count - 1))
    {
      this.cardUIs[this._focusedCardIndex].ResetFocus();
      this.cardUIs[this._focusedCardIndex].ResetFocusedScale();
      if (this.ModeAllowsSelect())
        this.inputManager.RemoveCursorStyle();
    }
    // Focus is dropped even when the stored index was already out of range.
    this._focusedCardIndex = -1;
    if (!this.ShouldSelectOnFocus())
      return;
    this.ClearSelectedIndices();
  }

  protected override bool CanInitialize()
  {
    // Combat pile modes, which here include CardEffectSelection, need the card manager. All other
    // modes need the save and relic managers.
    bool hasModeManagers = this.ModeIsCombatCardPile() ? this.cardManager != null : this.saveManager != null && this.relicManager != null;
    return base.CanInitialize() && hasModeManagers && this.gameObject.activeSelf && this.setupParams != null && this.cardStatistics != null && this.saveManager != null;
  }

  /// <summary>
  /// The order matters. Params are copied before RefreshMode and SetupRelicDataModes, which set the
  /// upgrade data, relic effect and copy count that GetCards filters with. setupParams is read for
  /// the last time before it is set to null.
  /// </summary>
  protected override void Initialize()
  {
    base.Initialize();
    this.relicData = this.setupParams.relicData;
    this.targetMode = this.setupParams.targetMode;
    this.cardTypeFilter = this.setupParams.cardTypeFilter;
    this.cardUpgradeMaskData = this.setupParams.cardUpgradeMaskData;
    this.forceExcludeCard = this.setupParams.forceExcludeCard;
    this.filterFunc = this.setupParams.filterFunc;
    this.numCardsSelectable = this.setupParams.numCardsSelectable;
    this.totalUses = this.setupParams.totalUses;
    this.remainingUses = this.setupParams.remainingUses;
    this.waitingForAnimation = false;
    this.showCancel = this.setupParams.showCancel;
    // Only these two modes take upgrade data straight from the params. ApplyUpgrade and
    // CardDuplication get theirs from the relic in SetupRelicDataModes.
    if (this.mode == DeckScreen.Mode.CardEffectSelection || this.mode == DeckScreen.Mode.SynthesisSelectionUpgrade)
    {
      CardUpgradeData cardUpgradeData = this.setupParams.cardUpgradeData;
      if (cardUpgradeData != null)
        this.SetCardUpgradeData(cardUpgradeData);
    }
    this.RefreshMode();
    if (this.ModeRequiresRelicData())
      this.SetupRelicDataModes();
    if (this.ModeHasInstructions())
    {
      RewardNodeData rewardNodeData = (RewardNodeData) null;
      if (this.setupParams.sourceRewardState != null)
        rewardNodeData = this.setupParams.sourceRewardState.FromRewardNode;
      RewardData rewardData = (RewardData) null;
      if (this.setupParams.sourceRewardState != null)
        rewardData = this.setupParams.sourceRewardState.RewardData;
      // The instruction source is chosen in this order: the reward node, then the relic, then the
      // reward data, then the param keys. The first one present supplies the title, body and icon.
      if (rewardNodeData != null)
      {
        this.baseTitle = rewardNodeData.GetTooltipTitle();
        this.baseInstructions = rewardNodeData.GetTooltipBody();
        this.instructionsIcon.sprite = rewardNodeData.GetUIIcon();
      }
      else if (this.relicData != null)
      {
        RelicState relicState = new RelicState(this.relicData);
        this.baseTitle = relicState.GetName();
        this.baseInstructions = relicState.GetDescription(this.relicManager);
        this.instructionsIcon.sprite = this.relicData.GetIcon();
      }
      else if (rewardData != null)
      {
        this.baseTitle = rewardData.RewardTitle;
        this.baseInstructions = rewardData.RewardDescription;
        this.instructionsIcon.sprite = rewardData.RewardSprite;
      }
      else
      {
        this.baseTitle = this.setupParams.titleKey.Localize();
        // With no instructions key, the generic selection instructions are used.
        this.baseInstructions = (this.setupParams.instructionsKey ?? this.selectInstructionsKey).Localize();
        this.instructionsIcon.sprite = this.GetDefaultIconForMode();
      }
      if (!string.IsNullOrEmpty(this.setupParams.overrideInstructionContent))
        this.baseInstructions = this.setupParams.overrideInstructionContent;
      this.currentInstructions = this.baseInstructions;
      this.instructionsTitleLabel.SetTextSafe(this.baseTitle, true);
      this.RefreshUsesRemainingInstructions();
      // The icon is hidden when the chosen source has no sprite.
      this.instructionsIcon.gameObject.SetActive(this.instructionsIcon.sprite != null);
    }
    if (!string.IsNullOrEmpty(this.setupParams.overrideActionKey))
      this.selectionConfirmButtonLabel.SetLocKey(this.setupParams.overrideActionKey);
    this.rewardSource = this.setupParams.rewardSource;
    this.prepaid = this.setupParams.prepaid;
    // Merchant rewards never refund gold on skip.
    this.goldForSkip = this.rewardSource != GrantableRewardData.Source.Merchant ? this.setupParams.goldForSkip : 0;
    this.SetUpCancelButton(this.setupParams.showCancel, this.setupParams.mode, this.goldForSkip);
    this.cardStates.Clear();
    // Cards built from cardDatas make GetCards return them without pile lookup or filtering.
    if (this.setupParams.cardDatas != null)
    {
      foreach (CardData cardData in this.setupParams.cardDatas)
        this.cardStates.Add(new CardState(cardData, this.relicManager, this.saveManager, true));
    }
    // From here CanInitialize fails until Setup is called again.
    this.setupParams = (DeckScreen.Params) null;
    this.InitCardPool();
    this.columnCount = this.cardGrid.constraintCount;
    this.cardRootLayoutReplacer.EnableLayoutGroup();
    this.cardStates = this.GetCardsSorted();
    // Binding happens before AnimateCardsIn, because the animation only affects cards that are
    // already visible.
    this.ApplyStateToCachedCards(this.cardStates, this.cardStatistics, this.cardManager?.GetMonsterManager(), this.cardManager?.GetHeroManager(), (CardUpgradeState) null);
    this.AnimateCardsIn();
    // Every card shown is marked as discovered in the metagame save, whatever the mode.
    foreach (CardState cardState in this.cardStates)
      this.saveManager.GetMetagameSave().MarkCardDiscovered(cardState.GetCardDataID());
    this.ClearSelectedIndices();
    // Scrolls instantly. Without instructions the first row is scrolled to 0.25, the same offset
    // ScrollToCard uses for row 0.
    this.ScrollToRow(this.ModeHasInstructions() ? 0.0f : 0.25f, 0.0f);
    this.noCardsMessage.gameObject.SetActive(this.cardStates.Count == 0);
    this.noCardsMessage.SetLocKey(this.mode == DeckScreen.Mode.ApplyUpgrade ? this.noCardsToUpgradeKey : this.generalNoCardsKey);
    // With an empty list the cancel button is forced on so the screen can always be left.
    if (this.cardStates.Count == 0)
      this.cancelButton.gameObject.SetActive(true);
    this.OnInputModeChanged(InputManager.Inst.currentInputDeviceMode, InputDeviceType.None);
    if (!this.inputManager.currentInputModeUsesNavigation)
      return;
    // Under navigation the first card gets focus only when it is enabled. Sorting puts disabled
    // cards last, so a disabled first card means all are disabled.
    if (this.cardStates.Count > 0 && !this.cardStates[0].IsCurrentlyDisabled())
      this.HandleCardFocusInput(0);
    this.screenManager.SelectDefaultGameObject();
  }

  private void AnimateCardsIn()
  {
    // A zero column count would make the modulo below divide by zero, so the animation is skipped.
    if (this.cardUIs.IsNullOrEmpty<CardUI>() || this.columnCount == 0)
      return;
    this.cardAppearAnimationSequence?.Kill();
    this.cardAppearAnimationSequence = DG.Tweening.DOTween.Sequence();
    BalanceData.AnimationTimingData animationTimingData = this.saveManager.GetBalanceData().GetAnimationTimingData();
    float deckScreenCardAnimateInDuration = animationTimingData.deckScreenCardAnimateInDuration;
    for (int index = 0; index < this.cardUIs.Count; ++index)
    {
      CardUI card = this.cardUIs[index];
      if ((UnityEngine.Object) card != (UnityEngine.Object) null && card.IsCardVisible())
      {
        // Cards in the same column share a reveal time. Example: with 4 columns, index 6 is column
        // 2 and appears at delay + 2 × interval.
        int column = index % this.columnCount;
        float time = animationTimingData.deckScreenCardAnimateInDelay + (float) column * animationTimingData.deckScreenCardAnimateInInterval;
        // The card is hidden now and shown by the sequence callback at its staggered time, while
        // its scale goes from 0.8 to 1 with an overshoot ease.
        card.SetCardVisible(false);
        this.cardAppearAnimationSequence.InsertCallback(time, () => card.SetCardVisible(true));
        this.cardAppearAnimationSequence.Join(card.transform.DOScale(0.8f, 0.0f));
        this.cardAppearAnimationSequence.Join(card.transform.DOScale(1f, deckScreenCardAnimateInDuration).SetEase<TweenerCore<Vector3, Vector3, VectorOptions>>(Ease.OutBack));
      }
    }
  }

  /// <summary>
  /// Every visible card shrinks to 0.8 at the same time and is hidden when the shrink ends.
  /// </summary>
  private void AnimateCardsOut()
  {
    if (this.cardUIs.IsNullOrEmpty<CardUI>())
      return;
    this.cardAppearAnimationSequence?.Kill();
    this.cardAppearAnimationSequence = DG.Tweening.DOTween.Sequence();
    float animateOutDuration = this.saveManager.GetBalanceData().GetAnimationTimingData().deckScreenCardAnimateOutDuration;
    foreach (CardUI cardUi in this.cardUIs)
    {
      CardUI card = cardUi;
      if ((UnityEngine.Object) card != (UnityEngine.Object) null && card.IsCardVisible())
      {
        this.cardAppearAnimationSequence.Insert(0.0f, card.transform.DOScale(0.8f, animateOutDuration).SetEase<TweenerCore<Vector3, Vector3, VectorOptions>>(Ease.InBack));
        this.cardAppearAnimationSequence.InsertCallback(animateOutDuration, () => card.SetCardVisible(false));
      }
    }
  }

  /// <summary>
  /// Fills the pool and spawns 20 cards ahead of use, matching the initial capacity of cardUIs.
  /// </summary>
  public override IEnumerator PreloadAssets()
  {
    yield return base.PreloadAssets();
    this.InitCardPool();
    for (int i = 0; i < 20; ++i)
      this.SpawnCardUI();
  }

  private void InitCardPool()
  {
    // Each pooled card gets the current mode's UI state and starts inactive. SpawnCardUI activates
    // it.
    this._cardPool.InitCardPool(this.cardPrefab, cardUI =>
    {
      cardUI.SetUIState(this.cardUIState);
      cardUI.gameObject.SetActive(false);
    }, (Transform) this.cardGrid.transform, 20U, 5U);
  }

  private void RefreshSynthesisPurgeInstructions()
  {
    // With an upgrade present and a valid focused card, the title and body describe that card and
    // its synthesis upgrade. Otherwise the base text from Initialize comes back.
    if (this.cardUpgradeState != null && this.cardStates.HasIndex<CardState>(this._focusedCardIndex))
    {
      this.instructionsTitleLabel.SetTextSafe(string.Format(this.synthesisPurgeInstructionsFormatKey.Localize(), (object) this.cardStates[this._focusedCardIndex].GetTitle()), true);
      this.currentInstructions = string.Format(this.synthesisPurgeLeadingDescriptionFormatKey.Localize(), (object) this.cardUpgradeState.GetUpgradeDescriptionKey().Localize());
    }
    else
    {
      this.instructionsTitleLabel.SetTextSafe(this.baseTitle, true);
      this.currentInstructions = this.baseInstructions;
    }
    this.RefreshUsesRemainingInstructions();
  }

  private void RefreshUsesRemainingInstructions()
  {
    string text = this.currentInstructions;
    // The suffix appears only for multi-use screens with uses left. Example: with totalUses 3 and
    // remainingUses 2, the plural text for 2 is appended. With totalUses 1 nothing is added.
    if (this.totalUses > 1 && this.remainingUses > 0)
      text += LocalizationUtil.LocalizeWithNumberPlural(this.usesRemainingKey, this.remainingUses);
    this.instructionsDescriptionLabel.SetTextSafe(text, true);
  }

  private void ApplyStateToCachedCards(List<CardState> cardStates, CardStatistics cardStatistics, MonsterManager monsterManager, HeroManager heroManager, CardUpgradeState cardUpgradeState = null)
  {
    // The pool is first resized to match the list. Example: 20 UIs and 7 states despawns the first
    // 13; 20 UIs and 25 states spawns 5 at the front.
    int excessCount = this.cardUIs.Count - cardStates.Count;
    for (int index = 0; index < excessCount; ++index)
    {
      CardUI cardUi = this.cardUIs.First<CardUI>();
      this.DespawnCardUI(cardUi);
    }
    int missingCount = cardStates.Count - this.cardUIs.Count;
    for (int index = 0; index < missingCount; ++index)
      this.SpawnCardUI();
    for (int index = 0; index < cardStates.Count; ++index)
    {
      CardState cardState = cardStates[index];
      CardUI cardUi = this.cardUIs[index];
      // Moving each card to the last sibling in list order makes the grid layout order match
      // cardStates.
      cardUi.transform.SetAsLastSibling();
      cardUi.SetUIState(this.cardUIState);
      cardUi.ResetVFX();
      cardUi.ResetFocusedScale();
      // Only selected slots get the preview upgrade, so unselected cards render unchanged.
      CardUpgradeState previewUpgradeState = this.IsCardSelected(index) ? cardUpgradeState : (CardUpgradeState) null;
      cardUi.ApplyStateToUI(cardStates[index], cardStatistics, monsterManager, heroManager, this.relicManager, this.saveManager, this.saveManager.GetMastery(cardStates[index]), true, previewUpgradeState, (CardArtPool) null);
      // Disabled cards stay visible but cannot be interacted with.
      cardUi.EnableInteractivity(!cardStates[index].IsCurrentlyDisabled());
      if ((bool) (UnityEngine.Object) cardUi.UISelectionIndicator)
        cardUi.UISelectionIndicator.enabled = !this.ModeAllowsSelect();
      // Cards are shown at full scale right away unless an appear sequence is running.
      // SynthesisSelectionPurge always forces them visible, so rebinding during selection cannot
      // leave a card hidden.
      if (this.mode == DeckScreen.Mode.SynthesisSelectionPurge || this.cardAppearAnimationSequence == null || !this.cardAppearAnimationSequence.IsActive())
      {
        cardUi.transform.localScale = Vector3.one;
        cardUi.SetCardVisible(true);
      }
    }
    // Focus is reapplied because the rebind reset the focused scale.
    if (!this.cardUIs.HasIndex<CardUI>(this._focusedCardIndex))
      return;
    this.SetFocusedCard(this._focusedCardIndex, false);
  }

  private CardUI SpawnCardUI()
  {
    CardUI cardUI = this._cardPool.SpawnCardUI();
    // A null result from the pool is not added, so cardUIs can end up with fewer entries than
    // requested.
    if ((UnityEngine.Object) cardUI != (UnityEngine.Object) null)
    {
      cardUI.gameObject.SetActive(true);
      this.cardUIs.Insert(0, cardUI);
    }
    return cardUI;
  }

  private void DespawnCardUI(CardUI cardUI)
  {
    // The card is deactivated before it goes back to the pool and is dropped from the visible
    // list.
    cardUI.gameObject.SetActive(false);
    this._cardPool.DespawnCardUI(cardUI);
    this.cardUIs.Remove(cardUI);
  }

  private List<CardState> GetCardsSorted()
  {
    List<CardState> cards = this.GetCards();
    // Deck mode shows the results of CardManager.CopyCardState with temporary modifier traits
    // reset, not the deck entries themselves.
    if (this.mode == DeckScreen.Mode.Deck)
    {
      List<CardState> cardStateList = new List<CardState>();
      foreach (CardState deckCard in cards)
      {
        CardState cardCopy = CardManager.CopyCardState(deckCard, this.relicManager, this.saveManager, this.allGameData, this.cardStatistics);
        cardCopy.ResetTemporaryCardModifierTraits(this.saveManager);
        cardStateList.Add(cardCopy);
      }
      cards = cardStateList;
    }
    // Sort order: enabled cards before disabled ones, champions first, then title A to Z, then
    // more upgrades first, then higher attack damage first.
    List<CardState> list = cards.OrderBy<CardState, bool>((Func<CardState, bool>) (c => c.IsCurrentlyDisabled())).ThenByDescending<CardState, bool>((Func<CardState, bool>) (c => c.IsChampionCard())).ThenBy<CardState, string>((Func<CardState, string>) (c => c.GetTitle())).ThenByDescending<CardState, int>((Func<CardState, int>) (c => c.GetCardStateModifiers()?.GetCardUpgrades()?.Count ?? 0)).ThenByDescending<CardState, int>((Func<CardState, int>) (c => c.GetTotalAttackDamage())).ToList<CardState>();
    if (this.relicManager != null)
      list = this.relicManager.ApplyDeckSortingRelicEffects(list, this.mode);
    return list;
  }

  private List<CardState> GetCards()
  {
    // A pre-filled list, or None mode, returns cardStates with no filtering. None with no card
    // data therefore shows an empty grid.
    if (this.mode == DeckScreen.Mode.None || this.cardStates.Count > 0)
      return this.cardStates;
    List<CardState> candidates = new List<CardState>();
    List<CardUpgradeMaskData> filters = new List<CardUpgradeMaskData>();
    switch (this.mode)
    {
      case DeckScreen.Mode.DrawPile:
        candidates = this.cardManager.GetDrawPile(true);
        break;
      case DeckScreen.Mode.DiscardPile:
        candidates = this.cardManager.GetDiscardPile(true);
        break;
      case DeckScreen.Mode.ExhaustedPile:
        candidates = this.cardManager.GetExhaustedPile(true);
        break;
      case DeckScreen.Mode.CardEffectSelection:
      case DeckScreen.Mode.SpellMergeSelection:
        candidates = this.GetCardsForSelection();
        break;
      case DeckScreen.Mode.EatenPile:
        candidates = this.cardManager.GetEatenPile(true);
        break;
      default:
        // Deck-based modes use the saved deck. While the run-opening screen is active, the
        // start-of-run showcase cards are left out.
        candidates = !this.screenManager.GetScreenActive(ScreenName.RunOpening) ? new List<CardState>((IEnumerable<CardState>) this.saveManager.GetDeckState()) : this.saveManager.GetDeckState().Where<CardState>((Func<CardState, bool>) (cs => !this.saveManager.StartOfRunShowcaseCards.Contains(this.allGameData.FindCardData(cs.GetID())))).ToList<CardState>();
        if ((UnityEngine.Object) this.relicData != (UnityEngine.Object) null && this.relicEffectData != null)
        {
          this.FilterCardStatesByRelicEffect(candidates, filters);
          break;
        }
        break;
    }
    // Filters are collected from the upgrade data, then the explicit mask, then the per-mode
    // defaults. FilterCards applies them all.
    if ((UnityEngine.Object) this.cardUpgradeData != (UnityEngine.Object) null)
      filters.AddRange((IEnumerable<CardUpgradeMaskData>) this.cardUpgradeData.GetFilters());
    if ((UnityEngine.Object) this.cardUpgradeMaskData != (UnityEngine.Object) null)
      filters.Add(this.cardUpgradeMaskData);
    foreach (DeckScreen.ModeToMask modeToMask in (ReorderableArray<DeckScreen.ModeToMask>) this.defaultFilters)
    {
      if (modeToMask.mode == this.mode)
        filters.AddRange((IEnumerable<CardUpgradeMaskData>) modeToMask.masks);
    }
    // ApplyUpgrade and SpellMergeSelection keep ineligible cards and show them disabled with a
    // reason. Other modes remove them.
    this.FilterCards(candidates, filters, this.mode == DeckScreen.Mode.ApplyUpgrade || this.mode == DeckScreen.Mode.SpellMergeSelection, this.forceExcludeCard);
    // Enhancer relics can limit the choices. The list is shuffled with the reward RNG and cut to
    // min(limit, count). Example: a limit of 3 with 10 candidates shows 3.
    if ((UnityEngine.Object) this.relicData != (UnityEngine.Object) null && this.relicEffectData != null && this.relicData as EnhancerData is EnhancerData enhancerData && enhancerData.LimitCardsShownInUpgradeScreen)
    {
      candidates.Shuffle<CardState>(RngId.Rewards);
      int numCardsToShow = enhancerData.NumCardsToShowInUpgradeScreen;
      int shownCount = Mathf.Min(numCardsToShow, candidates.Count);
      candidates = candidates.Take<CardState>(shownCount).ToList<CardState>();
    }
    // Champion cards are removed in every mode that changes or removes cards.
    if (this.mode == DeckScreen.Mode.Purge || this.mode == DeckScreen.Mode.PurgeToExhaust || (this.mode == DeckScreen.Mode.ApplyUpgrade || this.mode == DeckScreen.Mode.CardDuplication) || this.mode == DeckScreen.Mode.SynthesisSelectionPurge || this.mode == DeckScreen.Mode.SynthesisSelectionUpgrade)
      candidates = candidates.Where<CardState>((Func<CardState, bool>) (x => !x.IsChampionCard())).ToList<CardState>();
    return candidates;
  }

  private List<CardState> GetCardsForSelection()
  {
    List<CardState> cardStateList = (List<CardState>) null;
    // Spell merging always picks from the run deck, whatever target mode was passed in.
    if (this.mode == DeckScreen.Mode.SpellMergeSelection)
      this.targetMode = TargetMode.Self;
    switch (this.targetMode)
    {
      case TargetMode.Hand:
        cardStateList = this.cardManager.GetHand(true);
        break;
      case TargetMode.DrawPile:
        cardStateList = this.cardManager.GetDrawPile(true);
        break;
      case TargetMode.Discard:
        cardStateList = this.cardManager.GetDiscardPile(true);
        break;
      case TargetMode.Exhaust:
        cardStateList = this.cardManager.GetExhaustedPile(true);
        break;
      case TargetMode.Self:
        cardStateList = new List<CardState>((IEnumerable<CardState>) this.saveManager.GetDeckState());
        break;
      case TargetMode.Eaten:
        cardStateList = this.cardManager.GetEatenPile(true);
        break;
      default:
        cardStateList = new List<CardState>((IEnumerable<CardState>) this.saveManager.GetDeckState());
        break;
    }
    // The loop runs backwards so that RemoveAt does not shift entries that are still to be
    // checked.
    for (int index = cardStateList.Count - 1; index >= 0; --index)
    {
      bool filteredOut = false;
      if (this.filterFunc != null)
        filteredOut = this.filterFunc(cardStateList[index]);
      if (this.cardTypeFilter != CardType.Invalid)
        filteredOut = filteredOut || cardStateList[index].GetCardType() != this.cardTypeFilter;
      if (filteredOut)
        cardStateList.RemoveAt(index);
    }
    return cardStateList;
  }

  /// <summary>
  /// Card-chosen delegates receive the asset name and category. Card-state delegates then receive
  /// the state itself.
  /// </summary>
  private void FireCardChosenDelegates(int cardStateIndex, string analyticsCategory)
  {
    foreach (CardChosenDelegate cardChosenDelegate in this.cardChosenDelegates)
      cardChosenDelegate?.Invoke(new GrantResult(this.cardStates[cardStateIndex].GetAssetName(), analyticsCategory));
    foreach (CardStateChosenDelegate stateChosenDelegate in this.cardStateChosenDelegates)
      stateChosenDelegate?.Invoke(this.cardStates[cardStateIndex]);
  }

  /// <summary>
  /// Unselected cards are disabled with AnimationActive and redrawn without a preview, so only the
  /// selected cards stand out during the upgrade effect.
  /// </summary>
  private void HideUnselectedCards()
  {
    for (int index = 0; index < this.cardUIs.Count; ++index)
    {
      if (!this._selectedIndices.Contains(index))
      {
        this.cardStates[index].CurrentDisabledReason = CardState.UpgradeDisabledReason.AnimationActive;
        this.cardUIs[index].ApplyStateToUI(this.cardStates[index], this.cardStatistics, this.cardManager?.GetMonsterManager(), this.cardManager?.GetHeroManager(), this.relicManager, this.saveManager, this.saveManager.GetMastery(this.cardStates[index]), true, (CardUpgradeState) null, (CardArtPool) null);
      }
    }
  }

  /// <summary>
  /// Does nothing unless the screen is in the given mode and something is selected. One use is
  /// spent per selected card before its action runs. Example: with 2 selected and remainingUses 3,
  /// it ends at 1.
  /// </summary>
  private void ForEachSelectedCard(DeckScreen.Mode deckMode, DeckScreen.CardActionCallback action)
  {
    if (this.mode != deckMode || this._selectedIndices.Count <= 0)
      return;
    for (int selectedIndex = 0; selectedIndex < this._selectedIndices.Count; ++selectedIndex)
    {
      --this.remainingUses;
      int index = this._selectedIndices[selectedIndex];
      if (action != null)
        action(index);
    }
  }

  private void DoCardRemoval()
  {
    // Only the first selected index is purged per confirm. Multi-use purges repeat through
    // SelectNextCard and a later confirm.
    if (this._selectedIndices.Count <= 0)
      return;
    int index = this._selectedIndices[0];
    Log.Verbose(LogGroups.Gameplay, "Purging card " + this.cardStates[index].GetAssetName());
    float purgeAnimationDelay = 0.0f;
    // The purge animation, and its 1.2 second wait, only happen when the index has a card UI.
    // Otherwise the callback runs with no delay.
    if (this.cardUIs.HasIndex<CardUI>(index))
    {
      CardAnimator.DoCardMovementAnimation.Dispatch(CardAnimator.CardAnimationParameters.FromExistingCardUI(this.cardUIs[index], (HandUI) null, false, HandUI.DiscardEffect.Purged, 0.0f, Vector3.zero, (Action) null));
      purgeAnimationDelay = 1.2f;
    }
    --this.remainingUses;
    this.RefreshUsesRemainingInstructions();
    this.ClearSelectedIndices();
    // Input stays blocked until the delayed callback clears this flag.
    this.waitingForAnimation = true;
    // The final true makes DOTween ignore time scale for this delay.
    this.cardAnimationDelayTween = DG.Tweening.DOVirtual.DelayedCall(purgeAnimationDelay, () =>
    {
      // Only Purge removes the card from the deck and records analytics. SynthesisSelectionPurge
      // leaves removal to its delegates.
      if (this.mode == DeckScreen.Mode.Purge)
      {
        this.saveManager.RemoveCardFromDeck(this.cardStates[index]);
        this.AnalyticsTrackPurge(this.cardStates[index]);
      }
      this.FireCardChosenDelegates(index, this.mode.ToString());
      this.waitingForAnimation = false;
      // The screen closes once uses run out. Otherwise, under navigation, selection moves to a
      // neighbouring card.
      if (this.remainingUses <= 0)
      {
        this.Close();
      }
      else
      {
        if (!this.inputManager.currentInputModeUsesNavigation)
          return;
        this.SelectNextCard(index);
      }
    }, true);
  }

  private void SelectNextCard(int index)
  {
    // Prefers the next card and falls back to the previous one. A lone card selects nothing.
    if (this.cardUIs.HasIndex<CardUI>(index + 1))
      this.inputManager.SelectGameUIComponent((IGameUIComponent) this.cardUIs[index + 1].SelectableUI, true, false);
    else if (this.cardUIs.HasIndex<CardUI>(index - 1))
      this.inputManager.SelectGameUIComponent((IGameUIComponent) this.cardUIs[index - 1].SelectableUI, true, false);
  }

  private IEnumerator DoCardUpgrade()
  {
    // The confirm root is hidden first, so a repeat confirm during the effect wait finds it
    // inactive and does nothing.
    if (this.selectionConfirmRoot.gameObject.activeSelf)
    {
      this.selectionConfirmRoot.gameObject.SetActive(false);
      this.HideUnselectedCards();
      this.ForEachSelectedCard(DeckScreen.Mode.ApplyUpgrade, index =>
      {
        CardState cardState = this.cardStates[index];
        CardUI cardUi = this.cardUIs[index];
        // Without upgrade data the card is still reported to delegates but is not changed.
        if (this.cardUpgradeData != null)
        {
          Log.Verbose(LogGroups.Gameplay, "Upgrading card " + cardState.GetAssetName());
          cardUi.ResetFocus();
          cardUi.ShowEnhanceFX();
          CardUpgradeState cardUpgradeState = new CardUpgradeState();
          cardUpgradeState.Setup(this.cardUpgradeData);
          cardState.Upgrade(cardUpgradeState, this.saveManager, true);
          this.AnalyticsTrackCardUpgrade(cardState, this.cardUpgradeData);
        }
        this.FireCardChosenDelegates(index, "CardUpgrade");
      });
      yield return (object) CoreUtil.WaitForSecondsOrBreak(this.saveManager.GetBalanceData().GetAnimationTimingData().deckScreenUpgradeVFXDuration);
      this.Close();
    }
  }

  private void DoCardDuplication()
  {
    this.ForEachSelectedCard(DeckScreen.Mode.CardDuplication, index =>
    {
      CardState originalCard = this.cardStates[index];
      // The cost is read before any copies are added.
      int crystalsDupeCost = originalCard.GetCrystalsDupeCost(this.saveManager.GetBalanceData());
      if (this.numberOfCopies > 0)
      {
        Log.Verbose(LogGroups.Gameplay, string.Format("Duplicating card {0} {1} times", (object) originalCard.GetAssetName(), (object) this.numberOfCopies));
        CardData data = this.allGameData.FindCardData(originalCard.GetCardDataID());
        for (int i = 0; i < this.numberOfCopies; ++i)
        {
          // Each copy is added with the original's card state modifiers. The relic's upgrade, if
          // any, is then applied to each copy on its own.
          CardState cardState = this.saveManager.AddCardToDeck(data, originalCard.GetCardStateModifiers(), true, false, false, false, false);
          cardState.UpdateDamageText();
          if ((UnityEngine.Object) this.cardUpgradeData != (UnityEngine.Object) null)
          {
            CardUpgradeState cardUpgradeState = new CardUpgradeState();
            cardUpgradeState.Setup(this.cardUpgradeData);
            cardState.Upgrade(cardUpgradeState, this.saveManager, true);
          }
          cardState.UpdateCardBodyText();
          this.saveManager.ShowCardAddedAnimation(cardState);
        }
        // Outside Event rewards, with a positive cost and Hellforged enabled, AddCrystals receives
        // cost × copies. Example: cost 2 and 3 copies passes 6. The signal then carries the new
        // crystal total.
        if (this.rewardSource != GrantableRewardData.Source.Event && crystalsDupeCost > 0 && this.saveManager.IsDlcEnabledForCurrentRun(DLC.Hellforged))
        {
          HellforgedSaveData dlcSaveData = this.saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged);
          dlcSaveData.AddCrystals(crystalsDupeCost * this.numberOfCopies);
          this.saveManager.pactCrystalsChangedSignal?.Dispatch(dlcSaveData.GetCrystals());
        }
        this.AnalyticsTrackCardDuplication(originalCard);
      }
      // The original is removed whenever the relic asks for it, even when numberOfCopies is zero.
      if (this.removeOriginal)
        this.saveManager.RemoveCardFromDeck(originalCard);
      this.FireCardChosenDelegates(index, "CardDuplication");
    });
    this.Close();
  }

  private void DoPurgeToExhaust()
  {
    this.ForEachSelectedCard(DeckScreen.Mode.PurgeToExhaust, index =>
    {
      CardState cardState = this.cardStates[index];
      // Swaps the card's self-purge trait for the exhaust trait, then refreshes its body text to
      // match.
      cardState.ConvertTraits(typeof (CardTraitSelfPurge), typeof (CardTraitExhaustState));
      cardState.UpdateCardBodyText();
      this.FireCardChosenDelegates(index, "CardPurgeToExhaust");
    });
    this.Close();
  }

  private void DoCardSelection(DeckScreen.Mode mode)
  {
    this.ForEachSelectedCard(mode, index => this.FireCardChosenDelegates(index, "CardSelected"));
    this.Close();
  }

  /// <summary>
  /// View-only modes never highlight. Purge modes and duplication have their own edge styles, and
  /// every other select mode uses the plain selected style.
  /// </summary>
  private CardUI.EdgeHighlight GetHighlightStyle()
  {
    if (!this.ModeAllowsSelect())
      return CardUI.EdgeHighlight.Off;
    switch (this.mode)
    {
      case DeckScreen.Mode.Purge:
      case DeckScreen.Mode.SynthesisSelectionPurge:
        return CardUI.EdgeHighlight.Purge;
      case DeckScreen.Mode.CardDuplication:
        return CardUI.EdgeHighlight.Duplicate;
      default:
        return CardUI.EdgeHighlight.Selected;
    }
  }

  /// <summary>
  /// Redraws everything that depends on the selection: edge highlights, tooltips, the duplication
  /// cost label, the hover loop sound, the confirm button, the synthesis upgrade and instructions,
  /// and the upgrade or merge previews.
  /// </summary>
  private void UpdateSelected()
  {
    if (this.cardUIs != null)
    {
      CardUI.EdgeHighlight edgeHighlight = this.GetHighlightStyle();
      for (int index = 0; index < this.cardUIs.Count; ++index)
      {
        CardUI.EdgeHighlight highlight = this.IsCardSelected(index) ? edgeHighlight : CardUI.EdgeHighlight.Off;
        this.cardUIs[index].SetEdgeFxActive(highlight, false);
        if (!this.IsCardSelected(index))
        {
          this.cardUIs[index].SetTooltipActive(false);
        }
        else if (this.mode == DeckScreen.Mode.CardDuplication)
        {
          int crystalsDupeCost = this.cardStates[index].GetCrystalsDupeCost(this.saveManager.GetBalanceData());
          // The crystal cost shows on the button only when it applies, matching the charge rule in
          // DoCardDuplication.
          if (this.rewardSource != GrantableRewardData.Source.Event && crystalsDupeCost > 0)
            this.selectionConfirmButtonLabel.SetText(string.Format(this.duplicateActionWithCrystalsCostKey.Localize(), (object) crystalsDupeCost));
          else
            this.selectionConfirmButtonLabel.SetLocKey(this.duplicateActionKey);
        }
      }
      if (!this.IsAnyCardSelected())
      {
        this.soundManager.StopSfx(this.cardHighlightLoop);
        this.cardHighlightLoop.Handle = AudioHandle.INVALID_HANDLE;
      }
      else if (this.cardHighlightLoop.Handle == AudioHandle.INVALID_HANDLE)
      {
        this.cardHighlightLoop = this.soundManager.PlaySfx("UI_CardHoverLoop");
      }
      this.selectionConfirmRoot.gameObject.SetActive(this.IsAnyCardSelected());
      // The confirm button follows the focused card, which AddSelectedIndex makes valid before
      // adding any selection.
      if (this.IsAnyCardSelected())
        this.selectionConfirmRoot.position = this.cardUIs[this._focusedCardIndex].transform.position;
      if (this.mode == DeckScreen.Mode.SynthesisSelectionPurge)
      {
        if (this.IsAnyCardSelected())
        {
          // The synthesis upgrade comes from the focused card's spawned character. A missing card
          // or character is logged and leaves the previous upgrade data in place.
          if (!this.cardStates.HasIndex<CardState>(this._focusedCardIndex) || (UnityEngine.Object) this.cardStates[this._focusedCardIndex]?.GetSpawnCharacterData() == (UnityEngine.Object) null)
            Log.Error(LogGroups.Gameplay, string.Format("Can't get unit synthesis upgrade for card {0} at index {1}.", (object) this.cardStates.GetValueOrDefault<CardState>(this._focusedCardIndex), (object) this._focusedCardIndex));
          else
            this.SetCardUpgradeData(this.unitSynthesisMapping.GetUpgradeData(this.cardStates[this._focusedCardIndex].GetSpawnCharacterData()));
        }
        else
          this.SetCardUpgradeData((CardUpgradeData) null);
        this.RefreshSynthesisPurgeInstructions();
      }
    }
    // Upgrade modes, and CardEffectSelection when it carries upgrade data, redraw with previews
    // after each change in selection.
    if (this.mode == DeckScreen.Mode.ApplyUpgrade || this.mode == DeckScreen.Mode.SynthesisSelectionUpgrade || this.mode == DeckScreen.Mode.CardEffectSelection && (UnityEngine.Object) this.cardUpgradeData != (UnityEngine.Object) null)
      this.DisplayCardStatesWithUpgrade();
    if (this.mode != DeckScreen.Mode.SpellMergeSelection)
      return;
    // Spell merge rebinds the cards after each change in selection.
    this.ApplyStateToCachedCards(this.cardStates, this.cardStatistics, this.cardManager?.GetMonsterManager(), this.cardManager?.GetHeroManager());
  }

  private void SetUpCancelButton(bool showCancel, DeckScreen.Mode mode, int goldForSkip)
  {
    // Only showCancel affects the button. The mode and gold arguments are not read.
    this.cancelButton.gameObject.SetActive(showCancel);
  }

  private bool IsAnyCardSelected()
  {
    return this._selectedIndices.Count > 0;
  }

  private bool IsCardSelected(int index)
  {
    return this._selectedIndices.Contains(index);
  }

  private void DisplayCardStatesWithUpgrade()
  {
    if (!this.IsAnyCardSelected())
    {
      // With no selection, the plain states are rebound, which clears any earlier preview.
      this.ApplyStateToCachedCards(this.cardStates, this.cardStatistics, this.cardManager?.GetMonsterManager(), this.cardManager?.GetHeroManager());
    }
    else
    {
      this.upgradeCardStates.Clear();
      for (int index = 0; index < this.cardStates.Count; ++index)
      {
        CardState cardState = this.cardStates[index];
        if (this.IsCardSelected(index))
        {
          CardData cardData = this.allGameData.FindCardData(cardState.GetCardDataID());
          CardUI.StateParams stateParams = new CardUI.StateParams()
          {
            uiState = this.cardUIState,
            cardStats = this.cardStatistics,
            monsterManager = this.cardManager?.GetMonsterManager(),
            heroManager = this.cardManager?.GetHeroManager(),
            relicManager = this.relicManager
          };
          // The preview is built from the card's data, the current state and cardUpgradeState. The
          // confirmed upgrade is applied later to cardStates, not to this preview.
          CardState upgradedCardState = CardManager.GetUpgradedCardState(cardData, cardState, this.cardUpgradeState, stateParams, this.relicManager, this.saveManager, this.allGameData);
          this.upgradeCardStates.Add(upgradedCardState);
        }
        else
          this.upgradeCardStates.Add(cardState);
      }
      this.ApplyStateToCachedCards(this.upgradeCardStates, this.cardStatistics, this.cardManager?.GetMonsterManager(), this.cardManager?.GetHeroManager(), this.cardUpgradeState);
    }
  }

  /// <summary>
  /// Runs three passes, each backwards so removals do not skip entries. The first handles forced
  /// exclusion and the type filter, the second the upgrade-slot limit, and the third the mask
  /// filters.
  /// </summary>
  private void FilterCards(List<CardState> sourceCards, List<CardUpgradeMaskData> filters = null, bool leaveFilteredCards = false, CardState forceExcludeCard = null)
  {
    for (int index = sourceCards.Count - 1; index >= 0; --index)
    {
      if (forceExcludeCard == sourceCards[index])
      {
        sourceCards.RemoveAt(index);
        this.cardAnimationDelayTween?.Kill();
      }
      else if (this.cardTypeFilter != CardType.Invalid && sourceCards[index].GetCardType() != this.cardTypeFilter)
        sourceCards.RemoveAt(index);
      else
        sourceCards[index].CurrentDisabledReason = CardState.UpgradeDisabledReason.NONE;
    }
    if (this.mode == DeckScreen.Mode.ApplyUpgrade && this.rewardSource != GrantableRewardData.Source.Event)
    {
      for (int index = sourceCards.Count - 1; index >= 0; --index)
      {
        CardState cardState = sourceCards[index];
        // A card is full when its visible upgrades reach the slot count for its type, including
        // relic changes. Example: 2 slots and 2 visible upgrades marks it NoSlots, or removes it.
        if (cardState.GetVisibleUpgradeCount() >= this.allGameData.GetBalanceData().GetUpgradeSlots(cardState.GetCardType(), this.relicManager?.GetRelicEffects<IModifyCardUpgradeSlotCountRelicEffect>()))
        {
          if (leaveFilteredCards)
            cardState.CurrentDisabledReason = CardState.UpgradeDisabledReason.NoSlots;
          else
            sourceCards.RemoveAt(index);
        }
      }
    }
    if (filters == null)
      return;
    for (int index = sourceCards.Count - 1; index >= 0; --index)
    {
      // The first filter a card fails decides its outcome, and the remaining filters are skipped
      // for it.
      foreach (CardUpgradeMaskData filter in filters)
      {
        CardState cardState = sourceCards[index];
        if (!filter.FilterCard<CardState>(cardState, this.relicManager))
        {
          // Champions are removed even when ineligible cards are kept. A card already disabled,
          // for example with NoSlots, keeps its earlier reason.
          if (leaveFilteredCards && !cardState.IsChampionCard())
          {
            if (cardState.IsCurrentlyDisabled())
              break;
            // The filter's own reason is used when it has one, and NotEligible otherwise.
            if (filter.GetUpgradeDisabledReason() != CardState.UpgradeDisabledReason.NONE)
            {
              cardState.CurrentDisabledReason = filter.GetUpgradeDisabledReason();
              break;
            }
            cardState.CurrentDisabledReason = CardState.UpgradeDisabledReason.NotEligible;
            break;
          }
          sourceCards.RemoveAt(index);
          break;
        }
      }
    }
  }

  private void FilterCardStatesByRelicEffect(List<CardState> cardStatesToFilter, List<CardUpgradeMaskData> filters)
  {
    // Each relic parameter filters only when set: Invalid type, a None subtype and no int range
    // mean no filtering.
    if (this.relicEffectData.GetParamCardType() != CardType.Invalid)
      cardStatesToFilter.RemoveAll((Predicate<CardState>) (c => c.GetCardType() != this.relicEffectData.GetParamCardType()));
    if (!this.relicEffectData.GetParamCharacterSubtype().IsNone)
    {
      for (int index = cardStatesToFilter.Count - 1; index >= 0; --index)
      {
        List<CardEffectState> effectStates = cardStatesToFilter[index].GetEffectStates();
        for (int effectIndex = 0; effectIndex < effectStates.Count; ++effectIndex)
        {
          CardEffectState cardEffectState = effectStates[effectIndex];
          // A card is dropped if any spawn-monster effect spawns a character without the required
          // subtype. Cards with no spawn effects stay.
          if (cardEffectState.GetCardEffect() is CardEffectSpawnMonster && !cardEffectState.GetParamCharacterData().GetSubtypes().Contains(this.relicEffectData.GetParamCharacterSubtype()))
          {
            cardStatesToFilter.RemoveAt(index);
            break;
          }
        }
      }
    }
    if (!this.relicEffectData.GetUseIntRange())
      return;
    // The cost range is inclusive and ignores modifiers. Example: min 1 and max 2 removes cards
    // that cost 0 or 3.
    cardStatesToFilter.RemoveAll((Predicate<CardState>) (c => c.GetCostWithoutAnyModifications() < this.relicEffectData.GetParamMinInt() || c.GetCostWithoutAnyModifications() > this.relicEffectData.GetParamMaxInt()));
  }

  private void ScrollToCard(int index)
  {
    // A grid with only one row never scrolls.
    if ((double) Mathf.Ceil((float) this.cardUIs.Count / (float) this.columnCount) - 1.0 <= 0.0)
      return;
    // Integer division gives the row. Example: with 4 columns, index 9 is row 2.
    float targetRow = Mathf.Floor((float) (index / this.columnCount));
    // Without instructions, row 0 is shifted to 0.25, the same starting offset Initialize uses.
    if ((double) targetRow == 0.0 && !this.ModeHasInstructions())
      targetRow = 0.25f;
    this.ScrollToRow(targetRow, 0.25f);
  }

  private void ScrollToRow(float targetRow, float duration)
  {
    // The number of rows the view can scroll through. Example: 10 cards in 4 columns is 3 rows, so
    // 2 are scrollable.
    float scrollableRows = Mathf.Ceil((float) this.cardUIs.Count / (float) this.columnCount) - 1f;
    if ((double) scrollableRows <= 0.0)
      return;
    // The fraction is inverted because a vertical normalized position of 1 is the top. Example:
    // row 1 of 2 scrollable gives t 0.5 and a position of 0.5.
    float t = Mathf.Clamp01(targetRow / scrollableRows);
    // A zero duration jumps straight there. Any other duration tweens, and OnDestroy kills that
    // tween.
    if (Mathf.Approximately(duration, 0.0f))
      this.scrollRect.verticalNormalizedPosition = 1f - t;
    else
      this.scrollRect.DOVerticalNormalizedPos(1f - t, duration);
  }

  private bool ModeRequiresRelicData()
  {
    // SetupRelicDataModes only reads relic effects for ApplyUpgrade and CardDuplication.
    // PurgeToExhaust gets just the null-relic warning.
    return this.mode == DeckScreen.Mode.ApplyUpgrade || this.mode == DeckScreen.Mode.CardDuplication || this.mode == DeckScreen.Mode.PurgeToExhaust;
  }

  /// <summary>
  /// These eight modes let the player pick cards. Every other mode is view-only.
  /// </summary>
  private bool ModeAllowsSelect()
  {
    return this.mode == DeckScreen.Mode.Purge || this.mode == DeckScreen.Mode.ApplyUpgrade || (this.mode == DeckScreen.Mode.CardDuplication || this.mode == DeckScreen.Mode.PurgeToExhaust) || (this.mode == DeckScreen.Mode.CardEffectSelection || this.mode == DeckScreen.Mode.SpellMergeSelection || this.mode == DeckScreen.Mode.SynthesisSelectionPurge) || this.mode == DeckScreen.Mode.SynthesisSelectionUpgrade;
  }

  /// <summary>
  /// Decides in CanInitialize whether the card manager or the save and relic managers must be
  /// present.
  /// </summary>
  private bool ModeIsCombatCardPile()
  {
    return this.mode == DeckScreen.Mode.DrawPile || this.mode == DeckScreen.Mode.DiscardPile || (this.mode == DeckScreen.Mode.ExhaustedPile || this.mode == DeckScreen.Mode.CardEffectSelection) || this.mode == DeckScreen.Mode.EatenPile;
  }

  /// <summary>
  /// Every selectable mode plus the start-of-run showcase shows the instructions panel.
  /// </summary>
  private bool ModeHasInstructions()
  {
    return this.ModeAllowsSelect() || this.mode == DeckScreen.Mode.StartOfRunRandomShowcase;
  }

  private bool ModeAllowsSynthesisTooltipButton()
  {
    return this.mode == DeckScreen.Mode.Deck || this.mode == DeckScreen.Mode.Purge || (this.mode == DeckScreen.Mode.CardDuplication || this.mode == DeckScreen.Mode.SynthesisSelectionPurge);
  }

  /// <summary>
  /// Under navigation input in select modes, focus and selection move together.
  /// </summary>
  private bool ShouldSelectOnFocus()
  {
    return this.ModeAllowsSelect() && this.inputManager.currentInputModeUsesNavigation;
  }

  /// <summary>
  /// Only the synthesis modes have a fallback icon. Others show none when no source supplies a
  /// sprite.
  /// </summary>
  private Sprite GetDefaultIconForMode()
  {
    return this.mode == DeckScreen.Mode.SynthesisSelectionPurge || this.mode == DeckScreen.Mode.SynthesisSelectionUpgrade ? this.synthesisIcon : (Sprite) null;
  }

  private CardTooltipContainer.LoreTooltipSetting GetLoreTooltipSetting()
  {
    // Upgrade screens never show lore tooltips. Other modes follow the player's preference.
    return this.mode == DeckScreen.Mode.ApplyUpgrade ? CardTooltipContainer.LoreTooltipSetting.Never : CardTooltipContainer.LoreTooltipSetting.Preferences;
  }

  private void SetupRelicDataModes()
  {
    if ((UnityEngine.Object) this.relicData == (UnityEngine.Object) null)
    {
      // Without a relic nothing is set up, so the mode runs with whatever Initialize already set.
      Log.Warning(LogGroups.Gameplay, string.Format("DeckScreen SetMode called with mode {0} but relicData is null!", (object) this.mode));
    }
    else
    {
      if (this.mode == DeckScreen.Mode.ApplyUpgrade)
      {
        // ApplyUpgrade takes its upgrade from the relic's first card-upgrade effect.
        this.relicEffectData = this.relicData.GetFirstRelicEffectData<RelicEffectCardUpgrade>();
        if (this.relicEffectData != null)
        {
          this.SetCardUpgradeData(this.relicEffectData.GetParamCardUpgradeData());
        }
        else
        {
          Log.Warning(LogGroups.Gameplay, string.Format("DeckScreen SetMode called with mode {0} but no 'RelicEffectCardUpgrade' was found!", (object) this.mode));
          return;
        }
      }
      if (this.mode != DeckScreen.Mode.CardDuplication)
        return;
      // Duplication takes its copy count, the remove-original flag, the card filter and an
      // optional upgrade from the relic's first duplicator effect.
      this.relicEffectData = this.relicData.GetFirstRelicEffectData<RelicEffectCardDuplicator>();
      if (this.relicEffectData != null)
      {
        this.numberOfCopies = this.relicEffectData.GetParamInt();
        this.removeOriginal = this.relicEffectData.GetParamBool();
        this.cardUpgradeMaskData = this.relicEffectData.GetParamCardFilter();
        this.SetCardUpgradeData(this.relicEffectData.GetParamCardUpgradeData());
      }
      else
        Log.Warning(LogGroups.Gameplay, string.Format("DeckScreen SetMode called with mode {0} but no 'RelicEffectCardDuplicator' was found!", (object) this.mode));
    }
  }

  /// <summary>
  /// Each call builds a new upgrade state, so previews never reuse a state from earlier data. Null
  /// clears both values.
  /// </summary>
  private void SetCardUpgradeData(CardUpgradeData setCardUpgradeData)
  {
    this.cardUpgradeData = setCardUpgradeData;
    if ((UnityEngine.Object) this.cardUpgradeData != (UnityEngine.Object) null)
    {
      this.cardUpgradeState = new CardUpgradeState();
      this.cardUpgradeState.Setup(this.cardUpgradeData);
    }
    else
      this.cardUpgradeState = (CardUpgradeState) null;
  }

  public override void OnInputModeChanged(InputDeviceType newDeviceID, InputDeviceType previousDeviceID)
  {
    base.OnInputModeChanged(newDeviceID, previousDeviceID);
    // The confirm button is enabled only for navigation devices. Pointer users confirm another
    // way.
    this.confirmButton.OrNull<GameUISelectableButton>()?.SetState(CoreInput.DeviceUsesNavigation(newDeviceID) ? GameUISelectableButton.State.Enabled : GameUISelectableButton.State.Disabled, false);
  }

  /// <summary>
  /// Records the purged card's asset name under the "PurgeCard" event.
  /// </summary>
  private void AnalyticsTrackPurge(CardState cardState)
  {
    AnalyticsProps commonAnalyticsProps = this.saveManager.CreateCommonAnalyticsProps();
    commonAnalyticsProps["CardPurged"] = (AnalyticsValue) new AnalyticsValueString(cardState.GetAssetName());
    Analytics.Track("PurgeCard", commonAnalyticsProps);
  }

  /// <summary>
  /// Records both the card and the upgrade's asset key.
  /// </summary>
  private void AnalyticsTrackCardUpgrade(CardState cardState, CardUpgradeData cardUpgradeData)
  {
    AnalyticsProps commonAnalyticsProps = this.saveManager.CreateCommonAnalyticsProps();
    commonAnalyticsProps["CardUpgraded"] = (AnalyticsValue) new AnalyticsValueString(cardState.GetAssetName());
    commonAnalyticsProps["Upgrade"] = (AnalyticsValue) new AnalyticsValueString(cardUpgradeData.GetAssetKey());
    Analytics.Track("CardUpgrade", commonAnalyticsProps);
  }

  private void AnalyticsTrackCardDuplication(CardState cardState)
  {
    AnalyticsProps commonAnalyticsProps = this.saveManager.CreateCommonAnalyticsProps();
    commonAnalyticsProps["CardDuplicated"] = (AnalyticsValue) new AnalyticsValueString(cardState.GetAssetName());
    Analytics.Track("CardDuplication", commonAnalyticsProps);
  }

  /// <summary>
  /// One defaultFilters entry: the masks added for a single mode.
  /// </summary>
  [Serializable]
  private struct ModeToMask
  {
    public DeckScreen.Mode mode;
    public List<CardUpgradeMaskData> masks;
  }

  /// <summary>
  /// Serialized defaultFilters entries store this enum as an integer, so inserting or reordering
  /// members changes which mode those entries point to.
  /// </summary>
  public enum Mode
  {
    None,
    Deck,
    Purge,
    DrawPile,
    DiscardPile,
    ExhaustedPile,
    ApplyUpgrade,
    CardDuplication,
    PurgeToExhaust,
    CardEffectSelection,
    StartOfRunRandomShowcase,
    EatenPile,
    SpellMergeSelection,
    SynthesisSelectionPurge,
    SynthesisSelectionUpgrade,
  }

  /// <summary>
  /// Receives the chosen card's asset name with an analytics category such as "CardUpgrade".
  /// </summary>
  public delegate void CardChosenDelegate(GrantResult grantResult);

  /// <summary>
  /// Receives the chosen card state, or null when the screen is cancelled with showCancel off.
  /// </summary>
  public delegate void CardStateChosenDelegate(CardState chosenCardState);

  /// <summary>
  /// Called with an index into cardStates and cardUIs for each selected card.
  /// </summary>
  private delegate void CardActionCallback(int index);

  /// <summary>
  /// Returning true excludes the card from selection.
  /// </summary>
  public delegate bool FilterCardStateDelegate(CardState cardState);

  [Serializable]
  private class ModeToMaskList : ReorderableArray<DeckScreen.ModeToMask>
  {
  }

  /// <summary>
  /// The defaults describe a single-pick, single-use screen with a cancel button, no type filter
  /// and the draw pile as the selection target.
  /// </summary>
  public class Params
  {
    public DeckScreen.Mode mode;
    public RelicData relicData;
    public RewardState sourceRewardState;
    /// <summary>
    /// Only read in the CardEffectSelection path, and ignored by SpellMergeSelection, which always
    /// uses the deck.
    /// </summary>
    public TargetMode targetMode = TargetMode.DrawPile;
    public CardType cardTypeFilter = CardType.Invalid;
    public CardUpgradeMaskData cardUpgradeMaskData;
    public CardState forceExcludeCard;
    public DeckScreen.FilterCardStateDelegate filterFunc;
    public CardUpgradeData cardUpgradeData;
    public bool showCancel = true;
    public int numCardsSelectable = 1;
    public int totalUses = 1;
    /// <summary>
    /// totalUses controls whether the uses suffix appears at all. remainingUses is the starting
    /// count that confirms spend.
    /// </summary>
    public int remainingUses = 1;
    /// <summary>
    /// When set, these cards are shown as given, with no filtering.
    /// </summary>
    public List<CardData> cardDatas;
    public GrantableRewardData.Source rewardSource;
    public int confirmCost;
    /// <summary>
    /// Refunded on cancel except for Merchant rewards.
    /// </summary>
    public int goldForSkip;
    public bool prepaid;
    public string titleKey;
    public string instructionsKey;
    public string overrideActionKey;
    /// <summary>
    /// When not empty, replaces the instructions body from any source.
    /// </summary>
    public string overrideInstructionContent;
  }
}
