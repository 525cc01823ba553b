/// <summary>
/// Removes every champion card from the deck list held by the save manager.
/// </summary>
public sealed class RelicEffectPurgeChampion : RelicEffectBase, IPurgeDeckRelicEffect
{
	public void PurgeStarterDeck(RelicEffectParams relicEffectParams)
	{
		relicEffectParams.saveManager.GetDeckState().RemoveAll((CardState card) => card.IsChampionCard());
	}
}
