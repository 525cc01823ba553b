/*
 * Gives the player the effect's rolled energy amount and, when a character is involved, shows a
 * localized popup over that character with the amount.
 */
using LansaLix;
using System.Collections;
using UnityEngine;

public sealed class CardEffectGainEnergy : CardEffectBase
{
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Zero or negative rolls add nothing and show no notification.
        int energyToGain = cardEffectState.GetIntInRange();
        if (energyToGain > 0)
        {
            // Prefers the self target and falls back to the character that triggered the card. If
            // both are null, energy is still added but no popup appears.
            CharacterState triggeredCharacter = cardEffectParams.selfTarget ?? cardEffectParams.cardTriggeredCharacter;
            ShowCharacterNotification(energyToGain, triggeredCharacter, cardEffectParams.popupNotificationManager);
            cardEffectParams.playerManager.AddEnergy(energyToGain);
        }

        yield break;
    }

    /// <summary>
    /// The magnitude is inserted into the localized text with string.Format; the method returns
    /// early when there is no character to show it on.
    /// </summary>
    public void ShowCharacterNotification(int magnitude, CharacterState triggeredCharacter, PopupNotificationManager popupNotificationManager)
    {
        if (triggeredCharacter == null)
        {
            return;
        }

        PopupNotificationUI.NotificationData notificationData = new PopupNotificationUI.NotificationData
        {
            text = string.Format("CardEffectGainEnergy_Activated".Localize(), magnitude),
            colorType = ColorDisplayData.ColorType.Default,
            source = PopupNotificationUI.Source.General
        };

        popupNotificationManager.ShowNotification(notificationData, triggeredCharacter.GetCharacterUI());
    }
}
