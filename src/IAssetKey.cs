/// <summary>
/// Single method that returns an object's asset key string.
/// </summary>
public interface IAssetKey
{
	string GetAssetKey();
}
