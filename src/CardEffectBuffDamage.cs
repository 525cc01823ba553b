/*
 * Adds a rolled damage bonus to each eligible target, and lets the parent card's traits reshape
 * the amount for each target before it is applied. The last computed amount stays in a field, so
 * the notification built by GetActivatedDescription reports the value given to the most recent
 * target. TestEffect and ApplyEffect use the same eligibility rule from TestEffectOnTarget. The
 * pyre heart qualifies outside preview, and in preview only when the pyre room is selected. Other
 * units must be alive and able to attack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardEffectBuffDamage : CardEffectBase
{
    private static readonly string ActivatedKey = "CardEffectBuffDamage_Activated";

    private const string PositiveEffectKey = "TextFormat_Add";
    private const string NegativeEffectKey = "TextFormat_Default";

    /// <summary>
    /// Amount applied to the last processed target; GetActivatedDescription reads it, so the
    /// notification shows the value after trait changes.
    /// </summary>
    private int buffAmount = 0;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // The amount is rolled once per play and shared by every target. Each target starts from
        // the rolled amount before the trait loop below adjusts it.
        int rolledAmount = cardEffectState.GetIntInRange();
        buffAmount = rolledAmount;

        foreach (CharacterState target in cardEffectParams.targets)
        {
            if (TestEffectOnTarget(cardEffectState, cardEffectParams, target))
            {
                // Reset for each target so trait changes made for an earlier target do not carry
                // over.
                buffAmount = rolledAmount;
                if (cardEffectState.GetParentCardState() != null)
                {
                    var applyingDamageParams = new CardTraitState.ApplyingDamageParameters
                    {
                        damage = buffAmount,
                        damageType = Damage.Type.Default,
                        combatManager = cardEffectParams.combatManager
                    };
                    // Traits chain, and each one receives the amount returned by the previous one;
                    // e.g. a rolled 3 that one trait doubles reaches the next trait as 6.
                    foreach (var cardTraitState in cardEffectState.GetParentCardState().GetTraitStates())
                    {
                        applyingDamageParams.damage = buffAmount;
                        buffAmount = cardTraitState.OnApplyingBuffDamageToUnit(cardEffectParams.cardManager, applyingDamageParams);
                    }
                }

                target.BuffDamage(buffAmount);

                NotifyHealthEffectTriggered(cardEffectParams.saveManager, cardEffectParams.popupNotificationManager, GetActivatedDescription(cardEffectState), target.GetCharacterUI());

                // Only a real buff of the pyre heart under pyre targeting broadcasts the new
                // displayed pyre attack and attack count; preview plays skip the signal.
                if (!cardEffectParams.saveManager.PreviewMode && target.IsPyreHeart() &&
                    cardEffectState.GetTargetMode() == TargetMode.Pyre)
                {
                    cardEffectParams.saveManager.pyreAttackChangedSignal.Dispatch(
                        cardEffectParams.saveManager.GetDisplayedPyreAttack(),
                        cardEffectParams.saveManager.GetDisplayedPyreNumAttacks());
                }
            }
        }

        yield break;
    }

    public override string GetActivatedDescription(CardEffectState cardEffectState)
    {
        return GetNotificationText(buffAmount);
    }

    public static string GetNotificationText(int amount)
    {
        // With no translation for the activated key the result is null and no text is built.
        if (ActivatedKey.HasTranslation())
        {
            // Zero and positive amounts use the add format, and negative amounts use the default
            // format.
            var operationKey = amount >= 0 ? PositiveEffectKey : NegativeEffectKey;
            return string.Format(ActivatedKey.Localize(null), string.Format(operationKey.Localize(null), amount));
        }

        return null;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        foreach (CharacterState target in cardEffectParams.targets)
        {
            if (TestEffectOnTarget(cardEffectState, cardEffectParams, target))
                return true;
        }

        return false;
    }

    public override bool TestEffectOnTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams,
        CharacterState target)
    {
        if (target.IsPyreHeart())
        {
            if (cardEffectParams.saveManager.PreviewMode)
            {
                // In preview the pyre heart counts only while the player has the pyre room
                // selected.
                if (!cardEffectParams.GetSelectedRoom().GetIsPyreRoom())
                {
                    return false;
                }
            }

            return true;
        }

        if (target.IsAlive && target.GetCanAttack())
            return true;

        return false;
    }
}
