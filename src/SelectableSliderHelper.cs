/*
 * Wraps a Unity Slider as a game UI selectable holding an integer Value between the min and max
 * given to Set. User drags pass through HandleSliderChanged, which rounds the float, updates the
 * label and dispatches ValueChangedSignal. ChangeValue clamps the value and dispatches, while
 * DisplayValue changes the slider and label without notifying. While selected, Home, End and
 * scroll input jump to the ends or move by step, and each dispatched value divisible by five plays
 * a light click when audible.
 */
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SelectableSliderHelper : GameUISelectable, IGameUISelectableCommon, IExplicitNavElement, ISelectHandler, IEventSystemHandler
{
	public Signal<int> ValueChangedSignal { get; } = new Signal<int>();

	[SerializeField]
	private TMP_Text valueLabel;

	[SerializeField]
	private TMP_Text minLabel;

	[SerializeField]
	private TMP_Text maxLabel;

	[Space]
	[SerializeField]
	private ColorSwapper disabledColorSwapper;

	[SerializeField]
	private Image disabledOverlayImage;

	/// <summary>
	/// One fifth of the range, rounded: min 0 and max 100 give 20; a range of 2 or less gives 0, so
	/// scrolling no longer moves the value.
	/// </summary>
	private int step => Mathf.RoundToInt((float)(max - min) / 5f);

	private int min;

	private int max;

	public int Value { get; private set; }

	private Slider _slider;

	/// <summary>
	/// Fetched lazily from the required Slider component.
	/// </summary>
	private Slider slider => _slider ?? (_slider = GetComponent<Slider>());

	[Space]
	[SerializeField]
	private bool valueChangeAudible = true;

	[HideInInspector]
	[SerializeField]
	private Navigation _cachedNavigation;

	public override void Awake()
	{
		base.Awake();
		slider.onValueChanged.AddListener(HandleSliderChanged);
		ValueChangedSignal.AddListener(HandleValueChanged);
	}

	private void HandleSliderChanged(float newValue)
	{
		Value = Mathf.RoundToInt(newValue);
		valueLabel.SetTextSafe(LocalizationUtil.FormatNumber(Value), true);
		ValueChangedSignal.Dispatch(Value);
	}

	private void HandleValueChanged(int value)
	{
		// Zero and negative multiples of five also count; with step 20 from 0, every scroll lands
		// on a multiple and clicks.
		bool isMultipleOfFive = value % 5 == 0;
		if (valueChangeAudible & isMultipleOfFive)
		{
			SoundManager.PlaySfxSignal.Dispatch("UI_ClickVeryLight");
		}
	}

	public void Set(int value, int min, int max)
	{
		this.min = min;
		this.max = max;
		slider.minValue = min;
		slider.maxValue = max;
		minLabel.OrNull()?.SetTextSafe(LocalizationUtil.FormatNumber(min), true);
		maxLabel.OrNull()?.SetTextSafe(LocalizationUtil.FormatNumber(max), true);
		// Unlike ChangeValue, Set neither clamps the value nor dispatches ValueChangedSignal.
		Value = value;
		DisplayValue(value);
	}

	public void ChangeValue(int value)
	{
		Value = Mathf.Clamp(value, min, max);
		DisplayValue(Value);
		ValueChangedSignal.Dispatch(Value);
	}

	private void DisplayValue(int value)
	{
		// SetValueWithoutNotify keeps HandleSliderChanged from running and dispatching a second
		// time.
		slider.SetValueWithoutNotify(value);
		valueLabel.OrNull()?.SetTextSafe(LocalizationUtil.FormatNumber(value), true);
	}

	public void SetDisabled(bool disabled)
	{
		disabledColorSwapper.SetAlternativeColor(disabled, 0f, Ease.Unset, 0f);
		disabledOverlayImage.enabled = disabled;
	}

	public bool IsSelected()
	{
		// True only when the input manager exists and its current selection is this component.
		return InputManager.Inst?.GetSelectedGameUIComponent(false)?.IsGameUIComponent(this) ?? false;
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (IsSelected())
		{
			switch (triggeredMappingID)
			{
			case InputManager.Controls.Home:
				ChangeValue(min);
				return true;
			case InputManager.Controls.End:
				ChangeValue(max);
				return true;
			case InputManager.Controls.ScrollUp:
				// ChangeValue clamps, so scrolling past either end stops at min or max.
				ChangeValue(Value - step);
				return true;
			case InputManager.Controls.ScrollDown:
				ChangeValue(Value + step);
				return true;
			}
		}
		return false;
	}

	public void SetOverrideValue(int overrideValue)
	{
		// Shows a value without changing Value or dispatching; ClearOverrideValue restores the
		// real value.
		DisplayValue(overrideValue);
	}

	public void ClearOverrideValue()
	{
		DisplayValue(Value);
	}

	public bool CanBeNavigated()
	{
		if (base.gameObject != null && base.gameObject.activeInHierarchy && slider != null && slider.interactable)
		{
			// A navigation mode of None takes the slider out of navigation groups.
			return slider.navigation.mode != Navigation.Mode.None;
		}
		return false;
	}

	public Selectable GetNavigationTarget(NavigationGroup.Direction direction)
	{
		return slider;
	}

	public void SetNavigation(Navigation nav)
	{
		// Clearing the cache makes the next GetCachedNavigation read the new slider navigation.
		_cachedNavigation = default(Navigation);
		// Leaves no explicit left or right neighbours, so horizontal moves are not sent to other
		// selectables.
		nav.selectOnLeft = null;
		nav.selectOnRight = null;
		slider.navigation = nav;
	}

	public Selectable GetSelectable()
	{
		return slider;
	}

	public IGameUIComponent GetGameUIComponent()
	{
		return this;
	}

	public bool IsCurrentlyHighlighted()
	{
		return false;
	}

	public Navigation GetCachedNavigation()
	{
		// A default Navigation has mode None, which marks the cache as empty; a slider whose own
		// mode is None is read again on every call.
		if (_cachedNavigation.mode != Navigation.Mode.None)
		{
			return _cachedNavigation;
		}
		return _cachedNavigation = slider.navigation;
	}

	public Navigation ClearCachedNavigation()
	{
		return _cachedNavigation = default(Navigation);
	}

	public void OnSelect(BaseEventData eventData)
	{
		this.OnSelectCommon(eventData);
	}

	public override SoundManager.ButtonAudioType GetButtonHighlightedAudioType()
	{
		return SoundManager.ButtonAudioType.Normal;
	}
}
