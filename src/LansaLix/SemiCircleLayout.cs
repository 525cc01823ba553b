using System;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// Attach this to any UI object to layout its children in a semi-circle.
	/// Be careful because changing the RectTransform width/height (and not in absolute terms) might
	/// change this script's position since all its children objects will update in their positions.
	/// </summary>
	public class SemiCircleLayout : MonoBehaviour
	{
		public float RadialDistance;
		[Range(0f, 360f)]
		public float CenterAngle;
		[Range(0f, 360f)]
		public float ForceOffsetAngle;		// If this is non zero, children will update their offset angle to the given value.
		public bool IncludeInactiveChildren;
		public float VerticalScale = 1f;

		protected void OnEnable()
		{
			Refresh();
		}

		protected void OnTransformChildrenChanged()
		{
			Refresh();
		}

		public void Refresh()
		{
			int activeChilds = transform.childCount;

			if (!IncludeInactiveChildren)
			{
				for (int i = 0; i < transform.childCount; i++)
				{
					GameObject child = transform.GetChild(i)
						.gameObject;
					if (!child.activeSelf)
						activeChilds--;
				}
			}

			// With zero counted children this divides by zero; the loop below then places nothing.
			// Example: 4 children give 45 degrees apart.
			float offsetAngle = (ForceOffsetAngle == 0f) ? 180f / activeChilds : ForceOffsetAngle;							// Evenly distributed via a semicircle.
			// Half the total spread, so the arc is centred on CenterAngle. Example: 4 children at
			// 45 degrees give 67.5, so angles run from CenterAngle-67.5 to CenterAngle+67.5.
			float rightMostAngle = (activeChilds - 1) * offsetAngle / 2f;
			float initAngle = CenterAngle - rightMostAngle;

			for (int i = 0; i < transform.childCount; i++)
			{
				// The cast throws if a child has a plain Transform, so every child must be a
				// RectTransform.
				RectTransform rectTransform = (RectTransform)transform.GetChild(i);
				if (rectTransform != null)
				{
					// Must match the counting filter above, otherwise the spacing and the advanced
					// angle disagree.
					if (rectTransform.gameObject.activeSelf || IncludeInactiveChildren)
					{
						Vector3 localPosition = new Vector3(Mathf.Cos(initAngle * Mathf.Deg2Rad), Mathf.Sin(initAngle * Mathf.Deg2Rad) * VerticalScale, 0f);
						rectTransform.localPosition = localPosition * RadialDistance;
						initAngle += offsetAngle;
					}
				}
			}
		}
	}
}
