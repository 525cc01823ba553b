/*
 * Sacrifices each target in turn, crediting the played card. TestEffect fails if any target is
 * invalid and passes when the target list is empty.
 */
using System.Collections;

public sealed class CardEffectKill : CardEffectBase
{
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        foreach (CharacterState target in cardEffectParams.targets)
        {
            if (!IsTargetValid(cardEffectState, target, true))
            {
                return false;
            }
        }

        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        foreach (CharacterState target in cardEffectParams.targets)
        {
            yield return target.Sacrifice(cardEffectParams.playedCard, false);
        }
    }
}
