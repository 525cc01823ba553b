/*
 * Lays out and animates the player's hand of cards during combat, and turns hand-related input
 * into calls on the card selection behaviour. Drawn cards come from a pooled set of CardUI objects
 * and are inserted at the front of cardUIs, which mirrors the hand order kept by the card manager;
 * removals either despawn at once or hand the card to CardAnimator, which despawns it when its
 * animation ends. Focusing a card hides the real hand card and shows the separate focusedCardUI in
 * its place, and RepositionCards spreads the neighbours around that gap using hiddenCardIndex and
 * the hand-selection state. Managers arrive through DepInjector in NewProviderAvailable, so the
 * pools and signal listeners exist only once their providers have been mapped. ApplyScreenInput
 * filters input by combat and selection state before dispatching through a table of handlers keyed
 * by control.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;
using TMPro;
using LansaLix.Audio;
using LansaLix.Logging;

public class HandUI : MonoBehaviour, IProvider, IClient, IRoomSelectionNotifications
{
    /// <summary>
    /// Built on first use by ScreenInputCallbacks; stays null until then.
    /// </summary>
    private Dictionary<InputManager.Controls, HandleScreenInput> _screenInputCallbacks;
    /// <summary>
    /// Maps each control to its handler; Deselect, Escape, Cancel and Close all share
    /// InputDeselect, and Card01 to Card10 pass the zero-based hand indices 0 to 9 to InputNumber.
    /// </summary>
    private Dictionary<InputManager.Controls, HandleScreenInput> ScreenInputCallbacks
    {
        get
        {
            if (_screenInputCallbacks == null)
            {
                _screenInputCallbacks = new Dictionary<InputManager.Controls, HandleScreenInput>();
                _screenInputCallbacks[InputManager.Controls.Left] = InputLeft;
                _screenInputCallbacks[InputManager.Controls.Right] = InputRight;
                _screenInputCallbacks[InputManager.Controls.Submit] = InputSubmit;
                _screenInputCallbacks[InputManager.Controls.Deselect] = InputDeselect;
                _screenInputCallbacks[InputManager.Controls.Escape] = InputDeselect;
                _screenInputCallbacks[InputManager.Controls.Cancel] = InputDeselect;
                _screenInputCallbacks[InputManager.Controls.Close] = InputDeselect;
                _screenInputCallbacks[InputManager.Controls.Down] = InputDown;

                _screenInputCallbacks[InputManager.Controls.PointerExit] = InputPointerExit;
                _screenInputCallbacks[InputManager.Controls.PointerEnter] = InputPointerEnter;
                _screenInputCallbacks[InputManager.Controls.DragBegin] = InputDragBegin;
                _screenInputCallbacks[InputManager.Controls.DragEnd] = InputDragEnd;
                _screenInputCallbacks[InputManager.Controls.DragDroppedOn] = InputDragDroppedOn;
                _screenInputCallbacks[InputManager.Controls.Clicked] = InputClicked;

                _screenInputCallbacks[InputManager.Controls.Card01] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 0);
                _screenInputCallbacks[InputManager.Controls.Card02] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 1);
                _screenInputCallbacks[InputManager.Controls.Card03] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 2);
                _screenInputCallbacks[InputManager.Controls.Card04] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 3);
                _screenInputCallbacks[InputManager.Controls.Card05] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 4);
                _screenInputCallbacks[InputManager.Controls.Card06] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 5);
                _screenInputCallbacks[InputManager.Controls.Card07] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 6);
                _screenInputCallbacks[InputManager.Controls.Card08] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 7);
                _screenInputCallbacks[InputManager.Controls.Card09] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 8);
                _screenInputCallbacks[InputManager.Controls.Card10] = (mapping, triggeredUI) => InputNumber(mapping, triggeredUI, 9);
            }

            return _screenInputCallbacks;
        }
    }
    /// <summary>
    /// Returns true when the input was consumed, which ApplyScreenInput passes back to its caller.
    /// </summary>
    private delegate bool HandleScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI);

    /// <summary>
    /// None makes RemoveCard despawn the card at once with no movement animation; every other value
    /// is handed to CardAnimator along with the card.
    /// </summary>
    public enum DiscardEffect
    {
        None = 0,
        Default,
        Exhausted,
        Purged,
        PlayedMonster
    }

    /// <summary>
    /// Chooses the pile a drawn card flies from in GetDrawLocation.
    /// </summary>
    public enum DrawSource
    {
        Deck = 0,
        Discard,
        Consume,
        Eaten
    }

    /// <summary>
    /// Start sets Battle, ShowHandSelection switches to CardSelection until its completion callback
    /// restores Battle, and ClearCards sets Hidden.
    /// </summary>
    public enum HandState
    {
        Battle = 0,
        CardSelection,
        Hidden
    }

    public enum HandVFX
    {
        Freeze = 0
    }

    public float CardUIScale => cardUIScale;
    /// <summary>
    /// World position of the barrier transform, not its local position.
    /// </summary>
    public Vector3 OutOfHandBarrier => outOfHandBarrier.position;
    public HandState CurrentState => currentHandState;

    [SerializeField]
    public GameObject cardPrefab;
    [SerializeField]
    private Transform cardsRoot;
    [SerializeField]
    private Transform cardArtPoolRoot;
    [SerializeField]
    private HandSelectionUI handSelectionUI;
    [SerializeField]
    private AllGameData _allGameData;

    [Header("Selected Card")]
    [SerializeField]
    private CardUI focusedCardUI;
    [SerializeField]
    private float focusedCardTweenDistance = 20f;
    [Tooltip("The amount of time it takes for the selected card to move the distance above.")]
    [SerializeField]
    private float focusedCardTweenDuration = 0.25f;
    [SerializeField]
    private float focusedCardHorizontalTweenDuration = 0.2f;
    [Tooltip("The delay in showing of tooltips after the selected card has reached its destination, i.e. additional time over the duration mentioned above.")]
    [SerializeField]
    private float focusedCardTooltipsAdditionalDelay = 0.1f;
    [Space]
    [SerializeField]
    private float shiftFocusedCardDownAmount = 100f;
    [SerializeField]
    private float shiftFocusedCardDownDuration = 0.15f;

    [Header("Card Arrangement")]
    [SerializeField]
    private HandUITransformData handUITransformData;
    [Tooltip("The cards in hand must fit within this rect.")]
    [SerializeField]
    private RectTransform cardAreaLimiter;
    [Tooltip("The initial Y-position offset for cards in hand.")]
    [SerializeField]
    private float yPositionOffset = 50f;
    [Tooltip("The amount of time cards in hand take to reposition(and rotate) to their new desitnations.")]
    [SerializeField]
    private float handRepositionDuration = 0.25f;
    [Tooltip("The scale at which to show cards in the hand.")]
    [SerializeField]
    private float cardUIScale = 1f;
    [SerializeField]
    private Transform outOfHandBarrier;
    [SerializeField]
    private HandNavigationGroup navGroup;

    [Header("Card FX")]
    [SerializeField]
    private Transform cardFXContainer;
    [SerializeField]
    private GameObject cardSelectedFX;
    [SerializeField]
    private GameObject cardWithExhaustSelectedFX;

    [Header("Card Selection Error")]
    [SerializeField]
    private Image errorBackdrop;
    [SerializeField]
    private TMP_Text selectionErrorMessage;
    [SerializeField]
    private float errorMessageDuration = 1.5f;
    [SerializeField]
    private float errorMessageFadeDuration = 0.5f;

    private ScreenManager screenManager;
    private CardManager cardManager;
    private CombatManager combatManager;
    private MonsterManager monsterManager;
    private HeroManager heroManager;
    private RelicManager relicManager;
    private SaveManager saveManager;
    private SoundManager soundManager;
    private RoomManager roomManager;
    private PlayerManager playerManager;
    private AssetLoadingManager assetLoadingManager;
    private LansaLix.GameVFXManager gameVFXManager;
    private CardStatistics cardStatistics;
    private GameScreen gamescreen;
    private CardSelectionBehaviour selectionBehaviour;
    private CardArtPool cardArtPool;

    private Camera cameraUI;

    /// <summary>
    /// Kept in the same order as the card manager's hand; index 0 is where DrawCard inserts new
    /// cards.
    /// </summary>
    protected List<CardUI> cardUIs = new List<CardUI>();
    /// <summary>
    /// The hand card made invisible while focusedCardUI is shown in its place; null when no card is
    /// focused.
    /// </summary>
    private CardUI hiddenCardUI;
    /// <summary>
    /// Local position captured in Start; every focus, raise and shift tween is measured from its y.
    /// </summary>
    private Vector3 focusedCardInitialPosition;
    /// <summary>
    /// Killed and rebuilt on each focus or shift so that only one set of focused-card moves runs at
    /// a time.
    /// </summary>
    private DG.Tweening.Sequence focusedCardPositionSequence;
    private Tween errorMessageDisplayTween;
    private Tween errorMessageFadeTween;
    private Coroutine showFocusedCardTooltipsCoroutine;
    private float cardWidth;
    private float cardAreaLimiterWidth;
    /// <summary>
    /// Baseline y for hand layout, set in Start; the per-card offsets from handUITransformData are
    /// added to it.
    /// </summary>
    private float handLayoutInitialY;
    /// <summary>
    /// Pool of hand CardUIs, filled in NewProviderAvailable once the game screen provider arrives.
    /// </summary>
    private CardPoolUtility cardPool = new CardPoolUtility();
    private AudioHandle cardActivatedAudioHandle;
    /// <summary>
    /// -1 means no card is hidden behind the focused card; GetHiddenCardIndex then falls back to
    /// the card being played.
    /// </summary>
    private int hiddenCardIndex = -1;
    /// <summary>
    /// Set when combat finishes; from then on ApplyScreenInput rejects every input.
    /// </summary>
    private bool scenarioCompleted;
    private HandState currentHandState;
    /// <summary>
    /// Set when a drag selects a card, cleared in InputDragEnd, and read by InputClicked to tell a
    /// drag release from a click.
    /// </summary>
    private bool isCardDragged;
    /// <summary>
    /// While hand selection is active but hidden, only these controls reach the handler table;
    /// everything else is rejected in ApplyScreenInput.
    /// </summary>
    private List<InputManager.Controls> HiddenHandSelectionAllowedControls = new List<InputManager.Controls>() { InputManager.Controls.Left, InputManager.Controls.Right, InputManager.Controls.Escape, InputManager.Controls.Deselect, InputManager.Controls.Cancel,
        InputManager.Controls.PointerEnter, InputManager.Controls.PointerExit, InputManager.Controls.Clicked, InputManager.Controls.Submit
    };
    /// <summary>
    /// Cards whose discard or move animation is running, added and removed by the CardAnimator
    /// listeners.
    /// </summary>
    private List<CardUI> discardingCards = new List<CardUI>();
    public Signal discardAnimationSignal = new Signal();
    /// <summary>
    /// The one shared selected-card effect object currently parented to a card, or null while it
    /// sits in cardFXContainer.
    /// </summary>
    private GameObject currentCardSelectedFX;
    /// <summary>
    /// Registers as a provider, closes hand selection and captures layout metrics; layout math
    /// later relies on these values, so Start must run before any card is drawn.
    /// </summary>
    private void Start()
    {
        DepInjector.AddProvider(this);

        handSelectionUI.Close();

        focusedCardInitialPosition = focusedCardUI.transform.localPosition;
        // Scaled card width, e.g. a 200-wide prefab at scale 1.2 gives 240, which
        // CalculateCardPosition subtracts from the usable hand width.
        cardWidth = cardPrefab.GetComponent<RectTransform>().rect.width * cardUIScale;
        cardAreaLimiterWidth = cardAreaLimiter.rect.width;
        // Baseline y is the offset plus half this rect's height, e.g. 50 + 400 / 2 = 250.
        handLayoutInitialY = yPositionOffset + transform.GetComponent<RectTransform>().rect.height / 2.0f;

        var uiCanvas = GetComponentInParent<Canvas>();

        cameraUI = uiCanvas.worldCamera;
        var canvasWidth = uiCanvas.GetComponent<RectTransform>().rect.width;

        // Moves the focused card to an x equal to the canvas width, keeping its initial y and z,
        // so it is out of the way until ShowFocusedCardUI moves it.
        focusedCardUI.transform.localPosition = new Vector3(canvasWidth, focusedCardInitialPosition.y, focusedCardInitialPosition.z);
        focusedCardUI.SetUIState(CardUI.CardUIState.Hand);
        focusedCardUI.EnableInteractivity(false);

        currentHandState = HandState.Battle;

        isCardDragged = false;

        // These static events fire for every animated card; the listeners keep discardingCards in
        // step and relayout the hand when a movement ends.
        CardAnimator.CardMovementAnimationStarted.AddListener(OnCardAddedAnimationStarted);
        CardAnimator.CardMovementAnimationFinished.AddListener(OnCardAddedAnimationFinished);
    }

    /// <summary>
    /// Undoes the subscriptions made in Start and NewProviderAvailable; the null-conditional calls
    /// cover providers that never arrived.
    /// </summary>
    private void OnDestroy()
    {
        DepInjector.Remove<HandUI>(this);

        combatManager?.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
        combatManager?.combatFinishedSignal.RemoveListener(HandleCombatFinishedSignal);
        screenManager?.screenChangedSignal.RemoveListener(HandleScreenChangedSignal);
        if (cardManager != null)
            cardManager.OnCardEffectResolving -= OnCardEffectResolveChange;
        CardAnimator.CardMovementAnimationStarted.RemoveListener(OnCardAddedAnimationStarted);
        CardAnimator.CardMovementAnimationFinished.RemoveListener(OnCardAddedAnimationFinished);

        cardArtPool?.DestroyAll();
        KillTweens();
    }

    /// <summary>
    /// Backdrop opacity follows the message at four fifths of its alpha, e.g. text alpha 1 gives
    /// 0.8 and a hidden message gives 0.
    /// </summary>
    private void Update()
    {
        var errorVisible = (selectionErrorMessage.gameObject.activeSelf ? selectionErrorMessage.alpha : 0);
        errorBackdrop.color = new Color(0, 0, 0, errorVisible * 4 / 5);
    }

    /// <summary>
    /// Stops the focused-card sequence and both error-message tweens so none of them run against a
    /// destroyed or finished hand.
    /// </summary>
    private void KillTweens()
    {
        if (focusedCardPositionSequence != null)
            focusedCardPositionSequence.Kill();

        if (errorMessageDisplayTween != null)
            errorMessageDisplayTween.Kill();

        if (errorMessageFadeTween != null)
            errorMessageFadeTween.Kill();
    }

    /// <summary>
    /// Called once per provider; each MapProvider call fills its field only when the provider
    /// matches, and the bool result gates one-time setup such as adding listeners.
    /// </summary>
    public void NewProviderAvailable(IProvider newProvider)
    {
        if (DepInjector.MapProvider(newProvider, ref screenManager))
        {
            screenManager.screenChangedSignal.AddListener(HandleScreenChangedSignal);
        }
        DepInjector.MapProvider(newProvider, ref cardManager);
        DepInjector.MapProvider(newProvider, ref monsterManager);
        DepInjector.MapProvider(newProvider, ref heroManager);
        DepInjector.MapProvider(newProvider, ref relicManager);
        DepInjector.MapProvider(newProvider, ref soundManager);
        DepInjector.MapProvider(newProvider, ref roomManager);
        DepInjector.MapProvider(newProvider, ref selectionBehaviour);
        DepInjector.MapProvider(newProvider, ref playerManager);
        DepInjector.MapProvider(newProvider, ref cardStatistics);
        DepInjector.MapProvider(newProvider, ref assetLoadingManager);
        DepInjector.MapProvider(newProvider, ref gameVFXManager);
        

        if (DepInjector.MapProvider(newProvider, ref combatManager))
        {
            combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseSignal);
            combatManager.combatFinishedSignal.AddListener(HandleCombatFinishedSignal);
        }

        if (DepInjector.MapProvider(newProvider, ref cardManager))
        {
            cardManager.OnCardEffectResolving += OnCardEffectResolveChange;
        }

        if (DepInjector.MapProvider(newProvider, ref gamescreen))
        {
            // The pool holds twice the balance data's maximum hand size, e.g. a limit of 10 caches
            // 20 CardUIs, with each returned card reset to the hidden Hand state.
            uint maxHandSize = (uint)_allGameData.GetBalanceData().GetMaxHandSize();
            cardPool.InitCardPool(cardPrefab.GetComponent<CardUI>(), (CardUI cardUI) =>
            {
                if (cardUI != null)
                {
                    cardUI.SetUIState(CardUI.CardUIState.Hand);
                    cardUI.SetCardVisibleAndInteractable(false, null);
                }
            }, cardsRoot, maxHandSize * 2, 1);
        }

        if (DepInjector.MapProvider(newProvider, ref saveManager))
        {
            // Art pool is created only once the save manager exists, because its reservation comes
            // from the saved deck state.
            cardArtPool = new CardArtPool("HandUI", cardArtPoolRoot);
            cardArtPool.ReserveCards(saveManager.GetDeckState());
        }
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {

    }

    /// <summary>
    /// Drops the listeners and references of providers that are going away so later callbacks are
    /// not made into them.
    /// </summary>
    public void ProviderRemoved(IProvider removeProvider)
    {
        if (removeProvider is CardSelectionBehaviour)
        {
            selectionBehaviour = null;
        }

        if (removeProvider is CombatManager)
        {
            combatManager.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
            combatManager = null;
        }

        if (removeProvider is CardManager)
        {
            cardManager.OnCardEffectResolving -= OnCardEffectResolveChange;
        }
    }

    /// <summary>
    /// Spreads cardCount cards evenly across the hand width, capped by the limiter rect, so the
    /// outer card edges stay inside it; e.g. width 800, card width 200 and 4 cards give totalWidth
    /// 600, start -300 and step 200, so x values -300, -100, 100 and 300.
    /// </summary>
    private Vector3 CalculateCardPosition(int cardCount, int cardIndex)
    {
        var allowableWidth = 0f;
        // When the transform data has no width for this card count, the full limiter width is used
        // instead.
        if (!handUITransformData.TryGetHandWidth((uint)cardCount, out allowableWidth))
        {
            allowableWidth = cardAreaLimiterWidth;
        }
        else
        {
            allowableWidth = Mathf.Min(allowableWidth, cardAreaLimiterWidth);
        }

        var totalWidth = Mathf.Max(allowableWidth - cardWidth, 0);
        float initialXOffset = -totalWidth / 2f;
        // With a single card the step is 0, so the card sits at initialXOffset.
        var xInterval = cardCount > 1 ? totalWidth / (cardCount - 1) : 0;
        var cardX = initialXOffset + cardIndex * xInterval;

        // The y offset and, in CalculateCardRotation, the tilt come from handUITransformData per
        // card count and slot, giving the arc of the hand.
        var cardY = handLayoutInitialY + handUITransformData.GetCardYPositionOffset((uint)cardCount, cardIndex);
        var destination = new Vector3(cardX, cardY, 0);
        return destination;
    }
    /// <summary>
    /// Resolves the card's slot from its current index in cardUIs; with screenSpace it converts
    /// through the parent's matrix and the UI camera into screen pixels with z 0.
    /// </summary>
    private Vector3 GetCardPosition(CardUI card, bool screenSpace)
    {
        var destination = CalculateCardPosition(cardUIs.Count, cardUIs.IndexOf(card));
        if (screenSpace)
        {
            var worldPosition = card.transform.parent.localToWorldMatrix.MultiplyPoint(destination);
            Vector2 screenPoint = cameraUI.WorldToScreenPoint(worldPosition);
            destination = new Vector3(screenPoint.x,screenPoint.y,0);
        }
        return destination;
    }
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        return cameraUI.WorldToScreenPoint(position);
    }
    private float CalculateCardRotation(int cardCount, int cardIndex)
    {
        var cardRotation = handUITransformData.GetCardRotationOffset((uint)cardCount, cardIndex);
        return cardRotation;
    }
    private float GetCardRotation(CardUI card)
    {
        return CalculateCardRotation(cardUIs.Count, cardUIs.IndexOf(card));
    }

    /// <summary>
    /// Recomputes every card's slot from the current hidden, selected and out-of-hand state and
    /// tweens cards there; called after nearly every change to the hand.
    /// </summary>
    public void RepositionCards(int previouslyHiddenIndex = -1, bool updateText = true)
    {
        int numCardsInHand = GetNumCardsInHand();
        int hiddenCardIdex = GetHiddenCardIndex();
        // Counts, hidden index and out-of-hand state are read once before the loop so every card
        // is laid out against the same snapshot.
        var outOfHand = AreCardsOutOfHand();

        for (int i = 0; i < cardUIs.Count; i++)
        {
            cardUIs[i].RefreshHandInteractivityBounds(i, cardUIs.Count);

            var adjustedIndex = GetAdjustedIndex(i);

            // While a card is out of hand, the hidden card and the card picked in hand selection
            // are left where they are and take no slot.
            if (!outOfHand || (
                (i != hiddenCardIdex && handSelectionUI.CurrentlySelectedCardUI != cardUIs[i])))
            {
                // A hidden card that is still in hand and not being played is kept glued to the
                // focused card's transform.
                if (i == hiddenCardIdex && !selectionBehaviour.IsCardOutOfHand() && !selectionBehaviour.IsPlayingCard())
                {
                    PositionCardAsFocused(hiddenCardUI);
                }
                // Cards that are mid-animation are skipped so a draw or discard tween is not
                // overridden; the hidden card never gets a slot here.
                if (!cardUIs[i].IsAnimating && i != hiddenCardIdex)
                {
                    // Uses the adjusted index and reduced count so the remaining cards close up
                    // the gap left by a card taken out of hand.
                    var cardX = CalculateCardPosition(numCardsInHand, adjustedIndex);

                    // Pushes neighbours of the focused card aside; see GetCardHighlightedOffset.
                    cardX.x += GetCardHighlightedOffset(adjustedIndex, outOfHand);

                    var cardRotation = CalculateCardRotation(numCardsInHand, adjustedIndex);

                    // make sure the card sorting order reflects the hand order.
                    cardUIs[i].transform.SetSiblingIndex(cardManager.GetCardIndexInHand(cardUIs[i].GetCardState()));

                    cardUIs[i].DoLocalRepositioning(cardX, cardRotation, CardUIScale, handRepositionDuration);
                    UpdateCardUI(cardUIs[i], cardUIs[i].GetCardState(), updateText);
                }
            }
        }

        navGroup.RefreshNavigation();
    }

    /// <summary>
    /// True when the hidden card has been moved out of hand, when any card is picked in hand
    /// selection, or when a targetless card is being played.
    /// </summary>
    private bool AreCardsOutOfHand()
    {
        for (int i = 0; i < cardUIs.Count; i++)
        {
            if ((i == hiddenCardIndex && (selectionBehaviour.IsCardOutOfHand())) || handSelectionUI.CurrentlySelectedCardUI == cardUIs[i])
                return true;
        }
        if (selectionBehaviour.IsPlayingCard() && selectionBehaviour.GetPlayingCardState() != null && selectionBehaviour.GetPlayingCardState().GetTargetless())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Prefers the card hidden behind the focused card; while a card is being played with nothing
    /// hidden it reports the played card's index instead, and -1 when neither applies.
    /// </summary>
    private int GetHiddenCardIndex()
    {
        if (hiddenCardIndex != -1)
            return hiddenCardIndex;
        if (selectionBehaviour.IsPlayingCard())
        {
            return selectionBehaviour.GetFocusedOrSelectedCardIndex();
        }
        return -1;
    }

    /// <summary>
    /// Counts the slots to lay out, e.g. 5 cards with one dragged out of hand gives 4; the hidden
    /// card is still counted while hand selection is active.
    /// </summary>
    private int GetNumCardsInHand()
    {
        var numCardsInHand = 0;
        for (int i = 0; i < cardUIs.Count; i++)
        {
            if (i == GetHiddenCardIndex() && AreCardsOutOfHand() && !IsHandSelectionActive())
                continue;
            if (handSelectionUI.CurrentlySelectedCardUI == cardUIs[i])
                continue;
            numCardsInHand++;
        }
        return numCardsInHand;
    }

    /// <summary>
    /// Shifts indices after the removed card down by one, e.g. with index 2 out of hand among 5
    /// cards, indices 0 to 4 map to 0, 1, 2, 2, 3.
    /// </summary>
    private int GetAdjustedIndex(int index)
    {
        if (!AreCardsOutOfHand())
            return index;
        int offsetShiftIndex = cardUIs.IndexOf(handSelectionUI.CurrentlySelectedCardUI);
        if (offsetShiftIndex == -1)
            offsetShiftIndex = GetHiddenCardIndex();

        if (offsetShiftIndex == -1)
            Log.Warning(LogGroups.UI, "Can't find the index of hidden card.");

        if (index > offsetShiftIndex)
            return index - 1;
        return index;
    }

    /// <summary>
    /// Horizontal push for neighbours of the hidden card, shrinking by spreadAmount per step away;
    /// e.g. xMove 60 and spread 20 give 60 for the adjacent card, 40 two away, 20 three away, 0
    /// from five away, and the value is negated for cards left of the hidden one.
    /// </summary>
    private float GetCardHighlightedOffset(int index, bool removeHiddenCardFromHand)
    {
        // During hand selection the gap is not removed, so the spread still applies even when
        // cards count as out of hand.
        if (removeHiddenCardFromHand && handSelectionUI.Active)
            removeHiddenCardFromHand = false;
        if (GetHiddenCardIndex() != -1 && index != GetHiddenCardIndex() && !removeHiddenCardFromHand)
        {
            var distanceFromHiddenCard = Mathf.Abs(index - GetHiddenCardIndex() );
            handUITransformData.TryGetHighlightSpread((uint)cardUIs.Count, out var xMove, out var spreadAmount);

            xMove -= (distanceFromHiddenCard - 1 ) * spreadAmount;
            xMove = Mathf.Max(0, xMove);
            if (index < GetHiddenCardIndex())
            {
                xMove *= -1;
            }

            return xMove;
        }
        return 0;
    }

    /// <summary>
    /// Screen position of slot 0 if the hand grew by one card, i.e. where the next drawn card will
    /// land; this uses Camera.main rather than the UI camera.
    /// </summary>
    public Vector3 GetIntendedNewCardPosition()
    {
        var cardX = this.CalculateCardPosition(cardUIs.Count + 1, 0);
        
        var worldPosition = cardsRoot.TransformPoint(cardX);
        return Camera.main.WorldToScreenPoint(worldPosition);
        
    }

    /// <summary>
    /// Converts a card's local position through cardsRoot and Camera.main into screen coordinates.
    /// </summary>
    public Vector3 GetTransformedCardPosition(CardUI cardUI)
    {
        var localPosition = cardUI.transform.localPosition;
        var worldPosition = cardsRoot.TransformPoint(localPosition);
        return Camera.main.WorldToScreenPoint(worldPosition);
    }

    

    /// <summary>
    /// Takes the card at atIndex out of cardUIs, then either animates it toward the discard pile
    /// and despawns it when that ends, or despawns it at once when discardEffect is None.
    /// </summary>
    public void RemoveCard(int atIndex, bool wasPlayed, bool handDiscarded, DiscardEffect discardEffect = DiscardEffect.Default, float effectDelay = 0, CardState cardDiscarded = null, bool triggeredByCard = false)
    {
        var removeCard = cardUIs[atIndex];
        var discardTreasure = false;

        // A treasure card discarded on its own, not as part of a hand discard and not picked in
        // hand selection, is animated as if it had been played.
        if (!wasPlayed && !handDiscarded && cardDiscarded != null && cardDiscarded.HasTrait(typeof(CardTraitTreasure)) && handSelectionUI.CurrentlySelectedCardUI != removeCard)
        {
            discardTreasure = true;
        }
        
        if (wasPlayed || discardTreasure)
        {
            // cardDiscarded is dereferenced here whenever wasPlayed or discardTreasure is true, so
            // callers playing a card must pass its state.
            if (!cardDiscarded.GetTargetless() && !selectionBehaviour.IsCardOutOfHand())
            {
                focusedCardUI.transform.localEulerAngles = Vector3.zero;
            }
            if (wasPlayed && !triggeredByCard)
            {
                // A card played directly from hand starts its exit from the focused card's pose
                // and is drawn on top of its siblings.
                PositionCardAsFocused(removeCard);
                removeCard.transform.SetAsLastSibling();
            }
        }

        if(wasPlayed && !triggeredByCard)
        {
            // Called while atIndex still matches the card's position, before it is removed from
            // cardUIs below.
            selectionBehaviour.OnPlayingCardRemove(atIndex);
        }
        
        selectionBehaviour.UnFocusCard();

        // Stops any layout tween so it cannot keep moving the card once it leaves the hand.
        removeCard.ClearRepositionAnimation();
        cardUIs.RemoveAt(atIndex);

        // Despawning is deferred to the animation callback, and relayout then comes from
        // OnCardAddedAnimationFinished.
        if (discardEffect != DiscardEffect.None)
        {
            var animationParameters = CardAnimator.CardAnimationParameters.FromExistingCardUI(
                removeCard,
                this,
                (wasPlayed || discardTreasure),
                discardEffect,
                effectDelay,
                gamescreen.GetDiscardPileLocation(false),
                delegate { cardPool.DespawnCardUI(removeCard); });

            CardAnimator.DoCardMovementAnimation.Dispatch(animationParameters);
        }
        else
        {
            cardPool.DespawnCardUI(removeCard);
            DisableCardUI(removeCard);
            RepositionCards();
        }
    }

    /// <summary>
    /// Same removal flow as RemoveCard, but the card flies to the draw pile and is never treated as
    /// played.
    /// </summary>
    public void MoveCardFromHandToDeck(int atIndex, bool showAnimation, float effectDelay = 0)
    {
        var removeCard = cardUIs[atIndex];

        selectionBehaviour.UnFocusCard();

        removeCard.ClearRepositionAnimation();
        cardUIs.RemoveAt(atIndex);

        if (showAnimation)
        {
            var animationParameters = CardAnimator.CardAnimationParameters.FromExistingCardUI(removeCard, this, false, DiscardEffect.Default, effectDelay, gamescreen.GetDrawPileLocation(false), delegate { cardPool.DespawnCardUI(removeCard); });

            CardAnimator.DoCardMovementAnimation.Dispatch(animationParameters);
        }
        else
        {
            cardPool.DespawnCardUI(removeCard);
            DisableCardUI(removeCard);
            RepositionCards();
        }
    }

    /// <summary>
    /// Takes a CardUI from the pool, fills it from drawCardState and inserts it at the front of the
    /// hand; returns null when the pool has no free card.
    /// </summary>
    public CardUI DrawCard(CardState drawCardState, float effectDelay = 0, bool instantly = false, bool skipDrawAnimation = false, DrawSource source = DrawSource.Deck, CardState sourceCard = null, int cardDrawIndex = 1, int totalCardsDrawn = 1)
    {
        // Focus is cleared first so the hidden-card bookkeeping does not refer to indices that the
        // insertion shifts.
        selectionBehaviour.UnFocusCard();
        selectionBehaviour.ResetPreviousFocusedCardIndex();

        var card = SpawnCardUI();

        if (card == null)
        {
            Log.Error(LogGroups.Gameplay, "Enough cards not cached in the hand to draw the card.");
            return null;
        }

        card.ApplyStateToUI(drawCardState, cardStatistics, monsterManager, heroManager, relicManager, saveManager, saveManager.GetMastery(drawCardState), true, null, cardArtPool);
        
        // Index 0 and first sibling keep cardUIs and the draw order in line with the hand order
        // used by RepositionCards.
        card.transform.SetAsFirstSibling();
        cardUIs.Insert(0, card);
        UpdateCardUI(0, drawCardState);

        // When skipDrawAnimation is true the card is neither positioned nor is the hand relaid
        // here.
        if (!skipDrawAnimation)
        {
            if (instantly)
            {
                card.transform.localPosition = CalculateCardPosition(cardUIs.Count, 0);
            }
            else
            {
                // Position and rotation are passed as delegates so the animation reads the card's
                // slot from the current hand when it needs it.
                card.AnimateDraw(this, cardManager, GetDrawLocation(source), GetCardPosition, GetCardRotation, gameVFXManager, effectDelay, source, sourceCard, cardDrawIndex, totalCardsDrawn);
            }
            RepositionCards();
        }

        return card;
    }
    
    /// <summary>
    /// Opens hand selection and registers a completion callback that returns to Battle, relays the
    /// hand, dispatches false on the manager signal and refocuses the default card.
    /// </summary>
    public void ShowHandSelection(HandSelectionUI.Params parameters)
    {
        parameters.cardManager = cardManager;
        handSelectionUI.Open(parameters);
        cardManager.handSelectionUIActive.Dispatch(true);
        selectionBehaviour.ResetPreviousFocusedCardIndex();

        handSelectionUI.OnCompleted(() =>
        {
            currentHandState = HandState.Battle;
            RepositionCards();
            cardManager.handSelectionUIActive.Dispatch(false);
            selectionBehaviour.ResetPreviousFocusedCardIndex();
            selectionBehaviour.FocusDefaultCard(true);
        });
        // Set after the callback is registered, so UpdateCardUI highlights cards by selection
        // rules from here until completion.
        currentHandState = HandState.CardSelection;
    }

    public bool CanSelectCardFromHand(CardUI selectedCard)
    {
        return handSelectionUI.CanSelectCard(selectedCard);
    }
    
    public bool IsHandSelectionActive()
    {
        return handSelectionUI.Active;
    }
    
    public bool IsHandSelectionHidden()
    {
        return handSelectionUI.Hidden;
    }

    /// <summary>
    /// Only when hand selection accepts the card is the focused card hidden and the hand relaid,
    /// leaving a gap where the chosen card was.
    /// </summary>
    public void SelectCardFromHand(CardUI selectedCard)
    {
        if (handSelectionUI.SelectCard(selectedCard))
        {
            HideFocusedCardUI();
            RepositionCards();
        }
    }

    public void DeselectCardFromHand()
    {
        var cardUIUnSelected = handSelectionUI.UnSelectCard();
        if (cardUIUnSelected != null)
        {
            RepositionCards();
        }
    }

    public bool IsCardHandSelected(int cardIndex)
    {
        var cardUI = cardUIs[cardIndex];
        return handSelectionUI.CurrentlySelectedCardUI == cardUI;
    }
    
    /// <summary>
    /// Maps each draw source to its pile location; unknown values fall back to the draw pile.
    /// </summary>
    private Vector3 GetDrawLocation(DrawSource source)
    {
        switch (source)
        {
            case DrawSource.Consume:
                return gamescreen.GetConsumePileLocation(false, true);
            case DrawSource.Deck:
                return gamescreen.GetDrawPileLocation(false);
            case DrawSource.Discard:
                return gamescreen.GetDiscardPileLocation(false);
            case DrawSource.Eaten:
                return gamescreen.GetEatenPileLocation(false);
            default:
                return gamescreen.GetDrawPileLocation(false);
        }
    }

    /// <summary>
    /// The null-conditional calls let an exhausted pool return null here, which DrawCard reports as
    /// an error.
    /// </summary>
    private CardUI SpawnCardUI()
    {
        var card = cardPool.SpawnCardUI();
        card?.transform.SetScale( cardUIScale, cardUIScale );
        card?.SetUIState(CardUI.CardUIState.Hand);
        card?.SetCardVisibleAndInteractable(false, null);
        return card;
    }

    private void DisableCardUI(CardUI cardUI)
    {
        cardUI.SetCardVisibleAndInteractable(false, null);
    }

    /// <summary>
    /// Out-of-range indices are ignored rather than raising an exception.
    /// </summary>
    public void UpdateCardUI(int index, CardState cardState)
    {
        if (index < 0 || index >= cardUIs.Count)
        {
            return;
        }
        UpdateCardUI(cardUIs[index], cardState);
    }
    
    /// <summary>
    /// While a card is being played, cardUIs can hold one more entry than the hand; e.g. hand of 4,
    /// five UIs and card 1 in play map hand entries 0, 1, 2, 3 to UIs 0, 2, 3, 4.
    /// </summary>
    public void UpdateAllCardUIs()
    {
        for (int i = 0; i < cardManager.GetHand().Count; i++)
        {
            int index = i;
            if (selectionBehaviour.IsPlayingCard() && cardUIs.Count > cardManager.GetHand().Count && i >= selectionBehaviour.GetFocusedOrSelectedCardIndex())
            {
                index++;
            }
            UpdateCardUI(index, cardManager.GetHandCard(i));
        }
    }
    
    public CardSelectionBehaviour GetSelectionBehaviour()
    {
        return selectionBehaviour;
    }

    public List<CardUI> GetCardUIList()
    {
        return cardUIs;
    }

    /// <summary>
    /// Removes from the end so the remaining indices stay valid, with DiscardEffect.None so every
    /// card is despawned immediately.
    /// </summary>
    public void ClearCards()
    {
        currentHandState = HandState.Hidden;

        for (var i = cardUIs.Count - 1; i >= 0; --i)
        {
            RemoveCard(i, false, false, DiscardEffect.None);
        }
        discardingCards.Clear();
    }

    /// <summary>
    /// Forwards the card manager's resolving flag as begin and end of card play to the selection
    /// behaviour.
    /// </summary>
    private void OnCardEffectResolveChange(bool resolveState)
    {
        if (resolveState)
        {
            selectionBehaviour.OnPlayingCardBegin();
        }
        else
        {
            selectionBehaviour.OnPlayingCardEnd();
        }
    }

    /// <summary>
    /// Returns true when the input was consumed; the checks run in order: combat finished, card
    /// play or cards being added, hand selection's own handling, the hidden-selection whitelist,
    /// then the handler table.
    /// </summary>
    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (scenarioCompleted)
        {
            return false;
        }

        // Blocking here also blocks hand selection, since it is asked only after this check.
        if (selectionBehaviour.IsPlayingCard() || cardManager.isAddingCardsToHand) // we don't accept input while playing a card and applying affects
        {
            return false;
        }
        if (handSelectionUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }
        if (handSelectionUI.Active && handSelectionUI.Hidden && !HiddenHandSelectionAllowedControls.Contains((InputManager.Controls)mapping.GetID()))
        {
            return false;
        }

        bool inputHandled = false;
        // Controls with no entry in the table are reported as unhandled.
        if (ScreenInputCallbacks.TryGetValue((InputManager.Controls)mapping.GetID(), out HandleScreenInput inputAction) && inputAction != null)
        {
            inputHandled = inputAction(mapping, triggeredUI);
        }
        return inputHandled;
    }

    private RoomState GetSelectedRoom()
    {
        return roomManager.GetRoom(roomManager.GetSelectedRoom());
    }

    /// <summary>
    /// Pressing the number of the card already selected plays it on whatever room or spawn point is
    /// under the mouse; any other number selects that card.
    /// </summary>
    private bool InputNumber(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, int number)
    {
        // if selecting a valid target with the number key, play the card as if space was pressed
        if (selectionBehaviour.IsCardSelected() && selectionBehaviour.IsFocusedOrSelectedCard(number))
        {
            TryGetTriggeredItems(CoreInput.GetUIComponentAtScreenPos<IGameUIComponent>(Input.mousePosition), out CardUI triggeredCardUI, out RoomState room, out SpawnPointUI spawnPoint);
            selectionBehaviour.PlayCard(spawnPoint, room);
        }
        else
        {
            selectionBehaviour.SelectCard(number, true);
        }

        return true;
    }

    private bool InputLeft(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        selectionBehaviour.MoveTargetWithKeyboard(-1);
        return true;
    }

    private bool InputRight(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        selectionBehaviour.MoveTargetWithKeyboard(1);
        return true;
    }

    /// <summary>
    /// Only consumed when the large UI scale is on and a card is focused, so otherwise the Down
    /// input is left for other handlers.
    /// </summary>
    private bool InputDown(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        if (PreferencesManager.Instance.UseLargeUIScale() && selectionBehaviour.IsCardFocused())
        {
            ShiftFocusedCardDown();
            return true;
        }

        return false;
    }

    private bool InputSubmit(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        selectionBehaviour.HandleSubmit();
        return true;
    }

    /// <summary>
    /// Returns false when there is no selection so the same Escape, Cancel or Close input can be
    /// handled elsewhere.
    /// </summary>
    public bool InputDeselect(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        if (selectionBehaviour == null || !selectionBehaviour.IsCardSelected())
        {
            return false;
        }

        selectionBehaviour.GetFocusedOrSelectedCardIndex();

        selectionBehaviour.UnFocusCard();
        selectionBehaviour.FocusDefaultCard();

        return true;
    }

    /// <summary>
    /// Pointer events are ignored while the input mode uses navigation; navigation-driven enters
    /// also report tower selection.
    /// </summary>
    private bool InputPointerEnter(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        var isPointer = mapping.inputTypeID == CoreInputControlMapping.InputTypeID.InputTypePointer;
        if (isPointer && InputManager.Inst.currentInputModeUsesNavigation)
        {
            return false;
        }

        TryGetTriggeredItems(triggeredUI, out CardUI triggeredCardUI, out RoomState triggeredRoom, out SpawnPointUI triggeredSpawnPointUI);

        if (!InputManager.Inst.currentInputModeUsesNavigation)
        {
            selectionBehaviour.OnPointerEnter(triggeredRoom, triggeredCardUI, triggeredSpawnPointUI);
        }

        if (!isPointer)
        {
            selectionBehaviour.OnTowerSelected(triggeredUI, true);
        }

        // Hover focus is skipped while a card is selected or the left mouse button is held, so
        // hovering does not steal focus mid-drag.
        if (!selectionBehaviour.IsCardSelected() && !Input.GetMouseButton(0) )
        {
            selectionBehaviour.FocusCard(triggeredCardUI);
        }

        return true;
    }

    /// <summary>
    /// Pointer exits are ignored in navigation mode and navigation exits are ignored outside it, so
    /// only the matching input mode reaches the selection behaviour.
    /// </summary>
    private bool InputPointerExit(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        var isPointer = mapping.inputTypeID == CoreInputControlMapping.InputTypeID.InputTypePointer;
        if (isPointer && InputManager.Inst.currentInputModeUsesNavigation)
        {
            return false;
        }
        if (!isPointer && !InputManager.Inst.currentInputModeUsesNavigation)
        {
            return false;
        }

        TryGetTriggeredItems(triggeredUI, out CardUI triggeredCardUI, out RoomState triggeredRoom, out SpawnPointUI triggeredSpawnPointUI);

        if (!InputManager.Inst.currentInputModeUsesNavigation)
        {
            selectionBehaviour.OnPointerExit(triggeredRoom, triggeredCardUI, triggeredSpawnPointUI);
        }

        selectionBehaviour.OnTowerSelected(triggeredUI, false);


        // Unfocuses only when the card being left is the focused one and nothing is selected or
        // dragged.
        if (!selectionBehaviour.IsCardSelected() && selectionBehaviour.IsFocusedOrSelectedCard(triggeredCardUI) && !Input.GetMouseButton(0))
        {
            selectionBehaviour.UnFocusCard();
        }
        
        return true;
    }

    /// <summary>
    /// Starting a drag on a card selects it and records the drag for InputClicked and InputDragEnd.
    /// </summary>
    private bool InputDragBegin(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        TryGetTriggeredItems(triggeredUI, out CardUI triggeredCardUI, out RoomState triggeredRoom, out SpawnPointUI triggeredSpawnPointUI);

        if (triggeredCardUI != null && !selectionBehaviour.IsCardSelected())
        {
            selectionBehaviour.SelectCard(triggeredCardUI, true, false);
            isCardDragged = true;
        }

        return true;
    }

    /// <summary>
    /// Releasing a card that is out of hand plays it where it was dropped; otherwise the card is
    /// unfocused and the card under the mouse, if any, is focused.
    /// </summary>
    private bool InputDragEnd(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        if (selectionBehaviour.IsCardSelected())
        {
            if (selectionBehaviour.IsCardOutOfHand())
            {
                InputDragDroppedOn(mapping, triggeredUI);
                return true;
            }
            else
            {
                selectionBehaviour.UnFocusCard();
            }
        }
        isCardDragged = false;
        var uiComponent = CoreInput.GetUIComponentAtScreenPos<CardUI>(Input.mousePosition);
        if (uiComponent != null)
        {
            selectionBehaviour.FocusCard(uiComponent);
        }

        return true;
    }

    private bool InputDragDroppedOn(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        TryGetTriggeredItems(triggeredUI, out CardUI triggeredCardUI, out RoomState triggeredRoom, out SpawnPointUI triggeredSpawnPointUI);

        if (selectionBehaviour.IsCardSelected())
        {
            selectionBehaviour.PlayCard(triggeredSpawnPointUI, triggeredRoom);
        }

        return true;
    }

    /// <summary>
    /// A release right after a drag with nothing focused or selected, outside card selection, is
    /// handled like a click on empty space and unfocuses.
    /// </summary>
    private bool InputClicked(CoreInputControlMapping mapping, IGameUIComponent triggeredUI)
    {
        var moveThresholdForCardDrag = !selectionBehaviour.IsCardFocusedOrSelected() && isCardDragged && currentHandState != HandState.CardSelection;

        if (triggeredUI != null && !moveThresholdForCardDrag)
        {
            TryGetTriggeredItems(triggeredUI, out CardUI triggeredCardUI, out RoomState triggeredRoom, out SpawnPointUI triggeredSpawnPointUI);
        
            if (triggeredCardUI != null && !selectionBehaviour.IsCardSelected())
            {
                selectionBehaviour.SelectCard(triggeredCardUI, true, false); 
            }
            else if (selectionBehaviour.IsCardSelected())
            {
                // A selected card that needs no targeting spline and is still in hand is unfocused
                // by clicking; otherwise the click tries to play it, and a failed play on another
                // card moves focus there.
                if (!focusedCardUI.ShouldUseTargetingSpline() && !selectionBehaviour.IsCardOutOfHand())
                {
                    selectionBehaviour.UnFocusCard();
                }
                else if(!selectionBehaviour.PlayCard(triggeredSpawnPointUI, triggeredRoom) && !selectionBehaviour.IsFocusedOrSelectedCard(triggeredCardUI))
                {
                    selectionBehaviour.FocusCard(triggeredCardUI);
                }
            }
        }
        else
        {
            selectionBehaviour.UnFocusCard();
        }

        return true;
    }

    private void HandleCombatPhaseSignal(CombatManager.Phase newPhase)
    {
        selectionBehaviour.HandleCombatPhaseSignal(newPhase);
    }

    /// <summary>
    /// Focus is dropped whenever the game screen stops being interactable.
    /// </summary>
    private void HandleScreenChangedSignal()
    {
        if (gamescreen != null && !gamescreen.IsInteractable())
        {
            selectionBehaviour?.UnFocusCard();
        }
    }
    /// <summary>
    /// On becoming interactable, navigation links are rebuilt before moving to the focused card.
    /// </summary>
    public void OnSetScreenInteractable(bool interactable)
    {
        if (interactable)
        {
            navGroup.RefreshNavigation();               
            selectionBehaviour?.NavigateToFocusedCard();
        }
    }

    /// <summary>
    /// Clears selection and focus and stops tweens; scenarioCompleted then makes ApplyScreenInput
    /// reject every input.
    /// </summary>
    private void HandleCombatFinishedSignal()
    {
        scenarioCompleted = true;
        selectionBehaviour.UnSelectCard();
        selectionBehaviour.UnFocusCard();
        KillTweens();
    }

    /// <summary>
    /// Cost and text of the focused card are refreshed because UpdateCardUI computes cost and
    /// affordability against the selected room; the highlight is left unchanged.
    /// </summary>
    public void RoomSelectionChanged(int prevSelection, int newSelection, RoomState.SelectionMode mode)
    {
        selectionBehaviour.OnRoomChanged(prevSelection, newSelection);

        if (focusedCardUI.IsCardVisible() && cardManager.CanSelectCard(selectionBehaviour.GetFocusedOrSelectedCardIndex())
            && selectionBehaviour.GetFocusedOrSelectedCardState() != null)
        {
            UpdateCardUI(focusedCardUI, selectionBehaviour.GetFocusedOrSelectedCardState(), true, false);
            focusedCardUI.UpdateTextContent(selectionBehaviour.GetFocusedOrSelectedCardState(), cardStatistics);
        }
    }

    /// <summary>
    /// Shows focusedCardUI over hand card index, hides that hand card, relays the neighbours and
    /// tweens both the focused and hidden card up to the raised slot.
    /// </summary>
    public void ShowFocusedCardUI(int index, bool showTooltips = true, bool snapFocus = true)
    {
        if (index < 0 || index >= cardManager.GetNumCardsInHand())
        {
            return;
        }

        // With pointer input or snapFocus the focused card jumps straight to the hand card's x and
        // only rises; with navigation and no snap it also slides sideways.
        bool instantFocus = snapFocus || !InputManager.Inst.currentInputModeUsesNavigation;

        CardState cardState = cardManager.GetHandCard(index);
        
        // Target slot is computed before the new hidden card is recorded, from the count and
        // adjusted index at that moment.
        Vector3 hiddenCardTransform = CalculateCardPosition(GetNumCardsInHand(), GetAdjustedIndex(index));

        var localPosition = cardUIs[index].transform.localPosition;
        if (instantFocus)
        {
            focusedCardUI.transform.localPosition = new Vector3(localPosition.x, focusedCardInitialPosition.y, focusedCardInitialPosition.z);
        }
        focusedCardUI.ApplyStateToUI(cardState, cardStatistics, monsterManager, heroManager, relicManager, saveManager, saveManager.GetMastery(cardState), true, null, cardArtPool);
        UpdateCardUI(focusedCardUI, cardState);
        focusedCardUI.SetCardVisible(true);

        if (hiddenCardUI != null)
        {
            Log.Warning(LogGroups.Gameplay, "A previous hidden card has not been set to visible, but a new card is being selected.");
        }

        hiddenCardUI = cardUIs[index];
        hiddenCardIndex = index;
        hiddenCardUI.SetCardVisible(false);
        hiddenCardUI.EnableHandInteractivity(true);

        // Text is not refreshed here; this pass only moves neighbours aside around the new hidden
        // index.
        RepositionCards(-1, false);
        PositionCardAsFocused(hiddenCardUI);

        // Durations, e.g. with the defaults: instant focus moves 0.2 s sideways and 0.25 s up,
        // while navigation focus halves 0.25 s to 0.125 s for both.
        var horizontalDuration = focusedCardHorizontalTweenDuration;
        var durationScale = 1f;
        if (!instantFocus)
        {
            horizontalDuration = focusedCardTweenDuration;
            durationScale = 0.5f;
        }
        focusedCardPositionSequence?.Kill();
        focusedCardPositionSequence = DOTween.Sequence();
        focusedCardPositionSequence.Insert(0, focusedCardUI.transform.DOLocalMoveX(hiddenCardTransform.x, horizontalDuration * durationScale));
        focusedCardPositionSequence.Insert(0, focusedCardUI.transform.DOLocalMoveY(focusedCardInitialPosition.y + focusedCardTweenDistance, focusedCardTweenDuration * durationScale));

        focusedCardPositionSequence.Insert(0, hiddenCardUI.transform.DOLocalMoveX(hiddenCardTransform.x, horizontalDuration * durationScale));
        focusedCardPositionSequence.Insert(0, hiddenCardUI.transform.DOLocalMoveY(focusedCardInitialPosition.y + focusedCardTweenDistance, focusedCardTweenDuration * durationScale));

        // The tooltip waits 0.25 + 0.1 = 0.35 s with the default values so it appears after the
        // card has settled.
        if (showTooltips)
        {
            showFocusedCardTooltipsCoroutine = StartCoroutine(ShowFocusedCardTooltips(cardState));
        }
    }

    /// <summary>
    /// Replaces any running focus tween with a single move down to the initial y minus the shift
    /// amount, e.g. 100 units over 0.15 s.
    /// </summary>
    private void ShiftFocusedCardDown()
    {
        focusedCardPositionSequence?.Kill();

        focusedCardPositionSequence = DOTween.Sequence();
        focusedCardPositionSequence.Append(focusedCardUI.transform.DOLocalMoveY(focusedCardInitialPosition.y - shiftFocusedCardDownAmount, shiftFocusedCardDownDuration));
    }

    /// <summary>
    /// Briefly places the focused card at its raised y to read world and spline-origin positions,
    /// then restores the local position; the sequence is killed first so a tween cannot move it in
    /// between.
    /// </summary>
    public void GetUnshiftedFocusedCardPosition(out Vector3 cardPosition, out Vector3 splineOriginPosition)
    {
        focusedCardPositionSequence?.Kill();

        var savedLocalPosition = focusedCardUI.transform.localPosition;
        focusedCardUI.transform.SetLocalPosition(y : focusedCardInitialPosition.y + focusedCardTweenDistance);

        cardPosition = focusedCardUI.transform.position;
        splineOriginPosition = focusedCardUI.GetTargetingSplineOriginPosition();

        focusedCardUI.transform.localPosition = savedLocalPosition;
    }

    /// <summary>
    /// Refreshes cost, text and edge highlight; null arguments are logged and skipped.
    /// </summary>
    public void UpdateCardUI(CardUI cardUI, CardState cardState, bool updateText = true, bool updateHighlight = true)
    {
        if (cardUI == null || cardState == null)
        {
            Log.Error(LogGroups.Gameplay, $"Trying to update CardUI [{cardUI}] in hand with CardState [{cardState}].");
            return;
        }

        // Without a room manager the index defaults to 0 and selectedRoom is null, which makes
        // every card unplayable below.
        int selectedRoomIndex = (roomManager?.GetSelectedRoom()).GetValueOrDefault();
        RoomState selectedRoom = roomManager?.GetRoom(selectedRoomIndex);

        if (updateText)
        {
            if (playerManager != null)
            {
                cardUI.UpdateCostLabel(cardState, relicManager, cardState.IsAffordable(playerManager.GetEnergy(), cardStatistics, monsterManager, heroManager, selectedRoom), cardState.GetCost(cardStatistics, monsterManager, heroManager, selectedRoom));
            }
            else
            {
                Log.Error(LogGroups.Gameplay, "Can't updateCostLabel on CardUI in hand because playerManager is null.");
            }
            cardUI.UpdateTextContent(cardState, cardStatistics);
        }
        
        // The focused card counts as focused only while it is visible.
        bool isCardSelectedOrFocused = selectionBehaviour.IsFocusedOrSelectedCard(cardUI) || (cardUI == focusedCardUI && focusedCardUI.IsCardVisible());
        bool isCardPlayable = !cardState.IsChampionCard();
        isCardPlayable = isCardPlayable && !cardState.HasTriggerType(CardTriggerType.OnUnplayed);
        isCardPlayable = isCardPlayable && selectedRoom != null && selectedRoom.IsRoomEnabled();
        // While a card is selected, only the selected or focused card can show as playable.
        isCardPlayable = isCardPlayable && (selectionBehaviour.IsCardSelected() ? isCardSelectedOrFocused : true);
        isCardPlayable = isCardPlayable && !selectionBehaviour.IsPlayingCard();
        isCardPlayable = isCardPlayable && CardUI.IsPlayableAndAffectsState(cardState, roomManager, cardManager, combatManager);

        if (updateHighlight)
        {
            var addGlow = false;
            var edgeType = CardUI.EdgeHighlight.Off;
            // During card selection, cards are outlined only if hand selection is showing and
            // accepts them, and glow instead while it is not yet showing.
            if (currentHandState == HandState.CardSelection)
            {
                if (handSelectionUI.IsShowing() && handSelectionUI.CanSelectCard(cardUI))
                    edgeType = CardUI.EdgeHighlight.Castable;
                else if (!handSelectionUI.IsShowing()) //Not "Choosing" yet
                    addGlow = true;
            }
            else if (isCardPlayable)
            {
                edgeType = CardUI.EdgeHighlight.Castable;
                // Selected is reserved for the visible focused card while a selection is active;
                // other playable cards get Castable.
                if (cardUI == focusedCardUI && focusedCardUI.IsCardVisible() && selectionBehaviour.IsCardSelected())
                    edgeType = CardUI.EdgeHighlight.Selected;
            }

            cardUI.SetEdgeFxActive(edgeType, addGlow);
        }
    }

    /// <summary>
    /// Tooltips are only turned off when the delayed coroutine was started, since the coroutine is
    /// what turns them on.
    /// </summary>
    public void HideFocusedCardTooltips()
    {
        if (showFocusedCardTooltipsCoroutine != null)
        {
            StopCoroutine(showFocusedCardTooltipsCoroutine);
            showFocusedCardTooltipsCoroutine = null;
            focusedCardUI.SetTooltipActive(false);
        }
    }

    /// <summary>
    /// Reverses ShowFocusedCardUI: the hidden card is snapped to the focused pose, shown again and
    /// relaid from there.
    /// </summary>
    public void HideFocusedCardUI(bool previouslySelected = false)
    {
        focusedCardPositionSequence?.Kill();

        HideFocusedCardTooltips();

        focusedCardUI.SetTooltipActive(false); // this is here just in case the timing of tooltips below shows
        focusedCardUI.SetCardVisible(false);
        focusedCardUI.EnableInteractivity(false);
        
        // Saved before hiddenCardIndex is reset to -1 below.
        var repositionIndex = hiddenCardIndex;

        if (hiddenCardUI != null)
        {
            PositionCardAsFocused(hiddenCardUI);
            // A card that needs no targeting spline and has left the hand stops taking input.
            if(!hiddenCardUI.ShouldUseTargetingSpline() && ( selectionBehaviour.IsCardOutOfHand(previouslySelected)))
            {
                hiddenCardUI.EnableInteractivity(false);
            }
            hiddenCardUI.SetCardVisible(true);
            hiddenCardUI.EnableHandInteractivity(false);
            hiddenCardUI = null;
            hiddenCardIndex = -1;
        }

        RepositionCards(repositionIndex, false);
    }
    
    public CardUI GetFocusedCardUI()
    {
        return focusedCardUI;
    }

    public void KillFocusedSequence()
    {
        focusedCardPositionSequence?.Kill();
    }

    /// <summary>
    /// Clears the layout tween first so it cannot pull the card back after its world pose, rotation
    /// and local scale are copied from the focused card.
    /// </summary>
    private void PositionCardAsFocused(CardUI card)
    {
        card.ClearRepositionAnimation();

        card.transform.position = focusedCardUI.transform.position;
        card.transform.rotation = focusedCardUI.transform.rotation;
        card.transform.localScale = focusedCardUI.transform.localScale;
    }

    private IEnumerator ShowFocusedCardTooltips(CardState cardState)
    {
        yield return CoreUtil.WaitForSecondsOrBreak(focusedCardTweenDuration + focusedCardTooltipsAdditionalDelay);
        focusedCardUI.UpdateTooltip(cardState);
    }

    /// <summary>
    /// Each output is null when triggeredUI is null or has no such sub-component.
    /// </summary>
    public static void TryGetTriggeredItems(IGameUIComponent triggeredUI, out CardUI triggeredCardUI, out RoomState triggeredRoom, out SpawnPointUI triggeredSpawnPointUI)
    {
        triggeredCardUI = triggeredUI != null ? triggeredUI.GetUISubComponent<CardUI>() : null;
        triggeredRoom = triggeredUI != null ? triggeredUI.GetUISubComponent<RoomState>() : null;
        triggeredSpawnPointUI = triggeredUI != null ? triggeredUI.GetUISubComponent<SpawnPointUI>() : null;
    }

    public void ShowCardsDrawnErrorMessage(CardSelectionBehaviour.SelectionError selectionError)
    {
        ShowCardSelectionErrorMessage(CardSelectionBehaviour.GetErrorMessage(selectionError), true);
    }

    /// <summary>
    /// The text is always replaced and the hide timer restarted; positioning and fade-in happen
    /// only when the message becomes visible.
    /// </summary>
    public void ShowCardSelectionErrorMessage(string errorMessage, bool useCenterPositioning = false)
    {
        TextMeshProHelper.SetTextSafe(selectionErrorMessage, errorMessage);

        if (!selectionErrorMessage.gameObject.activeSelf)
        {
            selectionErrorMessage.gameObject.SetActive(true);
            selectionErrorMessage.alpha = 0f;

            float errorMessageCenter = 0;
            useCenterPositioning = true;
            if (cardUIs.Count > 0 && !useCenterPositioning)
            {
                if (cardUIs.Count % 2 != 0)
                {
                    errorMessageCenter = cardUIs[cardUIs.Count / 2].transform.position.x;
                }
                else
                {
                    errorMessageCenter = (cardUIs[(cardUIs.Count / 2)].transform.position.x +
                                          cardUIs[(cardUIs.Count / 2) - 1].transform.position.x) / 2f;
                }
            }
            
            // With center positioning errorMessageCenter stays 0, so the message is placed at
            // world x 0; the backdrop follows it.
            selectionErrorMessage.transform.position = new Vector3(errorMessageCenter, selectionErrorMessage.transform.position.y, selectionErrorMessage.transform.position.z);
            errorBackdrop.transform.position = selectionErrorMessage.transform.position;

            errorMessageFadeTween?.Kill();
            errorMessageFadeTween = selectionErrorMessage.DOFade(1, errorMessageFadeDuration);
        }
        errorMessageDisplayTween?.Kill();
        // After the display time the message fades out in half the fade time, e.g. 1.5 s then 0.25
        // s, and is deactivated when the fade ends.
        errorMessageDisplayTween = DOVirtual.DelayedCall(errorMessageDuration, () =>
        {
            errorMessageFadeTween?.Kill();
            errorMessageFadeTween = selectionErrorMessage.DOFade(0, errorMessageFadeDuration / 2)
                .OnComplete(() => selectionErrorMessage.gameObject.SetActive(false));
        });
    }

    public void ShowHandSelectionErrorMessage()
    {
        ShowCardSelectionErrorMessage(CardSelectionBehaviour.GetErrorMessage(handSelectionUI.GetCurrentSelectionError()), true);
    }

    /// <summary>
    /// Hides the message immediately instead of fading it.
    /// </summary>
    public void HideCardSelectionErrorMessage()
    {
        errorMessageDisplayTween?.Kill();
        selectionErrorMessage.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Only animations with a discard effect are tracked, so drawn cards never appear in
    /// discardingCards.
    /// </summary>
    private void OnCardAddedAnimationStarted(CardUI cardUI, HandUI.DiscardEffect discardEffect)
    {
        if (discardEffect != HandUI.DiscardEffect.None)
        {
            discardingCards.Add(cardUI);
        }
    }

    /// <summary>
    /// Every finished movement relays the hand and dispatches discardAnimationSignal, whether or
    /// not the card was tracked.
    /// </summary>
    private void OnCardAddedAnimationFinished(CardUI cardUI)
    {
        RepositionCards();
        discardingCards.Remove(cardUI);
        discardAnimationSignal.Dispatch();
    }

    /// <summary>
    /// Moves the shared selected-card effect onto this card's background, stretching it to fill
    /// that rect; the local scale is saved and restored because SetParent keeps world scale by
    /// default.
    /// </summary>
    public void ShowSelectedCardFX(CardUI cardUI, bool hasExhaust = false)
    {
        if(currentCardSelectedFX != null)
        {
            Log.Warning(LogGroups.Gameplay, "Selected card FX is already being used elsewhere.");
        }

        focusedCardUI.SetEdgeFxActive(CardUI.EdgeHighlight.Selected);
        cardUI.SetEdgeFxActive(CardUI.EdgeHighlight.Selected);

        currentCardSelectedFX = hasExhaust ? cardWithExhaustSelectedFX : cardSelectedFX;
        var savedScale = currentCardSelectedFX.transform.localScale;

        currentCardSelectedFX.transform.SetParent(cardUI.GetBackgroundFXTransform());
        currentCardSelectedFX.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        currentCardSelectedFX.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        currentCardSelectedFX.transform.localRotation = Quaternion.identity;
        
        currentCardSelectedFX.transform.localScale = savedScale;
    }

    /// <summary>
    /// Returns the effect to cardFXContainer with its local scale preserved and frees it for the
    /// next card.
    /// </summary>
    public void HideSelectedCardFX()
    {
        if (currentCardSelectedFX == null)
        {
            return;
        }

        var savedScale = currentCardSelectedFX.transform.localScale;

        currentCardSelectedFX.transform.SetParent(cardFXContainer);
        currentCardSelectedFX.transform.localScale = savedScale;
        currentCardSelectedFX = null;
    }

    public void SetFocusedCardEdgeFx(CardUI.EdgeHighlight highlight)
    {
        if (focusedCardUI != null)
        {
            focusedCardUI.SetEdgeFxActive(highlight);
        }
    }

    /// <summary>
    /// Compares against each card's state, so a CardState is found while any CardUI showing it is
    /// still animating to a pile.
    /// </summary>
    public bool IsDiscardAnimationPlayingForCardState(CardState cardState)
    {
        foreach(var cardUI in discardingCards)
        {
            if(cardUI?.GetCardState() == cardState)
            {
                return true;
            }
        }
        return false;
    }
}
