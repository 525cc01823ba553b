/// <summary>
/// True only when the location's entry contains every bit in flags.
/// </summary>
public static class VfxAtLocExtensions
{
	public static bool HasAttributes(this VfxAtLoc.Location loc, VfxAtLoc.LocAttr flags)
	{
		return VfxAtLoc.GetInfo(loc).attributes.HasFlag(flags);
	}
}
