/*
 * Draws the configured number of cards whenever a played card passes the type and subtype filters,
 * and credits the trigger to the selected room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class RelicEffectCardDrawOnCardPlay : RelicEffectBase, ICardPlayedRelicEffect, IRelicEffect
{
	private int numberCardsToDraw;

	private SubtypeData subtypeData;

	private CardType cardType;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		numberCardsToDraw = relicEffectData.GetParamInt();
		subtypeData = relicEffectData.GetParamCharacterSubtype();
		cardType = relicEffectData.GetParamCardType();
	}

	public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
	{
		// CardType.Invalid means no type filter. Any other type that doesn't match fails before
		// the subtype check runs.
		if (cardType != CardType.Invalid && relicEffectParams.cardState.GetCardType() != cardType)
		{
			return false;
		}
		return CardManager.DoesCardStatePassSubtypeCheck(relicEffectParams.cardState, subtypeData, relicEffectParams.relicManager);
	}

	public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
	{
		// The trigger is recorded before the draw, the reverse of the heal-triggered draw.
		NotifyRoomRelicTriggered(relicEffectParams);
		relicEffectParams.cardManager.DrawCards(numberCardsToDraw);
		yield break;
	}
}
