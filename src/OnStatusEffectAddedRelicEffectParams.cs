/*
 * Character relic parameters for an added status: its id, the stacks added, the Type of the source
 * effect, and a list of IOnStatusEffectAddedRelicEffect that starts empty rather than null.
 */
using System;
using System.Collections.Generic;

public sealed class OnStatusEffectAddedRelicEffectParams : CharacterRelicEffectParams
{
	public string statusId;

	public int stacksAdded;

	public Type fromEffectType;

	public List<IOnStatusEffectAddedRelicEffect> relicEffects = new List<IOnStatusEffectAddedRelicEffect>();

	public OnStatusEffectAddedRelicEffectParams(RelicEffectParams relicParams)
		: base(relicParams)
	{
	}
}
