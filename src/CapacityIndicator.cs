/*
 * Shows one pip Image per capacity slot and colors the pips that an upgrade added or removed, with
 * white for the rest.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CapacityIndicator : MonoBehaviour
{
	[SerializeField]
	private UnityEngine.UI.Image[] capacityIndicators = new UnityEngine.UI.Image[0];

	[SerializeField]
	private Color colorIfAddedPip;

	[SerializeField]
	private Color colorIfRemovedPip;

	private List<Image> _capacityIndicators;

	protected List<Image> CapacityIndicators
	{
		get
		{
			// The serialized array is copied into a list on first access, and that list is reused
			// afterwards.
			if (_capacityIndicators == null)
			{
				_capacityIndicators = new List<Image>();
				_capacityIndicators.AddRange(capacityIndicators);
			}
			return _capacityIndicators;
		}
	}

	public virtual void SetCapacity(CapacityInfo capacityInfo)
	{
		var originalCount = capacityInfo.count;
		var diffCount = capacityInfo.upgradeDiffCount;
		// A negative diff extends the shown pips by its size. For example, count 3 with diff -2
		// gives totalCount 5, so pips 3 and 4 take the removed color.
		var totalCount = originalCount + Mathf.Abs(Mathf.Min(diffCount, 0));

		for (int i = 0; i < CapacityIndicators.Count; i++)
		{
			var image = CapacityIndicators[i];
			image.gameObject.SetActive(i < totalCount);

			// A positive diff colors the last diff pips within count. For example, count 5 with
			// diff 2 gives pips 3 and 4 the added color.
			if (originalCount < totalCount && i >= originalCount)
			{
				image.color = colorIfRemovedPip;
			}
			else if (diffCount > 0 && i >= originalCount - diffCount)
			{
				image.color = colorIfAddedPip;
			}
			else
			{
				image.color = Color.white;
			}
		}
	}
}
