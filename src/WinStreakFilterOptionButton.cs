using TMPro;
using UnityEngine;

/// <summary>
/// Extends the option button with a second label that shows the bucket's name, found from the
/// option's value. It keeps the icon visible whether or not the base button used label mode, and
/// applies the selection colour to the bucket name as well.
/// </summary>
public class WinStreakFilterOptionButton : FilterOptionButton
{
	[SerializeField]
	private TMP_Text bucketNameLabel;

	public override void Set(OptionsFilter.OptionDisplay display, int index = 0)
	{
		base.Set(display, index);
		TextMeshProHelper.SetLocKey(bucketNameLabel, WinStreak.GetBucketNameKey(display.value));
		// The icon is always shown, even though base Set hides it whenever the option has a text
		// label.
		ToggleIcon(show: true);
	}

	public override void SetSelected(bool selected, bool disableWhenSelected = false)
	{
		base.SetSelected(selected, disableWhenSelected);
		bucketNameLabel.color = (selected ? selectedColor : defaultColor);
	}
}
