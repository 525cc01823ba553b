/*
 * Gives every filter control a filter, a change signal and an active flag that defaults to false.
 * Base input handling reacts only to Submit and hands it to TryTriggerButton, which subclasses
 * override. Clear only raises the change signal, so overrides reset their state first and then
 * call the base version.
 */
using LansaLix;
using UnityEngine;

public abstract class FilterUI : MonoBehaviour
{
	public Filter filter { get; protected set; }

	public Signal filterChangedSignal { get; private set; } = new Signal();

	public virtual bool isActive => false;

	public virtual IGameUIComponent GetDefaultGameUISelectable()
	{
		return null;
	}

	public virtual bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (triggeredMappingID == InputManager.Controls.Submit && TryTriggerButton(triggeredUI))
		{
			return true;
		}
		return false;
	}

	protected virtual bool TryTriggerButton(IGameUIComponent triggeredUI)
	{
		return false;
	}

	public virtual void Clear()
	{
		filterChangedSignal.Dispatch();
	}
}
