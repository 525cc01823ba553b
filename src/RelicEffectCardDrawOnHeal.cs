/*
 * Draws the configured number of cards when a character of the configured team is healed, then
 * records the trigger against the selected room.
 */
using System.Collections;

public sealed class RelicEffectCardDrawOnHeal : RelicEffectBase, ICharacterActionRelicEffect, IRelicEffect
{
	private Team.Type sourceTeam;

	private int numberCardsToDraw;

	public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
		// Only heal triggers pass, and only for characters whose team exactly equals sourceTeam.
		if (relicEffectParams.trigger != CharacterTriggerData.Trigger.OnHeal)
		{
			return false;
		}
		if (relicEffectParams.characterState.GetTeamType() != sourceTeam)
		{
			return false;
		}
		return true;
	}

	public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
	{
		relicEffectParams.cardManager.DrawCards(numberCardsToDraw);
		NotifyRoomRelicTriggered(relicEffectParams);
		yield break;
	}

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		sourceTeam = relicEffectData.GetParamSourceTeam();
		numberCardsToDraw = relicEffectData.GetParamInt();
	}
}
