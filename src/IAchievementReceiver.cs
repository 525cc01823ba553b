/// <summary>
/// Fires an achievement identified by its platform key.
/// </summary>
public interface IAchievementReceiver
{
	void FireAchievement(AchievementManager.AchievementPlatformKey key);
}
