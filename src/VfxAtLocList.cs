/*
 * Serializable list of VfxAtLoc entries marked with an All filter. GetVfxList returns the stored
 * list itself, so callers can modify it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class VfxAtLocList
{
	[SerializeField]
	[VfxAtLocAttribute(VfxAtLoc.LocAttr.All)]
	private List<VfxAtLoc> vfxList = new List<VfxAtLoc>();

	[SerializeField]
	private bool editorMoreFoldout;

	public List<VfxAtLoc> GetVfxList()
	{
		return vfxList;
	}
}
