/*
 * Lets a navigation layer be toggled in and out of focus with a configured control, dispatching
 * the layer enabled or disabled signal on each call and mirroring the state on an optional
 * indicator. Focus drops when the object is disabled, on Close, Cancel or Escape while focused,
 * and whenever input switches to a device that does not use navigation. The indicator is shown
 * only for navigation devices.
 */
using LansaLix;
using UnityEngine;

public class FocusableNavigationLayer : BaseNavigationLayer
{
	[SerializeField]
	private InputManager.Controls toggleFocusControl = InputManager.Controls.AccessHud;

	[SerializeField]
	private GameObjectSwapper toggleFocusIndicator;

	public bool focused { get; private set; }

	protected void Start()
	{
		CoreSignals.InputModeChanged.AddListener(OnInputModeChanged);
		// Applies the current device mode once at start, passing None because there is no previous
		// device to report.
		OnInputModeChanged(InputManager.Inst.currentInputDeviceMode, InputDeviceType.None);
		GameObjectUtil.OrNull(toggleFocusIndicator)?.SetAlternativeState(focused);
	}

	protected void OnDisable()
	{
		SetFocused(setFocused: false);
	}

	protected void OnDestroy()
	{
		CoreSignals.InputModeChanged.RemoveListener(OnInputModeChanged);
	}

	public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// A control value of 0 turns the toggle off. The toggle check runs before the focused
		// check, so the same control both focuses and unfocuses the layer.
		if (toggleFocusControl != 0 && triggeredMappingID == toggleFocusControl)
		{
			SetFocused(!focused);
			return true;
		}
		if (focused)
		{
			switch (triggeredMappingID)
			{
			case InputManager.Controls.Close:
			case InputManager.Controls.Cancel:
			case InputManager.Controls.Escape:
				SetFocused(setFocused: false);
				return true;
			}
		}
		return false;
	}

	public void OnInputModeChanged(InputDeviceType newDeviceID, InputDeviceType previousDeviceID)
	{
		GameObjectUtil.OrNull(toggleFocusIndicator)?.gameObject.SetActive(CoreInput.DeviceUsesNavigation(newDeviceID));
		if (!CoreInput.DeviceUsesNavigation(newDeviceID))
		{
			SetFocused(setFocused: false);
		}
	}

	public void SetFocused(bool setFocused)
	{
		// The signals are dispatched on every call, even when the focus value does not change.
		focused = setFocused;
		if (focused)
		{
			LayerEnabledSignal.Dispatch(this);
		}
		else
		{
			LayerDisabledSignal.Dispatch(this);
		}
		GameObjectUtil.OrNull(toggleFocusIndicator)?.SetAlternativeState(focused);
	}
}
