/*
 * When a monster card that is still in the deck and is not a champion returns to the exhausted
 * pile, this effect shows a notification on its character when one is present outside preview,
 * purges the card, and reports the relic as triggered.
 */
using System.Collections;

public sealed class RelicEffectPurgeExhaustedMonsterCard : RelicEffectBase, IOnMonsterCardReturnedRelicEffect
{
	public IEnumerator OnMonsterCardReturned(OnMonsterCardReturnedRelicEffectParams relicEffectParams)
	{
		if (!relicEffectParams.saveManager.IsPresentInDeck(relicEffectParams.card) || relicEffectParams.card.IsChampionCard() || relicEffectParams.cardPile != CardPile.ExhaustedPile)
		{
			yield break;
		}
		if (relicEffectParams.character != null && !relicEffectParams.saveManager.PreviewMode)
		{
			relicEffectParams.character.ShowNotification("RelicEffectPurgeExhaustedMonsterCard_NotificationText".Localize(), PopupNotificationUI.Source.General, _srcRelicState);
		}
		yield return relicEffectParams.cardManager.PurgeCard(relicEffectParams.card);
		NotifyRelicTriggered(relicEffectParams.relicManager);
	}
}
