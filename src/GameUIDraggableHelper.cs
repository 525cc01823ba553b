/*
 * Forwards Unity's drag and drop pointer events for this object to UISignals, passing the sibling
 * IGameUIComponent. Events are forwarded only for the mouse buttons enabled in allowedInput.
 */
using System;
using LansaLix;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(IGameUIComponent))]
public class GameUIDraggableHelper : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler, IDropHandler
{
	/// <summary>
	/// Values combine as bits, so Left | Right, which is 3, allows both of those buttons.
	/// </summary>
	[Flags]
	public enum InputButtonFlags : byte
	{
		Left = 1,
		Right = 2,
		Middle = 4
	}

	[SerializeField]
	[EnumFlag]
	private InputButtonFlags allowedInput = InputButtonFlags.Left | InputButtonFlags.Right | InputButtonFlags.Middle;

	private IGameUIComponent _uiComponent;

	/// <summary>
	/// Fetched with GetComponent on first use and then cached.
	/// </summary>
	private IGameUIComponent uiComponent => _uiComponent ?? (_uiComponent = GetComponent<IGameUIComponent>());

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (IsInputAllowed(eventData.button))
		{
			UISignals.OnBeginDrag(eventData, uiComponent);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (IsInputAllowed(eventData.button))
		{
			UISignals.OnDrag(eventData, uiComponent);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (IsInputAllowed(eventData.button))
		{
			UISignals.OnEndDrag(eventData, uiComponent);
		}
	}

	public void OnDrop(PointerEventData eventData)
	{
		if (IsInputAllowed(eventData.button))
		{
			UISignals.OnDrop(eventData, uiComponent);
		}
	}

	public void SetAllowedInput(InputButtonFlags buttonFlags)
	{
		allowedInput = buttonFlags;
	}

	/// <summary>
	/// Each pointer button is checked against its own flag, and any other button value is rejected.
	/// Example: with allowedInput set to Left only, a right-button drag raises none of the four
	/// signals.
	/// </summary>
	private bool IsInputAllowed(PointerEventData.InputButton button)
	{
		return button switch
		{
			PointerEventData.InputButton.Left => allowedInput.HasFlag(InputButtonFlags.Left), 
			PointerEventData.InputButton.Right => allowedInput.HasFlag(InputButtonFlags.Right), 
			PointerEventData.InputButton.Middle => allowedInput.HasFlag(InputButtonFlags.Middle), 
			_ => false, 
		};
	}
}
