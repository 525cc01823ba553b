using UnityEngine;
using UnityEngine.UI;

namespace LansaLix
{
/// <summary>
/// A checkbox that can be pressed and holds a boolean state. When the checked state changes
/// it displays and hides the check mark object.
/// </summary>
public class GameUISelectableCheckbox : GameUISelectableButton
{
	[SerializeField] private bool _isChecked;

	/// <summary>
	/// The checkmark image object that is displayed when the button is checked.
	/// </summary>
	[SerializeField] Image checkMark;

	[SerializeField] private string ToggleOnSFXCue;
	[SerializeField] private string ToggleOffSFXCue;

	/// <summary>
	/// True when the checkbox is currently in the checked state, otherwise false.
	/// </summary>
	public bool isChecked
	{
		get { return _isChecked; }
		set
		{
			_isChecked = value;
			// Assigning the property always updates the check mark, even when the value is
			// unchanged.
			RefreshChecked();
		}
	}

	/// <summary>
	/// Swaps checked state of this checkbox.
	/// </summary>
	/// <returns>Returns true if the new checkbox state is checked, otherwise false.</returns>
	public bool Toggle()
	{
		isChecked = !isChecked;
		// The cue is chosen from the new value, so turning the box on plays the on cue.
		SoundManager.PlaySfxSignal.Dispatch( _isChecked ? ToggleOnSFXCue : ToggleOffSFXCue );
		return _isChecked;
	}

	/// <summary>
	/// Refreshes the display of the checkbox based on the current value of isChecked.
	/// </summary>
	public void RefreshChecked()
	{
		// Needs checkMark to be assigned; the code does not check it for null.
		checkMark.gameObject.SetActive( _isChecked );
	}
}
}
