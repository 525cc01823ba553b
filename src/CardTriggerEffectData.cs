/*
 * Serializable card data that pairs a trigger type with a description key, nested trigger entries
 * and card effects. It implements ILocalizationEffectPower so card text code can fill parameters
 * in the description from these card effects. CardTriggerEffectState.Setup reads its getters to
 * build the runtime copy. Matches compares two entries by trigger and by rendered English text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class CardTriggerEffectData : ILocalizationEffectPower
{
    [SerializeField] private CardTriggerType trigger;
    [SerializeField] [LocalizedTextKey(false)] private string descriptionKey;
    [SerializeField] private List<CardTriggerData> cardTriggerEffects = new List<CardTriggerData>();
    [SerializeField] private List<CardEffectData> cardEffects = new List<CardEffectData>();

    public CardTriggerType GetTrigger() { return trigger; }
    public string GetDescriptionKey() { return descriptionKey; }
    public List<CardTriggerData> GetTriggerEffects() { return cardTriggerEffects; }
    public List<CardEffectData> GetCardEffects() { return cardEffects; }

    // ILocalizationEffectPower
    public string GetDebugName() { return String.Format("CardTriggerEffectData-{0}", trigger); }
    /// <summary>
    /// Effect count and indexing use cardEffects only, and cardTriggerEffects are not reachable
    /// through the localization interface. An index outside 0..Count-1 throws from the List
    /// indexer.
    /// </summary>
    public int GetNumEffects() { return cardEffects.Count; }
    public ICardEffectDataOrState GetEffectDataOrState(int effectIdx) { return cardEffects[effectIdx]; }

    /// <summary>
    /// Trigger effects carry no traits here, so callers that stay within GetNumTraits never reach
    /// the null returned below.
    /// </summary>
    public int GetNumTraits() { return 0; }
    public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx) { return null; }
    public string GetLocalizationParameterValue(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
    {
        return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, param, false);
    }

    public int? GetLocalizationParameterPluralAmount(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
    {
        // The ambiguity flag is thrown away, and only the integer result or null is returned.
        bool wasAmbiguous;
        return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, param, out wasAmbiguous);
    }

    public int GetCardPlayedCostStatModifier() { return 0; }

    public static bool Matches(CardTriggerEffectData a, CardTriggerEffectData b)
    {
        // The same reference matches, including both null, and exactly one null does not.
        // Otherwise each description key is rendered in English with a context built from its own
        // object. Two entries with different keys but identical rendered text and the same trigger
        // therefore still match.
        if (ReferenceEquals(a, b)) { return true; }
        if (a == null || b == null) { return false; }

        string loca = a.GetDescriptionKey().LocalizeEnglish(true, new CardEffectLocalizationContext(a, null, null, null));
        string locb = b.GetDescriptionKey().LocalizeEnglish(true, new CardEffectLocalizationContext(b, null, null, null));
        return a.trigger == b.trigger && loca == locb;
    }
}
