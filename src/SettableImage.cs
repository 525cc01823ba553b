/*
 * Image view that shows itself when given a sprite or color and hides on Clear; only sprites are
 * kept in content, and the index argument is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettableImage : MonoBehaviour, IDataView<Sprite>, IDataViewBase, IDataView<Color>
{
	[SerializeField]
	private Image image;

	public Sprite content { get; private set; }

	public void Clear()
	{
		base.gameObject.SetActive(value: false);
	}

	public void Set(Sprite sprite, int index = 0)
	{
		base.gameObject.SetActive(value: true);
		content = sprite;
		image.sprite = sprite;
	}

	public void Set(Color color, int index = 0)
	{
		base.gameObject.SetActive(value: true);
		image.color = color;
	}
}
