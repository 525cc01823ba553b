using System;

/// <summary>
/// Flag values stored in one byte. All is zero, so a HasFlag test for All always succeeds.
/// </summary>
[Flags]
public enum CardTargetMode : byte
{
	All = 0,
	SingleTarget = 1,
	Targetless = 2,
	Other = 4,
	NONE = 8
}
