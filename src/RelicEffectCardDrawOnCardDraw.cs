
/// <summary>
/// Each time a card is drawn, records a relic trigger and then draws the configured number of extra
/// cards; OnCardDrawn always returns true.
/// </summary>
public sealed class RelicEffectCardDrawOnCardDraw : RelicEffectBase, ICardDrawnRelicEffect, IRelicEffect
{
	private int _numberCardsToDraw;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		_numberCardsToDraw = relicEffectData.GetParamInt();
	}

	public bool OnCardDrawn(CardDrawnRelicEffectParams relicEffectParams)
	{
		NotifyRelicTriggered(relicEffectParams.relicManager);
		relicEffectParams.cardManager.DrawCards(_numberCardsToDraw);
		return true;
	}
}
