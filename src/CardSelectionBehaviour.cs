/*
 * Drives how a card from the hand is focused, aimed and played during battle. It also lets
 * navigation input browse the characters in the selected room. One behaviour state (NoFocus,
 * Focused, Selected, Playing), together with the focused card index and card state, gates every
 * public entry point, and SetState broadcasts each change through StateChangedSignal. Managers
 * arrive through the dependency injector, and target validators are built once a room manager with
 * a room UI is installed. The active validator fills possibleTargets, and that list drives
 * highlights, keyboard target stepping and card effect previews. Pointer events and Update's
 * navigation probe both feed the shared hoveredUIComponents set, which the drop-target and style
 * logic read back.
 */
using LansaLix.Logging;
using LansaLix.Audio;
using LansaLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

public sealed class CardSelectionBehaviour
	: MonoBehaviour
	, IProvider
	, IClient
	, ICharacterNotifications
{
	/// <summary>
	/// Phases of card interaction. Focused means a hand card is raised, Selected means it is being
	/// aimed, and Playing means the card manager is resolving it, during which FocusCard and
	/// SelectCard refuse. None is never passed to SetState here; the field starts at NoFocus.
	/// </summary>
	public enum BehaviorState
	{
		None,
		NoFocus,
		Focused,
		Selected,
		Playing
	}

	/// <summary>
	/// Reasons a card cannot be selected or played. Every value except None has an entry in
	/// SelectionErrorToMessageKey, and Invalid's entry is an empty key.
	/// </summary>
	public enum SelectionError
    {
		None,
		Invalid,
		RoomDisabled,
		RoomFurnace,
		RoomFull,
		InsufficientEnergy,
		InvalidTarget,
		NoCardsDrawn,
		LowCardsDrawn,
		CardFreeze,
		SpellAffinity,
		Unplayable,
		HandFull,
		InsufficientCorruption
	}

	//---
	// Signals
	public Signal<BehaviorState> StateChangedSignal { get; } = new Signal<BehaviorState>();

	/// <summary>
	/// One validator per highlight type, added by SetupTargetValidators. Once that has run,
	/// activeValidator is only ever reassigned to entries taken from this map.
	/// </summary>
	private Dictionary<TargetHighlightType, TargetValidator> validatorMap = new Dictionary<TargetHighlightType, TargetValidator>();
	// Serialized Children
	[SerializeField] private SelectionStyle colorSelectionDefault;
	/// <summary>
	/// Styles for the spline and highlights when the card passes its cast checks (valid) or fails
	/// them (invalid); the default style is also what ClearRoomHighlights resets outlines and
	/// character highlights to.
	/// </summary>
	[SerializeField] private SelectionStyle colorSelectionValid;
	[SerializeField] private SelectionStyle colorSelectionInvalid;

	/// <summary>
	/// Curve drawn from the aimed card to the cursor for cards whose UI asks for it; enabling it
	/// through SetTargetingSplineActive also hides the system cursor.
	/// </summary>
	[SerializeField] private GameUISpline _targetingSpline;
	/// <summary>
	/// Navigation selection is moved here while a card is selected with navigation input, and
	/// landing on it with no card selected enters view-characters mode.
	/// </summary>
	[SerializeField] private GameUISelectableWithNavigation towerSelectable;
	/// <summary>
	/// Optional element for room tooltips. Stepping before the first target in view-characters mode
	/// moves here, and stepping forward from here returns to the tower.
	/// </summary>
	[SerializeField] private GameUISelectableWithNavigation roomTooltipTarget;

	// Serialized Data
	[SerializeField] private AllGameData allGameData;

	// Cached Values
	private HandUI							handUI;
	/// <summary>
	/// Taken from the room manager's room UI in NewProviderFullyInstalled; ClearRoomHighlights and
	/// ResetPlacementPreview skip their use of it while it is null.
	/// </summary>
	private RoomTargetingUI					roomTargetingUI;
	/// <summary>
	/// These managers start null and are filled in by NewProviderAvailable as providers register
	/// with the injector.
	/// </summary>
	private	SoundManager					soundManager			= null;
	private ScreenManager					screenManager			= null;
	private CardManager						cardManager				= null;
	private CombatManager					combatManager			= null;
	private GameScreen						gamescreen				= null;
	private	RoomManager						roomManager				= null;
	private InputManager					inputManager			= null;
	private StatusEffectManager				statusEffectManager		= null;
	private PlayerManager					playerManager			= null;
	private	PopupNotificationManager		popupNotificationManager = null;
	private SaveManager						saveManager				= null;

	// Local Cached Values
	private Vector3							prevMousePosition		= Vector3.zero;
	/// <summary>
	/// List returned by the hand UI when it is installed; its indices are the card indices used by
	/// focus, select, play and FocusDefaultCard.
	/// </summary>
	private List<CardUI>					cardUIs					= null;
	/// <summary>
	/// Components currently under the pointer or keyboard cursor. OnPointerEnter clears and refills
	/// it, OnPointerExit removes from it, and IsHoveringComponent searches it by type.
	/// </summary>
	private HashSet<IGameUISubComponent>	hoveredUIComponents		= new HashSet<IGameUISubComponent>();
	/// <summary>
	/// Targets for the active card in the selected room, rebuilt by UpdatePossibleTargets and
	/// narrowed in place by PrunePossibleTargets; keyboardSelectedTargetIndex indexes into it.
	/// </summary>
	private List<TargetValidator.TargetWrapper> possibleTargets     = new List<TargetValidator.TargetWrapper>();
	/// <summary>
	/// Starting keyboard target proposed by the active validator; copied into
	/// keyboardSelectedTargetIndex when a card is selected and when view-characters mode begins.
	/// </summary>
	private int keyboardDefaultTargetIndex    = -1;

	/// <summary>
	/// Component under the keyboard cursor on the previous frame; Update compares against it so
	/// exit and enter events fire only when the component changes.
	/// </summary>
	private IGameUIComponent keyboardHoveredUI;

	// Local "State" Variables
	private TargetValidator			activeValidator;
	/// <summary>
	/// Index of the card last unfocused, so FocusDefaultCard can land near it;
	/// ResetPreviousFocusedCardIndex sets it back to -1.
	/// </summary>
	private int						previouslyFocusedCardIndex		= -1;
	/// <summary>
	/// Hand index of the focused, selected or playing card, or -1 when none; written by
	/// FocusCardInternal and cleared by UnFocusCardInternal together with focusedCardState.
	/// </summary>
	private int						focusedCardIndex				= -1;
	private CardState				focusedCardState				= null;
	/// <summary>
	/// Written only through SetState so every transition is dispatched to listeners.
	/// </summary>
	private BehaviorState			behaviorState					= BehaviorState.NoFocus;
	private Canvas                  _parentCanvas;
	/// <summary>
	/// Last error found by CanSelectCard or during PlayCard; PlayCard shows it when a play fails.
	/// </summary>
	private SelectionError			lastSelectionError				= SelectionError.None;
	/// <summary>
	/// True between the room camera's motion-begin and motion-complete signals; while set, hovering
	/// does not dispatch character tooltips, and OnRoomMotionEnd dispatches the one deferred.
	/// </summary>
	private bool					_isRoomMoving					= false;
	/// <summary>
	/// Character currently showing the keyboard viewing indicator, so the indicator can be hidden
	/// on it before being shown on another.
	/// </summary>
	private CharacterState			_characterWithKeyboardViewingIndicator;
	/// <summary>
	/// While set, UpdatePossibleTargets uses the ViewCharacters validator whatever card is focused,
	/// and Update probes under the keyboard cursor even without a spline.
	/// </summary>
	private bool					_isInViewCharactersMode;
	/// <summary>
	/// Outcome of the cast checks from the latest SetSpineSelectionStyle pass, reset to true when
	/// nothing is focused; HighlightDropTarget shows the valid drop highlight only while it is
	/// true.
	/// </summary>
	private bool					_canCastCard;

	/// <summary>
	/// Set once the mouse moves; this class never sets it back to false.
	/// </summary>
	private bool isUsingMouse = false;
	/// <summary>
	/// Cleared by SetupTargetingCursor, and PlayCard refuses while it is false. Spline cards set it
	/// once the cursor leaves the card or navigation is in use; other cards track whether the card
	/// is out of the hand.
	/// </summary>
	private bool hasMovedTargetingCursorOutOfHand = false;
	/// <summary>
	/// Fallback cursor target from the active validator, used whenever the keyboard index is
	/// outside possibleTargets; Update only drives the navigation cursor once this exists.
	/// </summary>
	private TargetValidator.TargetWrapper keyboardNoTarget;
	/// <summary>
	/// Position in possibleTargets the keyboard cursor rests on; only meaningful while
	/// HasKeyboardSelectedTarget is true.
	/// </summary>
	private int keyboardSelectedTargetIndex;

	/// <summary>
	/// Screen positions captured when the spline is first enabled for a selection;
	/// UpdateTargetingCursor offsets the card from initialFocusedCardPosition by how far the cursor
	/// has pulled from initialSplineOriginPosition.
	/// </summary>
	private Vector2 initialFocusedCardPosition;
	private Vector2 initialSplineOriginPosition;

	/// <summary>
	/// Smoothing time for moving the card toward its target position with SmoothDamp.
	/// </summary>
	[Header("Card Targeting Tuning Values")]
	[SerializeField]
	private float cardTargetSmoothTime = 0.3f;
	/// <summary>
	/// Velocity carried between SmoothDamp calls; SetupTargetingCursor zeroes it so a new selection
	/// does not inherit motion.
	/// </summary>
	private Vector3 currentTargetVelocity = Vector3.zero;
	/// <summary>
	/// Largest per-axis offset the card moves while pulled, reached when the pull along that axis
	/// reaches maxPullTensionRadius.
	/// </summary>
	[SerializeField]
	private Vector2 maxCardPullTension;
	/// <summary>
	/// Pull distance in screen units at which the card offset reaches maxCardPullTension.
	/// </summary>
	[SerializeField]
	private float maxPullTensionRadius = 100;
	/// <summary>
	/// Added to the card's world y while aiming when the large UI scale preference is on.
	/// </summary>
	[SerializeField] 
	private float largeUIModeCardOffset = -10;

	/// <summary>
	/// Reused for the debug message built in OnCharacterAdded.
	/// </summary>
	private StringBuilder debugStringBuilder = new StringBuilder();

	/// <summary>
	/// Errors that still let CanSelectCard report success once the room checks pass. A card facing
	/// a full room or no valid target can still be picked up and aimed, while the error still turns
	/// its styling invalid.
	/// </summary>
	private static readonly List<SelectionError>
	DraggableSelectionErrors = new List<SelectionError>()
	{
		SelectionError.None,
		SelectionError.RoomFull,
		SelectionError.InvalidTarget
	};

	/// <summary>
	/// Localization keys per error, read by GetErrorMessage. None has no entry, so asking for it
	/// logs a warning and yields an empty string.
	/// </summary>
	private static readonly Dictionary<SelectionError, string>
	SelectionErrorToMessageKey = new Dictionary<SelectionError, string>()
	{
		{ SelectionError.Invalid, string.Empty },
		{ SelectionError.RoomDisabled, "SelectionError_RoomDisabled" },
		{ SelectionError.RoomFurnace, "SelectionError_RoomFurnace" },
		{ SelectionError.RoomFull, "SelectionError_RoomFull" },
		{ SelectionError.InsufficientEnergy, "SelectionError_InsufficientEnergy" },
		{ SelectionError.InvalidTarget, "SelectionError_InvalidTarget" },
		{ SelectionError.NoCardsDrawn, "SelectionError_NoCardsDrawn" },
		{ SelectionError.LowCardsDrawn, "SelectionError_LowCardsDrawn" },
		{ SelectionError.CardFreeze, "SelectionError_CardFreeze" },
		{ SelectionError.SpellAffinity, "SelectionError_SpellAffinity" },
		{ SelectionError.Unplayable, "SelectionError_Unplayable" },
		{ SelectionError.HandFull, "SelectionError_HandFull" },
		{ SelectionError.InsufficientCorruption, "SelectionError_InsufficientCorruption" },
	};

	//---
	// Unity Functions

	private void Start()
	{
		// Registers as a provider so other components are told about this one; the parent canvas
		// is cached for every world-to-screen and screen-to-world conversion.
		DepInjector.AddProvider( this );
		_parentCanvas = GetComponentInParent<Canvas>();
		CoreSignals.InputModeChanged.AddListener(OnInputModeChanged);
	}
	private void OnDestroy()
	{
		// Undoes both registrations made in Start.
		CoreSignals.InputModeChanged.RemoveListener(OnInputModeChanged);
		DepInjector.Remove<CardSelectionBehaviour>( this );
	}

	private void Update()
	{
		// Any change in mouse position marks mouse use for the rest of the session.
		if(prevMousePosition != Input.mousePosition)
		{
			isUsingMouse = true;
		}

		prevMousePosition = Input.mousePosition;

		// With mouse input the cursor, and the card with it, follows the mouse every frame while a
		// card is aimed.
		if (IsCardSelected() && InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse)
		{
			UpdateTargetingCursor(Input.mousePosition);
		}
		
		// With navigation input the cursor follows the keyboard target, or the fallback target,
		// once the validator has supplied the fallback.
		if (InputManager.Inst.currentInputModeUsesNavigation && keyboardNoTarget != null)
		{
			// The current world position is read each frame, so the cursor tracks a target that
			// moves.
			Vector3 currentTargetWorldPosition =
				(HasKeyboardSelectedTarget()
					? possibleTargets[keyboardSelectedTargetIndex]
					: keyboardNoTarget)
				.GetCurrentTargetWorldPosition();
			Vector2 currentTargetScreenPosition = TransformWorldPointToScreenPoint(currentTargetWorldPosition);
			UpdateTargetingCursor(currentTargetScreenPosition);

			// Probes under the cursor only while the spline is visible or characters are being
			// viewed; otherwise null is used, which raises an exit for whatever was hovered
			// before.
			IGameUIComponent hoveredUI = _targetingSpline.IsEnabled() || _isInViewCharactersMode ? CoreInput.GetUIComponentAtScreenPos<IGameUIComponent>(currentTargetScreenPosition) : null;
			// Exit for the old component is raised before enter for the new one, so hover state
			// set by the old one is undone first.
			if (hoveredUI != keyboardHoveredUI)
			{
				if (keyboardHoveredUI != null)
				{
					HandUI.TryGetTriggeredItems(keyboardHoveredUI, out CardUI cardUI, out RoomState roomUI, out SpawnPointUI spawnPointUI);
					// targetlessOutOfHand is false here, so leaving with a targetless card keeps
					// its placement and target previews.
					OnPointerExit(roomUI, cardUI, spawnPointUI, false);
				}
				keyboardHoveredUI = hoveredUI;
				if (keyboardHoveredUI != null)
				{
					HandUI.TryGetTriggeredItems(keyboardHoveredUI, out CardUI cardUI, out RoomState roomUI, out SpawnPointUI spawnPointUI);
					OnPointerEnter(roomUI, cardUI, spawnPointUI);
				}
			}
		}
	}

	//---
	// Injected Dependency Functions

	public void NewProviderAvailable( IProvider newProvider )
	{
		// Each call is offered the new provider for one cached manager field.
		DepInjector.MapProvider(newProvider, ref handUI );
		DepInjector.MapProvider( newProvider, ref screenManager );
		DepInjector.MapProvider( newProvider, ref soundManager );
		DepInjector.MapProvider( newProvider, ref cardManager );
		DepInjector.MapProvider( newProvider, ref combatManager );
		DepInjector.MapProvider( newProvider, ref gamescreen );
		DepInjector.MapProvider( newProvider, ref roomManager );
		DepInjector.MapProvider( newProvider, ref inputManager );
		DepInjector.MapProvider( newProvider, ref statusEffectManager );
		DepInjector.MapProvider( newProvider, ref playerManager );
		DepInjector.MapProvider( newProvider, ref popupNotificationManager );
		DepInjector.MapProvider( newProvider, ref saveManager );
	}

	public void NewProviderFullyInstalled( IProvider newProvider )
	{
		// Once a room manager with a room UI is installed, it caches the targeting UI, listens for
		// camera motion and builds the validators. The pattern variable shadows the cached field,
		// so the installed provider itself is used.
		if (newProvider is RoomManager roomManager && roomManager != null && roomManager.GetRoomUI() != null)
		{
			roomTargetingUI = roomManager.GetRoomUI().GetTargetingUI();
			roomManager.GetRoomUI()._onCameraMotionBeginSignal.AddListener(OnRoomMotionBegin);
			roomManager.GetRoomUI()._onCameraMotionCompleteSignal.AddListener(OnRoomMotionEnd);
			
			SetupTargetValidators();
		}

		if (newProvider is HandUI)
		{
			// Reads the cached handUI field rather than newProvider.
			cardUIs = handUI.GetCardUIList();
		}
	}

	public void ProviderRemoved( IProvider removeProvider )
	{
		// Unsubscribes the camera motion listeners added when the room manager was installed.
		if(removeProvider is RoomManager roomManager && roomManager.GetRoomUI() != null )
		{
			roomManager.GetRoomUI()._onCameraMotionBeginSignal.RemoveListener(OnRoomMotionBegin);
			roomManager.GetRoomUI()._onCameraMotionCompleteSignal.RemoveListener(OnRoomMotionEnd);
		}
	}

	//---
	// Public Functions

	public void OnPointerEnter(RoomState enteredRoom, CardUI enteredCardUI, SpawnPointUI enteredSpawnPointUI)
	{
		// Recorded before the fallback lookup below can fill enteredSpawnPointUI, because
		// UpdateHoveringEffects needs to know whether the pointer was directly over a slot.
		bool pointerIsDirectlyOverSpawnPoint = enteredSpawnPointUI != null;

		// Only the latest entered components count as hovered.
		hoveredUIComponents.Clear();
		
		// Handle All Enter Cases
		if (enteredRoom != null && enteredRoom == GetSelectedRoom())
		{
			// Only the selected room counts. Entering it without a slot looks one up under the
			// mouse, so hovering the room still finds the character beneath the pointer.
			hoveredUIComponents.Add(enteredRoom);
			enteredSpawnPointUI ??= CoreInput.GetUIComponentAtScreenPos<SpawnPointUI>(Input.mousePosition);
		}
		// Slots belonging to other rooms are ignored.
		if(enteredSpawnPointUI != null && enteredSpawnPointUI.GetParentRoom() == GetSelectedRoom())
		{
			hoveredUIComponents.Add(enteredSpawnPointUI);
		}
		if( enteredCardUI != null )
		{
			hoveredUIComponents.Add( enteredCardUI );
		}

		// Highlights and previews run after the hovered set is rebuilt because they read it back.
		UpdateHoveringEffects( enteredRoom, enteredCardUI, enteredSpawnPointUI, pointerIsDirectlyOverSpawnPoint );

		// Card play effect previews
		if (!IsCardSelected() && enteredCardUI != null)
		{
			// Hovering a hand card while nothing is aimed previews that card's effect with no
			// particular spawn point.
			PreviewCardPlay(false, null, null, enteredCardUI.GetCardState());
		}

		// View characters preview
		if( _isInViewCharactersMode )
		{
			// Tooltip and indicator follow the character at the hovered slot, or clear when there
			// is none; the tooltip waits for the camera to stop.
			CharacterState hoveredCharater = enteredSpawnPointUI?.GetParentSpawnPoint()?.GetCharacterState();
			if (_isRoomMoving == false)
			{
				CharacterTooltipContainer.CharacterTooltipSignal.Dispatch(hoveredCharater);
			}
			SetKeyboardViewingIndicator(hoveredCharater);
		}
	}

	public void OnPointerExit(RoomState room, CardUI cardUI, SpawnPointUI spawnPointUI, bool targetlessOutOfHand = false )
	{
		// A targetless card leaving without the out-of-hand flag keeps its placement and target
		// previews. Within this class only UpdateTargetingCursor passes true, when the card
		// returns to the hand.
		bool isTargetlessCardExit = focusedCardState != null && focusedCardState.GetTargetless() && !targetlessOutOfHand;

		// Handle All Exit Cases
		hoveredUIComponents.Remove(room);
		hoveredUIComponents.Remove(cardUI);
		hoveredUIComponents.Remove(spawnPointUI);

		// Leaving a card while nothing is aimed relays out the slots and clears highlights in the
		// given room or, failing that, the selected one.
		if (cardUI != null && !IsCardSelected())
		{
			RoomState selectedRoom = room ?? GetSelectedRoom();
			if (selectedRoom != null)
			{
				selectedRoom.UpdateSpawnPointPositions(Team.Type.Heroes | Team.Type.Monsters, -1);
				ClearRoomHighlights(selectedRoom);
			}
		}

		// Leaving the selected room while aiming drops the corruption preview; the placement
		// preview is also reset unless this is a targetless exit.
		if (room != null && room == GetSelectedRoom() && IsCardSelected())
		{
			ResetCorruptionPreview(room);

			if (!isTargetlessCardExit)
			{
				ResetPlacementPreview(room);
			}
		}

		// While aiming, previews are refreshed and per-target effect visuals are turned off, for
		// every character slot under a room validator or just the exited slot otherwise.
		if (IsCardSelected() && !isTargetlessCardExit)
		{
			UpdateTargetPreviews();
			if (activeValidator is RoomTargetValidator roomValidator)
			{
				foreach (SpawnPointUI exitSpawnPointUI in roomValidator.GetCharacterSpawnPointUIs())
				{
					SetCardEffectVisualsForHoveredTarget(false, exitSpawnPointUI, true);
				}
			}
			else if (spawnPointUI != null)
			{
				SetCardEffectVisualsForHoveredTarget(false, spawnPointUI, true);
			}
		}
		
		// With nothing aimed, any card preview is forced off; forceOff makes PreviewCardPlay send
		// a null card.
		if (!IsCardSelected())
		{
			PreviewCardPlay(false, null, null, null, true);
		}
		
		if(_isInViewCharactersMode)
		{
			CharacterTooltipContainer.CharacterTooltipSignal.Dispatch(null);
		}
		// The viewing indicator is cleared on every exit, in or out of view-characters mode.
		SetKeyboardViewingIndicator(null);
	}

	public void OnTowerSelected(IGameUIComponent triggeredUI, bool enter)
	{
		// Reacts only to the tower element.
		if (triggeredUI == null || !triggeredUI.IsGameUIComponent(towerSelectable))
            return;

		// Entering the tower counts only for navigation input, so mouse hover over it does
		// nothing; leaving it counts for any device.
		if(enter && !InputManager.Inst.currentInputModeUsesNavigation)
			return;

		// While a card is selected, navigation sits on the tower as the aiming anchor, so arriving
		// there does not start view-characters mode.
		if (enter && !IsCardSelected())
		{
			EnterViewCharactersMode();
		}
		else if (!enter && _isInViewCharactersMode)
		{
			ExitViewCharactersMode();
		}
	}

	/// <summary>
	/// Dispatches on every call, even when the state does not change.
	/// </summary>
	private void SetState(BehaviorState state)
	{
		behaviorState = state;
		StateChangedSignal.Dispatch(state);
	}

	/// <summary>
	/// From here FocusCard and SelectCard refuse until OnPlayingCardEnd.
	/// </summary>
	public void OnPlayingCardBegin()
	{
		SetState(BehaviorState.Playing);
	}

	/// <summary>
	/// In Playing state both internal calls skip their SetState, so the state stays Playing. They
	/// still clear targets, effects, previews and the focused index, and the index is remembered
	/// for FocusDefaultCard.
	/// </summary>
	public void OnPlayingCardRemove(int cardIndex)
	{
		Log.Assert( IsPlayingCard(), LogGroups.UI, "OnPlayingCardRemove called when not playing a card." );
		bool wasSelected = IsCardSelected();
		UnSelectCardInternal();

		UnFocusCardInternal( wasSelected );
	}

	/// <summary>
	/// Returns to NoFocus, refreshes the hand and, with navigation input, refocuses near the
	/// previous card; the default cardRemoved shifts the index down by one.
	/// </summary>
	public void OnPlayingCardEnd()
	{
		SetState(BehaviorState.NoFocus);

		handUI.UpdateAllCardUIs();
		FocusDefaultCard();
	}

	private void OnCharacterAdded( CharacterState character, CardState fromCard )
	{
		Log.Assert( character != null, LogGroups.UI, "OnCharacterAdded called with null character" );

		// We shouldn't be updating positions when a character is added during a preview
		// Also we shouldn't wait until the placement preview event to do this because
		// character spawn points can be assigned immediately on spawn.  If these points
		// are not updated for positioning while in preview, then the healthbar will be
		// shown for the old custom location. <HEALTH_PREVIEW_INC-IP-1544>
		if (saveManager.PreviewMode)
		{
			return;
		}
		
		// Only monster additions move slots. The room comes from the character's spawn point
		// owner, falling back to the selected room with a debug log when the owner cannot be
		// found.
		if( character.GetTeamType() == Team.Type.Monsters )
		{
			RoomState selectedRoom = GetSelectedRoom();
			
			SpawnPoint characterSpawnPoint = character.GetSpawnPoint(false);
			if (characterSpawnPoint != null && characterSpawnPoint.GetRoomOwner() != null)
			{
				selectedRoom = characterSpawnPoint.GetRoomOwner();
			}
			else
			{
				bool characterSpawnPointNull = characterSpawnPoint == null;
				
				debugStringBuilder.Clear();
				debugStringBuilder.AppendFormat("CardSelectionBehaviour.CharacterAdded(): Could not get room owner from character <{0}>, using selected room. ", character.GetSourceCharacterData().name);
				debugStringBuilder.AppendFormat("IsCharacterSpawnPointNull={0}", characterSpawnPointNull);
				debugStringBuilder.AppendFormat(", IsCharacterRoomOwnerNull={0}", !characterSpawnPointNull ? characterSpawnPoint.GetRoomOwner() == null : true);
				
				Log.Debug(LogGroups.Gameplay, debugStringBuilder.ToString());
			}
			
			// Relays the monster slots and clears the placement preview so the phantom spawn does
			// not sit over the new character.
			selectedRoom.UpdateSpawnPointPositions( character.GetTeamType() );
			ResetPlacementPreview( selectedRoom );
		}
	}

	public void OnCharactersRemoved( RoomState room )
	{
		// Relays both teams' slots and clears the placement preview for the room that lost
		// characters.
		room.UpdateSpawnPointPositions( Team.Type.Heroes | Team.Type.Monsters );
		ResetPlacementPreview( room );
	}

	/*
	* Panning events
	*/

	public void OnRoomChanged( int prevSelection, int newSelection )
	{
		// Does nothing when the selection did not change.
		if( prevSelection != newSelection )
		{
			// Hover, highlights and previews from the old room are dropped before anything is
			// rebuilt for the new one.
			hoveredUIComponents.Clear();
			RoomState lastSelectedRoom = roomManager.GetRoom( prevSelection );
			ClearRoomHighlights( lastSelectedRoom );

			// Stop any previews happening on the last room
			PreviewCardPlay( false, null, lastSelectedRoom, null, false );

			// While aiming, the old room's slots may have been shifted by the spawn preview, so
			// they are restored.
			if( IsCardSelected() )
			{
				lastSelectedRoom.UpdateSpawnPointPositions( Team.Type.Heroes | Team.Type.Monsters );
			}

			// In battle, mouse input only recomputes targets. Navigation input re-runs selection
			// silently (reselect) or refocuses with refresh, which rebuilds targets, cursor and
			// highlights for the new room.
			if (handUI.CurrentState == HandUI.HandState.Battle)
			{
				if (!InputManager.Inst.currentInputModeUsesNavigation)
				{
					UpdatePossibleTargets(GetFocusedOrSelectedCardState());
				}
				else if (IsCardSelected())
				{
					SelectCardInternal(usingKeyboard: true, reselect: true);
				}
				else if (IsCardFocusedOrSelected())
				{
					FocusCardInternal(GetFocusedOrSelectedCardIndex(), true, true);
				}
			}

			// Leaving and re-entering view-characters mode rebuilds the character targets for the
			// new room; a player viewing room tooltips is sent back to the tower.
			if (_isInViewCharactersMode)
			{
				ExitViewCharactersMode();
				EnterViewCharactersMode();
			}
			else if (IsViewingRoomTooltips())
			{
				FocusOnTower();
			}
		}
	}

	private void OnRoomMotionBegin()
	{
		// Marks camera motion so tooltip dispatch waits until the motion ends.
		_isRoomMoving = true;
	}

	private void OnRoomMotionEnd()
	{
		_isRoomMoving = false;
		
		// Dispatches the tooltip deferred during the motion for the character under the keyboard
		// cursor.
		if (_isInViewCharactersMode)
		{
			HandUI.TryGetTriggeredItems(keyboardHoveredUI, out CardUI cardUI, out RoomState roomUI, out SpawnPointUI spawnPointUI);
			CharacterState characterState = spawnPointUI?.GetParentSpawnPoint()?.GetCharacterState();
			CharacterTooltipContainer.CharacterTooltipSignal.Dispatch(characterState);
		}
	}

	public void HandleCombatPhaseSignal(CombatManager.Phase newPhase)
	{
		// Every phase change drops focus and view mode. Resetting the previous index after
		// UnFocusCard, which records it, makes FocusDefaultCard start from card 0.
		UnFocusCard();

		ExitViewCharactersMode();

		ResetPreviousFocusedCardIndex();
	}
	
	private void OnInputModeChanged(InputDeviceType deviceID, InputDeviceType previousDeviceID)
	{
		// View-characters mode exists only for navigation input, so switching to a pointer leaves
		// it.
		if (!InputManager.Inst.currentInputModeUsesNavigation && _isInViewCharactersMode)
		{
			ExitViewCharactersMode();
		}
	}

	//---
	// Accessors

	public bool IsCardFocusedOrSelected()
	{
		return behaviorState == BehaviorState.Focused || behaviorState == BehaviorState.Selected;
	}

	public bool IsCardFocused()
	{
		return behaviorState == BehaviorState.Focused;
	}
	public bool IsCardSelected()
	{
		return behaviorState == BehaviorState.Selected;
	}

	/// <summary>
	/// True only for a targetless card that is selected (or was, when previouslySelected is
	/// passed). With navigation input it always counts as out of hand; otherwise the mouse must be
	/// above the barrier's screen height, measured from the bottom, e.g. barrier at y 300 and mouse
	/// at y 420.
	/// </summary>
	public bool IsCardOutOfHand( bool previouslySelected = false )
	{
		bool isOutOfHand = InputManager.Inst.currentInputModeUsesNavigation
			|| TransformWorldPointToScreenPoint(handUI.OutOfHandBarrier).y < Input.mousePosition.y;
		return (IsCardSelected() || previouslySelected) && focusedCardState.GetTargetless() && isOutOfHand;
	}

	public bool IsPlayingCard()
	{
		return behaviorState == BehaviorState.Playing;
	}

	/// <summary>
	/// Returned whatever the state, so it is -1 when nothing is focused and still holds the card
	/// while Playing.
	/// </summary>
	public int GetFocusedOrSelectedCardIndex()
	{
		return focusedCardIndex;
	}

	public void ResetPreviousFocusedCardIndex()
	{
		previouslyFocusedCardIndex = -1;
	}

	/// <summary>
	/// Valid means inside the current hand list, from 0 to Count - 1.
	/// </summary>
	public bool IsValidCardIndex(int cardIndex)
	{
		return cardIndex >= 0 && cardIndex < cardUIs.Count;
	}

	/// <summary>
	/// -1 for null or for a card UI not in the hand list.
	/// </summary>
	public int FindCardIndex(CardUI cardUI)
	{
		if (cardUI == null)
			return -1;

		return cardUIs.IndexOf(cardUI);
	}

	/// <summary>
	/// Returns the preferred card index if that card exists and is interactable or highlighting is forced,
	/// otherwise the first interactable card in the hand, or -1 if there is none.
	/// </summary>
	private int FindFirstInteractableCard(int preferredCardIndex, bool forceHighlight = false)
	{
		CardUI preferredCardUI = cardUIs.GetValueOrDefault(preferredCardIndex);
		if (preferredCardUI != null && (preferredCardUI.IsCardInteractable() || forceHighlight))
		{
			return preferredCardIndex;
		}
		
		// The fallback ignores forceHighlight. Example: preferred index 3 not interactable, cards
		// 0 and 1 not interactable, card 2 interactable, so the result is 2.
		for (var i = 0; i < cardUIs.Count; i++)
		{
			if (cardUIs[i] != null && cardUIs[i].IsCardInteractable())
            {
                return i;
            }
		}

		return -1;
	}

	public CardState GetFocusedOrSelectedCardState()
	{
		// Null unless Focused or Selected; GetPlayingCardState covers Playing.
		if (!IsCardFocusedOrSelected())
			return null;

		return focusedCardState;
	}

	public CardState GetPlayingCardState()
	{
		if (behaviorState != BehaviorState.Playing)
			return null;

		return focusedCardState;
	}

	public bool IsFocusedOrSelectedCard(CardUI cardUI)
	{
		return IsFocusedOrSelectedCard(FindCardIndex(cardUI));
	}
	/// <summary>
	/// True only for the focused or selected card's index, never while Playing.
	/// </summary>
	public bool IsFocusedOrSelectedCard(int cardIndex)
	{
		return (IsCardFocusedOrSelected() && cardIndex == focusedCardIndex);
	}

	public bool IsValidFocusCardIndex(int cardIndex)
	{
		// A focus index also needs the card manager's permission; selection uses the same test.
		return IsValidCardIndex(cardIndex) && cardManager.CanSelectCard(cardIndex);
	}

	public bool IsValidSelectCardIndex(int cardIndex)
	{
		return IsValidFocusCardIndex(cardIndex);
	}

	public void UnFocusCard()
	{
		// Captured before UnSelectCard drops Selected to Focused, so the hand UI hides the card as
		// one that was aimed.
		bool wasSelected = IsCardSelected();

		// Outside battle, UnSelectCard would deselect from the hand, so it is not called here;
		// only the focus is dropped.
		if(handUI.CurrentState == HandUI.HandState.Battle)
		{
			UnSelectCard();
		}

		if (IsCardFocusedOrSelected())
		{
			UnFocusCardInternal( wasSelected );
		}

		// Afterwards nothing is focused or selected; a Playing state is left as it was.
		Log.Assert( !IsCardFocusedOrSelected(), LogGroups.UI, "" );
	}

	public bool FocusCard( CardUI cardUI )
	{
		return FocusCard( FindCardIndex( cardUI ) );
	}
	/// <summary>
	/// Returns true once the given index is the focused card. It refuses while playing, for invalid
	/// indices and for cards raised in the hand selection state.
	/// </summary>
	public bool FocusCard(int cardIndex, bool snapFocus = true)
	{
		if (behaviorState == BehaviorState.Playing )
			return false; // can't focus cards while playing

		if (!IsValidFocusCardIndex(cardIndex))
			return false;

		if ( behaviorState == BehaviorState.Focused && IsFocusedOrSelectedCard(cardIndex) )
			return true; // if already focused on this card, that's success

		// If card is hovered in hand selection state, don't update the card index or state for battle, its a dead focus
		if (handUI.IsCardHandSelected( cardIndex ) )
			return false;

		// Transitioning from focused to focused, when we transition to a new card
		// a preview of the selected card should be hidden, so unfocus current first
		if (IsCardFocusedOrSelected() && !IsFocusedOrSelectedCard(cardIndex) )
		{
			// unfocus, not UnFocusCardInternal() because we can't unselect
			UnFocusCard();
		}

		Log.Assert( IsFocusedOrSelectedCard( cardIndex ) || behaviorState == BehaviorState.NoFocus, LogGroups.UI, "" );

		// In battle a remaining selection is dropped back to Focused rather than focusing afresh.
		if (IsCardSelected() && handUI.CurrentState == HandUI.HandState.Battle)
		{
			UnSelectCard();
		}
		else
		{
			FocusCardInternal( cardIndex, snapFocus: snapFocus );
		}

		// Postcondition: the requested card is focused and not selected.
		Log.Assert( IsFocusedOrSelectedCard( cardIndex ) && behaviorState == BehaviorState.Focused, LogGroups.UI, "" );

		return true;
	}

	public void UnSelectCard()
	{
		// Battle drops this class's selection; the card selection hand state asks the hand UI to
		// deselect; other hand states do nothing.
		switch (handUI.CurrentState)
		{
			case HandUI.HandState.Battle:
				if (IsCardSelected())
				{
					UnSelectCardInternal();
				}
				Log.Assert( !IsCardSelected(), LogGroups.UI, "" );
				break;
			case HandUI.HandState.CardSelection:
				handUI.DeselectCardFromHand();
				break;
		}
	}
	
	public bool SelectCard(CardUI cardUI, bool displayError = true, bool usingKeyboard = false ) 
	{
		return SelectCard( FindCardIndex( cardUI ), displayError, usingKeyboard );
	}

	public bool SelectCard(int cardIndex, bool displayError = true, bool usingKeyboard = false)
    {
		if (behaviorState == BehaviorState.Playing)
			return false; // can't select cards that are in play

		// If alt-tab triggers a focus event on a card, that card may not be a valid card index
		if (!IsValidSelectCardIndex(cardIndex))
			return false; // Card already used this combat

		// Non-interactable cards are rejected before either hand mode handles them.
		if (!cardUIs[cardIndex].IsCardInteractable()) 
			return false;

		// Any hand state other than CardSelection is handled as battle.
		switch (handUI.CurrentState)
		{
			default:
			case HandUI.HandState.Battle:
				return HandleBattleSelect(cardIndex, displayError, usingKeyboard);
			case HandUI.HandState.CardSelection:
				return HandleCardSelectionSelect(cardIndex, displayError, usingKeyboard);
		}
	}

	private bool HandleBattleSelect(int cardIndex, bool displayError = true, bool usingKeyboard = false)
	{
		// Reselecting the selected card succeeds at once. Focus on another card is dropped, and
		// focus already on this card is kept.
		if (IsCardSelected() && IsFocusedOrSelectedCard(cardIndex))
		{
			return true; // if already select, succeed
		}
		else if (!IsFocusedOrSelectedCard(cardIndex))
		{
			// unselect/unfocus the selected card
			UnFocusCard();
		}

		Log.Assert( IsFocusedOrSelectedCard( cardIndex ) || behaviorState == BehaviorState.NoFocus, LogGroups.UI, "" );

		if ( IsCardFocusedOrSelected() == false )
		{
			FocusCardInternal( cardIndex, snapFocus: true );
		}

		// check if card can play now
		if (CanSelectCard(out SelectionError errorType))
        {
			SelectCardInternal(usingKeyboard);
			return true;
		}

		// return to focused, will play mouse up/drop anim etc.
		UnFocusCard();

		if (displayError)
		{
			// display error message popup
			handUI.ShowCardSelectionErrorMessage(GetErrorMessage(errorType));

			soundManager.PlaySfx("UI_PlayInvalidCard");
		}

		return false;
	}

	private bool HandleCardSelectionSelect(int cardIndex, bool displayError = true, bool usingKeyboard = false)
	{
		// In the card selection hand state the hand UI decides whether the card may be picked; a
		// refusal drops focus and shows the hand's own error.
		if (handUI.CanSelectCardFromHand(cardUIs[cardIndex]) == false)
		{
			UnFocusCard();
			handUI.ShowHandSelectionErrorMessage();
			soundManager.PlaySfx("UI_PlayInvalidCard");
			return false;
		}

		handUI.SelectCardFromHand(cardUIs[cardIndex]);

		return true;
	}

	/// <summary>
	/// The room must exist and be enabled (Invalid, RoomDisabled); then the card manager's check
	/// runs, and a clean result prunes possibleTargets in place, turning an empty list into
	/// InvalidTarget. Example: full room gives RoomFull with no pruning and returns true; disabled
	/// room returns false.
	/// </summary>
	public bool CanSelectCard(out SelectionError selectionError)
	{
		RoomState selectedRoom = GetSelectedRoom();
		lastSelectionError = SelectionError.None;
		if (selectedRoom == null)
        {
			lastSelectionError = SelectionError.Invalid;
		}
		else if (!selectedRoom.IsRoomEnabled())
        {
			lastSelectionError = SelectionError.RoomDisabled;
		}
		else
        {
			bool validSelection = cardManager.CanPlayHandCard(GetFocusedOrSelectedCardIndex(), selectedRoom.GetRoomIndex(), out selectionError);
			lastSelectionError = selectionError;
			if (lastSelectionError == SelectionError.None)
            {
				// A null card leaves the list unpruned, because PrunePossibleTargets returns at
				// once.
				CardState selectedCard = validSelection ? GetFocusedOrSelectedCardState() : null;
				PrunePossibleTargets(selectedCard);
				if (possibleTargets.Count <= 0)
                {
					lastSelectionError = SelectionError.InvalidTarget;
                }
			}

			selectionError = lastSelectionError;
			return DraggableSelectionErrors.Contains(lastSelectionError);
		}

		selectionError = lastSelectionError;
		return lastSelectionError == SelectionError.None;
	}

	/// <summary>
	/// The hovered slot comes from the hovered set, and passing the selected room as hoveredRoom
	/// makes PlayCard treat the drop as inside that room.
	/// </summary>
	public bool PlayCardOnHoveredTarget()
	{
		this.IsHoveringComponent<SpawnPointUI>( out var hoveredSpawnPointUI );
		return PlayCard(hoveredSpawnPointUI, GetSelectedRoom());
	}

	public bool PlayCard( SpawnPointUI hoveredSpawnPointUI, RoomState hoveredRoom )
	{
		// Plays only while aiming and after the cursor has left the hand.
		if( IsCardSelected() == false || hasMovedTargetingCursorOutOfHand == false )
		{
			return false;
		}

		bool validPlay = false;
		CardState playedCard = GetFocusedOrSelectedCardState();
		RoomState selectedRoom = GetSelectedRoom();

		// Redirect dropping cards out of the hand to the selected room
		if (IsCardOutOfHand())
            hoveredRoom = selectedRoom;

		// Check if drop target is valid
		bool validTarget = activeValidator.IsValidTarget(combatManager, combatManager.GetMonsterManager(), selectedRoom, hoveredSpawnPointUI, selectedRoom == hoveredRoom, IsCharacterPossibleTarget);
		// Checks run in order: validator, pyre heart, card traits, then the card manager. Each
		// later step writes lastSelectionError; a validator rejection leaves the error
		// CanSelectCard last stored.
		if( validTarget )
		{
			SpawnPoint dropSpawnPoint = null;
			// SpawnPointUI is null when the player didn't drop on a character. Normally this will just pass in null, unless it's a spawner card
			if ( ( activeValidator.IsSpawnerCard() || !TargetHelper.IsCardDropTargetRoom(playedCard) ) && hoveredSpawnPointUI != null)
			{
				dropSpawnPoint = hoveredSpawnPointUI.GetParentSpawnPoint();
				
				// A slot holding the pyre heart is refused as a drop location.
				CharacterState targetCharacter = dropSpawnPoint.GetCharacterState();
				if (targetCharacter != null && targetCharacter.IsPyreHeart())
				{
					validTarget = false;
					lastSelectionError = SelectionError.InvalidTarget;
				}
			}

			if (validTarget)
			{
				// Every trait is evaluated; each writes its result into lastSelectionError, so
				// after the loop it holds the last trait's value.
				foreach (CardTraitState traitState in playedCard.GetTraitStates())
				{
					if (traitState.GetIsPlayableFromPlay(cardManager,roomManager,out lastSelectionError) == false)
					{
						validTarget = false;
					}
				}
			}

			if (validTarget)
			{
				// The card manager may update the error through the ref parameter.
				validPlay = cardManager.PlayCard(focusedCardIndex, dropSpawnPoint, ref lastSelectionError);
			}
		}

		// A failed play makes the invalid sound, shows the error if any, drops the card and
		// refocuses with cardRemoved false, so the same index is tried first.
		if(validPlay == false)
		{
			// display error message popup?
			soundManager.PlaySfx("UI_PlayInvalidCard");
            if (lastSelectionError != SelectionError.None)
            {
                handUI.ShowCardSelectionErrorMessage(GetErrorMessage(lastSelectionError));
            }

			// return to focused, will play mouse up/drop anim etc.
			UnFocusCard();
			FocusDefaultCard(false);
		}

		// Hand visuals are refreshed whether or not the play went through.
		handUI.UpdateAllCardUIs();

		return validPlay;
	}

	/// <summary>
	/// Drops any focus or selection, using the same path as UnFocusCard.
	/// </summary>
	public void SelectCardFromHand()
    {
		UnFocusCard();
    }

	/*
	 * Protected Internal
	 */

	private void FocusCardInternal(int cardIndex, bool refresh = false, bool snapFocus = true)
	{
		// Refresh lets OnRoomChanged refocus an already focused card; otherwise nothing may be
		// focused.
		Log.Assert( behaviorState == BehaviorState.NoFocus || refresh && behaviorState == BehaviorState.Focused, LogGroups.UI, "" );
		Log.Assert( IsValidFocusCardIndex( cardIndex ), LogGroups.UI, $"Card index is invalid. {focusedCardIndex} from set of {cardUIs?.Count ?? -1}" );

		// The state is dispatched before the index and card are stored, so listeners reading them
		// during dispatch still see the old values.
		SetState(BehaviorState.Focused);

		focusedCardIndex	= cardIndex;
		focusedCardState = cardManager.GetHandCard(cardIndex);

		// Targets and previews are computed only in the battle hand state.
		if (handUI.CurrentState == HandUI.HandState.Battle)
		{
			UpdatePossibleTargets(focusedCardState);
		}

		// Hiding before showing restarts the raised-card presentation for the new index.
		handUI.HideFocusedCardUI( false );
		handUI.ShowFocusedCardUI(cardIndex, true, snapFocus);

		if (handUI.CurrentState == HandUI.HandState.Battle)
		{
			UpdateTargetPreviews();
		}

		// Navigation input makes the card interactable and moves navigation onto it when the game
		// screen allows.
		if (InputManager.Inst.currentInputModeUsesNavigation)
		{
			cardUIs[cardIndex].EnableInteractivity(true);
			if (gamescreen != null && gamescreen.AllowUINavigation())
			{
				InputManager.Inst.SelectGameUIComponent(cardUIs[cardIndex].SelectableUI, true);
			}
		}
	}

	private void UnFocusCardInternal(bool previouslySelected)
	{
		// Playing is allowed here, and in that case the state is left as Playing.
		Log.Assert( behaviorState == BehaviorState.Focused || behaviorState == BehaviorState.Playing, LogGroups.UI, "" );
		Log.Assert( IsValidCardIndex( focusedCardIndex ), LogGroups.UI, $"Card index is invalid. {focusedCardIndex} from set of {cardUIs?.Count ?? -1}" );

		bool isPlaying = behaviorState == BehaviorState.Playing;
		// A null card switches to the Unselected validator and empties the target list.
		UpdatePossibleTargets(null);
		handUI.HideFocusedCardUI(previouslySelected);
		UpdateTargetPreviews();
		ClearRoomHighlights( GetSelectedRoom() );

		if( isPlaying == false )
		{
			SetState(BehaviorState.NoFocus);
		}

		// Remembered so FocusDefaultCard can land near this card.
		previouslyFocusedCardIndex	= focusedCardIndex;
		focusedCardIndex			= -1;
		focusedCardState			= null;
	}

	/// <summary>
	/// A plain selection needs Focused; reselect needs Selected and skips the selection sounds.
	/// </summary>
	private void SelectCardInternal(bool usingKeyboard = false, bool reselect = false )
	{
		Log.Assert( reselect || behaviorState == BehaviorState.Focused, LogGroups.UI );
		Log.Assert( !reselect || behaviorState == BehaviorState.Selected, LogGroups.UI );

		Log.Assert( IsValidSelectCardIndex( focusedCardIndex ), LogGroups.UI );
		CardUI selectedCardUI = cardUIs[focusedCardIndex];
		RoomState selectedRoom = GetSelectedRoom();

		// The focus animation is stopped before the hand is repositioned for aiming.
		handUI.KillFocusedSequence();
		SetState(BehaviorState.Selected);

		handUI.RepositionCards( -1 );
		UpdatePossibleTargets(focusedCardState);

		var focusedCardUI = handUI.GetFocusedCardUI();
		focusedCardUI?.EnableInteractivity(true);
		// The keyboard cursor starts on the validator's default target for the freshly built list.
		keyboardSelectedTargetIndex = keyboardDefaultTargetIndex;
		
		// Navigation sits on the tower while aiming, so submit and stepping act on targets.
		if (InputManager.Inst.currentInputModeUsesNavigation)
		{
			FocusOnTower();
		}
		
		// Runs before the cursor update so the spline anchor positions are captured first.
		SetupTargetingCursor(focusedCardUI);
		if (!InputManager.Inst.currentInputModeUsesNavigation)
		{
			UpdateTargetingCursor(Input.mousePosition);
		}

		SetCardEffectVisualsForSelectedCard(true);
		UpdateTargetPreviews();
		
		// Placement previews are hidden and reset, then shown again at the card's size only for
		// cards that spawn a character.
		selectedRoom?.SetSpawnPlacementPreviewsVisible( false );
		ResetPlacementPreview( selectedRoom );
		if( focusedCardState.GetSpawnCharacterData() )
		{
			selectedRoom?.SetSpawnPlacementPreviewsVisible( true, focusedCardState.GetSize() );
		}

		// The selected effect flag is set when the card carries an exhaust or self-purge trait.
		handUI.ShowSelectedCardFX(selectedCardUI, focusedCardState.HasTrait(typeof(CardTraitExhaustState)) ||
		                                         focusedCardState.HasTrait(typeof(CardTraitSelfPurge)));

		if (!reselect)
		{
			soundManager.PlaySfx("UI_PlayCardSelect");
			soundManager.PlayAllSfxByTag("cardselect");
		}

		// With the keyboard, styling and the spawn shift preview follow the default target, and
		// the cursor is placed on it or on the fallback target.
		if (usingKeyboard)
		{
			SetSpineSelectionStyle();
			if (HasKeyboardSelectedTarget())
			{	
				TryCharacterShiftPreview(selectedRoom, possibleTargets[keyboardSelectedTargetIndex].GetParamSpawnPointUI());
			}
			Vector3 targetPosition = HasKeyboardSelectedTarget() ? possibleTargets[keyboardSelectedTargetIndex].GetTargetWorldPosition() : keyboardNoTarget.GetTargetWorldPosition();
			UpdateTargetingCursor(TransformWorldPointToScreenPoint(targetPosition));
		}
	}

	/// <summary>
	/// Anchor positions are captured only when the spline is not already on, so a reselect keeps
	/// the original anchor; cards without a spline have interactivity turned off instead. Both
	/// paths reset the out-of-hand flag and the smoothing velocity.
	/// </summary>
	private void SetupTargetingCursor(CardUI focusedCardUI)
	{
		handUI.HideFocusedCardTooltips();
		if (focusedCardUI.ShouldUseTargetingSpline() )
		{
			if (_targetingSpline.IsEnabled() == false)
			{
				Vector3 worldGrabPoint;
				Vector3 worldPosition;

				handUI.GetUnshiftedFocusedCardPosition(out worldPosition, out worldGrabPoint);
				initialFocusedCardPosition = TransformWorldPointToScreenPoint(worldPosition);
				initialSplineOriginPosition = TransformWorldPointToScreenPoint(worldGrabPoint);
				
			}
			SetSpineSelectionStyle();
		}
		else
		{
			focusedCardUI.EnableInteractivity(false);
		}

		hasMovedTargetingCursorOutOfHand = false;
		currentTargetVelocity = Vector3.zero;
	}

	

	/// <summary>
	/// Selected or Playing only. Turns the spline off, which restores the cursor, then clears
	/// effect, placement and corruption previews, empties targets and removes the selection
	/// effects.
	/// </summary>
	private void UnSelectCardInternal()
	{
		Log.Assert( behaviorState == BehaviorState.Selected || behaviorState == BehaviorState.Playing, LogGroups.UI, "UnSelectCardInternal called with behavior state not in Selected/Playing" );
		Log.Assert( IsValidCardIndex( focusedCardIndex ), LogGroups.UI, $"Card index is invalid. {focusedCardIndex} from set of {cardUIs?.Count ?? -1}" );

		bool lastSelectErrorMessage = false;
		CardUI focusedCardUI = cardUIs[focusedCardIndex];
		RoomState selectedRoom = GetSelectedRoom();
		bool isPlaying = behaviorState == BehaviorState.Playing;

		SetTargetingSplineActive(false);
		
		SetCardEffectVisualsForSelectedCard(false);
		selectedRoom?.SetSpawnPlacementPreviewsVisible( false );
		ResetPlacementPreview( selectedRoom );
		combatManager.PreviewCardPlay( false, null, selectedRoom, null );
		ResetCorruptionPreview( selectedRoom );

		UpdatePossibleTargets(null);
		handUI.HideSelectedCardFX();
		handUI.UpdateCardUI(focusedCardUI, focusedCardState);

		if (isPlaying == false)
		{
			soundManager.PlaySfx("UI_PlayCardDeselect");
		}
		// Tagged selection sounds stop even while playing; the deselect sound plays only when not
		// playing.
		soundManager.StopAllSfxByTag("cardselect");
		if (isPlaying == false && lastSelectErrorMessage )
		{
			var errorType = lastSelectionError;
			if (errorType != SelectionError.None)
				handUI.ShowCardSelectionErrorMessage(GetErrorMessage(errorType));
			else
				handUI.HideCardSelectionErrorMessage();
		}

		// Back to Focused unless playing, where the state stays Playing for OnPlayingCardRemove.
		if( isPlaying == false )
		{
			SetState(BehaviorState.Focused);
		}

		handUI.UpdateAllCardUIs();
	}

	/// <summary>
	/// Builds one validator per highlight type, each given this behaviour, and starts on Unselected
	/// with an empty target list.
	/// </summary>
	private void SetupTargetValidators()
    {
		validatorMap.Add(TargetHighlightType.Character, new CharacterTargetValidator(this));
		validatorMap.Add(TargetHighlightType.MonsterSpawnArea, new MonsterAreaTargetValidator(this));
		validatorMap.Add(TargetHighlightType.Room, new RoomTargetValidator(this));
		validatorMap.Add(TargetHighlightType.Unselected, new UnselectedTargetValidator(this));
		validatorMap.Add(TargetHighlightType.ViewCharacters, new ViewCharactersTargetValidator(this));
		activeValidator = validatorMap[TargetHighlightType.Unselected];
		UpdatePossibleTargets(null);
    }
	
	private void UpdatePossibleTargets(CardState newState)
    {
		// The outgoing validator is cleared of its card before the switch so it keeps no old card.
		activeValidator.SetActiveCard(null);
		if (_isInViewCharactersMode)
		{
			activeValidator = validatorMap[TargetHighlightType.ViewCharacters];
		}
		else
		{
			// Spawner cards without a furance skip straight to the unselected validator, because the
			// previews are the same.
			bool skipToUnselected = newState == null || (newState.IsSpawnerCard() && roomManager.GetRoomHasFurnace(roomManager.GetSelectedRoom()));
			// Example: a spawner card in a room for which GetRoomHasFurnace is true uses the
			// Unselected validator; any other non-null card uses the validator for its own
			// highlight type.
			activeValidator = validatorMap[skipToUnselected ? TargetHighlightType.Unselected : newState.GetTargetHighlightType()];
			activeValidator.SetActiveCard(newState);
		}

		// The list is always emptied; with no room, or no card outside view mode, it stays empty
		// and the keyboard default and fallback keep their previous values.
		possibleTargets.Clear();
		RoomState selectedRoom = GetSelectedRoom();

		if (selectedRoom == null || (newState == null && !_isInViewCharactersMode))
        {
			return;
        }

		// The list is replaced with the validator's targets for the selected room, then pruned by
		// card effects.
		possibleTargets = activeValidator.GetTargetsFromRoom(selectedRoom, combatManager, roomTargetingUI);
		PrunePossibleTargets(newState);

		keyboardDefaultTargetIndex = activeValidator.GetKeyboardDefaultTargetIndex(possibleTargets);
		keyboardNoTarget = activeValidator.GetKeyboardNoTarget(roomTargetingUI);
    }

	/// <summary>
	/// Walks backwards so RemoveAt does not skip entries. Targets with no character are kept; each
	/// other target is tested as selfTarget at its own spawn point against every testable effect,
	/// and the first failure removes it.
	/// </summary>
	private void PrunePossibleTargets(CardState newState)
	{
		RoomState selectedRoom = GetSelectedRoom();
		if (selectedRoom == null || newState == null)
		{
			return;
		}
		
		CardEffectParams cardEffectParams = new CardEffectParams()
		{
			playedCard = newState,
			selectedRoom = selectedRoom.GetRoomIndex(),
			monsterManager = combatManager.GetMonsterManager(),
			heroManager = combatManager.GetHeroManager(),
			roomManager = roomManager,
			combatManager = combatManager,
			cardManager = cardManager,
			playerManager = playerManager,
			statusEffectManager = statusEffectManager,
			screenManager = screenManager,
			saveManager = saveManager,
			popupNotificationManager = popupNotificationManager,
			allGameData = allGameData,
		};
		
		for (var i = possibleTargets.Count - 1; i >= 0; i--)
		{
			if (possibleTargets[i].GetParamCharacterState() == null)
			{
				continue;
			}
		
			cardEffectParams.selfTarget = possibleTargets[i].GetParamCharacterState();
			cardEffectParams.dropLocation = possibleTargets[i].GetParamCharacterState().GetSpawnPoint(false);
		
			foreach (CardEffectState cardEffect in newState.GetEffectStates())
			{
				if (!cardEffect.GetShouldTest())
					continue;
				
				// A target goes when it fails the effect's health filter or the effect test, which
				// is run in preview mode when the save manager is in preview.
				if (!TargetHelper.TargetPassesHealthFilter(cardEffectParams.selfTarget, cardEffect.GetTargetModeHealthFilter())
					|| !GameEffectHelper.TestEffect(cardEffect, cardEffectParams, saveManager.PreviewMode))
				{
					possibleTargets.RemoveAt(i);
					break;
				}
			}
		}
		
		// A spawner card whose room is full loses every target, so nothing is highlighted or
		// reachable by keyboard.
		if (newState.IsSpawnerCard() && !cardManager.CanPlayHandCard(GetFocusedOrSelectedCardIndex(), selectedRoom.GetRoomIndex(), out SelectionError errorType) && errorType == SelectionError.RoomFull)
		{
			possibleTargets.Clear();
		}
	}

    /// <summary>
    /// Clears the phantom character preview for the validator's card, hides the preview character,
    /// then relays out both teams' slots.
    /// </summary>
    private void ResetPlacementPreview( RoomState selectedRoom )
    {
	    if (roomTargetingUI != null)
	    {
		    roomTargetingUI.CharacterPlacementPreview(null, activeValidator.GetActiveCard(), combatManager.GetMonsterManager());
		    selectedRoom?.SetSpawnPlacementPreviewsCharacterVisible(false);
	    }
        if ( selectedRoom != null )
        {
            selectedRoom.UpdateSpawnPointPositions( Team.Type.Heroes | Team.Type.Monsters );
        }
    }

    /// <summary>
    /// Clears the room's corruption preview.
    /// </summary>
    private void ResetCorruptionPreview( RoomState selectedRoom )
    {
	    selectedRoom.ResetCorruptionPreview();
    }

    /// <summary>
    /// Hides every targeting highlight, re-showing the view-characters highlight while that mode is
    /// on, then resets each slot outline and character highlight to the default style. The two slot
    /// lists are read index for index.
    /// </summary>
    private void ClearRoomHighlights( RoomState room )
    {
        if(roomTargetingUI != null)
        {
	        roomTargetingUI.HideAllHighlights();
			roomTargetingUI.ShowRoomKeyboardViewingCharacterHighlight(_isInViewCharactersMode);
        }

        // Clear all spawn point highlights
        if( room != null )
        {
            room.GetAllSpawnInformation( out List<SpawnPoint> roomSpawnPoints, out List<SpawnPointUI> roomSpawnPointUIs );
            for( int index = 0; index < roomSpawnPoints.Count; ++index )
            {
                roomSpawnPointUIs[index].SetHighlightEnabled( false, colorSelectionDefault.OutlineColor );
                roomSpawnPoints[index].GetCharacterState()?.GetCharacterUI()?.SetHighlightVisible( false, colorSelectionDefault );
            }
        }
    }

    /// <summary>
    /// Only spawner cards outside the pyre room preview a shift, and only when the new monster
    /// still fits.
    /// </summary>
    private void TryCharacterShiftPreview( RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI )
    {
	    if (activeValidator == null || selectedRoom == null || !activeValidator.IsSpawnerCard() || selectedRoom.GetIsPyreRoom())
        {
            return;
        }

		// Hide the phantom spawn point if it will not fit in this room
        if (selectedRoom.WillBeAtCapacity(Team.Type.Monsters, activeValidator.GetActiveCard().GetSize()))
        {
            return;
        }

        // Example with 2 monsters: with no slot chosen, the slots are first laid out for 2, then
        // for 3 with the extra flags, leaving a gap for the phantom.
        int numMonsters = selectedRoom.GetNumCharacters(Team.Type.Monsters);

        // Move back the spawn points so there's room
        if (selectedSpawnPointUI == null)
        {
            selectedRoom.UpdateSpawnPointPositions(Team.Type.Monsters, numMonsters);
        }

        selectedRoom.UpdateSpawnPointPositions(Team.Type.Monsters, numMonsters + 1, true, false);

        selectedRoom.SetSpawnPlacementPreviewsVisible( true, activeValidator.GetActiveCard().GetSize() );

        // Draw the phantom enemy
        // Spawn a char if it can!
        if( selectedSpawnPointUI == null )
        {
	        selectedRoom.SetPreviewCharacterSpawningPoint(null, allGameData.GetBalanceData().GetAnimationTimingData());
	        selectedRoom.SetSpawnPlacementPreviewsCharacterVisible(true);
	        selectedRoom.SetSpawnPlacementPreviewsVisible( true, activeValidator.GetActiveCard().GetSize() );
        }
        else
        {
	        // Get the next empty slot
	        SpawnPoint spawnPoint = roomManager.GetNextDropLocation( selectedSpawnPointUI.GetParentSpawnPoint(), roomManager.GetSelectedRoom() ) ?? roomManager.GetFirstEmptyMonsterPoint( roomManager.GetSelectedRoom() );
	        // The phantom goes to the next drop location after the chosen slot, or to the first
	        // empty monster slot when there is none.
	        selectedRoom.SetPreviewCharacterSpawningPoint( spawnPoint, allGameData.GetBalanceData().GetAnimationTimingData() );
	        roomTargetingUI.CharacterPlacementPreview(spawnPoint, activeValidator.GetActiveCard(), combatManager.GetMonsterManager());
	        selectedRoom.SetSpawnPlacementPreviewsCharacterVisible(true, spawnPoint.GetIndexInRoom(), activeValidator.GetActiveCard().GetSize());
        }
    }

    /// <summary>
    /// While aiming, keyboard users get the shift preview at their target; mouse users pass no slot
    /// here and HighlightDropTarget refines it later. Without a selection the monster slots are
    /// relaid. Styling runs either way.
    /// </summary>
    private void UpdateTargetPreviews()
    {
	    RoomState selectedRoom = GetSelectedRoom();
	    if (IsCardSelected())
	    {
		    // Get the selected spawn point ui only if using the keyboard
		    SpawnPointUI selectedSpawnPointUI = isUsingMouse ? null : HasKeyboardSelectedTarget() ? possibleTargets[keyboardSelectedTargetIndex]?.GetParamSpawnPointUI() : null;

		    TryCharacterShiftPreview(selectedRoom, selectedSpawnPointUI);
	    }
	    else
	    {
		    selectedRoom.UpdateSpawnPointPositions(Team.Type.Monsters);
	    }

	    SetSpineSelectionStyle();
    }

    /// <summary>
    /// Resets highlights, then colours the spline, card edge and targets. Example: a room-drop card
    /// over the selected room with no error gets the valid style and Selected edge; any error gives
    /// invalid; a spawner card under the mouse keeps the default style and Castable edge.
    /// </summary>
    private void SetSpineSelectionStyle()
    {
        RoomState selectedRoom = GetSelectedRoom();
        ClearRoomHighlights( selectedRoom );
        _canCastCard = true;

        if ( IsCardFocusedOrSelected() )
        {
            CardState cardState = GetFocusedOrSelectedCardState();
			bool controllerActive = InputManager.Inst.currentInputModeUsesNavigation;
            bool dropTargetIsRoom = IsCardSelected() && ( activeValidator.IsSpawnerCard() || TargetHelper.IsCardDropTargetRoom( cardState ) );

            //Track valid mouse hover situations for drop targets
            bool cardForceHovered = IsCardOutOfHand() || controllerActive;
            // Navigation input always counts as hovering a valid room.
            bool hoveredAnyValidRoom = ( this.IsHoveringComponent( out RoomState hoveredRoom ) || ( this.IsHoveringComponent( out SpawnPointUI hoveredSpawnPointUI ) && hoveredSpawnPointUI.GetParentRoom() == selectedRoom ) ) || controllerActive;
            // CanSelectCard also prunes the targets in place and overwrites lastSelectionError on
            // every styling pass.
            bool isSelectable = CanSelectCard(out var selectionError);
            bool isSpawnerCard = cardState.IsSpawnerCard();

            //Set Spline to Invalid Default
            bool selectionPassesCastChecks = selectionError == SelectionError.None;
			_canCastCard = selectionPassesCastChecks;
            SelectionStyle targetingColor = colorSelectionDefault;
            CardUI.EdgeHighlight cardEdgeHighlight = CardUI.EdgeHighlight.Castable;
            
            if ( cardForceHovered || ( hoveredAnyValidRoom && dropTargetIsRoom ) )
            {            
                 //Hoving or Started a Drag
                if( selectionPassesCastChecks == false)
                {                   
					targetingColor = colorSelectionInvalid;
					cardEdgeHighlight = CardUI.EdgeHighlight.Invalid;
				}
                else if(isSelectable)
                {
                    targetingColor = isSpawnerCard && !controllerActive ? colorSelectionDefault : colorSelectionValid;
                    cardEdgeHighlight = isSpawnerCard ? CardUI.EdgeHighlight.Castable : CardUI.EdgeHighlight.Selected;
                }       
            }

			handUI.SetFocusedCardEdgeFx(cardEdgeHighlight);
            activeValidator.HighlightPossibleTargets(roomTargetingUI, targetingColor, possibleTargets, selectedRoom);
			_targetingSpline.SetSelectionStyle(targetingColor);
        }
    }

    /// <summary>
    /// For non-spawner cards only characters in the possible targets count, and a targeted card
    /// needs such a character that is not the pyre heart. The preview sits at that character's
    /// spawn point; spawner cards preview at the slot itself.
    /// </summary>
    private void SetCardEffectVisualsForHoveredTarget(bool setEnabled, SpawnPointUI selectedSpawnPointUI, bool showPreview = true)
    {
	    CardState activeCard = activeValidator.GetActiveCard();

		if (activeCard != null)
        {
			SpawnPoint overrideSpawnPoint = null;

			if (selectedSpawnPointUI == null)
            {
				Log.Debug( LogGroups.Gameplay, "Cannot set CardEffect visuals for NULL target." );
				return;
            }
			else if (selectedSpawnPointUI.GetParentSpawnPoint() == null)
            {
				Log.Debug( LogGroups.Gameplay, "Cannot set CardEffect visuals for NULL target. SpawnPointUI=[{0}]", selectedSpawnPointUI );
				return;
			}

			// Update card preview effect locations
			if( activeCard.IsSpawnerCard() == false )
			{
				CharacterState hoveredCharacter = null;
				CharacterState character = selectedSpawnPointUI.GetParentSpawnPoint().GetCharacterState();
				if (character != null && IsCharacterPossibleTarget(character))
				{
					hoveredCharacter = character;
				}

				if (!activeCard.GetTargetless())
				{
					// Don't perform GetSingleCardEffectFromHoveredTarget on null targets unless it's targetless
					setEnabled = setEnabled && hoveredCharacter != null && hoveredCharacter.IsPyreHeart() == false;
				}

				overrideSpawnPoint = hoveredCharacter?.GetSpawnPoint( false );
			}
            else
            {
				overrideSpawnPoint = selectedSpawnPointUI?.GetParentSpawnPoint();
			}

            if (showPreview)
            {
                PreviewCardPlay(setEnabled, overrideSpawnPoint);
            }
		}
    }

	/// <summary>
	/// Previews the selected card as a whole, with no spawn point.
	/// </summary>
	private void SetCardEffectVisualsForSelectedCard(bool setEnabled)
    {
		if (activeValidator.GetActiveCard() != null)
        {
			PreviewCardPlay(setEnabled, null);
		}
	}


	/// <summary>
	/// forceOff sends a null card. Enabling also needs a room and the card manager's approval to
	/// play that card in that room.
	/// </summary>
	private void PreviewCardPlay(bool setEnabled, SpawnPoint spawnPoint, RoomState overrideRoom = null, CardState overrideCard = null, bool forceOff = false)
	{
		if( combatManager == null )
			return; // uh, ok. whatever.

		RoomState selectedRoom = overrideRoom ?? GetSelectedRoom();
		Log.Assert( cardManager != null, LogGroups.Gameplay, "Cannot run card previews if the cached card manager is null." );
		CardState selectedCardState = forceOff ? null : (overrideCard ?? activeValidator.GetActiveCard());
		setEnabled = setEnabled && selectedRoom != null && cardManager.CanPlayHandCard(cardManager.GetCardIndexInHand(selectedCardState), selectedRoom.GetRoomIndex(), out var _);

		combatManager.PreviewCardPlay(setEnabled, selectedCardState, selectedRoom, spawnPoint);
	}

	/// <summary>
	/// Refreshes previews, then replays a pointer enter for whatever lies under the mouse.
	/// </summary>
	private void HighlightTargetUnderMouse()
	{
		UpdateTargetPreviews();

		HandUI.TryGetTriggeredItems(CoreInput.GetUIComponentAtScreenPos<IGameUIComponent>(Input.mousePosition), out var cardUI, out var roomUI, out var spawnPointUI);
		OnPointerEnter(roomUI, cardUI, spawnPointUI);
	}

	// Update the visual representation for the card
	private void UpdateHoveringEffects(RoomState hoveredRoom, CardUI hoveredCardUI, SpawnPointUI hoveredSpawnPointUI, bool spawnPointHovered )
	{
		UpdateTargetPreviews();
		
		// While aiming, a targetless card in the hand highlights nothing; out of the hand it is
		// redirected to the selected room, and spawner cards highlight a drop target only when a
		// slot is hovered directly.
		if( IsCardSelected() )
		{
			// mass-do-not-highlight case for cards like focus and next round
			if( focusedCardState.GetTargetless() && !IsCardOutOfHand() )
			{
				return;
			}
			
			// Redirect dropping cards out of the hand to the selected room
			if (IsCardOutOfHand())
				hoveredRoom = GetSelectedRoom();
			
			bool highlightDropTarget = true;
			
			// Spawner cards (summon) should not highlight any drop targets
			if( activeValidator.GetActiveCard() != null && activeValidator.GetActiveCard().IsSpawnerCard() && spawnPointHovered == false )
			{
				highlightDropTarget = false;
			}

			HighlightDropTarget(GetSelectedRoom(), hoveredSpawnPointUI, hoveredRoom, highlightDropTarget);
		}
		else
		{
			// if mouse entering a room, show some stats about the heroes
			if(hoveredSpawnPointUI != null)
			{
				 CharacterState character = hoveredSpawnPointUI.GetParentSpawnPoint().GetCharacterState();
				 if (character != null && character.IsAlive && !character.IsPyreHeart())
				 {
					 character.GetCharacterUI().SetShowMaxAttack(character, true);
					 character.GetCharacterUI().GetHealthBarUI().SetShowMaxHp(true);
				 }
			}
		}
	}


	private void HighlightDropTarget(RoomState selectedRoom, SpawnPointUI hoveredSpawnPointUI, RoomState hoveredRoom, bool showPreview = true)
	{
		// When only the room came in, the slot is taken from the hovered set.
		if (hoveredRoom != null && hoveredSpawnPointUI == null && this.IsHoveringComponent<SpawnPointUI>(out var foundHoveredSpawnPointUI))
		{
			hoveredSpawnPointUI = foundHoveredSpawnPointUI;
		}

        if (IsCardFocusedOrSelected())
        {
			// A castable valid target gets the valid styles and the shift preview; with navigation
			// input the cursor also snaps to the target whose character stands on that slot.
			// Otherwise styling resets and the shift preview returns to no slot.
			if(_canCastCard && activeValidator.IsValidTarget(combatManager, combatManager.GetMonsterManager(), selectedRoom, hoveredSpawnPointUI, selectedRoom == hoveredRoom, IsCharacterPossibleTarget))
			{
				handUI.SetFocusedCardEdgeFx(CardUI.EdgeHighlight.Selected);
				activeValidator.HighlightDropTarget(roomTargetingUI, colorSelectionValid, hoveredSpawnPointUI, selectedRoom);
				_targetingSpline.SetSelectionStyle(colorSelectionValid);
				 TryCharacterShiftPreview(selectedRoom, hoveredSpawnPointUI);
				 
				 if (InputManager.Inst.currentInputModeUsesNavigation && hoveredSpawnPointUI != null)
				 {
					 foreach (var target in possibleTargets)
					 {
						 if (target.GetParamCharacterState()?.GetSpawnPoint(false) == hoveredSpawnPointUI.GetParentSpawnPoint())
						 {
							 Vector3 worldPosition = target.GetTargetWorldPosition();
							 Vector2 screenPosition = TransformWorldPointToScreenPoint(worldPosition);
							 UpdateTargetingCursor(screenPosition);
							 break;
						 }
					 }
				 }
			}
			else
			{
				SetSpineSelectionStyle();
				// also reset the previews to the old spawn points
				TryCharacterShiftPreview(selectedRoom, null);
			}
		}

        if (IsCardSelected())
        {
			// God help me, I don't know why this is the order these things are supposed to be in.
			// Spawner cards should highlight indivual room slots and then show the room, rather than the reverse
			if (hoveredRoom != null && activeValidator is RoomTargetValidator roomValidator)
			{
				// Show Specific Target Preview
				List<SpawnPointUI> spawnPointUIs = roomValidator.GetCharacterSpawnPointUIs();
				// Example: slots A, B, C with B hovered previews on B; a hovered slot outside the
				// list previews on A; every slot still gets effect visuals.
				SpawnPointUI hoveredSpawnPoint = spawnPointUIs.Contains(hoveredSpawnPointUI) ? hoveredSpawnPointUI : spawnPointUIs.Count > 0 ? spawnPointUIs[0] : null;
				foreach (SpawnPointUI spawnPointUI in spawnPointUIs)
				{
					SetCardEffectVisualsForHoveredTarget(true, spawnPointUI, showPreview && spawnPointUI == hoveredSpawnPoint);
				}
			}
			else if (hoveredSpawnPointUI != null)
			{
				SetCardEffectVisualsForHoveredTarget(true, hoveredSpawnPointUI, showPreview);
			}
		}
	}

	/// <summary>
	/// Moves the indicator from the previous character to the new one; null only hides it.
	/// </summary>
	private void SetKeyboardViewingIndicator(CharacterState character)
	{
		if (character != _characterWithKeyboardViewingIndicator)
		{
			_characterWithKeyboardViewingIndicator?.GetCharacterUI()?.SetKeyboardViewingIndictorVisible(false);
			_characterWithKeyboardViewingIndicator = character;
			_characterWithKeyboardViewingIndicator?.GetCharacterUI()?.SetKeyboardViewingIndictorVisible(true);
		}
	}

	private void EnterViewCharactersMode()
	{
		// Set before rebuilding so UpdatePossibleTargets picks the ViewCharacters validator; the
		// cursor then starts on its default target.
		_isInViewCharactersMode = true;
		UpdatePossibleTargets(null);
		keyboardSelectedTargetIndex = keyboardDefaultTargetIndex;
		roomTargetingUI?.ShowRoomKeyboardViewingCharacterHighlight(true);
	}

	private void ExitViewCharactersMode()
	{
		// The target list and validator stay as they are until the next UpdatePossibleTargets.
		_isInViewCharactersMode = false;
		CharacterTooltipContainer.CharacterTooltipSignal.Dispatch(null);
		SetKeyboardViewingIndicator(null);
		roomTargetingUI?.ShowRoomKeyboardViewingCharacterHighlight(false);
	}

	private void SetTargetingSplineActive(bool value)
	{
		// Hides the cursor while the spline is shown and restores it when the spline is hidden.
		_targetingSpline.SetEnabled(value);
		inputManager.SetCursorVisible(!value, InputManager.CursorChange.DragInput);
	}
	
	/// <summary>
	/// Spline cards lean toward the pull: radius 100, max tension (20, 40), pull (50, 250) gives
	/// offset (10, 40). Only positive pull is capped, so a pull of -300 on x gives -60. The card is
	/// smoothed toward that point and the curve drawn to the cursor.
	/// </summary>
	private void UpdateTargetingCursor(Vector2 posDrag)
	{
		if (IsCardSelected())
		{
			CardUI focusedCardUI = handUI.GetFocusedCardUI();
			
			if (focusedCardUI.ShouldUseTargetingSpline())
			{
				// If cursor has moved far enough away, enable the spline
				if (!hasMovedTargetingCursorOutOfHand)
				{
					// The spline starts once the mouse is no longer over the focused card, or at
					// once with navigation input.
					if (CoreInput.GetUIComponentAtScreenPos<CardUI>(Input.mousePosition) != focusedCardUI || InputManager.Inst.currentInputModeUsesNavigation)
					{
						hasMovedTargetingCursorOutOfHand = true;
						SetTargetingSplineActive(true);
					}
				}
				
				// Show the spline
				if (_targetingSpline.IsEnabled())
				{
					Vector2 startPos = TransformWorldPointToScreenPoint(focusedCardUI.GetTargetingSplineOriginPosition());
					Vector2 delta = posDrag - initialSplineOriginPosition;
					delta.x = Mathf.Min(maxPullTensionRadius, delta.x) / maxPullTensionRadius * maxCardPullTension.x;
					delta.y = Mathf.Min(maxPullTensionRadius, delta.y) / maxPullTensionRadius * maxCardPullTension.y;
					Vector2 transformedCardPosition = initialFocusedCardPosition + delta;
					RectTransformUtility.ScreenPointToWorldPointInRectangle(_parentCanvas.transform as RectTransform, transformedCardPosition, _parentCanvas.worldCamera, out Vector3 worldCardPosition);

					if (PreferencesManager.Instance.UseLargeUIScale())
					{
						worldCardPosition.y += largeUIModeCardOffset;
					}
					
					focusedCardUI.transform.position = Vector3.SmoothDamp(focusedCardUI.transform.position, worldCardPosition, ref currentTargetVelocity, cardTargetSmoothTime);
					_targetingSpline.GenerateCurve(startPos, posDrag);
				}
			}
			else
			{
				// Move the card to the dragging anchor when card is out of hand
				bool isOutOfHand = IsCardOutOfHand();
				// For cards without a spline, crossing the hand boundary refreshes previews,
				// raises an enter or exit with no components and repositions the hand.
				if (hasMovedTargetingCursorOutOfHand != isOutOfHand)
				{
					UpdateTargetPreviews();
					
					if (isOutOfHand)
					{
						OnPointerEnter(null, null, null);
					}
					else
					{
						OnPointerExit(null, null, null, true);
					}
					handUI.RepositionCards( -1 );

					hasMovedTargetingCursorOutOfHand = isOutOfHand;
				}
				
				// The card itself follows the cursor.
				RectTransformUtility.ScreenPointToWorldPointInRectangle(_parentCanvas.transform as RectTransform, posDrag, _parentCanvas.worldCamera, out Vector3 worldPosition);
				focusedCardUI.transform.position = Vector3.SmoothDamp(focusedCardUI.transform.position, worldPosition, ref currentTargetVelocity, cardTargetSmoothTime);
			}
		}
	}

	public bool IsSelectingTargetWithMouse()
	{
		// Mouse aiming: a card is selected and the mouse has been used this session.
		return IsCardSelected() && isUsingMouse;
	}
	
	/// <summary>
	/// Acts only in the player action phase. With navigation input it skips while playing, while
	/// cards are being added or while something is already focused; with mouse input it focuses the
	/// card under the pointer.
	/// </summary>
	public void FocusDefaultCard(bool cardRemoved = true)
	{

		if(!combatManager.IsPlayerActionPhase())
		{
			return;
		}
		
		if (InputManager.Inst.currentInputModeUsesNavigation)
		{
			// Don't want to ever focus the card during playing a card
			if (IsPlayingCard() || cardManager.isAddingCardsToHand || focusedCardIndex != -1)
				return;
			
			int indexMod = cardRemoved ? -1 : 0;
			// Example: previous index 3 after a removal gives 2, clamped to the hand, so a hand of
			// 2 gives 1. Without a removal, forceHighlight keeps that index even if the card is
			// not interactable.
			int cardIndex = Mathf.Min(cardUIs.Count - 1, Mathf.Max(previouslyFocusedCardIndex + indexMod, 0));
			// A result of -1 makes FocusCard fail its validity check, leaving nothing focused.
			cardIndex = FindFirstInteractableCard(cardIndex, !cardRemoved);

			// The hand controller has a default selection when playing cards,
			// so there's no real point snapping the focus back to the last transform.index
			FocusCard(cardIndex, cardRemoved);
		}
		else if (isUsingMouse)
		{
			FocusCardUnderPointer();
		}
	}

	public void FocusCardUnderPointer()
	{
		// A null card under the pointer gives index -1, so FocusCard returns false.
		if(combatManager.IsPlayerActionPhase() && isUsingMouse)
		{
			HandUI.TryGetTriggeredItems(CoreInput.GetUIComponentAtScreenPos<IGameUIComponent>(Input.mousePosition), out var cardUI, out var roomUI, out var spawnPointUI);
			if (cardUI != null && !cardUI.IsCardInteractable())
				return;

			FocusCard(cardUI);
		}
	}

	/// <summary>
	/// True only when the index lies inside the current target list.
	/// </summary>
	private bool HasKeyboardSelectedTarget()
	{
		return keyboardSelectedTargetIndex >= 0 && keyboardSelectedTargetIndex < possibleTargets.Count;
	}

	/// <summary>
	/// Clamped to the list. Example: 3 targets, index 2 stepping +1 stays 2; index -1 stepping +1
	/// becomes 0.
	/// </summary>
	public int GetNextKeyboardTarget(int incr)
	{
		if (possibleTargets.Count == 0) 
			return -1;

		return CoreUtil.Clamp(keyboardSelectedTargetIndex + incr, 0, possibleTargets.Count - 1);
	}

	public bool IsNavigatingTower()
	{
		// False when nothing is selected for navigation.
		return InputManager.Inst.GetSelectedGameUIComponent()?.IsGameUIComponent(towerSelectable) ?? false;
	}

	private void FocusOnTower()
	{
		InputManager.Inst.SelectGameUIComponent(towerSelectable);
	}

	public bool IsNavigatingHandTopRow(bool lastFrameSelection = false)
	{
		var selected = lastFrameSelection ? InputManager.Inst.GetSelectedGameUIComponentLastFrame() : InputManager.Inst.GetSelectedGameUIComponent();
		// False when the hand or its navigation group is missing.
		return handUI?.GetComponent<HandNavigationGroup>()?.IsInTopRow(selected as IExplicitNavElement) ?? false;
	}
	
	public void NavigateToFocusedCard()
	{
		if (InputManager.Inst.currentInputModeUsesNavigation && gamescreen != null && gamescreen.AllowUINavigation() && IsCardFocusedOrSelected() && IsValidCardIndex(GetFocusedOrSelectedCardIndex()))
		{
			InputManager.Inst.SelectGameUIComponent(cardUIs[GetFocusedOrSelectedCardIndex()].SelectableUI);
		}
	}

	public bool IsViewingRoomTooltips()
	{
		// False when no tooltip target is assigned or nothing is selected.
		return roomTooltipTarget ? InputManager.Inst.GetSelectedGameUIComponent()?.IsGameUIComponent(roomTooltipTarget)
			?? false : false;
	}

	/// <summary>
	/// The tooltip target must exist and be active in the hierarchy.
	/// </summary>
	private bool CanViewRoomTooltips()
	{
		return roomTooltipTarget != null && roomTooltipTarget.gameObject.activeInHierarchy;
	}

	private void FocusOnRoomTooltips()
	{
		InputManager.Inst.SelectGameUIComponent(roomTooltipTarget);
	}

	

	public bool MoveTargetWithKeyboard(int incr)
	{
		// Stepping forward from room tooltips returns to the tower without moving the target.
		if (IsViewingRoomTooltips() && incr > 0)
		{
			FocusOnTower();
			return false;
		}
		// Needs a selected card or navigation on the tower.
		if (!IsCardSelected() && !IsNavigatingTower())
			return false;

		// In view-characters mode, stepping before the first target moves to room tooltips when
		// they are available.
		if (_isInViewCharactersMode && keyboardSelectedTargetIndex + incr < 0 && CanViewRoomTooltips())
		{
			FocusOnRoomTooltips();
			return false;
		}

		// Returns true even when clamping leaves the index unchanged; false only with no targets.
		int target = GetNextKeyboardTarget(incr);
		if (target < 0 || target >= possibleTargets.Count)
			return false;

		keyboardSelectedTargetIndex = target;

		Vector3 targetWorldPosition = possibleTargets[keyboardSelectedTargetIndex].GetTargetWorldPosition();
		Vector2 targetScreenPosition = TransformWorldPointToScreenPoint(targetWorldPosition);
		UpdateTargetingCursor(targetScreenPosition);
		
		// Hover effects are applied directly for the component under the new cursor position.
		HandUI.TryGetTriggeredItems(CoreInput.GetUIComponentAtScreenPos<IGameUIComponent>(targetScreenPosition), out var cardUI, out var roomUI, out var spawnPointUI);
		UpdateHoveringEffects(roomUI, cardUI, spawnPointUI, spawnPointUI != null);
		
		return true;
	}

	public bool HandleSubmit()
	{
		// Submitting while aiming plays on the keyboard target if there is one, else on the
		// hovered target; submitting while focused selects the card with keyboard handling and
		// error display.
		if (IsCardSelected())
		{
			if (HasKeyboardSelectedTarget())
				return PlayCardWithKeyboard();
			return PlayCardOnHoveredTarget();
		}
		else if (IsCardFocusedOrSelected())
		{
			return SelectCard(GetFocusedOrSelectedCardIndex(), true, true);
		}
		return false;
	}

	public bool PlayCardWithKeyboard()
	{
		if (!IsCardSelected())
			return false;

		if (!HasKeyboardSelectedTarget())
			return false;

		RoomState selectedRoom = GetSelectedRoom();

		SpawnPointUI spawnPointUI = null;
		// Spawner cards drop on the target's own slot; other cards map the target character's
		// spawn point to its slot UI in the selected room, which may stay null.
		if (activeValidator.IsSpawnerCard())
			spawnPointUI = possibleTargets[keyboardSelectedTargetIndex].GetParamSpawnPointUI();
		else
		{
			SpawnPoint spawnPoint = possibleTargets[keyboardSelectedTargetIndex].GetParamCharacterState()?.GetSpawnPoint(false);
			if (spawnPoint != null)
			{
				spawnPointUI = selectedRoom?.GetSpawnPointUIFromSpawnPoint(spawnPoint);
			}
		}

		return PlayCard(spawnPointUI, selectedRoom);
	}

	public static string GetErrorMessage(SelectionError selectionError)
	{
		string localizationKey = string.Empty;
		string result;
		// Known errors are localized; anything else, including None, logs a warning and yields an
		// empty string.
		if (SelectionErrorToMessageKey.TryGetValue(selectionError, out localizationKey))
		{
			result = localizationKey.Localize();
		}
		else
		{
			Log.Warning(LogGroups.UI, $"Missing localization for card selection error: {selectionError}");
			result = string.Empty;
		}
		return result;
	}

	private Vector2 TransformWorldPointToScreenPoint(Vector3 worldPosition)
	{
		// Uses the parent canvas camera cached in Start.
		return _parentCanvas.worldCamera.WorldToScreenPoint(worldPosition);
	}

	private bool IsCharacterPossibleTarget(CharacterState character)
	{
		if (character != null)
		{
			// Room validators answer themselves; otherwise the character must appear in
			// possibleTargets. Null is never a target.
			if (activeValidator is RoomTargetValidator roomValidator)
			{
				return roomValidator.IsCharacterPossibleTarget(character);
			}
			else
			{
				for (var i = 0; i < possibleTargets.Count; i++)
				{
					if (possibleTargets[i].GetParamCharacterState() == character)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	private bool IsHoveringComponent<T>(out T component) where T : class, IGameUISubComponent
	{
		if (hoveredUIComponents != null && hoveredUIComponents.Count > 0)
		{
			foreach (IGameUISubComponent hoveredUIComp in hoveredUIComponents)
			{
				// Returns the first match in the set's enumeration order.
				if (hoveredUIComp is T)
				{
					component = hoveredUIComp as T;
					return true;
				}
			}
		}
		component = null;
		return false;
	}
	
	private RoomState GetSelectedRoom()
	{
		// Null with no room manager, no selection (-1) or no rooms.
		if( roomManager == null || roomManager.GetSelectedRoom() == -1 || roomManager.GetNumRooms() == 0) 
			return null;
		return roomManager.GetRoom( roomManager.GetSelectedRoom() );
	}

	/// <summary>
	/// Character notifications: only CharacterAdded does work, and it does it immediately before
	/// the enumerator ends.
	/// </summary>
	public IEnumerator CharacterAdded(CharacterState character, CardState fromCard)
	{
		OnCharacterAdded(character, fromCard);
		yield break;
	}

	public IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint)
	{
		yield break;
	}

	public IEnumerator NoMoreHeroes()
	{
		yield break;
	}

	public void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect)
	{
	}
}
