/*
 * Extends Unity's Button with a game-level State on top of interactable: activation needs the
 * object to be active in the hierarchy, interactable, and in the Enabled state. SetState pushes
 * the state to the ButtonStateSubComponents below it and fires StateChangedSignal, which
 * DoStateTransition also fires on visual selection changes, so listeners can refresh. TryTrigger
 * decides whether a control press or Submit counts as a click. Inspector integers are looked up in
 * the InputManager and SoundManager symbol tables.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
[System.Serializable]
public class GameUISelectableButton : Button, IGameUIComponent, IGameUISelectableCommon, IExplicitNavElement
{
	[SerializeField]
	int inputType;
	[SerializeField]
	int _onButtonHighlightedEvent;
	[SerializeField]
	int _onButtonSelectedEvent;
	[SerializeField]
	string _onButtonSelectedCustomTrigger;
	public bool audible = true;

	/// <summary>
	/// Both audio getters return NONE whenever this is false, so a Disabled, Locked or Activated
	/// button stays silent.
	/// </summary>
	public bool IsAudible() => audible && state == State.Enabled;

	public Signal StateChangedSignal { get; } = new Signal();

	public Component component => this;

	public enum State
	{
		Enabled,
		Disabled,
		Locked,
		Activated
	}
	protected IGameUISubComponent _uiSubComponent;
	public State state { get; private set; }
	List<ButtonStateSubComponent> stateSubComponents;

	[SerializeField, HideInInspector]
	UnityEngine.UI.Navigation _cachedNavigation;

	public bool CanBeNavigated()
	{
		// Navigation uses the same active and interactable checks as activation but ignores State,
		// so a Locked or Disabled button can still be navigated to.
		if( gameObject != null && gameObject.activeInHierarchy && IsInteractable() )
			return navigation.mode != UnityEngine.UI.Navigation.Mode.None;
		return false;
	}

	public bool CanBeActivated()
	{
		return gameObject != null && gameObject.activeInHierarchy && IsInteractable() && state == State.Enabled;
	}

	//--------------------------------------------------------------------
	// Navigation Data Storage
	public UnityEngine.UI.Navigation GetCachedNavigation()
	{
		// A cache whose mode is None counts as empty. The first call copies the live navigation,
		// and later calls return that copy until it is cleared or SetNavigation runs.
		if( _cachedNavigation.mode != UnityEngine.UI.Navigation.Mode.None ) return _cachedNavigation;

		return _cachedNavigation = navigation;
	}
	public UnityEngine.UI.Navigation ClearCachedNavigation()
	{
		_cachedNavigation = default;
		return _cachedNavigation;
	}
	public void SetNavigation( UnityEngine.UI.Navigation nav )
	{
		// Clearing the cache first makes the next GetCachedNavigation capture nav instead of the
		// old value.
		_cachedNavigation = default;
		navigation = nav;
	}


	// Button component API interactions
	//------------------------------------------------------------
	protected override void Start()
	{
		_uiSubComponent = GetComponentInChildren<IGameUISubComponent>();

		//Try to look up on parent
		if( _uiSubComponent == null )
		{
			_uiSubComponent = GetComponentInParent<IGameUISubComponent>();
		}

		// forceRefresh applies the starting state to the subcomponents and fires the signal even
		// though state has not changed.
		SetState( state, true );
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		transform.DOKill();
	}

	public bool TryTrigger( IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID )
	{
		if( WasTriggered( triggeredUI, triggeredMappingID ) )
		{
			SoundManager.PlayButtonActivatedSfxSignal.Dispatch( this );
			return true;
		}
		return false;
	}

	public void SetState( State setState, bool forceRefresh = false )
	{
		if( state != setState || forceRefresh )
		{
			state = setState;
			// The list is built once, including inactive children, so subcomponents added later
			// are not updated.
			if( stateSubComponents == null ) stateSubComponents = new List<ButtonStateSubComponent>( GetComponentsInChildren<ButtonStateSubComponent>( true ) );
			stateSubComponents.ForEach( v => v.ApplyState( setState ) );
			StateChangedSignal.Dispatch();
		}
	}
	public Selectable GetSelectable()
	{
		return this;
	}
	public Selectable GetNavigationTarget( NavigationGroup.Direction direction )
	{
		return this;
	}

	public IGameUIComponent GetGameUIComponent()
	{
		return this;
	}

	public bool IsCurrentlyHighlighted()
	{
		return currentSelectionState == SelectionState.Highlighted || currentSelectionState == SelectionState.Pressed;
	}

	public InputManager.Controls GetOnClickedMappingID()
	{

		// A value missing from the table gives NONE, which WasTriggered never matches by mapping.
		InputManager.controlSymbolTable.TryGetValue( ( uint ) inputType, out InputManager.Controls controls, InputManager.Controls.NONE );
		return controls;
	}
	public bool IsOnClickedMappingID( InputManager.Controls type )
	{
		return GetOnClickedMappingID() == type;
	}

	public bool IsGameUIComponent( IGameUIComponent other ) => this == other;
	public T GetUISubComponent<T>() where T : class, IGameUISubComponent => _uiSubComponent as T;
	public bool HasUISubComponent<T>() where T : class, IGameUISubComponent => _uiSubComponent != null && _uiSubComponent is T;

	public SoundManager.ButtonAudioType GetButtonHighlightedAudioType()
	{
		if( !IsAudible() ) return SoundManager.ButtonAudioType.NONE;
		SoundManager.controlSymbolTable.TryGetValue( ( uint ) _onButtonHighlightedEvent, out SoundManager.ButtonAudioType type, SoundManager.ButtonAudioType.NONE );
		return type;
	}
	public SoundManager.ButtonAudioType GetButtonSelectedAudioType()
	{
		if( !IsAudible() ) return SoundManager.ButtonAudioType.NONE;
		SoundManager.controlSymbolTable.TryGetValue( ( uint ) _onButtonSelectedEvent, out SoundManager.ButtonAudioType type, SoundManager.ButtonAudioType.NONE );
		return type;
	}

	public string GetButtonSelectedCustomTrigger() => _onButtonSelectedCustomTrigger;

	public override void OnPointerEnter( PointerEventData eventData )
	{
		// Hover is only accepted in mouse mode. The common handler runs even when the button
		// cannot be activated, but Unity's highlight does not.
		if( InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse )
		{
			this.OnPointerEnterCommon( eventData );

			if( CanBeActivated() )
			{
				base.OnPointerEnter( eventData );
			}
		}
	}


	public override void OnPointerExit( PointerEventData eventData )
	{
		this.OnPointerExitCommon( eventData );
		base.OnPointerExit( eventData );
	}

	public override void OnPointerClick( PointerEventData eventData )
	{
		if( CanBeActivated() )
		{
			this.OnPointerClickCommon( eventData );
			base.OnPointerClick( eventData );
		}
	}

	public override void OnPointerDown( PointerEventData eventData )
	{
		// Clearing eligibleForClick stops Unity from following this press with OnPointerClick,
		// while base.OnPointerDown still runs.
		if( !IsInteractable() || !CanBeActivated() )
			eventData.eligibleForClick = false;
		base.OnPointerDown( eventData );
	}

	public override void OnPointerUp( PointerEventData eventData )
	{
		base.OnPointerUp( eventData );
		// Runs after every release, whether or not a click followed.
		InputManager.Inst.DeselectedEventSystemGameObject();
	}

	public override void OnSelect( BaseEventData eventData )
	{
		this.OnSelectCommon( eventData );
		base.OnSelect( eventData );
	}

	public override void OnDeselect( BaseEventData eventData )
	{
		this.OnDeselectCommon( eventData );
		base.OnDeselect( eventData );
	}

	const int MIN_FRAMES_ACTIVE_FOR_PRESS = 2;
	//Used to avoid pressed state
	int timeSinceLastActive;
	protected override void DoStateTransition( SelectionState state, bool instant )
	{
		switch( state )
		{
			case SelectionState.Normal:
			timeSinceLastActive = Time.frameCount;
			break;
			case SelectionState.Pressed:
			// For example, Normal at frame 100 then Pressed at frame 101 gives 1 < 2, so the
			// transition and its signal are skipped; at frame 102 it goes through.
			if( Time.frameCount - timeSinceLastActive < MIN_FRAMES_ACTIVE_FOR_PRESS )
			{
				return;
			}
			break;
		}
		base.DoStateTransition( state, instant );
		StateChangedSignal.Dispatch();
	}

	protected bool WasTriggered( IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID )
	{
		if( !CanBeActivated() )
		{
			return false;
		}

		// A bound control triggers the button without it being selected; excluding NONE stops an
		// unbound button from matching a NONE press.
		if( triggeredMappingID != InputManager.Controls.NONE && triggeredMappingID == GetOnClickedMappingID() )
		{
			return true;
		}
		//We want both events to remain discrete so that we can slightly abstract away the types of inputs we can bind to events.
		//The "Submit" input counts as a click on the component it was triggered on.
		if( triggeredMappingID == InputManager.Controls.Submit && triggeredUI != null && triggeredUI.IsGameUIComponent( this ) )
		{
			return true;
		}
		return false;
	}
}
}
