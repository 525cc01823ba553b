/*
 * Gives settings entries a striped look by showing the background only on odd indexes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsEntry : MonoBehaviour
{
	[SerializeField]
	private Image bg;

	public void SetIndex(int index)
	{
		// For example, index 3 gives 1 and the background is shown; index 4 gives 0 and it is
		// hidden.
		this.bg.enabled = ((index % 2) > 0);
	}
}
