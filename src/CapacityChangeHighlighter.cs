/*
 * Shows pulsing highlight images when a card's two size readings differ, and tints them by whether
 * the size grew or shrank. SetUp compares the two GetSize results and calls Show or Hide. Show
 * kills any running sequence and builds a new looping DOTween sequence that fades each active
 * highlight between the two alpha values. Hide, disabling and destroying the object all kill that
 * sequence.
 */
using DG.Tweening;
using LansaLix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CapacityChangeHighlighter : MonoBehaviour
{
	[SerializeField]
	private ColorSwapper capacityTint = null;

	[SerializeField]
	private List<Image> highlights = null;

	[SerializeField]
	private Vector2 alphaRange = Vector2.zero;

	[SerializeField]
	private float pulseDuration = 0f;

	[Space]
	[SerializeField]
	private Color sizeDecreaseColor = default(Color);

	[SerializeField]
	private Color sizeIncreaseColor = default(Color);

	private List<TransformResizer> transformResizers = null;
	private Sequence sequence = null;

	private void OnDestroy()
	{
		sequence?.Kill();
	}

	private void OnDisable()
	{
		sequence?.Kill();
	}

	public void SetUp(CardState cardState)
	{
		int backingCapacity = cardState.GetSize(ignoreTempUpgrade: false);
		int capacity = cardState.GetSize();
		if (backingCapacity != capacity)
		{
			Show(capacity, capacity > backingCapacity);
		}
		else
		{
			Hide();
		}
	}

	public void Show(int size, bool increased)
	{
		sequence?.Kill();
		gameObject.SetActive(value: true);
		// Resizers are looked up only on the first Show and kept in the same index order as
		// highlights, so later changes to highlights are not picked up.
		if (transformResizers == null)
		{
			transformResizers = new List<TransformResizer>();
			foreach (Image highlight in highlights)
			{
				transformResizers.Add(highlight.GetComponent<TransformResizer>());
			}
		}
		Color color = (increased ? sizeIncreaseColor : sizeDecreaseColor);
		sequence = DOTween.Sequence();
		for (int i = 0; i < highlights.Count; i++)
		{
			// Only the first size highlights are shown. For example, size 3 with five highlights
			// shows indices 0 to 2, and since 3 is odd, each gets
			// ApplyAlternativeDimensions(false).
			highlights[i].gameObject.SetActive(i < size);
			if (i < size)
			{
				transformResizers[i]?.ApplyAlternativeDimensions(size % 2 == 0);
				highlights[i].color = ColorUtil.SetAlpha(color, alphaRange.x);
				sequence.Insert(0f, highlights[i].DOFade(alphaRange.y, pulseDuration).SetEase(Ease.InOutQuad));
			}
		}
		// A loop count of -1 repeats forever, and Yoyo fades each highlight from alphaRange.x to y
		// and back until the sequence is killed.
		sequence.SetLoops(-1, LoopType.Yoyo);
		// The tint index is 1 for an increase and 2 for a decrease, and Hide resets it to 0.
		GameObjectUtil.OrNull(capacityTint)?.SetColor(increased ? 1 : 2);
	}

	public void Hide()
	{
		sequence?.Kill();
		gameObject.SetActive(value: false);
		GameObjectUtil.OrNull(capacityTint)?.SetColor(0);
	}
}
