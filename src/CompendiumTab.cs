/*
 * Drives one compendium tab button. When its section is selected, the tab becomes non-interactive
 * and shows its directional hint. It also switches between two sizes depending on whether the book
 * is open. The screen calls these methods as sections and book state change.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class CompendiumTab : MonoBehaviour
{
	[SerializeField]
	private CompendiumScreen.Section _section;

	[SerializeField]
	private BidirectionalButtonHint buttonHint;

	private GameUISelectableButton button;

	private TransformResizer transformResizer;

	public CompendiumScreen.Section section => _section;

	/// <summary>
	/// The button component is looked up lazily and cached on first access.
	/// </summary>
	public GameUISelectableButton Button => button ?? (button = GetComponent<GameUISelectableButton>());

	public void SetSelected(bool selected)
	{
		// The selected tab cannot be clicked again, and only the selected tab shows its hint.
		Button.interactable = !selected;
		buttonHint.gameObject.SetActive(selected);
	}

	public void TogglePosition(bool bookIsOpen)
	{
		if (transformResizer == null)
		{
			transformResizer = GetComponent<TransformResizer>();
		}
		// The alternative dimensions apply while the book is closed.
		transformResizer.ApplyAlternativeDimensions(!bookIsOpen);
	}

	public void SetSectionOrder(bool isFirstSection, bool isLastSection)
	{
		// The first tab disables its backward direction and the last tab disables its forward
		// direction.
		buttonHint.EnableDirections(!isFirstSection, !isLastSection);
	}
}
