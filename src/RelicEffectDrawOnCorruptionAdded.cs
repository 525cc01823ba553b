/*
 * Each time ApplyCorruptionAddedEffect runs, sends a room-level relic notification and then draws
 * a fixed number of cards read from paramInt.
 */
using System.Collections;

public sealed class RelicEffectDrawOnCorruptionAdded : RelicEffectBase, ICorruptionRelicEffect, IRelicEffect
{
    private int numCards;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.numCards = relicEffectData.GetParamInt();
    }

    /// <summary>
    /// Returns false, so unlike the morsel effect, this one declares that it cannot apply in
    /// preview mode.
    /// </summary>
    public override bool CanApplyInPreviewMode
    {
        get
        {
            return false;
        }
    }

    public IEnumerator ApplyCorruptionAddedEffect(CorruptionRelicEffectParams relicEffectParams)
    {
        NotifyRoomRelicTriggered(relicEffectParams);
        relicEffectParams.cardManager.DrawCards(numCards, null, CardType.Invalid);
        yield break;
    }
}
