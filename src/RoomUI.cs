/*
 * Tracks which room in a row of rooms is selected, and drives the camera anchor, the scroll
 * buttons and the per-room displays when that selection changes. Scroll controls, mouse wheel,
 * hover and click input all arrive through ApplyScreenInput and end in InnerSetSelectedRoom. That
 * method records the index, notifies every roomSelectionNotifications entry, moves spawn-placement
 * previews and refreshes the buttons. Hovering while targeting with the mouse only schedules a
 * selection, which Update commits once the delay timer expires. OnSettlingOnRoom clears two
 * camera-arrival flags and one-time signal listeners set them again; SetSelectedRoom waits on both
 * flags, and HandleScrollWheel uses the arrival flag to choose its mode.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class RoomUI : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Seconds a hovered room stays pending before Update commits it. SetDelayedSelectedRoom picks
    /// the fast value when the hovered index is above the room manager's selected index.
    /// </summary>
    private const float SecRoomScrollDelayInitial = 1f;
    private const float SecRoomScrollDelayFast    = 1f;
    private const float SecRoomScrollDelayTimeBetween = 0f;

    /// <summary>
    /// CenterCharacters continues only in these phases, unless it is called for the end of room
    /// combat or with forceRecenter.
    /// </summary>
    private static readonly List<CombatManager.Phase> ValidPhasesForCenteringCharacters = new List<CombatManager.Phase>
    {
        CombatManager.Phase.MonsterTurn,
        CombatManager.Phase.MonsterTurnQueueClear,
    };

    /// <summary>
    /// Geometry of one wheel-scroll neighbour, measured from the current room's resting
    /// camera-anchor position: the unit direction to it, its distance, and the signed fraction pct
    /// of that distance the anchor has already moved toward it. Slot index 0 is the room at
    /// selectedRoom - 1 and slot 1 is the room at selectedRoom + 1.
    /// </summary>
    public class ScrollPoint
    {
        public int           index    = -1;
        public bool          exists   = false;
        public Vector3       pos;
        public Vector3       dirTo;
        public float         distTo;
        public float         pct;
        
        public void SetRoom(RoomState roomState, int index)
        {
            // A null room or a missing anchor leaves exists false, and the old pos is kept but
            // ignored.
            var anchor = roomState?.GetCameraAnchor();
            this.index = index;
            exists = anchor != null;
            if (exists)
                SetPos(anchor.GetInitialPosition());
        }

        public void SetPos(Vector3 position)
        {
            exists = true;
            pos = position;
        }
        
        public void SetDirFrom(Vector3 posFrom)
        {
            if (!exists)
                return;

            // Stores the offset as a unit direction plus a separate length, so SetPct and
            // HandleScrollWheel can rebuild it as dirTo * distTo.
            dirTo = pos - posFrom;
            distTo = dirTo.magnitude;
            dirTo /= distTo;
        }

        public void SetPct(ScrollPoint scrollPointOn)
        {
            if (!exists)
                return;

            // Projects the anchor's current offset onto this neighbour's direction and divides by
            // the neighbour's distance. For example, a neighbour 10 units away with the anchor
            // moved 2 units toward it gives 0.2. Slot 0 is negated, so movement toward the lower
            // index reads as negative and movement toward the higher index as positive, which
            // gives one signed axis.
            pct = Vector3.Dot(scrollPointOn.dirTo * scrollPointOn.distTo, dirTo) / distTo;
            if (index == 0)
                pct *= -1f;
        }
    }

    [SerializeField]
    private AllGameData         allGameData;
    
    [SerializeField]
    private RoomTargetingUI     currentRoomUI;
    
    [SerializeField]
    private RoomCapacityUI      roomCapacityUI;
    [SerializeField]
    private RoomCorruptionUI    roomCorruptionUI;

    [SerializeField]
    private GameObject          spawnPointIndicator;

    /// <summary>
    /// Fraction of the distance to a neighbour past which a wheel scroll, made while the camera is
    /// settled, switches to that room.
    /// </summary>
    [SerializeField]
    private float               scrollThresholdSectionPct = 0.2f;
    /// <summary>
    /// Sets the per-event wheel step (this value / 2.94) and the base switching threshold used
    /// while the camera is still moving.
    /// </summary>
    [SerializeField]
    private float               scrollHigherThresholdSectionPct = 0.5f;
    /// <summary>
    /// Raises the while-moving threshold when ScrollSensitivity is below 1. At sensitivity 0.9 the
    /// threshold becomes 0.5 * (1 + 0.1 * 100) = 5.5.
    /// </summary>
    [SerializeField]
    private float               scrollHigherThresholdFactor = 100f;

    [SerializeField]
    private CanvasGroup         scrollUpButton;

    [SerializeField]
    private CanvasGroup         scrollDownButton;
    
    [SerializeField]
    private BidirectionalButtonHint scrollButtonHint;

    [Space]
    [SerializeField]
    [VfxAtLoc(VfxAtLoc.LocAttr.Room)]
    private VfxAtLoc            capicityChangedVFX;

    [SerializeField]
    private float               capacityChangedDuration;

    [SerializeField]
    [FormerlySerializedAs("capicityChangedPipsVFX")]
    private ParticleSystem      capacityChangedPipsPositiveVFX;
    [SerializeField]
    private ParticleSystem      capacityChangedPipsNegativeVFX;

    [Space]
    [SerializeField]
    private CardManager         cardManager;
    [SerializeField]
    private RoomManager         roomManager;
    [SerializeField]
    private CameraControls      gameCamera;
    [SerializeField]
    private TooltipContainer    tooltipContainer;

    [SerializeField]
    IRoomSelectionNotificationsContainer[]      roomSelectionNotifications;

    [SerializeField] [LocalizedTextKey]
    private string bossTargetedRoomTooltipKey;
    
    /// <summary>
    /// Set by SetSelectedRoom and cleared only through ResetSelectedRoomCalled.
    /// </summary>
    public bool SetSelectedRoomCalled { get; private set; } = false;

    /// <summary>
    /// Index waiting on _selectionDelay, or -1 when nothing is pending.
    /// </summary>
    private             int                     _roomDelayedSelection = -1;
    /// <summary>
    /// Room index under the pointer while targeting with the mouse, or -1. Update commits a pending
    /// selection only while this is not -1.
    /// </summary>
    private             int                     _roomCurrentHovered = -1;
    private             ExpirationTimer         _selectionDelay  = new ExpirationTimer(true, 0f);
    private             SoundManager            soundManager;
    private             HandUI                  _handUI;
    private             CombatManager           combatManager;
    private             PreferencesManager      preferencesManager;
    private             SaveManager             saveManager;
    private             GameVFXManager          vfxManager;
    private             Camera                  gameCameraComponent;
    private             int                     roomCount;
    /// <summary>
    /// selectedRoom is the requested index. prevSelectedRoom is the index notifications were last
    /// sent for. A change is processed only when the two differ, and InitializeSelectedRoom and
    /// ClearSelectedRoom set both to the same value so no notification fires.
    /// </summary>
    private             int                     selectedRoom;
    private             int                     prevSelectedRoom;
    private const       float                   TOOLTIP_DELAY = 0.6f;
    private             Tween                   tooltipDelayTween;
    private             Vector3                 _currentRoomPos;
    private             Bounds                  _currentRoomBounds;
    private             bool                    corruptionEnabled;

    private             bool                    scrollEnabled = true;
    /// <summary>
    /// Reused on every settled wheel event: slot 0 is refilled from selectedRoom - 1 and slot 1
    /// from selectedRoom + 1.
    /// </summary>
    private             ScrollPoint[]           scrollPoints = new ScrollPoint[] { new ScrollPoint(), new ScrollPoint(), };
    private             ScrollPoint             scrollPointCur = new ScrollPoint();
    /// <summary>
    /// Wheel input added up while the camera is still travelling. OnSettlingOnRoom resets it to
    /// zero.
    /// </summary>
    private             float                   _scrollAmountWhileMoving = 0f;

    public              Signal                  _onCameraMotionBeginSignal = new Signal();
    public              Signal                  _onCameraMotionCompleteSignal = new Signal();
    private             bool                    cameraLookingAtRoom = false;
    public              bool                    cameraReachedAtRoom { get; private set; } = false;

    /// <summary>
    /// Highest valid room index. It is the upper limit for the scroll-down button.
    /// </summary>
    public              int                     engineRoomIndex => roomCount - 1;

    private void Start()
    {
        // Registers with DepInjector first, so providers can be mapped in through
        // NewProviderAvailable.
        DepInjector.AddProvider(this);

        currentRoomUI.HideAllHighlights();
        InitializeRoomUIDisplays();
        // combatManager may not be mapped yet, so isPlayerActionPhase is false and both buttons
        // start hidden.
        RefreshScrollButtons();
    }

    private void Update()
    {
        if (_selectionDelay.IsTimerOn() && _selectionDelay.IsTimerExpired())
        {
            // Commits only if the mouse is still targeting, the pointer is still over some room,
            // an index is pending and navigation input is off; otherwise the pending index is
            // dropped. The pending index is committed, not the currently hovered one, and it
            // counts as player input.
            if (_handUI.GetSelectionBehaviour().IsSelectingTargetWithMouse() && _roomCurrentHovered != -1 && _roomDelayedSelection != -1 && !InputManager.Inst.currentInputModeUsesNavigation)
            {
                InnerSetSelectedRoom(_roomDelayedSelection, true);
                _roomDelayedSelection = -1;
            }
            else
            {
                CancelDelayedSelectedRoom();
            }
        }

        if (currentRoomUI != null && currentRoomUI.gameObject.activeInHierarchy)
        {
            // position the indicator above this room
            roomManager.GetRoomPosition(selectedRoom, ref _currentRoomPos);
            // Raises the indicator 2.5 units and shifts it -2.6 on z before ROOM_POSITION_OFFSET
            // is removed.
            _currentRoomPos.y += 2.5f;
            _currentRoomPos.z += -2.6f;

            currentRoomUI.transform.position = _currentRoomPos - RoomState.ROOM_POSITION_OFFSET;
        }
    }
    
    private void OnDestroy()
    {
        DepInjector.Remove<RoomUI>(this);
        roomCapacityUI?.KillPipsTween();
        roomCorruptionUI?.KillPipsTween();

        // Unsubscribes so the combat manager's phase signal stops calling into this destroyed
        // component.
        combatManager?.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);

        scrollUpButton.DOKill();
        scrollDownButton.DOKill();
        
        tooltipDelayTween?.Kill();
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        DepInjector.MapProvider(newProvider, ref soundManager);
        DepInjector.MapProvider(newProvider, ref _handUI);
        DepInjector.MapProvider(newProvider, ref preferencesManager);
        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref vfxManager);
        
        if (DepInjector.MapProvider(newProvider, ref combatManager))
        {
            // Removing before adding keeps a single subscription if the combat manager is mapped
            // more than once.
            combatManager.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
            combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseSignal);
        }
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider(removeProvider, ref preferencesManager);
        DepInjector.UnmapProvider(removeProvider, ref vfxManager);
    }

    private void HandleCombatPhaseSignal(CombatManager.Phase phase)
    {
        // Room displays are visible only in player action phases and are hidden in every other
        // phase.
        if (combatManager.IsPlayerActionPhase())
        {
            TryShowRoomUIDisplay();
        }
        else
        {
            roomCapacityUI.Hide();
            roomCorruptionUI.Hide();
        }

        // handle left/right room node arrow buttons that appear alongside the cards
        // when the player is able to choose between rooms/portals
        RefreshScrollButtons();
    }

    public CameraControls GameCamera => gameCamera;
    
    public void SetRoomCount(int setRoomCount)
    {
        roomCount = setRoomCount;
    }
    
    public int GetSelectedRoom()
    {
        return selectedRoom;
    }

    /// <summary>
    /// Resets both indices together, so no change is detected and no notifications are sent.
    /// </summary>
    public void ClearSelectedRoom()
    {
        prevSelectedRoom = 0;
        selectedRoom = 0;
    }
    
    public RoomTargetingUI GetTargetingUI()
    {
        return currentRoomUI;
    }

    /// <summary>
    /// Falls back to the parent room of a spawn point, and returns null when the component is
    /// neither a room nor a spawn point.
    /// </summary>
    private RoomState GetRoomStateFromGameUIComponent(IGameUIComponent triggeredUI)
    {
        RoomState roomState = null;
        if (triggeredUI != null)
        {
            roomState = triggeredUI.GetUISubComponent<RoomState>();

            if (roomState == null)
            {
                var spawnUI = triggeredUI.GetUISubComponent<SpawnPointUI>();
                if (spawnUI != null)
                {
                    roomState = spawnUI.GetParentRoom();
                }
            }
        }

        return roomState;
    }

    public void ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // -1 means no selection change. ScrollUp moves to the next higher index and ScrollDown to
        // the next lower one. Out-of-range results are discarded by the check at the end; for
        // example, ScrollDown from room 0 gives -1 and is ignored.
        int setSelectedRoom = -1;
        if (scrollEnabled)
        {
            switch (triggeredMappingID)
            {
                case InputManager.Controls.ScrollUp:
                    setSelectedRoom = selectedRoom + 1;
                    break;

                case InputManager.Controls.ScrollDown:
                    setSelectedRoom = selectedRoom - 1;
                    break;
            }
        }

        // This switch is separate from the one above. Wheel, hover and click are handled by
        // mapping ID, while the scroll controls are handled by triggeredMappingID.
        switch (mapping.GetID())
        {
            case (int)InputManager.Controls.ScrollWheel:
                if (scrollEnabled)
                {
                    HandleScrollWheel(mapping.data.GetPos().y);
                }
                break;

            case (int)InputManager.Controls.PointerEnter:
                if (triggeredUI != null)
                {
                    RoomState roomState = GetRoomStateFromGameUIComponent(triggeredUI);

                    if (roomState != null)
                    {
                        // Hover counts only while a card target is picked with the mouse. The fast
                        // delay applies when moving to a higher index.
                        if (_handUI.GetSelectionBehaviour().IsSelectingTargetWithMouse())
                        {
                            _roomCurrentHovered = roomManager.IndexOfRoom(roomState);
                            SetDelayedSelectedRoom(_roomCurrentHovered, _roomCurrentHovered > roomManager.GetSelectedRoom());
                        }
                    }
                }
                break;
            case (int)InputManager.Controls.PointerExit:
                if (triggeredUI != null)
                {
                    RoomState roomState = GetRoomStateFromGameUIComponent(triggeredUI);
                    if (roomState != null)
                    {
                        // Clearing the hover makes Update cancel any pending delayed selection
                        // once its timer expires.
                        _roomCurrentHovered = -1;
                    }
                }
                break;                
            case (int)InputManager.Controls.Clicked:
            {
                // Clicks do not change rooms while a card is focused or selected, or while
                // scrolling is disabled.
                if (triggeredUI != null && !_handUI.GetSelectionBehaviour().IsCardFocusedOrSelected() && scrollEnabled)
                {
                    RoomState roomState = triggeredUI.GetUISubComponent<RoomState>();
                    if (roomState == null)
                    {
                        var spawnUI = triggeredUI.GetUISubComponent<SpawnPointUI>();
                        if (spawnUI != null)
                        {
                            roomState = spawnUI.GetParentRoom();
                        }
                    }
                
                    if (roomState != null)
                    {
                        setSelectedRoom = roomManager.IndexOfRoom(roomState);
                    }
                }

                break;
            }
        }

        if (setSelectedRoom > -1 && setSelectedRoom < roomCount)
        {
            // Update records
            InnerSetSelectedRoom(setSelectedRoom, true);
        }
    }

    /// <summary>
    /// Blocks scroll controls, wheel and clicks. Hover-delayed selection is still allowed.
    /// </summary>
    public void DisableScrolling()
    {
        scrollEnabled = false;
    }

    public void EnableScrolling()
    {
        scrollEnabled = true;
    }

    private void SetSelectedRoomInDir(int dir)
    {
        // Steps one room and ignores steps past either end.
        int forceSelected = selectedRoom + dir;
        if (forceSelected >= 0 && forceSelected < roomCount)
        {
            InnerSetSelectedRoom(forceSelected, true);
        }
    }
    
    private void TryShowRoomUIDisplay(bool animate = true, bool showRoomCorruption = true)
    {
        // The corruption display additionally needs corruptionEnabled and the showRoomCorruption
        // argument.
        if (combatManager.IsPlayerActionPhase())
        {
            var room = roomManager.GetRoom(selectedRoom);
            roomCapacityUI.Show(room, animate);
            if (corruptionEnabled && showRoomCorruption) roomCorruptionUI.Show(room, animate);
        }
    }

    private void InitializeRoomUIDisplays()
    {
        roomCapacityUI.SetRoomUI(this);
        roomCorruptionUI.SetRoomUI(this);
    }
    
    private void RefreshScrollButtons()
    {
        bool isPlayerActionPhase = combatManager != null && combatManager.IsPlayerActionPhase();
        // canScrollUp means a lower index exists and canScrollDown means a higher one exists, both
        // only during player action phases.
        bool canScrollUp   = isPlayerActionPhase && selectedRoom > 0;
        bool canScrollDown = isPlayerActionPhase && selectedRoom < engineRoomIndex;

        // When the hint reports it is shown, both CanvasGroup buttons are hidden so only one
        // control set is visible.
        var scrollButtonHintShown = scrollButtonHint.EnableDirections(canScrollDown, canScrollUp);
        
        ToggleScrollButton(scrollDownButton, (canScrollUp && !scrollButtonHintShown));
        ToggleScrollButton(scrollUpButton,   (canScrollDown && !scrollButtonHintShown));
    }

    private void ToggleScrollButton(CanvasGroup scrollButton, bool show)
    {
        // Stops any running fade first, so an earlier fade-in cannot bring back a button that was
        // just hidden.
        scrollButton.DOKill();
        if (show)
        {
            scrollButton.DOFade(1f, 0.2f).SetEase(Ease.InQuad);
        }
        else
        {
            scrollButton.alpha = 0;
        }

        scrollButton.interactable = show;
    }

    public void ResetSelectedRoomCalled()
    {
        SetSelectedRoomCalled = false;
    }

    public IEnumerator SetSelectedRoom(int setSelectedRoom, bool fromPlayerInput = false)
    {
        // Does nothing in preview mode, so SelectedRoomFromUserInput is left untouched.
        if(saveManager.PreviewMode)
            yield break;

        // Assigning here does not stop InnerSetSelectedRoom from seeing the change, because it
        // compares against prevSelectedRoom.
        selectedRoom      = setSelectedRoom;
        SetSelectedRoomCalled = true;
        if (prevSelectedRoom != selectedRoom)
        {
            InnerSetSelectedRoom(setSelectedRoom, fromPlayerInput);
            // Resumes only after both camera flags are set by the listeners added in
            // OnSettlingOnRoom.
            yield return new WaitUntil(() => cameraReachedAtRoom && cameraLookingAtRoom );
        }
        

        // Cleared after the wait, and also when the room did not change.
        saveManager.SelectedRoomFromUserInput = false;
    }

    private void InnerSetSelectedRoom(int setSelectedRoom, bool fromPlayerInput = false)
    {
        if(saveManager.PreviewMode)
            return;
        
        selectedRoom = setSelectedRoom;
        
        if (prevSelectedRoom != selectedRoom)
        {
            // Records whether the change came from player input. The flag is read elsewhere
            // through saveManager.
            saveManager.SelectedRoomFromUserInput = fromPlayerInput;
            SendSelectionNotifications(prevSelectedRoom, selectedRoom, fromPlayerInput ? RoomState.SelectionMode.Player : RoomState.SelectionMode.Normal);
            
            prevSelectedRoom = selectedRoom;

            if (fromPlayerInput)
            {
                soundManager.PlaySfx( "UI_RoomScroll", AudioSfxPriority.Normal );
            }

            // Refresh spawn points... just hide other spawn points while NOT in spawn point mode
            bool foundSpawnPointsShowing = false;
            int characterSize = 0;
            for (int i = 0; i < roomManager.GetNumRooms(); i++)
            {
                var room = roomManager.GetRoom(i);
                if (room.GetSpawnPlacementPreviewsVisible())
                {
                    foundSpawnPointsShowing = true;
                    characterSize = room.GetPlacementPreviewsCharacterSize();
                    
                    room.SetSpawnPlacementPreviewsCharacterVisible(false);
                    room.SetSpawnPlacementPreviewsVisible(false);
                    
                }
            }

            if (foundSpawnPointsShowing)
            {
                roomManager.GetRoom(selectedRoom).SetSpawnPlacementPreviewsVisible(true, characterSize);
            }

            RefreshScrollButtons();
        }       
    }

    public void SetDelayedSelectedRoom(int setSelectedRoom, bool useFastExpiration)
    {
        // If preferences are not mapped yet, delayed selection is allowed.
        if (preferencesManager != null && !preferencesManager.RoomDragScroll)
        {
            return;
        }

        // Hovering the same pending room again does not touch the timer.
        if (setSelectedRoom == _roomDelayedSelection)
        {
            return;
        }

        // Hovering the room that is already selected cancels any pending change.
        if (setSelectedRoom == selectedRoom)
        {
            CancelDelayedSelectedRoom();
            return;
        }

        // The duration is set only while the timer is off. Moving to another room during a
        // countdown swaps the pending index without restarting the delay.
        if (!_selectionDelay.IsTimerOn())
        {
            _selectionDelay.SetExpireDuration(useFastExpiration ? SecRoomScrollDelayFast : SecRoomScrollDelayInitial);
        }
        _roomDelayedSelection = setSelectedRoom;
    }

    public void CancelDelayedSelectedRoom()
    {
        _selectionDelay.SetTimerOff();
        _roomDelayedSelection = -1;
    }

    public void ReselectedCurrentRoom()
    {
        // Sends the current pair again in Normal mode, even when nothing changed. After a
        // completed change both indices are equal.
        SendSelectionNotifications(prevSelectedRoom, selectedRoom, RoomState.SelectionMode.Normal);
    }

    public void InitializeSelectedRoom(int setSelectedRoom)
    {
        prevSelectedRoom = setSelectedRoom;
        selectedRoom = setSelectedRoom;
    }
    
    private void SendSelectionNotifications(int prevSelected, int newSelected, RoomState.SelectionMode mode)
    {
        for (int i = 0; i < roomSelectionNotifications.Length; i++)
        {
            roomSelectionNotifications[i].Result.RoomSelectionChanged(prevSelected, newSelected, mode);
        }
    }

    /// <summary>
    /// Called when camera motion toward a room begins. It reshows the displays without animation,
    /// clears the scroll accumulator and both arrival flags, and registers one-time listeners for
    /// the two camera signals.
    /// </summary>
    public void OnSettlingOnRoom(RoomState.SelectionMode mode)
    {
        _onCameraMotionBeginSignal.Dispatch();

        roomCapacityUI.Hide();
        roomCorruptionUI.Hide();

        TryShowRoomUIDisplay(animate: false);

        _scrollAmountWhileMoving = 0f;
        cameraReachedAtRoom = false;
        cameraLookingAtRoom = false;
        // Each listener sets its own flag and calls OnSettledOnRoom. The complete signal is sent
        // when the second of the two arrives, whichever order they come in.
        CoreSignals.CameraArrivedAtDestination.AddOneTimeListener(() =>
        {
            cameraReachedAtRoom = true;
            OnSettledOnRoom(mode);
        });
        
        CoreSignals.CameraLookingAtDestinationDirection.AddOneTimeListener(
            () =>
            {
                cameraLookingAtRoom = true;
                OnSettledOnRoom(mode);    
            });
    }
    
    private void OnSettledOnRoom(RoomState.SelectionMode mode)
    {
        if (cameraLookingAtRoom && cameraReachedAtRoom)
        {
            _onCameraMotionCompleteSignal.Dispatch();
        }
    }
    
    public void OnRoomAdded()
    {
        ReselectedCurrentRoom();
    }
    
    public void OnSpawnPointChanged()
    {
        TryShowRoomUIDisplay(showRoomCorruption: false);
    }
    
    /// <summary>
    /// Plays the change effect on the selected room. Pips play positive or negative by the sign of
    /// amount, and amount 0 plays none. The coroutine finishes at once.
    /// </summary>
    public IEnumerator OnRoomCapacityChanged(int amount, bool showPipsEffect)
    {
        var room = roomManager.GetRoom(selectedRoom);
        room?.ShowEffectVFX(vfxManager, capicityChangedVFX);

        if (showPipsEffect && amount != 0)
        {
            if (amount > 0)
            {
                capacityChangedPipsPositiveVFX.OrNull()?.Play();
            }
            else
            {
                capacityChangedPipsNegativeVFX.OrNull()?.Play();
            }
        }

        TryShowRoomUIDisplay();

        yield break;
    }
        
    public void SetCorruptionEnabled(bool setEnabled)
    {
        corruptionEnabled = setEnabled;
    }

    /// <summary>
    /// Updates icons for both heroes and monsters in the given room, which need not be the selected
    /// one.
    /// </summary>
    public void OnRoomCorruptionChanged(RoomState forRoomState)
    {
        TryShowRoomUIDisplay();

        // refresh all character icons in room, not just the selected room
        var charList = new List<CharacterState>();
        forRoomState.AddCharactersToList(charList, Team.Type.Heroes | Team.Type.Monsters);

        foreach (CharacterState c in charList)
        {
            c.GetCharacterUI().RefreshIcons(c);
        }
    }
     
    public void HideSpawnPointIndicator()
    {
        spawnPointIndicator.SetActive(false);
    }

    public void ShowSpawnPointIndicator(Vector3 position)
    {
        spawnPointIndicator.transform.position = position;
        spawnPointIndicator.SetActive(true);
    }

    /// <summary>
    /// Skips the delay and the phase check, while still requiring combat to be running.
    /// </summary>
    public IEnumerator CenterCharactersAfterRoomCombatDone(RoomState room)
    {
        yield return CenterCharacters(room, true, true);
    }
    
    public IEnumerator CenterCharacters(RoomState room, bool skipDelay = false, bool fromEndOfRoomCombat = false, bool forceRecenter = false)
    {
        if (room == null)
            yield break;

        // Unless forced, centering needs running combat, and outside end-of-room combat it also
        // needs one of ValidPhasesForCenteringCharacters.
        if (!forceRecenter)
        {
            if (!combatManager.GetIsRunningCombat())
            {
                yield break; // do not center while combat is not running
            }
            
            if (!fromEndOfRoomCombat && !ValidPhasesForCenteringCharacters.Contains(combatManager.GetCombatPhase()))
            { 
                yield break;
            }
        }

        if (!skipDelay)
        {
            var delay = allGameData.GetBalanceData().GetAnimationTimingData().characterDeathShiftDelay;
        
            yield return CoreUtil.WaitForSecondsOrBreak(delay);
        }

        if (_handUI.GetSelectionBehaviour() != null)
        {
            // This assumes that somewhere on the way here, the room has been evaluated and the spawn point has changed
            _handUI.GetSelectionBehaviour().OnCharactersRemoved(room);
        }
    }

    /// <summary>
    /// Two modes. While the camera is still moving, wheel input is only added up until it crosses a
    /// threshold. Once settled, input moves the camera anchor partway toward a neighbouring room
    /// and switches rooms past scrollThresholdSectionPct. With the defaults, one notch of 1 at
    /// sensitivity 1 is 0.5 / 2.94 ≈ 0.17. From rest this moves the anchor 17% toward the higher
    /// room, and a second notch reaches 0.34 &gt; 0.2, which selects that room.
    /// </summary>
    private void HandleScrollWheel(float scrollDeltaInput)
    {
        float pctRoomCoverage = scrollHigherThresholdSectionPct / 2.94f;
        float scrollAmountFrame = scrollDeltaInput * pctRoomCoverage * InputManager.ScrollSensitivity;

        if (!cameraReachedAtRoom)
        {
            _scrollAmountWhileMoving += scrollAmountFrame;
            // With sensitivity at 1 or above the factor is 1, so the while-moving threshold equals
            // scrollHigherThresholdSectionPct (0.5 by default).
            float scrollRelativeOffset = 1f + (Mathf.Max(0f, 1f - InputManager.ScrollSensitivity) * scrollHigherThresholdFactor);
            float scaledScrollThresholdSectionPct = scrollHigherThresholdSectionPct * scrollRelativeOffset;
            if (Mathf.Abs(_scrollAmountWhileMoving) > scaledScrollThresholdSectionPct)
            {
                SetSelectedRoomInDir((_scrollAmountWhileMoving > 0f) ? 1 : -1);
            }
            // The accumulator is not cleared here. Further input keeps stepping until
            // OnSettlingOnRoom resets it.
            return;
        }
        
        var cameraAnchor = roomManager.GetRoom(selectedRoom).GetCameraAnchor();

        scrollPoints[0].SetRoom(selectedRoom - 1 >= 0 ? roomManager.GetRoom(selectedRoom - 1) : null, 0);
        scrollPoints[1].SetRoom(selectedRoom + 1 < roomCount ? roomManager.GetRoom(selectedRoom + 1) : null, 1);

        // posRoomOn is the anchor's resting position. The anchor's current position, relative to
        // that rest, is what the neighbours' pct values measure.
        Vector3 posRoomOn = cameraAnchor.GetInitialPosition();
        scrollPointCur.SetPos(cameraAnchor.transform.position);
        scrollPointCur.SetDirFrom(posRoomOn);

        scrollPoints[0].SetDirFrom(posRoomOn);
        scrollPoints[1].SetDirFrom(posRoomOn);

        scrollPoints[0].SetPct(scrollPointCur);
        scrollPoints[1].SetPct(scrollPointCur);

        // Picks the side the anchor is already offset toward: slot 0 if it reads negative,
        // otherwise slot 1 if it reads positive. At rest neither test passes, so the existing
        // neighbour is used, preferring slot 1, with pct forced to 0. A room with no neighbours
        // logs an error and ignores the input.
        int indexSetenect = -1;
        if (scrollPoints[0].exists && scrollPoints[0].pct < 0f)
        {
            indexSetenect = 0;
        }
        else if (scrollPoints[1].exists && scrollPoints[1].pct > 0f)
        {
            indexSetenect = 1;
        }
        else if (scrollPoints[1].exists)
        {
            indexSetenect = 1;
            scrollPoints[1].pct = 0f;
        }
        else if (scrollPoints[0].exists)
        {
            indexSetenect = 0;
            scrollPoints[0].pct = 0f;
        }
        else
        {
            Log.Error(LogGroups.Engine, $"RoomUI.HandleScrollWheel: Failed to find a valid scroll point.");
            return;
        }

        float pctRoomFinal = scrollPoints[indexSetenect].pct + scrollAmountFrame;
        // Input toward a side with no neighbour is clamped to 0, so the anchor cannot drift past
        // the first or last room.
        if (pctRoomFinal > 0f && !scrollPoints[1].exists)
            pctRoomFinal = 0f;
        if (pctRoomFinal < 0f && !scrollPoints[0].exists)
            pctRoomFinal = 0f;
            
        if (Mathf.Abs(pctRoomFinal) > scrollThresholdSectionPct)
        {
            SetSelectedRoomInDir((pctRoomFinal > 0f) ? 1 : -1);
        }
        else
        {
            // Negative values, or a missing higher neighbour, map onto slot 0. Its fraction is
            // negated back to positive, so the anchor moves that share of the way toward the lower
            // room.
            indexSetenect = pctRoomFinal < 0f || !scrollPoints[1].exists ? 0 : 1;
            if (indexSetenect == 0)
                pctRoomFinal *= -1f;

            cameraAnchor.transform.position =
                posRoomOn +
                scrollPoints[indexSetenect].dirTo * scrollPoints[indexSetenect].distTo * pctRoomFinal;
        }
    }

    public RoomCapacityUI GetRoomCapacityUI()
    {
        return roomCapacityUI;
    }

    public RoomCorruptionUI GetRoomCorruptionUI()
    {
        return roomCorruptionUI;
    }
}
