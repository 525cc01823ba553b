/*
 * Extension methods that pass a start-speed multiplier, a stop-speed multiplier or a reset to
 * every VFXModify component on a particle system's object and its children. A null system is
 * ignored. Unity's GetComponentsInChildren includes the object itself.
 */
using UnityEngine;

public static class VFXModifyHelper
{
	public static void ApplyStartSpeedMultiplier(this ParticleSystem ps, SaveManager.GameSpeed gameSpeed)
	{
		if (ps == null)
		{
			return;
		}
		VFXModify[] componentsInChildren = ps.GetComponentsInChildren<VFXModify>();
		foreach (VFXModify vFXModify in componentsInChildren)
		{
			vFXModify.ApplyStartSpeedMultiplier(gameSpeed);
		}
	}

	public static void ApplyStopSpeedMultiplier(this ParticleSystem ps)
	{
		if (ps == null)
		{
			return;
		}
		VFXModify[] componentsInChildren = ps.GetComponentsInChildren<VFXModify>();
		foreach (VFXModify vFXModify in componentsInChildren)
		{
			vFXModify.ApplyStopSpeedMultiplier();
		}
	}

	public static void ResetVfxModifications(this ParticleSystem ps)
	{
		if (ps == null)
		{
			return;
		}
		VFXModify[] componentsInChildren = ps.GetComponentsInChildren<VFXModify>();
		foreach (VFXModify vFXModify in componentsInChildren)
		{
			vFXModify.ResetParticleSystem();
		}
	}
}
