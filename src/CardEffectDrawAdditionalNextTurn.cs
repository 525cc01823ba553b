/*
 * Raises the number of cards drawn next turn by the effect's int amount, through the card
 * manager's draw count modifier. It reports that it cannot apply in preview or after the boss is
 * dead.
 */
using System.Collections;

public sealed class CardEffectDrawAdditionalNextTurn : CardEffectBase
{
    public override bool CanPlayAfterBossDead
    {
        get { return false; }
    }

    public override bool CanApplyInPreviewMode
    {
        get { return false; }
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int cards = cardEffectState.GetIntInRange();
        cardEffectParams.cardManager.AdjustDrawCountModifier(cards);

        yield break;
    }
}
