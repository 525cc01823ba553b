/*
 * A segmented meter that colors segments with two gradients. The first alternateCurrentLevel
 * segments use the alternate gradient, later ones up to currentLevel use the normal gradient, and
 * the rest are clear.
 */
using System.Collections.Generic;
using UnityEngine;

public class TwoColorSegmentedMeter : SegmentedMeter
{
	[SerializeField]
	private Color alternateInitialSegmentColor;

	[SerializeField]
	private Color alternateFinalSegmentColor;

	protected int alternateCurrentLevel;

	public void Initialize(int currentLevel, int alternateCurrentLevel, int maxLevel)
	{
		// The alternate level is stored before the base Initialize(currentLevel, maxLevel) call.
		this.alternateCurrentLevel = alternateCurrentLevel;
		Initialize(currentLevel, maxLevel);
	}

	protected override List<Color> GetSegmentColors()
	{
		List<Color> list = new List<Color>();
		for (int i = 0; i < maxLevel; i++)
		{
			// The alternate gradient takes precedence. For example, with maxLevel 5, alternate 2
			// and current 4, segments 0 and 1 are alternate, 2 and 3 are normal, and 4 is clear.
			if (i <= alternateCurrentLevel - 1)
			{
				// The blend factor is i / maxLevel, so the last segment gets (maxLevel - 1) /
				// maxLevel, for example 0.8 of 5, and never reaches the final color fully.
				list.Add(Color.Lerp(alternateInitialSegmentColor, alternateFinalSegmentColor, (float)i / (float)maxLevel));
			}
			else if (i <= currentLevel - 1)
			{
				list.Add(Color.Lerp(initialSegmentColor, finalSegmentColor, (float)i / (float)maxLevel));
			}
			else
			{
				list.Add(Color.clear);
			}
		}
		return list;
	}
}
