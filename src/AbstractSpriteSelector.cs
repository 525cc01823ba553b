/*
 * Base for components that put a sprite on the Image on the same object, and hide the whole object
 * when the sprite is null.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public abstract class AbstractSpriteSelector : MonoBehaviour
{
	private Image _image;
	private Image image => _image ?? (_image = GetComponent<Image>());

	protected void SetSprite(Sprite sprite)
	{
		gameObject.SetActive(sprite != null);
		if (image)
		{
			image.sprite = sprite;
		}
	}
}
