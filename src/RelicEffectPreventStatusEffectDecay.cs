/// <summary>
/// Keeps listed statuses from being removed. GetShouldRemove returns false when the status id is
/// among the configured statuses and the source team is None or equals the character's team, and
/// returns true in every other case. The effect also applies in preview mode.
/// </summary>
public sealed class RelicEffectPreventStatusEffectDecay : RelicEffectBase, IShouldRemoveStatusEffectRelicEffect, IStatusEffectRelicEffect
{
	public override bool CanApplyInPreviewMode => true;

	public bool GetShouldRemove(GetShouldRemoveRelicEffectParams relicEffectParams)
	{
		Team.Type paramSourceTeam = _srcRelicEffectData.GetParamSourceTeam();
		if (paramSourceTeam == Team.Type.None || paramSourceTeam == relicEffectParams.characterState.GetTeamType())
		{
			StatusEffectStackData[] paramStatusEffects = GetStatusEffects();
			foreach (StatusEffectStackData statusEffectStackData in paramStatusEffects)
			{
				if (statusEffectStackData.statusId == relicEffectParams.statusId)
				{
					return false;
				}
			}
		}
		return true;
	}

	public StatusEffectStackData[] GetStatusEffects()
	{
		return _srcRelicEffectData.GetParamStatusEffects();
	}
}
