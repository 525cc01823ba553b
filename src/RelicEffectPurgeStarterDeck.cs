/// <summary>
/// Removes every non-champion card from the deck list held by the save manager, leaving only the
/// champions.
/// </summary>
public sealed class RelicEffectPurgeStarterDeck : RelicEffectBase, IPurgeDeckRelicEffect
{
	public void PurgeStarterDeck(RelicEffectParams relicEffectParams)
	{
		relicEffectParams.saveManager.GetDeckState().RemoveAll((CardState card) => !card.IsChampionCard());
	}
}
