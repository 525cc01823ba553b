/*
 * Heals a character after it descends, skipping excluded subtypes. It mirrors the ascend variant,
 * except that the test does not check whether the character is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class RelicEffectHealEnemyOnDescend : RelicEffectBase, ICharacterActionRelicEffect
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
        // Only the trigger is checked here; destroyed characters are not filtered out.
        return relicEffectParams.trigger == CharacterTriggerData.Trigger.PostDescension;
    }

    public IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams)
    {
        // Any matching excluded subtype ends the effect before the notification, so nothing is
        // reported for that character.
        foreach (var subtype in excludeCharacterSubtypes)
        {
            if (relicEffectParams.characterState.GetHasSubtype(subtype))
            {
                yield break;
            }
        }

        NotifyRelicTriggered(relicEffectParams.relicManager, relicEffectParams.characterState);
        // The heal is yielded so the caller waits for it, and this relic's state is passed along.
        yield return relicEffectParams.characterState.ApplyHeal(healAmount, true, relicState: _srcRelicState);
    }

    public override bool CanShowNotifications => false;
}
