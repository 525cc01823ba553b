/*
 * Forwards Unity pointer, drag and drop events on a UI element to UISignals, passing this
 * component so listeners know which element was hit. Subclasses hook in through the virtual
 * lifecycle and pointer methods. Start finds the nearest IGameUISubComponent, so GetUISubComponent
 * and HasUISubComponent report nothing until Start has run. The element maps to no control but
 * always reports that it can be activated.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LansaLix
{
public class GameUISelectable : MonoBehaviour, IGameUIComponent,
	IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
	protected IGameUISubComponent _uiSubComponent;
	public Component component => this;

	public virtual void Awake()
	{ }

	public virtual void OnEnable()
	{ }

	public virtual void OnDisable()
	{ }

	public virtual void Start()
	{
		// GetComponentInChildren also checks this GameObject itself, so a subcomponent here wins
		// over one on a child, and parents are searched only when neither has one.
		_uiSubComponent = GetComponentInChildren<IGameUISubComponent>();

		//Try to look up on parent
		if( _uiSubComponent == null )
		{
			_uiSubComponent = GetComponentInParent<IGameUISubComponent>();
		}
	}

	public bool IsGameUIComponent( IGameUIComponent other ) => this == other;
	public T GetUISubComponent<T>() where T : class, IGameUISubComponent => _uiSubComponent as T;
	public bool HasUISubComponent<T>() where T : class, IGameUISubComponent => _uiSubComponent != null && _uiSubComponent is T;

	public InputManager.Controls GetOnClickedMappingID()
	{
		return InputManager.Controls.NONE;
	}
	public bool IsOnClickedMappingID( InputManager.Controls type )
	{
		// Returns false for every type, so no control mapping can ever match this element.
		return false;
	}

	public virtual SoundManager.ButtonAudioType GetButtonHighlightedAudioType() => SoundManager.ButtonAudioType.NONE;
	public virtual SoundManager.ButtonAudioType GetButtonSelectedAudioType() => SoundManager.ButtonAudioType.NONE;
	public string GetButtonSelectedCustomTrigger() => null;
	public bool CanBeActivated() => true;

	public virtual void OnPointerEnter( PointerEventData eventData )
	{
		//Failsafe/redundancy, disabled components should not be called
		//due to being deselected upon disable.
		if( gameObject.activeInHierarchy )
		{
			UISignals.OnPointerEnter( eventData, this );
		}
	}

	public virtual void OnPointerExit( PointerEventData eventData )
	{
		//Failsafe/redundancy, disabled components should not be called
		//due to being deselected upon disable.
		if( gameObject.activeInHierarchy )
		{
			UISignals.OnPointerExit( eventData, this );
		}
	}

	public virtual void OnPointerClick( PointerEventData eventData )
	{
		//Failsafe/redundancy, disabled components should not be called
		//due to being deselected upon disable.
		//Only primary click is valid.
		if( gameObject.activeInHierarchy
			&& CoreInput.CanAcceptClickAtEventTime( Time.time )
			&& eventData.button == PointerEventData.InputButton.Left )
		{
			// A click that CoreInput refuses at the current Time.time never reaches UISignals.
			UISignals.OnPointerClick( eventData, this );

		}
	}

	/// <summary>
	/// Unlike the pointer handlers, drag and drop events skip the activeInHierarchy check and are
	/// always forwarded.
	/// </summary>
	public void OnBeginDrag( PointerEventData eventData ) => UISignals.OnBeginDrag( eventData, this );
	public void OnDrag( PointerEventData eventData ) => UISignals.OnDrag( eventData, this );
	public void OnEndDrag( PointerEventData eventData ) => UISignals.OnEndDrag( eventData, this );
	public void OnDrop( PointerEventData eventData ) => UISignals.OnDrop( eventData, this );

}
}
