/*
 * Raises or lowers each target's max HP by a value drawn from the effect's range, leaving current
 * HP as it is. It shows a popup built from that same value on each target.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class CardEffectAdjustMaxHealth : CardEffectBase {
    public static readonly string ActivatedKey = "CardEffectAdjustMaxHealth_Activated";

    /// <summary>
    /// Shared between the two methods: ApplyEffect stores the rolled value here, and
    /// GetActivatedDescription formats whatever value was stored last.
    /// </summary>
    int maxHPAdjustment = 0;

    public override System.Collections.IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        // The value is stored before the loop, so every popup shows this call's amount.
        maxHPAdjustment = cardEffectState.GetIntInRange();
        foreach (CharacterState target in cardEffectParams.targets) {
            NotifyHealthEffectTriggered(cardEffectParams.saveManager, cardEffectParams.popupNotificationManager, GetActivatedDescription(cardEffectState), target.GetCharacterUI());
            target.SetHealth(target.GetHP(), target.GetMaxHP() + maxHPAdjustment);
            target.UpdateCharacterStateUI();
        }
        yield break;
    }
    
    public override string GetActivatedDescription(CardEffectState cardEffectState) {
        // Returns null when the key has no translation.
        return ActivatedKey.HasTranslation() ? string.Format(ActivatedKey.Localize(), maxHPAdjustment) : null;
    }
}
