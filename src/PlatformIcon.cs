/*
 * Puts the sprite chosen by GetIcon on an Image and hides the object whenever the image ends up
 * without a sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlatformIcon : MonoBehaviour
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private Sprite[] sprites;

	private void Awake()
	{
		Sprite icon = GetIcon();
		if ((bool)icon)
		{
			image.sprite = icon;
		}
		base.gameObject.SetActive(image.sprite != null);
	}

	private Sprite GetIcon()
	{
		return null;
	}
}
