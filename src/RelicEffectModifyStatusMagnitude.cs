/*
 * Returns the change to a status's magnitude per stack. It gives the integer param when the first
 * configured status matches and the team is None or carries the source-team flag, and 0 otherwise.
 * A relic with no configured statuses logs a warning and returns 0.
 */
using LansaLix.Logging;
using UnityEngine;

public class RelicEffectModifyStatusMagnitude : RelicEffectBase, IStatusEffectRelicEffect
{
	public int GetModifiedMagnitudePerStack(string statusId, Team.Type characterTeam)
	{
		if (_srcRelicEffectData.GetParamStatusEffects().Length != 0)
		{
			if (_srcRelicEffectData.GetParamStatusEffects()[0].statusId == statusId && (characterTeam == Team.Type.None || characterTeam.HasFlag(_srcRelicEffectData.GetParamSourceTeam())))
			{
				return _srcRelicEffectData.GetParamInt();
			}
		}
		else
		{
			Log.Warning(LogGroups.Gameplay, "Failed at getting modified magnitude of status effect '" + statusId + "' due to relic '" + _srcRelicData.name + "'. Set up relic with param status effect.");
		}
		return 0;
	}

	public StatusEffectStackData[] GetStatusEffects()
	{
		return _srcRelicEffectData.GetParamStatusEffects();
	}
}
