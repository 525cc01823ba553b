using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
/// <summary>
/// UI control for displaying a button to press to trigger the GameUISelectableButton 
/// in the same or parent GameObject. Does nothing if there is no GameUISelectableButton
/// available. Uses the input manager to pull the correct button prompt for the 
/// last input device the player used.
/// </summary>
public class GameUIControlMapping : MonoBehaviour, IClient
{
	[SerializeField] private Image _image;
	[SerializeField] private TMP_Text _label;
	[SerializeField] private AspectRatioFitter _aspectRatioFitter;
	[SerializeField][Tooltip( "(Optional) Sprite to use if no mapping for the current input device exists" )]
	Sprite _defaultSprite;
	[SerializeField][Tooltip( "(Optional) Mapping to show if there's no associated GameUIComponent to check." )]
	protected InputManager.Controls _defaultMapping;

	private IGameUIComponent _gameUiComponent;
	protected InputManager.Controls _mappingID;

	InputManager _inputManager;
	ScreenManager _screenManager;

	string labelText;


	//NOTE: Overriding SetActive to deal with a problem in the canvas hierarchy in Unreal.
	//Unlike Unity where disabling a canvas to disable it and its children actually removes the component from
	//visually drawing from the HUD, unreal is like "oh we're going to disable the canvas... but we're ALSO going to disable
	//the children too." SO in order to fake that component's enabled-ness, we need to manually disable all that.
	//NOTE: Further, we need to avoid unregistering with input managers when being deactivated/activated.
	//This client behavior doesn't NEED to know about the state of the game, it just needs to change visual state
	//of the in-game UI to fake being turned off.
	public bool SetActive( bool active )
	{
		// Sets both the object and the component, so RefreshVisible's enabled check matches the
		// requested state.
		this.gameObject.SetActive( active );
		this.enabled = active;
		if( active )
		{
			RefreshSprite();
		}
		return RefreshVisible();
	}

	void HandleScreenChanged()
	{
		RefreshVisible();
	}

	void HandleButtonStateChanged()
	{
		RefreshVisible();
	}

	protected virtual void OnInputModeChanged( InputDeviceType deviceID, InputDeviceType previousdeviceID )
	{
		RefreshSprite();
	}

	private void RefreshSprite()
	{
		if( _image == null )
		{
			return;
		}
		// Reads the singleton directly rather than the injected field, so this works before the
		// provider is mapped.
		InputManager.Inst.GetSpriteAndLabelForMapping( _mappingID, out var sprite, out var label );
		SetSprite( sprite != null ? sprite : _defaultSprite, label );
	}

	private InputDeviceType GetAlternateDeviceID( InputDeviceType deviceID )
	{
		switch( deviceID )
		{
			case InputDeviceType.Keyboard:
			return InputDeviceType.Mouse;
			case InputDeviceType.Mouse:
			return InputDeviceType.Keyboard;
			default:
			return InputDeviceType.None;
		}
	}

	private void SetSprite( Sprite sprite, string text = null )
	{
		if( _image == null )
		{
			return;
		}
		_image.sprite = sprite;
		labelText = text;
		// The label is optional; a missing one is skipped instead of throwing.
		_label.OrNull()?.SetTextSafe( text );
		RefreshVisible();
		if( sprite && _aspectRatioFitter )
		{
			// Keeps the image in the sprite's proportions, for example 64 by 32 gives a ratio of
			// 2.
			_aspectRatioFitter.aspectRatio = sprite.rect.width / sprite.rect.height;
		}
	}

	public virtual bool RefreshVisible()
	{
		// A disabled mapping always reports hidden and leaves its image state as it is.
		if( _image == null || ( !this.enabled ) )
		{
			return false;
		}

		// Hide the component if we don't have a sprite OR if we can't be activated
		bool shouldShow = ShouldShow();
		_image.enabled = shouldShow;
		if( _label )
			_label.enabled = shouldShow && !String.IsNullOrEmpty( labelText );

		if( shouldShow )
		{
			// Only ever activates the image object here; hiding relies on the image's enabled flag
			// instead.
			_image.gameObject.SetActive( true );
		}

		return shouldShow;
	}

	protected virtual bool ShouldShow()
	{
		// With no linked component, a sprite alone is enough to show the prompt.
		return _image.sprite != null && ( _gameUiComponent == null || _gameUiComponent.CanBeActivated() );
	}
	public void SetDefaultMapping( InputManager.Controls mapping )
	{
		_defaultMapping = mapping;
		_mappingID = _defaultMapping;
	}


	// Component API interactions
	//------------------------------------------------------------
	private void Awake()
	{ }

	private void Start()
	{
		if( _image != null && _defaultSprite == null )
		{
			SetSprite( null );
		}
		// An explicit default mapping takes priority, and then no linked component is looked up or
		// listened to.
		if( _defaultMapping != InputManager.Controls.NONE )
		{
			_mappingID = _defaultMapping;
		}
		else
		{
			_gameUiComponent = GetComponentInChildren<IGameUIComponent>();
			//Try to look up on parent
			if( _gameUiComponent == null )
			{
				_gameUiComponent = GetComponentInParent<IGameUIComponent>();
			}

			if( _gameUiComponent != null )
			{
				_mappingID = _gameUiComponent.GetOnClickedMappingID();
				// Only buttons signal state changes, so other component types never trigger a
				// refresh here.
				if( _gameUiComponent as GameUISelectableButton is GameUISelectableButton button )
				{
					button.StateChangedSignal.AddListener( HandleButtonStateChanged );
				}
			}
		}
		CoreSignals.InputModeChanged.AddListener( OnInputModeChanged );
		DepInjector.AddClient( this );
	}

	private void OnDestroy()
	{
		CoreSignals.InputModeChanged.RemoveListener( OnInputModeChanged );
		DepInjector.RemoveClient( this );
		// The extra bool test covers a button that Unity has already destroyed, which compares
		// equal to null.
		if( _gameUiComponent as GameUISelectableButton is GameUISelectableButton button && button )
		{
			button.StateChangedSignal.RemoveListener( HandleButtonStateChanged );
		}
	}

	public void NewProviderAvailable( IProvider newProvider )
	{
		if( DepInjector.MapProvider( newProvider, ref _inputManager ) )
		{
			// The previous device is passed as None because the real one is only sent once
			// installation finishes.
			OnInputModeChanged( _inputManager.currentInputDeviceMode, InputDeviceType.None );
		}
		if( DepInjector.MapProvider( newProvider, ref _screenManager ) )
		{
			_screenManager.screenChangedSignal.AddListener( HandleScreenChanged );
		}
	}

	public void NewProviderFullyInstalled( IProvider newProvider )
	{
		if( newProvider is InputManager )
		{
			OnInputModeChanged( _inputManager.currentInputDeviceMode, _inputManager.previousInputDeviceMode );
		}
	}

	public void ProviderRemoved( IProvider removeProvider )
	{
		DepInjector.UnmapProvider( removeProvider, ref _inputManager );
		if( DepInjector.UnmapProvider( removeProvider, ref _screenManager ) )
		{
			( removeProvider as ScreenManager ).screenChangedSignal.RemoveListener( HandleScreenChanged );
		}
	}
}
}
