/// <summary>
/// Reports whether a map state has been claimed.
/// </summary>
public interface IMapStateClaimable
{
	bool Claimed { get; }
}
