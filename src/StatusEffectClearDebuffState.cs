/*
 * Status effect that removes damage-dealing debuffs from its character. TestTrigger looks through
 * the character's status effects and reports whether any is both in the negative display category
 * and implements IDamageStatusEffect. OnTriggered then removes all stacks of every effect that
 * matches that test.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class StatusEffectClearDebuffState : StatusEffectState
{
    public const string StatusId = "cleardebuff";

    public override bool TestTrigger(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        List<CharacterState.StatusEffectStack> statusEffects;
        inputTriggerParams.associatedCharacter.GetStatusEffects(out statusEffects, false);

        foreach (CharacterState.StatusEffectStack status in statusEffects)
        {
            if (status.State.GetDisplayCategory() == StatusEffectData.DisplayCategory.Negative &&
                status.State is IDamageStatusEffect)
            {
                return true;
            }
        }

        return false;
    }

    protected override IEnumerator OnTriggered(InputTriggerParams inputTriggerParams, OutputTriggerParams outputTriggerParams)
    {
        List<CharacterState.StatusEffectStack> statusEffects;

        inputTriggerParams.associatedCharacter.GetStatusEffects(out statusEffects, false);
        // Uses the same filter as TestTrigger, so the trigger fires only when this loop has
        // something to remove.
        for (int i = statusEffects.Count - 1; i >= 0; --i)
        {
            CharacterState.StatusEffectStack status = statusEffects[i];
            if (status.State.GetDisplayCategory() == StatusEffectData.DisplayCategory.Negative &&
                status.State is IDamageStatusEffect)
            {
                // Passing status.Count removes the whole stack of that effect in one call rather
                // than a single stack.
                inputTriggerParams.associatedCharacter.RemoveStatusEffect(status.State.GetStatusId(), false, status.Count);
            }
        }

        yield break;
    }
}
