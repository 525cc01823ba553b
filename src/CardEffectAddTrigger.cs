/*
 * Copies every effect trigger of the card that owns this effect onto every target, with the outer
 * loop over targets and the inner loop over triggers. When the card has no trigger list, it logs
 * an error and does nothing.
 */
using System.Collections;
using LansaLix.Logging;

public sealed class CardEffectAddTrigger : CardEffectBase {
    public override System.Collections.IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        var triggers = cardEffectState.GetParentCardState().GetEffectTriggers();
        if (triggers == null) {
            Log.Error(LogGroups.Gameplay, "No trigger data has been defined for CardEffectAddTrigger.");
            yield break;
        }
        for (var j = 0; j < cardEffectParams.targets.Count; j++) {
            for (var i = 0; i < triggers.Count; i++) {
                var cardEffect = triggers[i];
                cardEffectParams.targets[j].AddTrigger(cardEffect, true);
            }
        }
    }

    /// <summary>
    /// Playable only when at least one target exists.
    /// </summary>
    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        return (cardEffectParams.targets.Count > 0);
    }
}
