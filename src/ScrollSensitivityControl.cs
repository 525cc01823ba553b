/*
 * Wraps a slider that holds scroll sensitivity between 1 and 120 and rebroadcasts changes made by
 * the player as scrollSensitivitySetSignal.
 */
using LansaLix;
using UnityEngine;

public class ScrollSensitivityControl : MonoBehaviour
{
	private const int SLIDER_MIN = 1;

	private const int SLIDER_MAX = 120;

	[SerializeField]
	private SelectableSliderHelper slider;

	public Signal<int> scrollSensitivitySetSignal { get; } = new Signal<int>();

	private void Start()
	{
		slider.ValueChangedSignal.AddListener(HandleSliderValueSet);
	}

	private void OnDestroy()
	{
		slider.ValueChangedSignal.RemoveListener(HandleSliderValueSet);
	}

	public void Set(int scrollSensitivity)
	{
		// Out-of-range values are pulled into range, for example 0 becomes 1 and 200 becomes 120.
		scrollSensitivity = scrollSensitivity.Clamp(1, 120);
		slider.Set(scrollSensitivity, 1, 120);
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (slider.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		return false;
	}

	private void HandleSliderValueSet(int value)
	{
		DispatchSignal();
	}

	private void DispatchSignal()
	{
		// Sends the slider's current value rather than the handler argument.
		scrollSensitivitySetSignal.Dispatch(slider.Value);
	}
}
