/*
 * Turns a tint on or off over a set of graphics and overlays, keeping each graphic's alpha, and
 * can pass the same switch on to tinters below it.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class ContentTinter : MonoBehaviour
{
	[SerializeField]
	private List<Graphic> graphicsToTint;

	[SerializeField]
	private Color tintColor;

	[SerializeField]
	private bool dontTintColoredGraphics = true;

	[Space]
	[SerializeField]
	private List<Graphic> overlaysToShow;

	[SerializeField]
	private Color overlayColor;

	[Space]
	[SerializeField]
	private bool controlChildContentTinters;

	public void Toggle(bool tintOn)
	{
		foreach (Graphic item in graphicsToTint)
		{
			// With dontTintColoredGraphics set, only graphics that are white or already tinted
			// change, so graphics with a color of their own keep it.
			if ((bool)item && (!dontTintColoredGraphics || item.color == Color.white || item.color == tintColor))
			{
				item.color = ColorUtil.SetAlpha(tintOn ? tintColor : Color.white, item.color.a);
			}
		}
		foreach (Graphic item2 in overlaysToShow)
		{
			if ((bool)item2)
			{
				item2.color = (tintOn ? overlayColor : Color.clear);
			}
		}
		if (!controlChildContentTinters)
		{
			return;
		}
		ContentTinter[] componentsInChildren = GetComponentsInChildren<ContentTinter>();
		foreach (ContentTinter contentTinter in componentsInChildren)
		{
			// GetComponentsInChildren includes this object's own tinter, which would otherwise
			// call Toggle on itself endlessly.
			if (contentTinter != this)
			{
				contentTinter.Toggle(tintOn);
			}
		}
	}
}
