using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sacrifices the targeted units: they die at once, credited to the played card, with their death
/// triggers. A sacrifice card needs a target, so a failed test fails the whole card.
/// </summary>
public sealed class CardEffectSacrifice : CardEffectBase
{
    private List<CharacterState> toSacrifice = new List<CharacterState>();

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        if (cardEffectParams.targets.Count == 0)
        {
            return false;
        }

        // Every target must pass the subtype and boss checks; one that does not fails the card.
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
        // Dying units are removed from the combat lists as they go, so the targets are copied
        // first.
        toSacrifice.Clear();
        toSacrifice.AddRange(cardEffectParams.targets);
        foreach (CharacterState target in toSacrifice)
        {
            // A unit killed by an earlier sacrifice's triggers is skipped.
            if (target.IsAlive)
            {
                yield return target.Sacrifice(cardEffectParams.playedCard, false);
            }
        }
        toSacrifice.Clear();
    }
}
