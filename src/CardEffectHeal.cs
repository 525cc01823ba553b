/*
 * Heals every target by the effect's rolled amount. When the caster is a sacrifice that has a
 * sacrifice card, each of that card's traits first transforms the amount through its
 * OnApplyingDamage hook, and the final value heals all targets.
 */
using System.Collections;
using System.Collections.Generic;

public class CardEffectHeal : CardEffectBase
{
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Self mode always passes; any other mode needs at least one target.
        if (cardEffectState.GetTargetMode() == TargetMode.Self)
        {
            return true;
        }

        return cardEffectParams.targets.Count > 0;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int healAmount = GetHealAmount(cardEffectState);

        CharacterState selfTarget = cardEffectParams.selfTarget;
        if (selfTarget != null && selfTarget.IsSacrifice && selfTarget.SacrificeCard != null)
        {
            CardState card = selfTarget.SacrificeCard;
            // Get increased heal amounts from card modifiers.
            List<CardTraitState> traits = card.GetTraitStates();
            if (traits != null)
            {
                var applyingDamageParameters = new CardTraitState.ApplyingDamageParameters
                {
                    damage = healAmount,
                    damageType = Damage.Type.Default,
                    attacker = selfTarget,
                    damageSourceCard = card,
                    combatManager = cardEffectParams.combatManager
                };
                foreach (CardTraitState cardTraitState in traits)
                {
                    // The shared params object is reused, so damage is reset to the running total
                    // before each trait. If the first trait returns 7, the second trait sees 7.
                    applyingDamageParameters.damage = healAmount;
                    healAmount = cardTraitState.OnApplyingDamage(applyingDamageParameters);
                }
            }
        }

        foreach (CharacterState target in cardEffectParams.targets)
        {
            yield return target.ApplyHeal(healAmount, true, cardEffectParams.playedCard, cardEffectParams.sourceRelic);
        }
    }

    protected int GetHealAmount(CardEffectState cardEffectState)
    {
        return cardEffectState.GetIntInRange();
    }
}
