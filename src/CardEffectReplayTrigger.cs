/*
 * Replays the battle triggers of the configured trigger type for the monster team in the selected
 * room, using the played card, self target and drop location. HasRandomTarget reports whether any
 * of those trigger effects picks targets at random.
 */
using System.Collections;
using UnityEngine;

public sealed class CardEffectReplayTrigger : CardEffectBase
{
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        if (cardEffectState != null && cardEffectParams != null)
        {
            // The replay needs both the combat manager and a self target. Without either, the
            // effect ends silently.
            if (cardEffectParams.combatManager != null && cardEffectParams.selfTarget != null)
            {
                Team.Type team = Team.Type.Monsters;
                CharacterTriggerData.Trigger trigger = cardEffectState.GetParamTrigger();
                yield return cardEffectParams.combatManager.ReplayBattleTriggers(team,
                    trigger, 
                    cardEffectParams.selectedRoom, 
                    cardEffectParams.playedCard, 
                    cardEffectParams.selfTarget, 
                    cardEffectParams.dropLocation);
            }
        }
        yield break;
    }

    public override bool HasRandomTarget(CardEffectState cardEffectState, CombatManager combatManager)
    {
        Team.Type team = Team.Type.Monsters;
        CharacterTriggerData.Trigger trigger = cardEffectState.GetParamTrigger();
        // This asks the combat manager about the same team and trigger that ApplyEffect replays.
        return combatManager.GetAnyBattleTriggerEffectsRandom(team, trigger);
    }
}
