/*
 * Pairs a settings tab button with the section it shows. The button can be hidden, and the active
 * tab cannot be pressed while its section is visible. The section's navigation group is found on
 * first activation and refreshed each time the tab is activated.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class SettingsTab : MonoBehaviour
{
	[SerializeField]
	private GameUISelectableButton button;
	[SerializeField]
	private GameObject sectionRoot;

	private NavigationGroup sectionNavGroup;

	public GameObject SectionRoot => sectionRoot;

	public void SetVisible(bool visible)
	{
		button.gameObject.SetActive(visible);

		// Hiding a tab also hides its section, but making it visible again does not reopen the
		// section.
		if (!visible)
		{
			sectionRoot.SetActive(false);
		}
	}

	public void SetActivated(bool activated)
	{
		button.interactable = !activated;
		sectionRoot.gameObject.SetActive(activated);

		if (activated)
		{
			// Looked up once and reused. A section with no navigation group is skipped.
			sectionNavGroup ??= sectionRoot.GetComponent<NavigationGroup>();
			sectionNavGroup?.RefreshNavigation();
		}
	}

	public bool TryTrigger(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		return button.TryTrigger(triggeredUI, triggeredMappingID);
	}
}
