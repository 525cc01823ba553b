/*
 * Heals a character after it ascends, unless it has one of the excluded subtypes. The test checks
 * only the trigger and that the character is not destroyed. The subtype exclusion happens in
 * ApplyCharacterTriggerEffect, which exits before notifying, so excluded characters produce no
 * trigger report.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class RelicEffectHealEnemyOnAscend : RelicEffectBase, ICharacterActionRelicEffect
{
    int healAmount = 0;
    SubtypeData[] excludeCharacterSubtypes;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.healAmount = relicEffectData.GetParamInt();
        this.excludeCharacterSubtypes = relicEffectData.GetParamExcludeCharacterSubtypes();
    }

    public bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        return relicEffectParams.trigger == CharacterTriggerData.Trigger.PostAscension && !relicEffectParams.characterState.IsDestroyed;
    }

    public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        // Any single matching excluded subtype is enough to skip both the heal and the
        // notification.
        foreach (var subtype in excludeCharacterSubtypes)
        {
            if (relicEffectParams.characterState.GetHasSubtype(subtype))
            {
                yield break;
            }
        }

        NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
        // Yielding the heal coroutine makes the caller wait until it finishes; this relic's state
        // is passed along with the amount.
        yield return relicEffectParams.characterState.ApplyHeal(healAmount, true, relicState: _srcRelicState);
    }

    /// <summary>
    /// Notifications are suppressed for this effect.
    /// </summary>
    public override bool CanShowNotifications => false;
}
