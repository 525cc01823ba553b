/// <summary>
/// Groups five capacity values; two instances are equal only when all five fields match.
/// </summary>
public struct CapacityInfo
{
	public int count;

	public int max;

	public int nextSpawn;

	public int upgradeDiffCount;

	public bool isAtMaxSpawnPoints;

	public override bool Equals(object obj)
	{
		if (obj is CapacityInfo)
		{
			CapacityInfo capacityInfo = (CapacityInfo)obj;
			return count == capacityInfo.count && max == capacityInfo.max && nextSpawn == capacityInfo.nextSpawn && upgradeDiffCount == capacityInfo.upgradeDiffCount && isAtMaxSpawnPoints == capacityInfo.isAtMaxSpawnPoints;
		}
		return false;
	}

	public override int GetHashCode()
	{
		// The default struct hash is field-based, so values that are equal under Equals hash the
		// same.
		return base.GetHashCode();
	}
}
