/*
 * Raises the attack of a target-team character by its stack count of one status effect multiplied
 * by a configured multiplier. This is also allowed in preview mode.
 */
using System.Collections.Generic;

public sealed class RelicEffectAdjustAttackByStatusEffect : RelicEffectBase, IStatusEffectRelicEffect, IAddAttackRelicEffect
{
    private Team.Type team;
    private string statusId;
    private int multiplier;

    private Dictionary<CharacterState, int> statusMapping = new Dictionary<CharacterState, int>();

    public override bool CanApplyInPreviewMode => true;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        statusMapping.Clear();
        team = relicEffectData.GetParamSourceTeam();
        multiplier = relicEffectData.GetParamInt();
        // Only the first status entry is used. With none, statusId keeps its default value.
        StatusEffectStackData[] statuses = relicEffectData.GetParamStatusEffects();
        if (statuses.Length > 0)
            statusId = statuses[0].statusId;
    }

    public StatusEffectStackData[] GetStatusEffects()
    {
        // Reports the tracked status with a count of 0, using an array built fresh on each call.
        return new StatusEffectStackData[] { new StatusEffectStackData { statusId = statusId, count = 0 } };
    }

    public int GetAdditionalAttack(CharacterState character)
    {
        if (character == null || character.IsDestroyed)
            return 0;
        if (character.GetTeamType() != team)
            return 0;

        // With 3 stacks and a multiplier of 2, the bonus is 6. A negative multiplier turns the
        // stacks into an attack reduction.
        return character.GetStatusEffectStacks(statusId) * multiplier;
    }
}
