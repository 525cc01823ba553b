/*
 * Raises the maximum HP of every target by one amount rolled per play. A notification is shown on
 * each target before its buff is awaited. The rolled value is kept in a field so
 * GetActivatedDescription can format it, and no target is filtered out.
 */
using System.Collections;

public sealed class CardEffectBuffMaxHealth : CardEffectBase
{
    private int additionalHealth = 0;

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Rolled once and shared by all targets.
        additionalHealth = cardEffectState.GetIntInRange();

        foreach (CharacterState target in cardEffectParams.targets)
        {
            NotifyHealthEffectTriggered(cardEffectParams.saveManager, cardEffectParams.popupNotificationManager, GetActivatedDescription(cardEffectState), target.GetCharacterUI());

            yield return target.BuffMaxHP(additionalHealth);
        }
    }

    public override string GetActivatedDescription(CardEffectState cardEffectState)
    {
        return GetNotificationText(additionalHealth);
    }

    public static string GetNotificationText(int additionalHealth)
    {
        var notificationKey = "CardEffectBuffMaxHealth_Activated";

        // Without a translation for this key the result is null rather than an empty string.
        if (!notificationKey.HasTranslation())
        {
            return null;
        }

        return string.Format(notificationKey.Localize(null), additionalHealth);
    }
}
