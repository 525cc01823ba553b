/// <summary>
/// Adds cards from the effect's pool to the deck when a run starts. With the bool parameter set,
/// every pool choice is added; otherwise one random card is drawn with the run-setup random stream.
/// Nothing is added when no pool is configured. The same bool makes tooltips list every distinct
/// pool card.
/// </summary>
public sealed class RelicEffectAddCardsStartOfRun : RelicEffectAddCardBase, IStartOfRunRelicEffect, IRelicEffect
{
	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		this.getAllCardsInPool = relicEffectData.GetParamBool();
	}

	public void ApplyEffect(RelicEffectParams relicEffectParams)
	{
		if (this.cardPool != null)
		{
			if (!this.getAllCardsInPool)
			{
				CardData randomChoice = this.cardPool.GetRandomChoice(RngId.SetupRun);
				relicEffectParams.saveManager.AddCardToDeck(randomChoice, null, false, false, false, true, true);
				return;
			}
			foreach (CardData data in this.cardPool.GetAllChoices())
			{
				relicEffectParams.saveManager.AddCardToDeck(data, null, false, false, false, true, true);
			}
		}
	}
}
