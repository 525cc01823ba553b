/*
 * Applies a temporary cost change to each hand card whose type matches the effect's target card
 * type. One upgrade carries the negated int param as both the normal and the X cost reduction, so
 * a param of 2 sets both to -2.
 */
using System.Collections;

public sealed class CardEffectModifyCardCost : CardEffectBase
{
    public override bool CanApplyInPreviewMode => false;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        CardUpgradeState costReduction = new CardUpgradeState();
        costReduction.Setup();
        costReduction.SetCostReduction(-cardEffectState.GetParamInt());
        costReduction.SetXCostReduction(-cardEffectState.GetParamInt());
        foreach (CardState card in cardEffectParams.cardManager.GetHand())
        {
            if (card.GetCardType() == cardEffectState.GetTargetCardType())
            {
                // The same upgrade instance is added to every matching card.
                card.GetTemporaryCardStateModifiers().AddUpgrade(costReduction);
            }
        }
        yield break;
    }
}
