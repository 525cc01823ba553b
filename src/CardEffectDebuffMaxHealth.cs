/*
 * Lowers each target's max HP by the effect's int amount, showing a health notification on each
 * target first.
 */
using System.Collections;

public sealed class CardEffectDebuffMaxHealth : CardEffectBase
{
    private int reducedHealth;
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // The amount is stored so that GetActivatedDescription, called for each notification, can
        // read it. That description reports the amount from the latest ApplyEffect.
        this.reducedHealth = cardEffectState.GetIntInRange();
        foreach (CharacterState target in cardEffectParams.targets)
        {
            NotifyHealthEffectTriggered(cardEffectParams.saveManager, cardEffectParams.popupNotificationManager, this.GetActivatedDescription(cardEffectState), target.GetCharacterUI());
            yield return target.DebuffMaxHP(this.reducedHealth, 0);
        }
    }

    public override string GetActivatedDescription(CardEffectState cardEffectState)
    {
        return GetNotificationText(this.reducedHealth);
    }

    public static string GetNotificationText(int reducedHealth)
    {
        string localizationKey = "CardEffectDebuffMaxHealth_Activated";
        if (!localizationKey.HasTranslation())
        {
            // Without a translation no text is produced, and callers receive null.
            return null;
        }
        return string.Format(localizationKey.Localize(null), reducedHealth);
    }
}
