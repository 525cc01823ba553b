using UnityEngine;
using LansaLix;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Implements the part of a slider that the player can use to set a value for the slider. Not a slider itself but used as a component.
/// </summary>
public class GameUISelectableSlider : GameUISelectable
{
	#region Public Properties

	/// <summary>
	/// Set only through Set or by dragging; a drag or track click rounds it to the nearest whole
	/// number between Min and Max.
	/// </summary>
	public int				           Value { get; private set; } = 0;
	public int				           Min   { get; private set; } = 0;
	public int				           Max   { get; private set; } = 0;
	/// <summary>
	/// Setting this re-places the handle, because a non-interactable slider always parks its handle
	/// at the minimum end.
	/// </summary>
	public bool				           Interactable
	{
		get
		{
			return handle.interactable;
		}
		set
		{
			handle.interactable = value;
			SetHandlePositionFromValue();
		}
	}

	public Signal<int>	                     ValueSetSignal	    { get; } = new Signal<int>();
	public Signal<int>	                     ValueChangedSignal	{ get; } = new Signal<int>();

	#endregion

	#region Private and Protected Properties

	/// <summary>
	/// Sentinel meaning "show the current Value"; because of it, a label can never be overridden to
	/// show -1.
	/// </summary>
	public const int	NoOverrideValue = -1;

	/// <summary>
	/// Half the travel the handle has inside the track, measured from the track's centre, so the
	/// handle never overhangs either end. Example: a 300-wide track and a 20-wide handle give 140.
	/// The transforms are cached on first use.
	/// </summary>
	private float maxPos
	{
		get
		{
			trackRectTransform  = trackRectTransform  ?? track.GetComponent<RectTransform>();
			handleRectTransform = handleRectTransform ?? handle.GetComponent<RectTransform>();
			if (axis == RectTransform.Axis.Horizontal)
			{
				return (trackRectTransform.rect.width - handleRectTransform.rect.width) / 2.0f;
			}
			return (trackRectTransform.rect.height - handleRectTransform.rect.height) / 2.0f;
		}
	}
	/// <summary>
	/// The track is taken as centred on its own origin, so the range is symmetric.
	/// </summary>
	private float minPos
	{
		get
		{
			return -maxPos;
		}
	}

	#endregion

	#region Inspector Variables

	[SerializeField] private RectTransform.Axis     axis;
	[SerializeField] private GameUISelectable       track;
	[SerializeField] private GameUISelectableButton handle;
	[SerializeField] private TMP_Text               valueLabel;
	[SerializeField] private TMP_Text               minLabel;
	[SerializeField] private TMP_Text               maxLabel;
	[SerializeField] private bool                   audible = true;

	#endregion

	#region Member Variables

	private int	  previousValue;
	private bool  dragging;
	private RectTransform trackRectTransform;
	private RectTransform handleRectTransform;
	#endregion

	#region Public Methods

	/// <summary>
	/// Sets the value of this slider and enables the slider.
	/// </summary>
	public void Set(int value, int min, int max)
	{
		gameObject.SetActive(true);
		// previousValue is synced here so the first drag after Set does not fire a change signal
		// for the value that was passed in.
		Value         = previousValue = value;
		Min           = min;
		Max           = max;

		GameObjectUtil.OrNull(valueLabel)?.SetTextSafe(LocalizationUtil.FormatNumber(value));
		GameObjectUtil.OrNull(minLabel)?.SetTextSafe(LocalizationUtil.FormatNumber(min));
		GameObjectUtil.OrNull(maxLabel)?.SetTextSafe(LocalizationUtil.FormatNumber(max));

		SetHandlePositionFromValue();
	}

