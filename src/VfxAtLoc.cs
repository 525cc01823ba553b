/*
 * Serializable description of a visual effect: a left and a right prefab, a spawn location and a
 * facing mode. A static table maps each Location to a display label, attribute flags and an
 * optional bone name prefix. GetInfo looks up that table, and the location extension uses it to
 * test flags.
 */
using System;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public sealed class VfxAtLoc
{
	public enum Facing
	{
		None,
		Forward
	}

	/// <summary>
	/// FormerlySerializedAs loads data saved under the old vfxPrefab name into the left prefab.
	/// </summary>
	[SerializeField]
	[FormerlySerializedAs("vfxPrefab")]
	private GameObject vfxPrefabLeft;

	[SerializeField]
	private GameObject vfxPrefabRight;

	[SerializeField]
	private Location spawnLocation;

	[SerializeField]
	private Facing facing;

	public class LocInfo
	{
		public readonly Location location;

		public readonly string label;

		public readonly LocAttr attributes;

		public readonly string bonePrefix;

		public LocInfo(Location location, string label, LocAttr attributes, string bonePrefix)
		{
			this.location = location;
			this.label = label;
			this.attributes = attributes;
			this.bonePrefix = bonePrefix;
		}
	}

	[Flags]
	public enum LocAttr
	{
		None = 0,
		Character = 1,
		Absolute = 2,
		Bone = 4,
		Room = 8,
		/// <summary>
		/// All is -1, so every bit is set and it contains any other flag.
		/// </summary>
		All = -1
	}

	/// <summary>
	/// The numeric values do not follow declaration order. The bone slots are 6 to 9 and the later
	/// side positions are 10 to 12.
	/// </summary>
	public enum Location
	{
		None,
		RoomCenter,
		CharacterTop,
		CharacterCenter,
		CharacterBottom,
		CharacterSideFwdCenter,
		CharacterSideFwdBottom = 10,
		CharacterSideBackCenter = 11,
		CharacterSideBackBottom = 12,
		BoneStatusEffectSlot1 = 6,
		BoneStatusEffectSlot2 = 7,
		BoneStatusEffectSlot3 = 8,
		BoneStatusEffectSlot4 = 9
	}

	/// <summary>
	/// Entries are matched by their location value, not by array index, so the order here does not
	/// need to match the enum values.
	/// </summary>
	private static readonly LocInfo[] locInfos = new LocInfo[13]
	{
		new LocInfo(Location.None, "None", LocAttr.None, null),
		new LocInfo(Location.RoomCenter, "Room Center", LocAttr.Room, null),
		new LocInfo(Location.CharacterTop, "Character Top", LocAttr.Character | LocAttr.Absolute, null),
		new LocInfo(Location.CharacterCenter, "Character Center", LocAttr.Character | LocAttr.Absolute, null),
		new LocInfo(Location.CharacterBottom, "Character Bottom", LocAttr.Character | LocAttr.Absolute, null),
		new LocInfo(Location.CharacterSideFwdCenter, "Character Side Forward (Center Y)", LocAttr.Character | LocAttr.Absolute, null),
		new LocInfo(Location.CharacterSideFwdBottom, "Character Side Forward (Bottom Y)", LocAttr.Character | LocAttr.Absolute, null),
		new LocInfo(Location.CharacterSideBackCenter, "Character Side Back (Center Y)", LocAttr.Character | LocAttr.Absolute, null),
		new LocInfo(Location.CharacterSideBackBottom, "Character Side Back (Bottom Y)", LocAttr.Character | LocAttr.Absolute, null),
		new LocInfo(Location.BoneStatusEffectSlot1, "Character Status Effect VFX Slot 1", LocAttr.Character | LocAttr.Bone, "FX_StatusEffect_Slot1"),
		new LocInfo(Location.BoneStatusEffectSlot2, "Character Status Effect VFX Slot 2", LocAttr.Character | LocAttr.Bone, "FX_StatusEffect_Slot2"),
		new LocInfo(Location.BoneStatusEffectSlot3, "Character Status Effect VFX Slot 3", LocAttr.Character | LocAttr.Bone, "FX_StatusEffect_Slot3"),
		new LocInfo(Location.BoneStatusEffectSlot4, "Character Status Effect VFX Slot 4", LocAttr.Character | LocAttr.Bone, "FX_StatusEffect_Slot4")
	};

	public static LocInfo GetInfo(Location location)
	{
		LocInfo[] array = locInfos;
		foreach (LocInfo locInfo in array)
		{
			if (locInfo.location == location)
			{
				return locInfo;
			}
		}
		// An unlisted location falls back to the None entry. None is in the table, so the
		// recursion ends after one more search.
		return GetInfo(Location.None);
	}

	/// <summary>
	/// Copies the prefabs and facing from another entry but uses the given spawn location.
	/// </summary>
	public VfxAtLoc(VfxAtLoc vfxAtLocSrc, Location spawnLocation)
	{
		vfxPrefabLeft = vfxAtLocSrc.GetVfxPrefabLeft();
		vfxPrefabRight = vfxAtLocSrc.GetVfxPrefabRight();
		this.spawnLocation = spawnLocation;
		facing = vfxAtLocSrc.GetFacing();
	}

	public GameObject GetVfxPrefabLeft()
	{
		return vfxPrefabLeft.OrNull();
	}

	public GameObject GetVfxPrefabRight()
	{
		return vfxPrefabRight.OrNull();
	}

	public Location GetSpawnLocation()
	{
		return spawnLocation;
	}

	public Facing GetFacing()
	{
		return facing;
	}

	public bool IsEmpty()
	{
		// Unity's == operator also treats destroyed objects as null.
		return vfxPrefabLeft == null && vfxPrefabRight == null;
	}

	public GameObject GetVfxPrefab(float facing)
	{
		// A positive facing picks the left prefab, and zero or negative picks the right. If the
		// chosen one is missing it falls back to left, then right; for example, facing -1 with no
		// right prefab returns the left one.
		GameObject gameObject = (facing > 0f) ? vfxPrefabLeft : vfxPrefabRight;
		return gameObject.OrNull() ?? vfxPrefabLeft.OrNull() ?? vfxPrefabRight.OrNull();
	}

	public GameObject GetVfxPrefabSingle()
	{
		// With Forward facing there may be two prefabs, so this asserts it is not Forward and then
		// returns the left one.
		LansaLix.Logging.Log.Assert(facing != Facing.Forward, LogGroups.Engine, "GetVfxPrefabSingle() was called on a VfxAtLoc that may have more than one prefab");
		return GetVfxPrefabLeft();
	}
}
