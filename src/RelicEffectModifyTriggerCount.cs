using System.Collections.Generic;

/// <summary>
/// Makes unit triggers fire extra times: the count modifier is added to one trigger, or to every
/// trigger when the all-triggers flag is set. Card triggers listed as excluded keep their normal
/// fire count. RelicManager reads the values when the relic is registered.
/// </summary>
public sealed class RelicEffectModifyTriggerCount : RelicEffectBase, IRelicEffect
{
	private int triggerCountModifier;
	private CharacterTriggerData.Trigger trigger;
	private bool allTriggers;
	private List<CardTriggerType> excludedCardTriggers;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		triggerCountModifier = relicEffectData.GetParamInt();
		trigger = relicEffectData.GetParamTrigger();
		allTriggers = relicEffectData.GetParamBool();
		// Copied so the list handed out stays the same whatever happens to the data asset.
		excludedCardTriggers = new List<CardTriggerType>(relicEffectData.GetCardTriggers() ?? new List<CardTriggerType>());
	}

	public int GetTriggerCountModifier()
	{
		return triggerCountModifier;
	}

	public CharacterTriggerData.Trigger GetTrigger()
	{
		return trigger;
	}

	public bool GetAllTriggers()
	{
		return allTriggers;
	}

	public List<CardTriggerType> GetExcludedCardTriggers()
	{
		return excludedCardTriggers;
	}
}
