/*
 * Fires a unit trigger on each target by queuing it. If the target's spawner card has the matching
 * card trigger type, it also shows a localized trigger popup and applies that card trigger right
 * away. The queued unit triggers all run after the loop through RunTriggerQueue.
 */
using System.Collections;
using LansaLix;

public sealed class CardEffectPlayUnitTrigger : CardEffectBase
{
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        CombatManager combatManager = cardEffectParams.combatManager;
        CharacterTriggerData.Trigger trigger = cardEffectState.GetParamTrigger();

        foreach (CharacterState target in cardEffectParams.targets)
        {
            combatManager.QueueTrigger(target, trigger, true, true, null, 1);
            // Unit triggers with no card equivalent yield null, and then only the queued trigger
            // runs.
            CardTriggerType? cardTrigger = CardTriggerTypeMethods.GetAssociatedCardTrigger(trigger);
            if (target.GetSpawnerCard() != null && cardTrigger.HasValue &&
                target.GetSpawnerCard().HasTriggerType(cardTrigger.Value))
            {
                // A null saveManager, or a missing key, leaves the string empty, and the popup is
                // skipped.
                string triggerString = cardEffectParams.saveManager?.GetBalanceData().GetStatusEffectsDisplayData().GetNotificationTriggeredKey(trigger);
                if (!string.IsNullOrEmpty(triggerString))
                {
                    string notificationString = triggerString.Localize();
                    if (!string.IsNullOrEmpty(notificationString))
                    {
                        target.ShowNotification(notificationString, PopupNotificationUI.Source.Trigger);
                    }
                }

                yield return combatManager.ApplyCardTriggers(cardTrigger.Value, target.GetSpawnerCard(),
                    false, -1, true, target);
            }
        }

        yield return combatManager.RunTriggerQueue();
    }
}
