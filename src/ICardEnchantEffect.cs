/// <summary>
/// Notified, with no arguments, when spawn points change.
/// </summary>
public interface ICardEnchantEffect
{
	void OnSpawnPointsChanged();
}
