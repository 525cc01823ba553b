/*
 * Instead of affecting current targets, hands the resolved status stack to the monster manager as
 * a spawning status effect, with its full count. It cannot run in preview mode or after the boss
 * is dead.
 */
using System.Collections;

public sealed class CardEffectAddStatusEffectNextMonster : CardEffectAddStatusEffect {     
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        StatusEffectStackData statusEffectStack = GetStatusEffectStack(cardEffectState.GetSourceCardEffectData(), cardEffectState, cardEffectParams.selfTarget);
        if (statusEffectStack == null) {
            yield break;
        }
        cardEffectParams.monsterManager.AddSpawningStatusEffect(statusEffectStack, statusEffectStack.count);
    }
}
