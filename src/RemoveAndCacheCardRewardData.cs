/// <summary>
/// Purge reward that stores the chosen card as the event's cached card state.
/// </summary>
public class RemoveAndCacheCardRewardData : PurgeRewardData
{
	protected override void PurgeTargetChosen(CardState chosenCard)
	{
		saveManager.SetEventCachedCardState(chosenCard);
	}
}
