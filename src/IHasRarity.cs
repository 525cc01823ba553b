/// <summary>
/// Returns the object's CollectableRarity.
/// </summary>
public interface IHasRarity
{
	CollectableRarity GetRarity();
}
