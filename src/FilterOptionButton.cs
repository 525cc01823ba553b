/*
 * Shows one option of an options filter as a button. Set shows either a text label or, when the
 * label is empty, an icon. It also builds at most one tooltip whose side depends on the option's
 * position. SetSelected recolours the icon and label, swaps the selected and deselected
 * backgrounds, and can disable the button while it is selected so it cannot be pressed again.
 */
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilterOptionButton : MonoBehaviour, IDataView<OptionsFilter.OptionDisplay>, IDataViewBase, ITooltipProvider
{
	[SerializeField]
	private TMP_Text label;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private Image selectedBase;

	[SerializeField]
	private Image deselectedBase;

	[SerializeField]
	protected Color defaultColor;

	[SerializeField]
	protected Color selectedColor;

	/// <summary>
	/// Options with an index below this value show their tooltip on top, and the rest show it at
	/// the bottom. For example, with 3, indices 0–2 use Top and index 3 onward uses Bottom.
	/// </summary>
	[SerializeField]
	private int showTooltipsOnTopBeforeIndex;

	private GameUISelectableButton button;

	public List<TooltipContent> tooltips { get; } = new List<TooltipContent>();

	public Signal clearTooltipsSignal { get; private set; } = new Signal();

	public bool tooltipsEnabled { get; private set; }

	public TooltipSide tooltipSide { get; private set; }

	public float tooltipSidePivot => 0.5f;

	public float tooltipDelay => 0f;

	/// <summary>
	/// Looks up the button component on first access and caches it.
	/// </summary>
	public GameUISelectableButton Button => button ?? (button = GetComponent<GameUISelectableButton>());

	public void Clear()
	{
		base.gameObject.SetActive(value: false);
	}

	public virtual void Set(OptionsFilter.OptionDisplay display, int index = 0)
	{
		base.gameObject.SetActive(value: true);
		// An empty or null label switches to icon mode and hides the text. A null label is still
		// written as "?", but that text stays hidden.
		bool showIcon = string.IsNullOrEmpty(display.label);
		ToggleIcon(showIcon, display.sprite);
		bool showLabel = !showIcon;
		label.gameObject.SetActive(showLabel);
		TextMeshProHelper.SetTextOrLocKey(label, display.label ?? "?");
		bool hasTooltip = !string.IsNullOrEmpty(display.tooltipContent);
		tooltipsEnabled = hasTooltip;
		// Tooltips are rebuilt on every Set so that a reused button keeps no tooltip from its
		// previous option.
		tooltips.Clear();
		if (hasTooltip)
		{
			tooltips.Add(new TooltipContent(null, display.tooltipContent));
			tooltipSide = ((index >= showTooltipsOnTopBeforeIndex) ? TooltipSide.Bottom : TooltipSide.Top);
		}
	}

	protected void ToggleIcon(bool show, Sprite sprite = null)
	{
		icon.gameObject.SetActive(show);
		// A null sprite keeps the icon's current sprite, so callers can toggle visibility alone.
		if (sprite != null)
		{
			icon.sprite = sprite;
		}
	}

	public virtual void SetSelected(bool selected, bool disableWhenSelected = false)
	{
		icon.color = (selected ? selectedColor : defaultColor);
		label.color = (selected ? selectedColor : defaultColor);
		if ((bool)selectedBase)
		{
			selectedBase.enabled = selected;
		}
		if ((bool)deselectedBase)
		{
			deselectedBase.enabled = !selected;
		}
		// With disableWhenSelected, the selected button is disabled and every other button is
		// re-enabled, so the current choice cannot be toggled off.
		if (disableWhenSelected && (bool)Button)
		{
			Button.SetState(selected ? GameUISelectableButton.State.Disabled : GameUISelectableButton.State.Enabled);
		}
	}
}