	/// <summary>
	/// Clears the value of this slider and disables it.
	/// </summary>
	public void Clear()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns true only for input meant for the handle or the track, so the caller can hand other
	/// input elsewhere.
	/// </summary>
	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// We have a few actions that have to happen per possible state.
		if (triggeredUI != null)
		{
			if (triggeredUI.IsGameUIComponent(handle))
			{
				switch (triggeredMappingID)
				{
					case InputManager.Controls.DragBegin:
						dragging = true;
						return true;

					case InputManager.Controls.Drag:
						if (triggeredUI != null && triggeredUI.IsGameUIComponent(handle))
						{
							// Each drag step updates the value live through ValueChangedSignal;
							// ValueSetSignal waits for DragEnd.
							SetHandleAndValueFromWorldPosition(Input.mousePosition);
						}

						return true;

					case InputManager.Controls.DragEnd:
						dragging = false;
						// On release the value is read once more, then the handle snaps to the
						// exact spot of the rounded value before the final value is sent.
						SetHandleAndValueFromWorldPosition(Input.mousePosition);
						SettleHandle();
						ValueSetSignal.Dispatch(Value);
						return true;
				}
			}
			else if (triggeredUI.IsGameUIComponent(track) && triggeredMappingID == InputManager.Controls.Clicked)
			{
				// Clicking the track jumps straight to that point and commits it, as a whole drag
				// would.
				SetHandleAndValueFromWorldPosition(Input.mousePosition);
				SettleHandle();
				ValueSetSignal.Dispatch(Value);
				return true;
			}
		}

		return false;
	}

	#endregion

	#region Private and Protected Methods

	/// <summary>
	/// Sets the position and value of the handle based on its world position within the slider.
	/// </summary>
	private void SetHandleAndValueFromWorldPosition(Vector3 worldPosition)
	{
		// Map mouse position to handle position.
		Vector3 localPos = track.transform.InverseTransformPoint(worldPosition);
		float   newPos = axis == RectTransform.Axis.Horizontal ? localPos.x : localPos.y;
		// The clamp keeps the handle inside the track and the normalized value within 0 to 1.
		newPos = Mathf.Clamp(newPos, minPos, maxPos);

		SetHandlePositionFromOffset(newPos);

		// Map handle position to value.
		SetValueFromOffset(newPos);

		// These calls might have changed the value of the component. If so, send a signal for the change.
		if (Value != previousValue)
		{
			if (audible)
			{
				SoundManager.PlaySfxSignal.Dispatch("UI_ClickLight");
			}

			ValueChangedSignal.Dispatch(Value);
			previousValue = Value;
		}
	}

	private void SetValueFromOffset(float offset)
	{
		// Convert to normalized value.
		float normalized = Mathf.InverseLerp(minPos, maxPos, offset);

		// Set numeric value.
		Value = Mathf.RoundToInt(Mathf.Lerp(Min, Max, normalized));

		SetValueLabel(NoOverrideValue);
	}

	private void SetHandlePositionFromValue()
	{
		// If Max equals Min, InverseLerp gives 0 and the handle sits at the start.
		float normalizedPosition = Interactable ? Mathf.InverseLerp(Min, Max, Value) : 0f;
		float offset = Mathf.Lerp(minPos, maxPos, normalizedPosition);
		SetHandlePositionFromOffset(offset);
	}

	private void SetHandlePositionFromOffset(float offset)
	{
		if (axis == RectTransform.Axis.Horizontal)
		{
			handle.transform.SetLocalPosition(offset, float.NaN, float.NaN);
		}
		else
		{
			handle.transform.SetLocalPosition(float.NaN, offset, float.NaN);
		}
	}

	private void SettleHandle()
	{
		SetHandlePositionFromValue();
	}

	public void SetValueLabel(int overrideValue = NoOverrideValue)
	{
		int value = overrideValue == NoOverrideValue ? Value : overrideValue;

		if (valueLabel)
		{
			valueLabel.SetTextSafe(LocalizationUtil.FormatNumber(value));
		}
	}

	/// <summary>
	/// If the slider detects a change in its shape, adjust the handle accordingly.
	/// </summary>
	private void OnRectTransformDimensionsChange()
	{
		if (dragging == false)
		{
			SetHandlePositionFromValue();
		}
	}

	#endregion
}
