/*
 * Treats relic states as equal whenever their relic data IDs match, for hash-based collections.
 */
using System.Collections.Generic;

public class RelicComparerById : IEqualityComparer<RelicState>
{
	public bool Equals(RelicState x, RelicState y)
	{
		return x.GetRelicDataID() == y.GetRelicDataID();
	}

	public int GetHashCode(RelicState obj)
	{
		return obj.GetRelicDataID().GetHashCode();
	}
}
