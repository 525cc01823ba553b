/*
 * Drives one card's on-screen view: ApplyStateToUI copies a CardState and its managers into cached
 * fields, then rebuilds the frame, cost, health, ability, text, art and edge effects from them,
 * and OnLanguageChanged replays that call from the cache. SetUIState decides which face shows and
 * whether the card can be dragged, and the flip, draw and discard animations call it partway
 * through their tweens. Motion runs on DOTween sequences held in movementSequence,
 * drawAnimationDelay, repositioningSequence and cardTooltipSequence. CleanUpTweens completes or
 * kills all four, so starting a new spawn, transition or state application ends whatever was
 * running. Card art comes either from a pool or from a fresh instance, and CleanUpCardArtInstance
 * gives it back the same way.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class CardUI : MonoBehaviour, IDataView<CardUI.StateParams>, IDataViewBase, IDraftableUI, IGameUISubComponent
{
	/// <summary>
	/// Per-UI-state flags: ShowBack makes SetUIState show the back instead of the front, and
	/// ShowTooltips lets SetFocus schedule the normal tooltips.
	/// </summary>
	private struct DisplayOption
	{
		public bool ShowBack;

		public bool ShowTooltips;

		public DisplayOption(bool back, bool tooltips)
		{
			ShowBack = back;
			ShowTooltips = tooltips;
		}
	}

	public enum CardUIState
	{
		None,
		Hand,
		FaceDown,
		Screen,
		Locked,
		ScreenUpgrade,
		SpellMergeSelection
	}

	public enum EdgeHighlight
	{
		Off,
		Castable,
		Selected,
		Invalid,
		Purge,
		Duplicate
	}

	public enum MasteryType
	{
		None,
		Mastered,
		DivineMastered
	}

	/// <summary>
	/// Bundle used by the IDataView path; ApplyStateToUI(StateParams) unpacks it, setting the UI
	/// state before the card state and the count after it.
	/// </summary>
	public struct StateParams
	{
		public CardUIState uiState;

		public CardState cardState;

		public CardStatistics cardStats;

		public MonsterManager monsterManager;

		public HeroManager heroManager;

		public RelicManager relicManager;

		public SaveManager saveManager;

		public MasteryType masteryType;

		public int displayCount;
	}

	/// <summary>
	/// When true, UpdateTextContent passes false as the readable-text flag to GetCardText; it is
	/// set only through SetETLMode.
	/// </summary>
	private bool etlMode;

	/// <summary>
	/// Default for SetFocusedScale, which applies it only when the large UI scale preference is on.
	/// </summary>
	public const float LARGE_SCALE_FACTOR = 1.2f;

	/// <summary>
	/// Length of each half of FlipToUIState, so a full flip takes 0.4 seconds and the face swaps at
	/// 0.2.
	/// </summary>
	public const float TIME_TO_FLIP = 0.2f;

	[SerializeField]
	private Canvas cardCanvas;

	[SerializeField]
	private GameObject cardFront;

	[SerializeField]
	private GameObject cardBack;

	[SerializeField]
	private Color disabledCostColor;

	[SerializeField]
	private Color upgradedCostColor;

	[SerializeField]
	private Color upgradedTextColor;

	[SerializeField]
	private Color originalCostColor;

	[SerializeField]
	private AllGameData allGameData;

	[SerializeField]
	private Transform cardUIContainer;

	[Space]
	[SerializeField]
	private CardStatUpgradeVFX cardStatUpgradeVFX;

	[SerializeField]
	private Transform castableEdgeFXTransform;

	[SerializeField]
	private Transform selectedEdgeFXTransform;

	[SerializeField]
	private Transform invalidEdgeFXTransform;

	[SerializeField]
	private Transform purgeEdgeFXTransform;

	[SerializeField]
	private Transform duplicateEdgeFXTransform;

	[SerializeField]
	private Transform backgroundFxTransform;

	[SerializeField]
	private Transform freezeTriggerFxTransform;

	[SerializeField]
	private Transform freezeFxTransform;

	[SerializeField]
	private Transform enhanceFxTransform;

	[SerializeField]
	private Transform artAreaTransform;

	[SerializeField]
	private Transform targetingSplineOriginTransform;

	[SerializeField]
	private Ease repositionEaseType;

	[SerializeField]
	private CardTooltipContainer cardTooltipsUI;

	[Header("Card Layout")]
	[SerializeField]
	private CardFrameUI _cardFrame;

	[SerializeField]
	private PrimaryAbilityDisplay _abilityDisplay;

	[SerializeField]
	private GameObject _healthGeneric;

	[SerializeField]
	private TextMeshProUGUI _healthLabel;

	[SerializeField]
	private TextMeshProUGUI _costLabel;

	[SerializeField]
	private GameObject _costRoot;

	[SerializeField]
	private CardUpgradeDisplayContainer _cardUpgradeDisplayContainer;

	[Header("Card Count")]
	[SerializeField]
	private GameObject countRoot;

	[SerializeField]
	private TMP_Text countLabel;

	[Header("FX"), SerializeField, Tooltip("Champion cards have a special edge FX which is always active.")]
	private Transform _championEdgeFXTransform;

	[SerializeField, Tooltip("Reserve cards have a special edge FX")]
	private Transform _reserveEdgeFXTransform;

	[SerializeField]
	private Transform _positiveReserveEdgeFXTransform;

	[SerializeField]
	private Transform _corruptFXTransform;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string xCostFilterTextKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string nonPlayableFilterTextKey;

	[Header("Ineligible")]
	[SerializeField]
	private ContentTinter cardFrontTinter;

	[SerializeField]
	private TMP_Text filteredReasonLabel;

	/// <summary>
	/// Starts as None, which ApplyStateToUI warns about; None has an entry in the display table, so
	/// SetUIState still accepts it.
	/// </summary>
	private CardUIState currentUIState;

	private CardState currentCardState;

	/// <summary>
	/// When non-null, PerformingUpgrade returns true, which suppresses the temporary-modifier
	/// colouring, while its own cost, HP and damage boosts still colour the labels.
	/// </summary>
	private CardUpgradeState currentUpgradeState;

	private CardStatistics currentCardStats;

	private MonsterManager currentMonsterManager;

	private HeroManager currentHeroManager;

	private RelicManager currentRelicManager;

	private SaveManager currentSaveManager;

	private MasteryType currentMasteryType;

	private GameUISelectableButton button;

	private ToggleObjectOnSelect _uiSelectionIndicator;

	private RectTransform cardSelectableRectTransform;

	private Graphic2DInvisRaycastTarget cardGraphicComponent;

	private GameUIDraggableHelper draggableHelper;

	private GameObject cardArtVariantInstance;

	private GameObject cardArtVariantPrefab;

	private CardArtPool cardArtVariantPool;

	private Image cardBackImage;

	private Sequence cardTooltipSequence;

	private Sequence movementSequence;

	private Tween drawAnimationDelay;

	private Sequence repositioningSequence;

	/// <summary>
	/// Set by AnimatePlay until its lift tween completes; DoLocalRepositioning returns early while
	/// it is set so the hand layout does not pull the card back down mid-lift. ApplyStateToUI also
	/// clears it.
	/// </summary>
	private bool playAnimationActive;

	/// <summary>
	/// While true, RefreshHandInteractivityBounds leaves the selectable rect alone, keeping the
	/// enlarged hit area set by EnableHandInteractivity.
	/// </summary>
	private bool handInteractivityEnabled;

	/// <summary>
	/// Preview data and its flag are copied into the tooltip container only when a focus tooltip
	/// sequence completes, not when they are set.
	/// </summary>
	private CardUpgradeData synthesisPreviewData;

	private bool onlyShowSynthesisPreviewTooltips;

	private const float CARD_POSITIONAL_OFFSET_X = 50f;

	/// <summary>
	/// Above this many cards, AnimateCardAdded fits the whole row into the width of five cards, so
	/// the cards overlap.
	/// </summary>
	private const int MAX_CARDS_TO_SHOW_NORMAL = 5;

	/// <summary>
	/// Moves the bottom edge of the selectable rect 200 units down while hand interactivity is on.
	/// </summary>
	private const float CARD_HAND_INTERACT_OFFSET = -200f;

	/// <summary>
	/// Inset applied to the outer side of the first and last cards' hit areas in a hand of two or
	/// more.
	/// </summary>
	private const float CARD_HAND_EDGE_OFFSET = 20f;

	private bool _cachedCardIsChampion;

	/// <summary>
	/// Starts as Invalid so the first ApplyStateToUI with any other card type runs SetCardLayout.
	/// </summary>
	private CardType _cachedCardType = CardType.Invalid;

	public IGameUIComponent SelectableUI
	{
		get
		{
			// Lazy lookup that includes inactive children, unlike the search in Awake.
			return button ?? (button = GetComponentInChildren<GameUISelectableButton>(true));
		}
	}

	public ToggleObjectOnSelect UISelectionIndicator
	{
		get
		{
			// Reads only from the button field and does not trigger the SelectableUI lookup, so it
			// yields null until the button has been found.
			return _uiSelectionIndicator ?? (_uiSelectionIndicator = button?.GetComponent<ToggleObjectOnSelect>());
		}
	}

	private BalanceData.AnimationTimingData animationTimingData
	{
		get
		{
			// Fetched from balance data on each read rather than cached.
			return allGameData.GetBalanceData().GetAnimationTimingData();
		}
	}

	public RectTransform rectTransform { get; private set; }

	public Transform rootTransform
	{
		get
		{
			return base.transform;
		}
	}

	public Transform contentTransform
	{
		get
		{
			return cardUIContainer;
		}
	}

	public bool IsAnimating
	{
		get
		{
			// True only while the movement sequence or the draw delay is active and playing; the
			// repositioning, tooltip and AnimatePlay tweens do not count.
			return (movementSequence != null && movementSequence.IsActive() && movementSequence.IsPlaying()) || (drawAnimationDelay != null && drawAnimationDelay.IsActive() && drawAnimationDelay.IsPlaying());
		}
	}

	/// <summary>
	/// Holds an entry for each of the seven CardUIState values; SetUIState and SetFocus index it
	/// directly, so a state without an entry would throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<CardUIState, DisplayOption> UIStateToDisplayOptions = new Dictionary<CardUIState, DisplayOption>
	{
		{
			CardUIState.None,
			new DisplayOption(false, false)
		},
		{
			CardUIState.Hand,
			new DisplayOption(false, true)
		},
		{
			CardUIState.FaceDown,
			new DisplayOption(true, false)
		},
		{
			CardUIState.Screen,
			new DisplayOption(false, true)
		},
		{
			CardUIState.ScreenUpgrade,
			new DisplayOption(false, true)
		},
		{
			CardUIState.SpellMergeSelection,
			new DisplayOption(false, true)
		},
		{
			CardUIState.Locked,
			new DisplayOption(true, false)
		}
	};

	private void Awake()
	{
		// Keeps a button already found by SelectableUI; the rect found here is what
		// EnableHandInteractivity and RefreshHandInteractivityBounds resize.
		button = button ?? GetComponentInChildren<GameUISelectableButton>();
		cardSelectableRectTransform = button.GetComponent<RectTransform>();
		cardGraphicComponent = GetComponentInChildren<Graphic2DInvisRaycastTarget>();
		rectTransform = GetComponent<RectTransform>();
		cardBackImage = cardBack.GetComponent<Image>();
	}

	private void OnEnable()
	{
		// Paired with the removal in OnDisable, so only enabled cards re-render on a language
		// change.
		CoreSignals.LanguageChanged.AddListener(OnLanguageChanged);
	}

	private void OnDisable()
	{
		CoreSignals.LanguageChanged.RemoveListener(OnLanguageChanged);
	}

	private void OnDestroy()
	{
		// Kills without completing, so no completion callbacks run on an object being destroyed.
		base.transform.DOKill();
		cardUIContainer.DOKill();
		CleanUpTweens(true);
	}

	public Tween AnimatePlay(bool discarding, float delay = 0f)
	{
		// The lift is relative to the current position and equals 10% of the card height; a
		// 300-unit card rises 30 units.
		float duration = animationTimingData.cardPlayAnimationDuration;
		float liftHeight = rectTransform.rect.height * 0.1f;
		// Stops any hand-layout tween so it cannot move the card during the lift, and zeroes the
		// rotation so the lift goes straight up.
		ClearRepositionAnimation();
		base.transform.localEulerAngles = Vector3.zero;
		playAnimationActive = true;
		// The tween is not stored in any field, so CleanUpTweens never touches it; if it is killed
		// before finishing, playAnimationActive stays set until ApplyStateToUI clears it.
		return base.transform.DOLocalMoveY(liftHeight, duration).SetRelative().SetEase(discarding ? Ease.InCubic : Ease.InOutQuad)
			.SetDelay(delay)
			.OnComplete(delegate
			{
				playAnimationActive = false;
			});
	}

	/// <summary>
	/// Moves, scales and rotates together from time zero over the same duration; the previous
	/// sequence is killed rather than completed, so the card carries on from its current pose.
	/// </summary>
	public void DoLocalRepositioning(Vector3 position, float rotation, float scale, float handRepositionDuration)
	{
		if (playAnimationActive)
		{
			return;
		}
		repositioningSequence?.Kill();
		repositioningSequence = DOTween.Sequence();
		repositioningSequence.Insert(0f, base.transform.DOLocalMove(position, handRepositionDuration).SetEase(repositionEaseType));
		repositioningSequence.Insert(0f, base.transform.DOScale(scale, handRepositionDuration).SetEase(repositionEaseType));
		repositioningSequence.Insert(0f, base.transform.DOLocalRotate(new Vector3(0f, 0f, rotation), handRepositionDuration).SetEase(repositionEaseType));
		// Visibility is checked when the tween is scheduled, not when it completes.
		if (IsCardVisible())
		{
			repositioningSequence.OnComplete(delegate
			{
				EnableInteractivity(true);
			});
		}
	}

	public void ClearRepositionAnimation()
	{
		repositioningSequence?.Kill();
	}

	/// <summary>
	/// Targetless cards skip the spline; with no card state the answer defaults to true.
	/// </summary>
	public bool ShouldUseTargetingSpline()
	{
		if (currentCardState != null)
		{
			return !currentCardState.GetTargetless();
		}
		return true;
	}

	/// <summary>
	/// Has two modes. Row mode, used for a multi-card showcase when no slots are taken yet, lays
	/// the cards out centred on cardAddedArea and neither records a slot nor calls the callback.
	/// Otherwise the card takes the next free slot around the centre, records it in the shared list
	/// and reports it to the callback when the sequence ends.
	/// </summary>
	public Sequence AnimateCardAdded(Vector3 cardAddedArea, CardAnimator.CardAnimationParameters parameters, Vector3 sourceLocation, float postAnimationDelay, ref List<int> existingCardPositionIndexes, Action<int> callback)
	{
		int currentCardIndex = parameters.currentCardIndex;
		int maxCardsToShowcase = parameters.maxCardsToShowcase;
		if (maxCardsToShowcase > 1 && existingCardPositionIndexes.Count == 0)
		{
			// Row layout puts index 0 in the rightmost slot and each higher index one slot further
			// left. With a width of 200 and 3 cards: the row is 700 wide, x starts at -250, moves
			// to +250 for index 0, then 0 and -250 for indexes 1 and 2.
			Vector3 rowTargetPoint = base.transform.parent.InverseTransformPoint(cardAddedArea);
			if (maxCardsToShowcase <= MAX_CARDS_TO_SHOW_NORMAL)
			{
				float rowWidth = rectTransform.rect.width * (float)maxCardsToShowcase + CARD_POSITIONAL_OFFSET_X * (float)Mathf.Max(0, maxCardsToShowcase - 1);
				rowTargetPoint.x -= rowWidth / 2f - rectTransform.rect.width / 2f;
				rowTargetPoint.x += (float)(maxCardsToShowcase - 1) * (rectTransform.rect.width + CARD_POSITIONAL_OFFSET_X);
				for (int i = 0; i < currentCardIndex; i++)
				{
					rowTargetPoint.x -= rectTransform.rect.width + CARD_POSITIONAL_OFFSET_X;
				}
			}
			else
			{
				// With more than five cards the spacing is the five-card row width divided by the
				// count. With a width of 200 and 8 cards: the row is 1200 wide and the step is
				// 150, so index 0 sits at +550 and index 7 at -500.
				float rowWidth = rectTransform.rect.width * MAX_CARDS_TO_SHOW_NORMAL + CARD_POSITIONAL_OFFSET_X * (float)Mathf.Max(0, MAX_CARDS_TO_SHOW_NORMAL - 1);
				rowTargetPoint.x -= rowWidth / 2f - rectTransform.rect.width / 2f;
				rowTargetPoint.x += (float)(maxCardsToShowcase - 1) * (rowWidth / (float)maxCardsToShowcase);
				for (int j = 0; j < currentCardIndex; j++)
				{
					rowTargetPoint.x -= rowWidth / (float)maxCardsToShowcase;
				}
			}
			Vector3 rowSpawnPoint = rowTargetPoint;
			// With no source pile the spawn point equals the target, so AnimateSpawn places the
			// card directly instead of flying it in.
			if (parameters.sourcePile != CardPile.None)
			{
				rowSpawnPoint = sourceLocation;
			}
			return AnimateSpawn(rowSpawnPoint, rowTargetPoint, parameters, postAnimationDelay);
		}
		// Slot search order is 0, -1, 1, -2, 2 and so on: each pass tries the negative slot first
		// and takes the positive one when the loop condition finds it free. For example, with {0,
		// -1} taken the loop exits with 1.
		int positionIndex = 0;
		while (existingCardPositionIndexes.Contains(positionIndex))
		{
			positionIndex++;
			if (!existingCardPositionIndexes.Contains(-1 * positionIndex))
			{
				positionIndex *= -1;
				break;
			}
		}
		existingCardPositionIndexes.Add(positionIndex);
		Vector3 targetPoint = base.transform.parent.InverseTransformPoint(cardAddedArea);
		// Each slot step is one card width plus 50 in the sign's direction; with a width of 200,
		// slot -2 sits 500 units left of the centre.
		for (int k = 0; k < Mathf.Abs(positionIndex); k++)
		{
			targetPoint.x += Mathf.Sign(positionIndex) * (rectTransform.rect.width + CARD_POSITIONAL_OFFSET_X);
		}
		Vector3 spawnPoint = targetPoint;
		if (parameters.sourcePile != CardPile.None)
		{
			spawnPoint = sourceLocation;
		}
		Sequence sequence = AnimateSpawn(spawnPoint, targetPoint, parameters, postAnimationDelay);
		TweenSettingsExtensions.AppendCallback(sequence, delegate
		{
			callback(positionIndex);
		});
		return sequence;
	}

	/// <summary>
	/// The target is converted from world space to parent space; Y eases with InBack so the card
	/// dips before it travels, while X eases smoothly, all over the discard duration.
	/// </summary>
	public Sequence AnimateMovement(Vector3 targetPosition, Vector3 targetRotation, float targetScale, float delay = 0f)
	{
		Vector3 localTargetPosition = base.transform.parent.InverseTransformPoint(targetPosition);
		Sequence sequence = DOTween.Sequence();
		sequence.Insert(0f, base.transform.DOLocalMoveY(localTargetPosition.y, animationTimingData.cardDiscardAnimationDuration).SetEase(Ease.InBack));
		sequence.Join(base.transform.DOLocalMoveX(localTargetPosition.x, animationTimingData.cardDiscardAnimationDuration).SetEase(Ease.InOutQuad));
		sequence.Join(base.transform.DOLocalRotate(targetRotation, animationTimingData.cardDiscardAnimationDuration).SetEase(Ease.InBack));
		sequence.Join(base.transform.DOScale(targetScale, animationTimingData.cardDiscardAnimationDuration).SetEase(Ease.InBack));
		return sequence;
	}

	public Sequence AnimateDiscard(Vector3 discardPilePosition, float delay = 0f)
	{
		Vector3 localDiscardPilePosition = base.transform.parent.InverseTransformPoint(discardPilePosition);
		// Goes through the non-hand branch of AnimateTransition: the card ends face down with no
		// rotation, shrinks to the default scale of 0.2 and fades its back to 25% alpha.
		return AnimateTransition(localDiscardPilePosition, 0f, false, false, delay);
	}

	public void AnimateDraw(HandUI handUI, CardManager cardManager, Vector3 drawPilePosition, Func<CardUI, bool, Vector3> positionGetter, Func<CardUI, float> rotationGetter, GameVFXManager vfxManager, float delay = 0f, HandUI.DrawSource source = HandUI.DrawSource.Deck, CardState sourceCard = null, int cardDrawIndex = 1, int totalCardsDrawn = 1)
	{
		// Starts at the draw pile, face down, hidden and at zero scale; CleanUpTweens completes
		// earlier sequences before the new delay is stored, so IsAnimating reports true during the
		// wait.
		base.transform.position = drawPilePosition;
		SetUIState(CardUIState.FaceDown);
		SetCardVisibleAndInteractable(false);
		GameObjectUtil.SetScale(base.transform, 0f, 0f, 0f);
		CleanUpTweens();
		drawAnimationDelay = DOVirtual.DelayedCall(delay, delegate
		{
			// Consumed cards are handed to AnimateReform, and the early return skips the
			// SetCardVisible below; that path makes the card visible only in its completion
			// callback.
			if (source == HandUI.DrawSource.Consume)
			{
				AnimateReform(handUI, cardManager, positionGetter, rotationGetter, sourceCard, cardDrawIndex, totalCardsDrawn);
				return;
			}
			else
			{
				CardTrail cardTrail = vfxManager.CardTrailManager.AttachTrail(base.transform, CardTrailManager.TrailType.Normal, CardTrailManager.TrailLocation.Hand);
				Vector3 targetPosition = positionGetter(this, false);
				float targetRotation = rotationGetter(this);
				AnimateTransition(targetPosition, targetRotation, true, false, 0f, source, handUI.CardUIScale).OnComplete(delegate
				{
					GameObjectUtil.SetScale(base.transform, handUI.CardUIScale, handUI.CardUIScale, handUI.CardUIScale);
					// On landing the card is enabled only if it is still in the hand and the hand
					// is not hidden, then the whole hand is laid out again and the trail is
					// released.
					bool isEnabled = cardManager.IsCardInHand(GetCardState());
					if (handUI != null)
					{
						isEnabled &= handUI.CurrentState != HandUI.HandState.Hidden;
					}
					SetCardVisibleAndInteractable(isEnabled, handUI);
					handUI.RepositionCards();
					vfxManager.CardTrailManager.ReleaseTrail(cardTrail, false);
				});
			}
			// Runs right after the flight starts, so the card shows while it grows from zero
			// scale.
			SetCardVisible();
		});
	}

	/// <summary>
	/// Sends the move through the CardAnimator signal rather than tweening here. The target is
	/// asked for with the flag true, while the completion callback snaps to the position for false,
	/// the hand rotation and the hand scale.
	/// </summary>
	private void AnimateReform(HandUI handUI, CardManager cardManager, Func<CardUI, bool, Vector3> positionGetter, Func<CardUI, float> rotationGetter, CardState sourceCard, int cardDrawIndex = 1, int totalCardsDrawn = 1)
	{
		SetUIState(CardUIState.Hand);
		SetCardVisibleAndInteractable(false);
		Vector3 targetPosition = positionGetter(this, true);
		float targetRotation = rotationGetter(this);
		CardAnimator.CardAnimationParameters cardAnimationParameters = CardAnimator.CardAnimationParameters.FromCardState(GetCardState(), handUI, targetPosition, new Vector3(0f, 0f, targetRotation));
		cardAnimationParameters.targetScale = handUI.CardUIScale;
		cardAnimationParameters.currentCardIndex = cardDrawIndex;
		cardAnimationParameters.maxCardsToShowcase = totalCardsDrawn;
		// Only a source card linked to the balance data's reform class makes the card come from
		// the exhausted pile with showingReform set, which turns off AnimateSpawn's delayed
		// reveal.
		if (sourceCard != null && sourceCard.GetLinkedClassID() == allGameData.GetBalanceData().GetReformClassData().GetID())
		{
			cardAnimationParameters.sourcePile = CardPile.ExhaustedPile;
			cardAnimationParameters.showingReform = true;
		}
		cardAnimationParameters.animCompleteCallback = delegate
		{
			base.transform.localPosition = positionGetter(this, false);
			base.transform.localEulerAngles = new Vector3(0f, 0f, targetRotation);
			GameObjectUtil.SetScale(base.transform, handUI.CardUIScale, handUI.CardUIScale, handUI.CardUIScale);
			bool isEnabled = cardManager.IsCardInHand(GetCardState());
			if (handUI != null)
			{
				isEnabled &= handUI.CurrentState != HandUI.HandState.Hidden;
			}
			SetCardVisibleAndInteractable(isEnabled, handUI);
		};
		CardAnimator.DoCardMovementAnimation.Dispatch(cardAnimationParameters);
	}

	private Sequence AnimateSpawn(Vector3 spawnPoint, Vector3 targetPoint, CardAnimator.CardAnimationParameters parameters, float postAnimationDelay = 0f)
	{
		bool allowDelayedReveal = !parameters.showingReform;
		CardPile sourcePile = parameters.sourcePile;
		CleanUpTweens();
		movementSequence = DOTween.Sequence();
		float scaleDuration = animationTimingData.cardAddedAnimationDuration;
		// The card flies only when the spawn and target differ and a HandUI is given; otherwise it
		// is placed at the target in local space and only scales in.
		bool fliesIn = spawnPoint != targetPoint && parameters.handUI != null;
		if (fliesIn)
		{
			// A card flying from the exhausted pile is not made visible here.
			if (sourcePile != CardPile.ExhaustedPile)
			{
				SetCardVisible();
			}
			// Scale duration picks the added duration, then the draw duration when flying, and the
			// consume-return duration for the exhausted pile overrides both.
			scaleDuration = animationTimingData.cardDrawAnimationDuration;
			base.transform.position = parameters.handUI.WorldToScreenPoint(spawnPoint);
			HandUI.DrawSource source = HandUI.DrawSource.Deck;
			// Exhausted maps to Consume, which gives AnimateTransition its longer, higher arc;
			// eaten maps to Eaten; everything else flies as a deck draw.
			if (sourcePile == CardPile.ExhaustedPile)
			{
				source = HandUI.DrawSource.Consume;
			}
			else if (sourcePile == CardPile.EatenPile)
			{
				source = HandUI.DrawSource.Eaten;
			}
			// ignoreScale is true so only the scale tween below changes the card's size.
			movementSequence.Insert(0f, AnimateTransition(targetPoint, 0f, true, parameters.showingReform, 0f, source, parameters.handUI.CardUIScale, true));
		}
		else
		{
			base.transform.localPosition = targetPoint;
		}
		if (sourcePile == CardPile.ExhaustedPile)
		{
			scaleDuration = animationTimingData.cardConsumeReturnAnimationDuration;
		}
		movementSequence.Insert(0f, base.transform.DOScale(1f, scaleDuration).SetEase(Ease.OutQuad));
		// Appended after all inserted tweens, so the sequence end, and with it the
		// AnimateCardAdded callback, waits this much longer.
		movementSequence.AppendInterval(postAnimationDelay);
		// A card that is placed rather than flown is revealed after the spawn VFX delay, except
		// during a reform.
		if (allowDelayedReveal && !fliesIn)
		{
			movementSequence.InsertCallback(animationTimingData.cardSpawnVFXDelay, delegate
			{
				SetCardVisible();
			});
		}
		return movementSequence;
	}

	private Sequence AnimateTransition(Vector3 targetPoint, float targetRotation, bool intoHand, bool showingReform = false, float delay = 0f, HandUI.DrawSource source = HandUI.DrawSource.Deck, float targetScale = 0.2f, bool ignoreScale = false)
	{
		// The arc rises a third of the card height; for a card moving into the hand from a
		// consume, it instead uses the consume-return duration and a full card height. A 300-unit
		// card arcs 99 units normally and 300 on a consume return.
		float duration = (intoHand ? animationTimingData.cardDrawAnimationDuration : animationTimingData.cardDiscardAnimationDuration);
		float arcHeight = rectTransform.rect.height * 0.33f;
		bool isConsumeReturn = false;
		if (source == HandUI.DrawSource.Consume && intoHand)
		{
			duration = animationTimingData.cardConsumeReturnAnimationDuration;
			if (intoHand)
			{
				isConsumeReturn = true;
				arcHeight = rectTransform.rect.height;
			}
		}
		CleanUpTweens();
		movementSequence = DOTween.Sequence();
		// Rise and fall each take half the duration. The fall is appended, so with a delay of d it
		// runs from d+duration/2 to d+duration.
		movementSequence.Insert(delay, base.transform.DOLocalMoveY(base.transform.localPosition.y + arcHeight, duration / 2f).SetEase(Ease.OutQuad));
		movementSequence.Append(base.transform.DOLocalMoveY(targetPoint.y, duration / 2f).SetEase(Ease.InQuad));
		if (isConsumeReturn)
		{
			movementSequence.Insert(delay, base.transform.DOLocalMoveX(targetPoint.x, duration).SetEase(Ease.InOutQuad));
		}
		else
		{
			movementSequence.Insert(delay, base.transform.DOLocalMoveX(targetPoint.x, duration).SetEase(Ease.InOutQuad));
		}
		if (!ignoreScale)
		{
			// Join puts the back-colour fade at the same start as the scale tween, so a discard
			// shrinks and fades together from the delay.
			Tweener scaleTween = base.transform.DOScale(targetScale, duration).SetEase(intoHand ? Ease.OutQuad : Ease.InQuad);
			movementSequence.Insert(delay, scaleTween);
			if (!intoHand)
			{
				Color color = Color.white;
				color.a = 0.25f;
				movementSequence.Join(DOTweenModuleUI.DOColor(cardBackImage, color, duration).SetEase(Ease.InQuad));
			}
		}
		// The rotation starts at duration/2 with no delay added, so with a nonzero delay it starts
		// early compared with the movement.
		movementSequence.Insert(duration / 2f, base.transform.DOLocalRotate(new Vector3(0f, 0f, targetRotation), duration / 2f));
		CardUIState targetUIState = (intoHand ? CardUIState.Hand : CardUIState.FaceDown);
		// The flip starts at the delay and swaps the face 0.2 seconds later, to Hand when going
		// into the hand and FaceDown otherwise.
		movementSequence.Insert(delay, FlipToUIState(targetUIState));
		return movementSequence;
	}

	/// <summary>
	/// Activates the object before applying, so a view cleared earlier shows again.
	/// </summary>
	void IDataView<StateParams>.Set(StateParams data, int index)
	{
		base.gameObject.SetActive(true);
		ApplyStateToUI(data);
	}

	/// <summary>
	/// Only deactivates; the cached state and art instance stay until the next apply.
	/// </summary>
	void IDataViewBase.Clear()
	{
		base.gameObject.SetActive(false);
	}

	public void ApplyStateToUI(StateParams stateParams)
	{
		// The UI state goes first because UpdateCardLayout and SetDisabled read currentUIState;
		// the count goes last because the inner overload resets it to 1.
		SetUIState(stateParams.uiState);
		ApplyStateToUI(stateParams.cardState, stateParams.cardStats, stateParams.monsterManager, stateParams.heroManager, stateParams.relicManager, stateParams.saveManager, stateParams.masteryType);
		SetCount(stateParams.displayCount);
	}

	/// <summary>
	/// Requires a non-null cardState. By default, running sequences are completed, jumping to their
	/// end and firing their callbacks, before the cached state is replaced.
	/// </summary>
	public void ApplyStateToUI(CardState cardState, CardStatistics cardStats, MonsterManager monsterManager, HeroManager heroManager, RelicManager relicManager, SaveManager saveManager, MasteryType masteryType, bool cleanupTweens = true, CardUpgradeState cardUpgradeState = null, CardArtPool cardArtPool = null)
	{
		if (cleanupTweens)
		{
			CleanUpTweens();
		}
		if (currentUIState == CardUIState.None)
		{
			Log.Warning(LogGroups.Gameplay, "CardUI should be associated with some state before it is used.");
		}
		currentCardState = cardState;
		currentUpgradeState = cardUpgradeState;
		playAnimationActive = false;
		handInteractivityEnabled = false;
		currentCardStats = cardStats;
		currentMonsterManager = monsterManager;
		currentHeroManager = heroManager;
		currentRelicManager = relicManager;
		currentSaveManager = saveManager;
		currentMasteryType = masteryType;
		// The mastery frame is None when the mastery type is None or there is no save manager; the
		// upgrade state reaches the frame only when it is a unit synthesis upgrade.
		UpdateCardLayout(cardState, (currentMasteryType == MasteryType.None || saveManager == null) ? MasteryFrameType.None : saveManager.GetActiveMasteryFrameType(), relicManager, (currentUpgradeState != null && currentUpgradeState.IsUnitSynthesisUpgrade()) ? currentUpgradeState : null);
		UpdateHealthLabel(cardState);
		// Always drawn as affordable here; only other callers of UpdateCostLabel pass false.
		UpdateCostLabel(cardState, relicManager, true, cardState.GetCost(cardStats, monsterManager, heroManager));
		UpdateTextContent(cardState, cardStats);
		ApplyOverrideCardArt(cardState, cardArtPool);
		SetDisabled(cardState.CurrentDisabledReason);
		SetCount(1);
		// Names the GameObject after the card title.
		base.name = "CardUI: " + cardState.GetTitle();
	}

	public void ShowUpgradeSlots(int minimumSlotCount)
	{
		// Needs ApplyStateToUI to have run first, since it reads currentCardState.
		_cardUpgradeDisplayContainer.DisplayUpgrades(currentCardState.GetCardStateModifiers()?.GetCardUpgrades(), currentCardState.GetTemporaryCardStateModifiers()?.GetCardUpgrades(), minimumSlotCount);
	}

	/// <summary>
	/// Builds a sequence of steps that each update one part, light its VFX and play two sounds,
	/// with a delayBetweenStatUpgrade gap after each step unless immediate. The order is cost,
	/// size, text, then monster damage and health. Changes are detected against currentCardState,
	/// which this method does not replace. For example, a cost and text change, not immediate,
	/// gives additionalDelay of three gaps: the leading one plus one per step.
	/// </summary>
	public Sequence DoUpgradeSequence(CardState upgradedCardState, out float additionalDelay, CardStatistics cardStats, SaveManager saveManager, MonsterManager monsterManager, HeroManager heroManager, RelicManager relicManager, bool immediate = false, bool showStatUpgrades = true)
	{
		Sequence sequence = DOTween.Sequence();
		additionalDelay = 0f;
		// Captured by every callback, so the numbered sound suffix counts 0, 1, 2 in the order the
		// steps fire; in immediate mode no sounds play and it stays 0.
		int currentUpgrade = 0;
		// The upgrade slots change at once rather than as a step of the sequence.
		_cardUpgradeDisplayContainer.DisplayUpgrades(upgradedCardState.GetCardStateModifiers()?.GetCardUpgrades(), upgradedCardState.GetTemporaryCardStateModifiers()?.GetCardUpgrades());
		if (!immediate)
		{
			additionalDelay += saveManager.GetActiveTiming().delayBetweenStatUpgrade;
			sequence.AppendInterval(saveManager.GetActiveTiming().delayBetweenStatUpgrade);
		}
		if (ShouldShowCostUpgrade(upgradedCardState, cardStats, monsterManager, heroManager))
		{
			sequence.AppendCallback(delegate
			{
				UpdateCostLabel(upgradedCardState, relicManager, true, upgradedCardState.GetCost(cardStats, monsterManager, heroManager));
				cardStatUpgradeVFX.EmberCostUpgradeVFX.SetActive(true);
				if (!immediate)
				{
					SoundManager.PlaySfxSignal.Dispatch("Upgrade_Stat_Cost");
					SoundManager.PlaySfxSignal.Dispatch($"Upgrade_Stat_{currentUpgrade}");
					currentUpgrade++;
				}
			});
			if (!immediate)
			{
				additionalDelay += saveManager.GetActiveTiming().delayBetweenStatUpgrade;
				sequence.AppendInterval(saveManager.GetActiveTiming().delayBetweenStatUpgrade);
			}
		}
		if (currentCardState.GetSize() != upgradedCardState.GetSize())
		{
			sequence.AppendCallback(delegate
			{
				_cardFrame.SetUpFrame(upgradedCardState, _cachedCardIsChampion, currentMasteryType, saveManager.GetActiveMasteryFrameType());
				cardStatUpgradeVFX.GetCapacityUpgradeVFX(upgradedCardState.GetSize()).SetActive(true);
				if (!immediate)
				{
					SoundManager.PlaySfxSignal.Dispatch("Upgrade_Stat_Capacity");
					SoundManager.PlaySfxSignal.Dispatch($"Upgrade_Stat_{currentUpgrade}");
					currentUpgrade++;
				}
			});
			if (!immediate)
			{
				additionalDelay += saveManager.GetActiveTiming().delayBetweenStatUpgrade;
				sequence.AppendInterval(saveManager.GetActiveTiming().delayBetweenStatUpgrade);
			}
		}
		string cardText = currentCardState.GetCardText(cardStats, saveManager);
		string upgradedCardText = upgradedCardState.GetCardText(cardStats, saveManager);
		// Skipped when the upgraded text is empty, even if the current text differs.
		if (!string.IsNullOrEmpty(upgradedCardText) && !upgradedCardText.Equals(cardText))
		{
			sequence.AppendCallback(delegate
			{
				UpdateTextContent(upgradedCardState, cardStats);
				cardStatUpgradeVFX.CardTextUpgradeVFX.SetActive(true);
				if (!immediate)
				{
					SoundManager.PlaySfxSignal.Dispatch("Upgrade_Stat_Text");
					SoundManager.PlaySfxSignal.Dispatch($"Upgrade_Stat_{currentUpgrade}");
					currentUpgrade++;
				}
			});
			if (!immediate)
			{
				additionalDelay += saveManager.GetActiveTiming().delayBetweenStatUpgrade;
				sequence.AppendInterval(saveManager.GetActiveTiming().delayBetweenStatUpgrade);
			}
		}
		if (upgradedCardState.GetCardType() == CardType.Monster)
		{
			// Shown only when both damage strings are non-empty and differ. The VFX is the attack
			// one for attackers, the heal one for healers, and none otherwise.
			if (!string.IsNullOrEmpty(currentCardState.GetDamageString()) && !string.IsNullOrEmpty(upgradedCardState.GetDamageString()) && !currentCardState.GetDamageString().Equals(upgradedCardState.GetDamageString()))
			{
				sequence.AppendCallback(delegate
				{
					UpdateAbility(upgradedCardState, CardType.Monster, _cachedCardIsChampion);
					GameObject upgradeVFX = null;
					if (upgradedCardState.GetSpawnCharacterData().GetCanAttack())
					{
						upgradeVFX = cardStatUpgradeVFX.AttackStatUpgradeVFX;
					}
					else if (upgradedCardState.GetSpawnCharacterData().IsHealer())
					{
						upgradeVFX = cardStatUpgradeVFX.HealHStatUpgradeVFX;
					}
					if (upgradeVFX != null)
					{
						upgradeVFX.SetActive(true);
					}
					if (!immediate)
					{
						SoundManager.PlaySfxSignal.Dispatch("Upgrade_Stat_Attack");
						SoundManager.PlaySfxSignal.Dispatch($"Upgrade_Stat_{currentUpgrade}");
						currentUpgrade++;
					}
				});
				if (!immediate)
				{
					additionalDelay += saveManager.GetActiveTiming().delayBetweenStatUpgrade;
					sequence.AppendInterval(saveManager.GetActiveTiming().delayBetweenStatUpgrade);
				}
			}
			if (upgradedCardState.GetHealth() != currentCardState.GetHealth())
			{
				sequence.AppendCallback(delegate
				{
					UpdateHealthLabel(upgradedCardState);
					cardStatUpgradeVFX.HealthStatUpgradeVFX.SetActive(true);
					if (!immediate)
					{
						SoundManager.PlaySfxSignal.Dispatch("Upgrade_Stat_Health");
						SoundManager.PlaySfxSignal.Dispatch($"Upgrade_Stat_{currentUpgrade}");
						currentUpgrade++;
					}
				});
				if (!immediate)
				{
					additionalDelay += saveManager.GetActiveTiming().delayBetweenStatUpgrade;
					sequence.AppendInterval(saveManager.GetActiveTiming().delayBetweenStatUpgrade);
				}
			}
		}
		return sequence;
	}

	/// <summary>
	/// Switching to or from the X-cost type always counts; otherwise only a change in the computed
	/// cost does. For example, 2 to 1 shows, while two X-cost states with the same numeric cost do
	/// not.
	/// </summary>
	private bool ShouldShowCostUpgrade(CardState upgradedCardState, CardStatistics cardStats, MonsterManager monsterManager, HeroManager heroManager)
	{
		if (upgradedCardState.IsConsumeRemainingEnergyCostType() != currentCardState.IsConsumeRemainingEnergyCostType())
		{
			return true;
		}
		if (currentCardState.GetCost(cardStats, monsterManager, heroManager) == upgradedCardState.GetCost(cardStats, monsterManager, heroManager))
		{
			return false;
		}
		return true;
	}

	public CardState GetCardState()
	{
		return currentCardState;
	}

	public Transform GetFreezeTriggerFxTransform()
	{
		return freezeTriggerFxTransform.OrNull();
	}

	/// <summary>
	/// Only monsters get a label; other types leave it untouched. The upgraded colour comes from
	/// temporary HP mods outside an upgrade, or from an upgrade state that adds HP, because
	/// ShouldIgnorePermanentMods makes the permanent term false.
	/// </summary>
	private void UpdateHealthLabel(CardState cardState)
	{
		switch (cardState.GetCardType())
		{
		case CardType.Monster:
		{
			_healthLabel.SetTextSafe("{0}", Mathf.Round(cardState.GetHealth()));
			CardStateModifiers cardStateModifiers = cardState.GetCardStateModifiers();
			CardStateModifiers temporaryCardStateModifiers = cardState.GetTemporaryCardStateModifiers();
			bool hasPermanentHPMods = cardStateModifiers.HasModifiedHP() && !ShouldIgnorePermanentMods(cardState);
			bool hasTemporaryHPMods = temporaryCardStateModifiers.HasModifiedHP() && !PerformingUpgrade();
			bool upgradeAddsHP = (currentUpgradeState?.GetAdditionalHP() ?? 0) > 0;
			_healthLabel.color = ((hasPermanentHPMods || hasTemporaryHPMods || upgradeAddsHP) ? upgradedCostColor : originalCostColor);
			break;
		}
		}
	}

	private void ApplyOverrideCardArt(CardState cardState, CardArtPool pool = null)
	{
		GameObject cardArtPrefabVariant = cardState.GetCardArtPrefabVariant();
		if (cardArtPrefabVariant == null)
		{
			Log.Error(LogGroups.UI, "Missing sprite card art prefab variant on card: " + cardState.GetTitle());
			return;
		}
		GameObject pooledInstance = null;
		// For the prefab already shown, art is rebuilt only when a pool supplies an instance with
		// a CardArtGenerator; otherwise the current art stays and any retrieved instance goes back
		// to the pool.
		if (cardArtVariantPrefab == cardArtPrefabVariant)
		{
			CardArtGenerator cardArtGenerator = null;
			if (pool != null)
			{
				pooledInstance = pool.Retrieve(cardArtPrefabVariant);
				if (pooledInstance != null)
				{
					cardArtGenerator = pooledInstance.GetComponent<CardArtGenerator>();
				}
			}
			if (cardArtGenerator == null)
			{
				if (pooledInstance != null)
				{
					pool.Release(pooledInstance);
				}
				return;
			}
		}
		// Returns the previous instance to the pool it came from, then records the new pool so the
		// next cleanup returns this one to the same place.
		CleanUpCardArtInstance();
		cardArtVariantPrefab = cardArtPrefabVariant;
		cardArtVariantPool = pool;
		// Reuses the instance already retrieved when there is one, otherwise takes one from the
		// pool, and instantiates under the art area only when there is no pool.
		cardArtVariantInstance = ((pool != null) ? ((pooledInstance != null) ? pooledInstance : pool.Retrieve(cardArtPrefabVariant)) : CreateCardArtInstance(cardArtPrefabVariant, artAreaTransform));
		// Reparented keeping its world position, then scale is reset and UpdateArtRectTransform
		// stretches it to fill the art area.
		cardArtVariantInstance.transform.SetParent(artAreaTransform, true);
		cardArtVariantInstance.transform.localScale = Vector3.one;
		CardArtGenerator artGenerator = cardArtVariantInstance.GetComponent<CardArtGenerator>();
		// Generated art is built from the CardData looked up by the card's data ID, and the
		// corrupt-asset signal is sent afterwards.
		if ((bool)artGenerator)
		{
			string cardDataID = cardState.GetCardDataID();
			CardData cardData = allGameData.FindCardData(cardDataID);
			artGenerator.GenerateArt(cardData);
			CoreSignals.CorruptAssetSignal.Dispatch();
		}
		UpdateArtRectTransform(cardArtVariantInstance.GetComponent<RectTransform>(), cardState);
	}

	public void CleanUpCardArtInstance()
	{
		if (cardArtVariantInstance != null)
		{
			if (cardArtVariantPool != null)
			{
				cardArtVariantPool.Release(cardArtVariantInstance);
			}
			else
			{
				DestroyCardArtInstance(cardArtVariantInstance);
			}
		}
		// All three fields are cleared even when there was no instance, so the next
		// ApplyOverrideCardArt treats any prefab as new.
		cardArtVariantPrefab = null;
		cardArtVariantPool = null;
		cardArtVariantInstance = null;
	}

	/// <summary>
	/// Anchors 0 to 1 with zero offsets make the art fill its parent exactly; the parameter hides
	/// the class's rectTransform property.
	/// </summary>
	private void UpdateArtRectTransform(RectTransform rectTransform, CardState cardState)
	{
		if (rectTransform == null)
		{
			Log.Error(LogGroups.UI, "Rect transform missing on card art prefab for card: " + cardState.GetTitle());
			return;
		}
		rectTransform.anchorMax = Vector2.one;
		rectTransform.anchorMin = Vector2.zero;
		rectTransform.offsetMax = Vector2.zero;
		rectTransform.offsetMin = Vector2.zero;
	}

	public static GameObject CreateCardArtInstance(GameObject cardArtPrefab, Transform parent)
	{
		return AssetLoadingManager.GetInst().Instantiate(cardArtPrefab, parent);
	}

	public static void DestroyCardArtInstance(GameObject cardArtInst)
	{
		// Addressable instances release themselves; other instances use Destroy in play mode and
		// DestroyImmediate in the editor, where deferred Destroy is not allowed.
		if (cardArtInst != null)
		{
			AddressableAssetPrefab addressablePrefab = cardArtInst.GetComponent<AddressableAssetPrefab>();
			if (addressablePrefab != null)
			{
				addressablePrefab.DestroyInstance();
			}
			else if (Application.isPlaying)
			{
				UnityEngine.Object.Destroy(cardArtInst);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(cardArtInst);
			}
		}
	}

	public Transform GetArtAreaTransform()
	{
		return artAreaTransform;
	}

	public GameObject GetCardArtVariantInstance()
	{
		return cardArtVariantInstance;
	}

	public AnimateCardEffects GetArtAreaAnimator()
	{
		if (cardArtVariantInstance != null)
		{
			// Searches the art instance and its children; with no art instance the result is null.
			return cardArtVariantInstance.GetComponentInChildren<AnimateCardEffects>();
		}
		return null;
	}

	public void UpdateTextContent(CardState cardState, CardStatistics cardStatistics, bool highlightEntireUpgrades = false)
	{
		string text;
		// The whole-upgrade path builds the body text directly and ignores etlMode and the
		// statistics.
		if (highlightEntireUpgrades)
		{
			cardState.GenerateCardBodyText(out text, true);
		}
		else
		{
			bool useReadableEtlText = !etlMode;
			text = cardState.GetCardText(cardStatistics, currentSaveManager, useReadableEtlText);
		}
		// Custom highlight tags are turned into TextMeshPro colour tags before the frame sets the
		// text.
		UpdateUpgradeHighlightText(cardState, ref text);
		cardState.GetCardTypeCardText(out var typeCardText);
		_cardFrame.SetTextContent(cardState.GetCardType(), cardState.GetTitle(), text, typeCardText);
	}

	public void UpdateCostLabel(CardState cardState, RelicManager relicManager, bool affordable, int cost)
	{
		CardStateModifiers cardStateModifiers = cardState.GetCardStateModifiers();
		CardStateModifiers temporaryCardStateModifiers = cardState.GetTemporaryCardStateModifiers();
		string text = cost.ToString();
		// X-cost and non-playable cards show localized text instead of the number.
		if (cardState.IsConsumeRemainingEnergyCostType())
		{
			text = xCostFilterTextKey.Localize();
		}
		else if (cardState.IsNonPlayableEnergyCostType())
		{
			text = nonPlayableFilterTextKey.Localize();
		}
		Color color = originalCostColor;
		// Unaffordable wins over everything. Otherwise the upgraded colour appears for temporary
		// cost mods or a cost differing from the trait-free cost, both only outside an upgrade, or
		// for an upgrade state that reduces cost, and never for X-cost. A base cost of 3 lowered
		// to 2 by a trait shows upgraded.
		if (!affordable)
		{
			color = disabledCostColor;
		}
		else
		{
			bool hasPermanentCostMods = cardStateModifiers.HasModifiedCost() && !ShouldIgnorePermanentMods(cardState);
			bool hasTemporaryCostMods = (temporaryCardStateModifiers.HasModifiedCost() || cost != cardState.GetCostWithoutTraits()) && !PerformingUpgrade();
			bool upgradeReducesCost = (currentUpgradeState?.GetCostReduction() ?? 0) > 0;
			if ((hasPermanentCostMods || hasTemporaryCostMods || upgradeReducesCost) && !cardState.IsConsumeRemainingEnergyCostType())
			{
				color = upgradedCostColor;
			}
		}
		_costLabel.color = color;
		_costLabel.SetTextSafe(text);
		_costLabel.gameObject.SetActive(true);
	}

	private void SetDisabled(CardState.UpgradeDisabledReason disabledReason)
	{
		// The disabled look appears only in ScreenUpgrade or SpellMergeSelection with a reason
		// other than NONE.
		bool showDisabled = disabledReason != CardState.UpgradeDisabledReason.NONE && (currentUIState == CardUIState.ScreenUpgrade || currentUIState == CardUIState.SpellMergeSelection);
		cardFrontTinter.Toggle(showDisabled);
		// The reason label is cleared first so a previous reason never lingers.
		filteredReasonLabel.enabled = false;
		if (showDisabled)
		{
			// The key is built from the enum name; if it has no translation the card is tinted
			// with no reason shown.
			string key = $"CardState_UpgradeDisabledReason_{disabledReason}";
			if (key.HasTranslation())
			{
				filteredReasonLabel.SetTextSafe(key.Localize(), true);
				filteredReasonLabel.enabled = true;
				filteredReasonLabel.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Undoes SetSynthesisPreview, returning tooltips to normal on the next focus.
	/// </summary>
	public void ResetSyntheisPreview()
	{
		cardFrontTinter.Toggle(false);
		filteredReasonLabel.enabled = false;
		synthesisPreviewData = null;
		onlyShowSynthesisPreviewTooltips = false;
	}

	public void SetSynthesisPreview(CardUpgradeData synthesisData)
	{
		// The card is tinted even with null data, and the tooltips are still restricted to the
		// synthesis preview; only the reason text depends on the data.
		bool shouldHighlightReason = synthesisData != null;
		cardFrontTinter.Toggle(true);
		filteredReasonLabel.enabled = shouldHighlightReason;
		synthesisPreviewData = synthesisData;
		onlyShowSynthesisPreviewTooltips = true;
		if (shouldHighlightReason)
		{
			filteredReasonLabel.SetTextSafe(synthesisData.GetUpgradeDescriptionKey().Localize(), true);
			filteredReasonLabel.gameObject.SetActive(true);
		}
	}

	public void SetETLMode(bool setETLMode)
	{
		etlMode = setETLMode;
	}

	public CardUIState GetUIState()
	{
		return currentUIState;
	}

	public void SetUIState(CardUIState uiState)
	{
		// The face swaps only on a real state change, but the drag setup below runs on every call.
		if (currentUIState != uiState)
		{
			bool showBack = UIStateToDisplayOptions[uiState].ShowBack;
			cardBack.SetActive(showBack);
			cardFront.SetActive(!showBack);
			currentUIState = uiState;
		}
		// Screen, ScreenUpgrade and SpellMergeSelection remove the drag helper; every other state
		// gets one that accepts only the left button.
		bool isDraggable = uiState != CardUIState.Screen && uiState != CardUIState.ScreenUpgrade && uiState != CardUIState.SpellMergeSelection;
		draggableHelper = draggableHelper ?? GetComponentInChildren<GameUIDraggableHelper>();
		if (draggableHelper != null && !isDraggable)
		{
			UnityEngine.Object.Destroy(draggableHelper);
		}
		else if (draggableHelper == null && isDraggable)
		{
			draggableHelper = base.gameObject.AddComponent<GameUIDraggableHelper>();
			draggableHelper.SetAllowedInput(GameUIDraggableHelper.InputButtonFlags.Left);
		}
	}

	public Tween FlipToUIState(CardUIState uiState, Action completedCallback = null)
	{
		Sequence sequence = DOTween.Sequence();
		// Squashes the container to a tenth of its width, swaps the face while it is edge-on, then
		// restores full scale. The sequence is not stored in a field, so CleanUpTweens reaches it
		// only through a sequence it was inserted into.
		sequence.Append(cardUIContainer.DOScale(new Vector3(0.1f, 1f, 1f), TIME_TO_FLIP).SetEase(Ease.InQuad));
		sequence.AppendCallback(delegate
		{
			SetUIState(uiState);
		});
		sequence.Append(cardUIContainer.DOScale(1f, TIME_TO_FLIP).SetEase(Ease.OutQuad));
		sequence.AppendCallback(delegate
		{
			completedCallback?.Invoke();
		});
		return sequence;
	}

	public void UpdateTooltip(CardState cardState)
	{
		cardTooltipsUI.SetSelectedCard(cardState, currentSaveManager);
	}

	public void SetCardVisible(bool visible = true)
	{
		// Visibility is the canvas's enabled flag; without a canvas the card reports as not
		// visible.
		if (cardCanvas != null)
		{
			cardCanvas.enabled = visible;
		}
	}

	public bool IsCardVisible()
	{
		if (cardCanvas != null)
		{
			return cardCanvas.enabled;
		}
		return false;
	}

	public void EnableInteractivity(bool isInteractive = true)
	{
		EnableInteractivity(isInteractive, false);
	}

	public void EnableInteractivity(bool isInteractive = true, bool ignoreFocusReset = false)
	{
		// Uses the button field directly, which Awake fills.
		if (button != null)
		{
			button.interactable = isInteractive;
			button.ToggleNavigation(isInteractive);
		}
		if (cardGraphicComponent != null)
		{
			cardGraphicComponent.raycastTarget = isInteractive;
		}
		// Disabling also hides tooltips through ResetFocus unless ignoreFocusReset is set.
		if (!isInteractive && !ignoreFocusReset)
		{
			ResetFocus();
		}
	}

	public bool IsCardInteractable()
	{
		if (button != null)
		{
			return button.interactable;
		}
		return false;
	}

	public void SetCardVisibleAndInteractable(bool isEnabled = true, HandUI handUI = null)
	{
		SetCardVisible(isEnabled);
		EnableInteractivity(isEnabled);
		// Enabling inside a hand refocuses whichever card is under the pointer.
		if (isEnabled && handUI != null)
		{
			handUI.GetSelectionBehaviour().FocusCardUnderPointer();
		}
		// Disabling completes every running sequence, so their callbacks fire at once.
		if (!isEnabled)
		{
			CleanUpTweens();
		}
	}

	public void EnableHandInteractivity(bool enable = true)
	{
		handInteractivityEnabled = enable;
		Vector2 offsetMin = cardSelectableRectTransform.offsetMin;
		Vector2 offsetMax = cardSelectableRectTransform.offsetMax;
		// Disabling only resets the bottom edge and leaves any side insets as they were; enabling
		// also clears them.
		offsetMin.y = 0f;
		if (enable)
		{
			offsetMin.y = CARD_HAND_INTERACT_OFFSET;
			offsetMin.x = 0f;
			offsetMax.x = 0f;
		}
		cardSelectableRectTransform.offsetMin = offsetMin;
		cardSelectableRectTransform.offsetMax = offsetMax;
	}

	public void RefreshHandInteractivityBounds(int index, int cardCount)
	{
		if (!handInteractivityEnabled)
		{
			Vector2 offsetMin = cardSelectableRectTransform.offsetMin;
			Vector2 offsetMax = cardSelectableRectTransform.offsetMax;
			offsetMin.x = 0f;
			offsetMax.x = 0f;
			// With 5 cards, index 0 gets a left inset of 20 and index 4 a right inset of 20, the
			// middle cards none; a single card gets no inset.
			if (cardCount > 1)
			{
				if (index == 0)
				{
					offsetMin.x = CARD_HAND_EDGE_OFFSET;
				}
				else if (index == cardCount - 1)
				{
					offsetMax.x = -CARD_HAND_EDGE_OFFSET;
				}
			}
			cardSelectableRectTransform.offsetMin = offsetMin;
			cardSelectableRectTransform.offsetMax = offsetMax;
		}
	}

	public void SetTooltipActive(bool active = true)
	{
		if (cardTooltipsUI != null)
		{
			if (active)
			{
				cardTooltipsUI.EnableTooltips();
			}
			else
			{
				cardTooltipsUI.DisableTooltips();
			}
		}
	}

	public void SetTooltipSide(TooltipSide side)
	{
		if (cardTooltipsUI != null)
		{
			cardTooltipsUI.SetSide(side);
		}
	}

	public void SetEdgeFxActive(EdgeHighlight highlightType, bool forceChampionOff = false)
	{
		// At most one of the five highlights is on. A champion card suppresses them all unless
		// forceChampionOff, which instead turns the champion edge off and lets the highlight show.
		bool suppressHighlights = _cachedCardIsChampion && !forceChampionOff;
		castableEdgeFXTransform.gameObject.SetActive(highlightType == EdgeHighlight.Castable && !suppressHighlights);
		selectedEdgeFXTransform.gameObject.SetActive(highlightType == EdgeHighlight.Selected && !suppressHighlights);
		invalidEdgeFXTransform.gameObject.SetActive(highlightType == EdgeHighlight.Invalid && !suppressHighlights);
		purgeEdgeFXTransform.gameObject.SetActive(highlightType == EdgeHighlight.Purge && !suppressHighlights);
		duplicateEdgeFXTransform.gameObject.SetActive(highlightType == EdgeHighlight.Duplicate && !suppressHighlights);
		// The champion edge shows only in the Hand state.
		_championEdgeFXTransform.gameObject.SetActive(_cachedCardIsChampion && currentUIState == CardUIState.Hand && !forceChampionOff);
	}

	public Transform GetBackgroundFXTransform()
	{
		return backgroundFxTransform;
	}

	public Vector3 GetTargetingSplineOriginPosition()
	{
		return targetingSplineOriginTransform.position;
	}

	public void ResetVFX()
	{
		enhanceFxTransform.gameObject.SetActive(false);
	}

	public void ShowEnhanceFX()
	{
		enhanceFxTransform.gameObject.SetActive(true);
		SoundManager.PlaySfxSignal.Dispatch("Card_Enhance_Faster");
	}

	public static bool IsPlayableAndAffectsState(CardState cardState, RoomManager roomManager, CardManager cardManager, CombatManager combatManager)
	{
		// Any null argument, or a card that cannot be selected, gives false.
		if (cardState != null && roomManager != null && cardManager != null && combatManager != null)
		{
			int selectedRoom = roomManager.GetSelectedRoom();
			int cardIndexInHand = cardManager.GetCardIndexInHand(cardState);
			if (cardManager.CanSelectCard(cardIndexInHand))
			{
				bool canPlay = cardManager.CanPlayHandCard(cardIndexInHand, selectedRoom, out CardSelectionBehaviour.SelectionError selectionError);
				// Every trait must also allow the play; each one overwrites selectionError.
				foreach (CardTraitState traitState in cardState.GetTraitStates())
				{
					canPlay &= traitState.GetIsPlayableFromPlay(cardManager, roomManager, out selectionError);
				}
				if (canPlay)
				{
					// When playable, the result is whether the card's effects pass the combat test
					// in the selected room.
					return combatManager.TestEffects(cardState.GetEffectStates(), selectedRoom, cardState);
				}
				return canPlay;
			}
		}
		return false;
	}

	private void UpdateCardLayout(CardState cardState, MasteryFrameType masteryFrameType, RelicManager relicManager, CardUpgradeState synthesisUpgradeState = null)
	{
		// The layout swap runs only when the type or champion status changed; the cached values
		// are updated with it.
		if (IsLayoutUpdateRequired(cardState, out var outCardType, out var isChampion))
		{
			SetCardLayout(outCardType, isChampion);
			_cachedCardType = outCardType;
			_cachedCardIsChampion = isChampion;
		}
		if (_costRoot != null)
		{
			// Cards with the unplayable trait hide their cost.
			bool active = !cardState.HasTrait(typeof(CardTraitUnplayable));
			_costRoot.SetActive(active);
		}
		_cardFrame.SetUpFrame(cardState, isChampion, currentMasteryType, masteryFrameType, synthesisUpgradeState);
		_cardUpgradeDisplayContainer.cardType = outCardType;
		if (cardBackImage == null)
		{
			cardBackImage = cardBack.GetComponent<Image>();
		}
		// Resets the back to opaque white, undoing the fade left by a discard.
		cardBackImage.color = Color.white;
		UpdateAbility(cardState, outCardType, isChampion);
		// Slots are padded to a minimum only in ScreenUpgrade, using the balance count for the
		// card type adjusted by any relic effects.
		int minimumSlotCount = ((currentUIState == CardUIState.ScreenUpgrade) ? allGameData.GetBalanceData().GetUpgradeSlots(cardState.GetCardType(), relicManager?.GetRelicEffects<IModifyCardUpgradeSlotCountRelicEffect>()) : 0);
		_cardUpgradeDisplayContainer.DisplayUpgrades(cardState.GetCardStateModifiers()?.GetCardUpgrades(), cardState.GetTemporaryCardStateModifiers()?.GetCardUpgrades(), minimumSlotCount);
		freezeFxTransform.OrNull()?.gameObject.SetActive((cardState.HasTrait(typeof(CardTraitFreeze)) || cardState.HasTrait(typeof(CardTraitPermafrost))) && currentUIState == CardUIState.Hand);
		// Cards with an OnUnplayed trigger in the hand get the reserve edge for junk and blight,
		// and the positive variant for monsters and spells.
		_reserveEdgeFXTransform.OrNull()?.gameObject.SetActive(cardState.HasTriggerType(CardTriggerType.OnUnplayed) && currentUIState == CardUIState.Hand && (cardState.GetCardType() == CardType.Junk || cardState.GetCardType() == CardType.Blight));
		_positiveReserveEdgeFXTransform.OrNull()?.gameObject.SetActive(cardState.HasTriggerType(CardTriggerType.OnUnplayed) && currentUIState == CardUIState.Hand && (cardState.GetCardType() == CardType.Monster || cardState.GetCardType() == CardType.Spell));
		_corruptFXTransform.OrNull()?.gameObject.SetActive(cardState.HasTrait(typeof(CardTraitCorruptState)));
	}

	private bool IsLayoutUpdateRequired(CardState cardState, out CardType outCardType, out bool isChampion)
	{
		// The out values are always filled. Champion status matters only for monsters: a monster
		// gaining champion status gives true, while a spell followed by a spell gives false.
		outCardType = cardState.GetCardType();
		isChampion = cardState.IsChampionCard();
		if (outCardType != _cachedCardType)
		{
			return true;
		}
		if (_cachedCardType == CardType.Monster && _cachedCardIsChampion != isChampion)
		{
			return true;
		}
		return false;
	}

	private void SetCardLayout(CardType cardType, bool isChampion)
	{
		// Spells, blights and junk hide both health elements; every other type shows them.
		bool hidesHealth = cardType == CardType.Spell || cardType == CardType.Blight || cardType == CardType.Junk;
		_healthGeneric.SetActive(!hidesHealth);
		_healthLabel.gameObject.SetActive(!hidesHealth);
		_championEdgeFXTransform.gameObject.SetActive(isChampion && currentUIState == CardUIState.Hand);
	}

	private void UpdateAbility(CardState cardState, CardType cardType, bool isChampion)
	{
		if (cardType == CardType.Monster)
		{
			CharacterData spawnCharacterData = cardState.GetSpawnCharacterData();
			CardStateModifiers cardStateModifiers = cardState.GetCardStateModifiers();
			CardStateModifiers temporaryCardStateModifiers = cardState.GetTemporaryCardStateModifiers();
			// A multistrike status upgrade counts as a damage change.
			bool hasPermanentDamageMods = (cardStateModifiers.HasModifiedDamage() || cardStateModifiers.HasStatusEffectUpgrade("multistrike")) && !ShouldIgnorePermanentMods(cardState);
			bool hasTemporaryDamageMods = (temporaryCardStateModifiers.HasModifiedDamage() || temporaryCardStateModifiers.HasStatusEffectUpgrade("multistrike")) && !PerformingUpgrade();
			bool upgradeAddsDamage = (currentUpgradeState?.GetAttackDamage() ?? 0) > 0 || (currentUpgradeState?.HasStatusEffect("multistrike") ?? false);
			Color color = ((hasPermanentDamageMods || hasTemporaryDamageMods || upgradeAddsDamage) ? upgradedCostColor : originalCostColor);
			// The damage text is refreshed before it is read for the display.
			cardState.UpdateDamageText();
			_abilityDisplay.Set(spawnCharacterData, cardState.GetDamageString(), color);
			_abilityDisplay.gameObject.SetActive(true);
		}
		else
		{
			_abilityDisplay.gameObject.SetActive(false);
		}
	}

	private void UpdateUpgradeHighlightText(CardState cardState, ref string cardText)
	{
		bool ignorePermanentMods = ShouldIgnorePermanentMods(cardState);
		string highlightColorHex = ColorUtility.ToHtmlStringRGBA(upgradedTextColor);
		// With permanent mods ignored, the permanent tags are stripped; the temporary ones become
		// colour tags, so an opaque red turns a temporary tag pair around 5 into a color=#FF0000FF
		// tag pair around it.
		cardText = cardText.Replace("</upgradeHighlight>", ignorePermanentMods ? string.Empty : "</color>").Replace("<upgradeHighlight>", ignorePermanentMods ? string.Empty : $"<color=#{highlightColorHex}>");
		cardText = cardText.Replace("</tempUpgradeHighlight>", "</color>").Replace("<tempUpgradeHighlight>", $"<color=#{highlightColorHex}>");
	}

	/// <summary>
	/// Returns true for every card, so each permanent-modifier check in this class comes out false
	/// and the permanent highlight tags are removed.
	/// </summary>
	private bool ShouldIgnorePermanentMods(CardState cardState)
	{
		return true;
	}

	private bool PerformingUpgrade()
	{
		// True whenever an upgrade state is set; without one, only the ScreenUpgrade state counts
		// as upgrading.
		if (currentUpgradeState == null)
		{
			return currentUIState == CardUIState.ScreenUpgrade;
		}
		return true;
	}

	public void SetFocus(CardState cardState = null, bool showTooltips = true, CardTooltipContainer.LoreTooltipSetting includeLoreTooltips = CardTooltipContainer.LoreTooltipSetting.Preferences, bool skipTooltipDelay = false)
	{
		if (cardState == null)
		{
			cardState = currentCardState;
		}
		// With tooltips off nothing happens, not even cancelling a pending tooltip.
		if (!showTooltips)
		{
			return;
		}
		cardTooltipSequence?.Kill();
		float tooltipDelay = (skipTooltipDelay ? 0f : animationTimingData.cardFocusedTooltipsDelay);
		// Tooltip states hide the tooltips now and show them after the delay, copying the
		// synthesis flags when the delay ends, so changes made during the wait still apply.
		if (UIStateToDisplayOptions[GetUIState()].ShowTooltips)
		{
			cardTooltipsUI.DisableTooltips();
			cardTooltipSequence = DOTween.Sequence().SetDelay(tooltipDelay);
			cardTooltipSequence.OnComplete(delegate
			{
				cardTooltipsUI.onlyShowSynthesisPreviewTooltips = onlyShowSynthesisPreviewTooltips;
				cardTooltipsUI.synthesisPreviewData = synthesisPreviewData;
				cardTooltipsUI.includeLoreTooltips = includeLoreTooltips;
				UpdateTooltip(cardState);
				cardTooltipSequence = null;
			});
		}
		else if (GetUIState() == CardUIState.Locked)
		{
			cardTooltipSequence = DOTween.Sequence().SetDelay(tooltipDelay);
			cardTooltipSequence.OnComplete(delegate
			{
				cardTooltipsUI.EnableLockedTooltip(cardState.GetUnlockLevel());
				cardTooltipSequence = null;
			});
		}
	}

	public void ResetFocus()
	{
		cardTooltipSequence?.Kill();
		cardTooltipSequence = null;
		SetTooltipActive(false);
	}

	public void SetFocusedScale(float scale = LARGE_SCALE_FACTOR)
	{
		// Scales X and Y only, and only when the large UI scale preference is on;
		// ResetFocusedScale restores 1.
		if (PreferencesManager.Instance.UseLargeUIScale())
		{
			GameObjectUtil.SetScale(cardUIContainer, scale, scale);
		}
	}

	public void ResetFocusedScale()
	{
		GameObjectUtil.SetScale(cardUIContainer, 1f, 1f);
	}

	private void CleanUpTweens(bool killTweens = false)
	{
		// Kill mode, used by OnDestroy, stops the sequences without callbacks. The default
		// completes them, jumping to the end and firing their callbacks, so final positions and
		// face states are applied.
		if (killTweens)
		{
			movementSequence?.Kill();
			drawAnimationDelay?.Kill();
			cardTooltipSequence?.Kill();
			repositioningSequence?.Kill();
		}
		else
		{
			movementSequence?.Complete(true);
			drawAnimationDelay?.Complete(true);
			cardTooltipSequence?.Complete(true);
			repositioningSequence?.Complete(true);
		}
		// References are cleared either way, so later calls start fresh sequences.
		movementSequence = null;
		drawAnimationDelay = null;
		cardTooltipSequence = null;
		repositioningSequence = null;
	}

	private void OnLanguageChanged()
	{
		if (currentCardState != null)
		{
			// The upgrade state and art pool are not passed, so they reset to null; with no pool
			// and the same prefab, the current art stays. Running tweens are completed as part of
			// the reapply.
			currentCardState.RefreshCardBodyTextLocalization();
			ApplyStateToUI(currentCardState, currentCardStats, currentMonsterManager, currentHeroManager, currentRelicManager, currentSaveManager, currentMasteryType);
		}
	}

	public void ForceCurvedTextRedraw()
	{
		_cardFrame.ForceCurvedTextRedraw(_cachedCardType);
	}

	public void SetRevealed(bool revealed)
	{
		// Sets the face at once, with no flip; AnimateReveal is the animated form.
		SetUIState(revealed ? CardUIState.Screen : CardUIState.FaceDown);
	}

	public Tween AnimateReveal()
	{
		return FlipToUIState(CardUIState.Screen);
	}

	public void SetCount(int count)
	{
		// The badge shows only above 1, but the label text is set even when hidden.
		countRoot.SetActive(count > 1);
		countLabel.SetTextSafe(LocalizationUtil.LocalizeWithNumber("CountFormat", count));
	}
}
