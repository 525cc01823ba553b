/*
 * When triggered, takes the associated character if the trigger came from being eaten, otherwise
 * the attacked character, and stops if there is none. If that character was spawned from a card,
 * it sets the card's standby-pile removal override to the deck pile and shows the endless
 * notification.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public sealed class StatusEffectEndlessState : StatusEffectState
{
    public const string StatusId = "endless";

    protected override IEnumerator OnTriggered(StatusEffectState.InputTriggerParams inputTriggerParams, StatusEffectState.OutputTriggerParams outputTriggerParams)
    {
        CharacterState characterState = inputTriggerParams.fromEaten
           ? inputTriggerParams.associatedCharacter
           : inputTriggerParams.attacked;

        if (characterState == null)
        {
            yield break;
        }

        CardState cardState = characterState.GetSpawnerCard();
        if (cardState != null)
        {
            cardState.SetRemoveFromStandByPileOverride(CardPile.DeckPile);

            string localizedNotification = "StatusEffect_Endless_NotificationText".Localize(null);
            characterState.ShowNotification(localizedNotification);
        }
    }
}
