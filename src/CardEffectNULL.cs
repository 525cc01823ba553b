/*
 * Changes nothing when applied and only yields one frame. TestEffect needs at least one target and
 * requires every target to be valid. Setup stores the bool param, which ShouldIgnoreLastTarget
 * exposes.
 */
using System.Collections;

public sealed class CardEffectNULL : CardEffectBase
{
    private bool shouldIgnoreTargeting;

    public override void Setup(CardEffectState cardEffectState)
    {
        base.Setup(cardEffectState);

        shouldIgnoreTargeting = cardEffectState.GetParamBool();
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        yield return null;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        foreach (CharacterState target in cardEffectParams.targets)
        {
            if (!IsTargetValid(cardEffectState, target, false))
            {
                return false;
            }
        }

        return cardEffectParams.targets.Count > 0;
    }

    /// <summary>
    /// Returns the flag captured in Setup; it stays false until Setup has run.
    /// </summary>
    public bool ShouldIgnoreLastTarget()
    {
        return shouldIgnoreTargeting;
    }
}
