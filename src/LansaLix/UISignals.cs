/*
 * Turns UI pointer and drag callbacks into dispatches on one Signal, GameUITriggered, which
 * carries a control mapping and the UI component involved. Each handler writes the event into the
 * single shared _dragData, stores it on a prebuilt mapping and dispatches. The mappings and the
 * data object are reused across calls, so later events overwrite what earlier listeners were
 * given. Real enter, exit and click dispatch only in Mouse device mode. The fake and drag handlers
 * dispatch in any mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// Handles ui events that should be eventually converted into generic input.
// This dispatches generic input signals to other systems.
namespace LansaLix {
public static class UISignals
{
	/// <summary>
	/// The only output. Subscribers receive which control fired and which component raised it.
	/// </summary>
	public static Signal<CoreInputControlMapping, IGameUIComponent> GameUITriggered = new Signal<CoreInputControlMapping, IGameUIComponent>();

	/// <summary>
	/// Real enter and exit use InputType.Axis, whereas the fake versions below use InputType.None,
	/// so listeners can tell the two apart by the mapping.
	/// </summary>
	private static CoreInputControlMapping _mappingPointerEnter = new CoreInputControlMapping(global::InputManager.Controls.PointerEnter, InputType.Axis);
	private static CoreInputControlMapping _mappingPointerExit = new CoreInputControlMapping(global::InputManager.Controls.PointerExit, InputType.Axis);
	private static CoreInputControlMapping _mappingPointerClicked = new CoreInputControlMapping(global::InputManager.Controls.Clicked, InputType.None);

	private static CoreInputControlMapping _mappingFakePointerEnter = new CoreInputControlMapping(global::InputManager.Controls.PointerEnter, InputType.None);
	private static CoreInputControlMapping _mappingFakePointerExit = new CoreInputControlMapping(global::InputManager.Controls.PointerExit, InputType.None);

	private static CoreInputControlMapping _mappingDragBegin = new CoreInputControlMapping(global::InputManager.Controls.DragBegin, InputType.None);
	private static CoreInputControlMapping _mappingDrag = new CoreInputControlMapping(global::InputManager.Controls.Drag, InputType.None);
	private static CoreInputControlMapping _mappingDragEnd = new CoreInputControlMapping(global::InputManager.Controls.DragEnd, InputType.None);
	private static CoreInputControlMapping _mappingDragDroppedOn = new CoreInputControlMapping(global::InputManager.Controls.DragDroppedOn, InputType.None);
	/// <summary>
	/// Shared by every handler. BeginWith is used for enter, exit, click and drag start, UpdateWith
	/// for drag and drop, and EndWith for drag end.
	/// </summary>
	private static CoreInputDataAxis _dragData = new CoreInputDataAxis();

	public static void OnPointerEnter(PointerEventData eventData, IGameUIComponent triggeredUI)
	{
		// In any other device mode the event is dropped without dispatching.
		if (global::InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse)
		{
			_dragData.BeginWith(eventData);
			_mappingPointerEnter.data = _dragData;
			GameUITriggered.Dispatch(_mappingPointerEnter, triggeredUI);
		}
	}

	public static void OnPointerExit(PointerEventData eventData, IGameUIComponent triggeredUI)
	{
		if (global::InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse)
		{
			_dragData.BeginWith(eventData);
			_mappingPointerExit.data = _dragData;
			GameUITriggered.Dispatch(_mappingPointerExit, triggeredUI);
		}
	}

	public static void OnPointerClick(PointerEventData eventData, IGameUIComponent triggeredUI)
	{
		if (global::InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse)
		{
			// Set before the dispatch, so listeners reacting to the click already see the new
			// time.
			CoreInput.lastCustomClickHandlerTime = Time.time;
			_dragData.BeginWith(eventData);
			_mappingPointerClicked.data = _dragData;
			GameUITriggered.Dispatch(_mappingPointerClicked, triggeredUI);
		}
	}

	/// <summary>
	/// Has no device-mode check, so callers can raise hover in any input mode.
	/// </summary>
	public static void OnFakePointerEnter(PointerEventData eventData, IGameUIComponent triggeredUI)
	{
		_dragData.BeginWith(eventData);
		_mappingFakePointerEnter.data = _dragData;
		GameUITriggered.Dispatch(_mappingFakePointerEnter, triggeredUI);
	}

	public static void OnFakePointerExit(PointerEventData eventData, IGameUIComponent triggeredUI)
	{
		_dragData.BeginWith(eventData);
		_mappingFakePointerExit.data = _dragData;
		GameUITriggered.Dispatch(_mappingFakePointerExit, triggeredUI);
	}

	public static void OnBeginDrag(PointerEventData eventData, IGameUIComponent triggeredUI)
	{
		_dragData.BeginWith(eventData);
		_mappingDragBegin.data = _dragData;
		GameUITriggered.Dispatch(_mappingDragBegin, triggeredUI);
	}

	public static void OnDrag(PointerEventData eventData, IGameUIComponent triggeredUI)
	{
		// Updates rather than restarts the shared data, continuing from the state OnBeginDrag set.
		_dragData.UpdateWith(eventData);
		_mappingDrag.data = _dragData;
		GameUITriggered.Dispatch(_mappingDrag, triggeredUI);
	}

	public static void OnEndDrag(PointerEventData eventData, IGameUIComponent triggeredUI)
	{
		_dragData.EndWith(eventData);
		_mappingDragEnd.data = _dragData;
		GameUITriggered.Dispatch(_mappingDragEnd, triggeredUI);
	}

	public static void OnDrop(PointerEventData eventData, IGameUIComponent triggeredUI)
	{
		// Drop updates rather than ends the data, because the drag's own end arrives separately
		// through OnEndDrag.
		_dragData.UpdateWith(eventData);
		_mappingDragDroppedOn.data = _dragData;
		GameUITriggered.Dispatch(_mappingDragDroppedOn, triggeredUI);
	}
}
}
