/*
 * When the relic is acquired, removes the configured number of random non-champion cards from the
 * deck using the battle RNG, and does nothing when there is no save manager. The activated
 * description fills in that count, or is null when the key has no translation.
 */
using UnityEngine;

public sealed class RelicEffectPurgeCards : RelicEffectBase, IRelicAcquireRelicEffect
{
	private int _cardCount;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		_cardCount = relicEffectData.GetParamInt();
	}

	public override string GetActivatedDescription()
	{
		string relicActivatedKey = _srcRelicData.GetRelicActivatedKey();
		if (!relicActivatedKey.HasTranslation())
		{
			return null;
		}
		return string.Format(relicActivatedKey.Localize(), _cardCount);
	}

	public void OnRelicAcquired(RelicEffectParams relicEffectParams)
	{
		SaveManager saveManager = relicEffectParams.saveManager;
		if ((Object)saveManager != (Object)null)
		{
			saveManager.RemoveRandomCardsFromDeck(_cardCount, RngId.Battle, excludeChampion: true);
		}
	}
}
