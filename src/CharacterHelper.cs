/*
 * Makes one character's status effects, base attack damage and health match another's. The first
 * pass adds the stacks the target lacks. The second pass reads the target's effects after that and
 * removes stacks beyond the source's count, so effects the source does not have are removed
 * entirely. A null character on either side makes the call do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CharacterHelper
{
    public static void CopyCharacterStats(CharacterState copyToChar, CharacterState copyFromChar)
    {
        if (copyToChar == null || copyFromChar == null)
        {
            return;
        }

        List<CharacterState.StatusEffectStack> copyFromStatusEffects = new List<CharacterState.StatusEffectStack>();
        copyFromChar.GetStatusEffects(out copyFromStatusEffects, false);

        foreach (var effectStack in copyFromStatusEffects)
        {
            // Example: the source has 3 stacks and the target has 1, so 2 are added. A target with
            // more stacks is left for the second pass.
            var stackDiff = effectStack.Count - copyToChar.GetStatusEffectStacks(effectStack.State.GetStatusId());
            if (stackDiff > 0)
            {
                copyToChar.AddStatusEffect(effectStack.State.GetStatusId(), stackDiff);
            }
        }

        copyFromStatusEffects.Clear();
        copyToChar.GetStatusEffects(out copyFromStatusEffects, false);
        foreach (var effectStack in copyFromStatusEffects)
        {
            var stackDiff = effectStack.Count - copyFromChar.GetStatusEffectStacks(effectStack.State.GetStatusId());
            if (stackDiff > 0)
            {
                copyToChar.RemoveStatusEffect(effectStack.State.GetStatusId(), false, stackDiff);
            }
        }

        // The source's unbuffed attack value is what gets copied.
        copyToChar.SetAttackDamage(copyFromChar.GetUnbuffedAttackDamage());
        copyToChar.SetHealth(copyFromChar.GetHP(), copyFromChar.GetMaxHP());
    }

}
