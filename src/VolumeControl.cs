/*
 * Joins a 0–100 slider and a mute button into a single volume control. The volume is a 0–1 float
 * scaled by 100, so 0.37 becomes a slider value of 37. Set loads the state without raising the
 * signal. Slider changes, the mute button and the context action on the selected slider all send
 * the muted flag and the current volume out through volumeSetSignal.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.Events;

public class VolumeControl : MonoBehaviour
{
	private const int SLIDER_INCREMENTS = 100;

	[SerializeField]
	private SelectableSliderHelper slider;
	[SerializeField]
	private GameUISelectableButton muteButton;
	[SerializeField]
	private SpriteSwapper muteIcon;
	[SerializeField]
	private GameObject muteButtonSizeExpander;

	/// <summary>
	/// Carries the muted flag and the slider value divided by 100, so a slider value of 37 sends
	/// 0.37.
	/// </summary>
	public Signal<bool, float> volumeSetSignal { get; } = new Signal<bool, float>();

	private bool muted;

	private void Start()
	{
		slider.ValueChangedSignal.AddListener(HandleSliderValueSet);
	}

	private void OnDestroy()
	{
		slider.ValueChangedSignal.RemoveListener(HandleSliderValueSet);
	}

	public void Set(bool muted, float volume)
	{
		this.muted = muted;

		// The volume is rounded to the nearest step; for example 0.376 becomes 38.
		slider.Set(Mathf.RoundToInt(volume * SLIDER_INCREMENTS), 0, SLIDER_INCREMENTS);

		RefreshMuted();
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if(slider.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}

		switch(triggeredMappingID)
		{
			case InputManager.Controls.Clicked:
			case InputManager.Controls.Submit:
				if(triggeredUI != null && triggeredUI.IsGameUIComponent(muteButton))
				{
					ToggleMuted();

					return true;
				}
				break;
			case InputManager.Controls.ContextAction:
				// The context action mutes or unmutes only while the slider is selected.
				if(slider.IsSelected())
				{
					ToggleMuted();

					return true;
				}
				break;
		}

		return false;
	}

	private void ToggleMuted()
	{
		muted = !muted;

		RefreshMuted();
		DispatchSignal();
		SoundManager.PlayButtonActivatedSfxSignal.Dispatch(muteButton);
	}

	/// <summary>
	/// While muted, the slider is disabled and shows 0, but its own value is kept. Unmuting
	/// therefore brings the earlier level back.
	/// </summary>
	private void RefreshMuted()
	{
		muteIcon.SetAlternativeSprite(muted);
		muteButtonSizeExpander.SetActive(muted);
		slider.SetDisabled(muted);

		if (muted)
		{
			slider.SetOverrideValue(0);
		}
		else
		{
			slider.ClearOverrideValue();
		}
	}

	private void HandleSliderValueSet(int value)
	{
		// Any slider change unmutes first, so the signal carries the new value with muted set to
		// false.
		if (muted)
		{
			muted = false;
			RefreshMuted();
		}

		DispatchSignal();
	}

	private void DispatchSignal()
	{
		volumeSetSignal.Dispatch(muted, slider.Value / (float)SLIDER_INCREMENTS);
	}
}
