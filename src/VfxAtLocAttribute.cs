/*
 * Inspector attribute that carries a location-attribute filter, defaulting to All.
 */
using UnityEngine;

public class VfxAtLocAttribute : PropertyAttribute
{
	public VfxAtLoc.LocAttr Filter { get; private set; } = VfxAtLoc.LocAttr.All;
	

	public VfxAtLocAttribute(VfxAtLoc.LocAttr filter = VfxAtLoc.LocAttr.All)
	{
		Filter = filter;
	}
}
