/*
 * Maps CardTriggerType values to localized text and to their character-trigger equivalents. The
 * dictionary holds a key prefix for each trigger. GetLocalizedName and GetLocalizedTooltipText add
 * a suffix to that prefix and localize the result, or log an error and fall back to the enum name
 * when a trigger has no entry. GetAssociatedCharacterTrigger and GetAssociatedCardTrigger are
 * inverse switches over the same seven pairs, and HasAssociatedCharacterTrigger only tests the
 * first for a value.
 */
using System.Collections.Generic;
using System.Text;
public static class CardTriggerTypeMethods
{
    /// <summary>
    /// Every GetLocalizedName call reuses this buffer. Each call clears it first and copies the
    /// result out with ToString before returning.
    /// </summary>
    static StringBuilder stringBuilder = new StringBuilder(64);
    /// <summary>
    /// Values are key prefixes, not full keys: _CardText or _TooltipText is appended before
    /// localizing. For OnKill the real keys are Trigger_OnKill_CardTriggerType_CardText and
    /// Trigger_OnKill_CardTriggerType_TooltipText.
    /// </summary>
    static readonly Dictionary<CardTriggerType, string> TriggerToLocalizationExpression = new Dictionary<CardTriggerType, string>()
    {
        { CardTriggerType.OnCast,                   "Trigger_OnCast" },
        { CardTriggerType.OnKill,                   "Trigger_OnKill_CardTriggerType" },
        { CardTriggerType.OnDiscard,                "Trigger_OnDiscard" },
        { CardTriggerType.OnMonsterDeath,           "Trigger_OnMonsterDeath" },
        { CardTriggerType.OnAnyMonsterDeathOnFloor, "Trigger_OnAnyMonsterDeathOnFloor" },
        { CardTriggerType.OnAnyHeroDeathOnFloor,    "Trigger_OnAnyHeroDeathOnFloor" },
        { CardTriggerType.OnHealed,                 "Trigger_OnHealed" },
        { CardTriggerType.OnPlayerDamageTaken,      "Trigger_OnPlayerDamageTaken" },
        { CardTriggerType.OnAnyUnitDeathOnFloor,    "Trigger_OnAnyUnitDeathOnFloor" },
        { CardTriggerType.OnTreasure,               "Trigger_OnTreasure" },
        { CardTriggerType.OnUnplayed,               "Trigger_OnUnplayed" },
        { CardTriggerType.OnFeed,                   "Trigger_OnFeed" },
        { CardTriggerType.OnExhausted,              "Trigger_OnExhausted" }
    };
    
    public static void GetLocalizedName(CardTriggerType cardTriggerType, out string localizedName, bool inBold = false)
    {
        // A trigger with no prefix returns its plain enum name, and no bold tags are added even
        // when inBold is set.
        if (!TriggerToLocalizationExpression.ContainsKey(cardTriggerType))
        {
            LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, "Missing localizaiton expression to form localization key for card trigger: " + cardTriggerType.ToString());
            localizedName = cardTriggerType.ToString();
            return;
        }
        
        stringBuilder.Clear();
        
        // Example: OnCast with inBold true gives "<b>", then the localized
        // Trigger_OnCast_CardText, then "</b>". Only the localized text sits inside the tags.
        if (inBold)
        {
            stringBuilder.Append("<b>");
        }
        
        stringBuilder.Append((TriggerToLocalizationExpression[cardTriggerType] + "_CardText").Localize());
        
        if (inBold)
        {
            stringBuilder.Append("</b>");
        }
        
        localizedName = stringBuilder.ToString();
    }
    
    public static void GetLocalizedTooltipText(CardTriggerType cardTriggerType, out string localizedText)
    {
        if (!TriggerToLocalizationExpression.ContainsKey(cardTriggerType))
        {
            LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, "Missing localizaiton expression to form localization key for card trigger: " + cardTriggerType.ToString());
            localizedText = cardTriggerType.ToString();
            return;
        }
        localizedText = (TriggerToLocalizationExpression[cardTriggerType] + "_TooltipText").Localize();
    }

	public static bool HasAssociatedCharacterTrigger(this CardTriggerType cardTrigger)
	{
		return GetAssociatedCharacterTrigger(cardTrigger).HasValue;
	}

	/// <summary>
	/// Only these seven card triggers have a character-trigger counterpart. OnCast, OnDiscard,
	/// OnPlayerDamageTaken, OnTreasure, OnUnplayed, OnExhausted and any other value return null.
	/// The names do not always match: OnHealed maps to OnHeal and OnMonsterDeath maps to OnDeath.
	/// </summary>
	public static CharacterTriggerData.Trigger? GetAssociatedCharacterTrigger(this CardTriggerType cardTrigger)
	{
		switch (cardTrigger)
		{
			case CardTriggerType.OnAnyHeroDeathOnFloor: return CharacterTriggerData.Trigger.OnAnyHeroDeathOnFloor;
			case CardTriggerType.OnAnyMonsterDeathOnFloor: return CharacterTriggerData.Trigger.OnAnyMonsterDeathOnFloor;
			case CardTriggerType.OnAnyUnitDeathOnFloor: return CharacterTriggerData.Trigger.OnAnyUnitDeathOnFloor;
            case CardTriggerType.OnFeed: return CharacterTriggerData.Trigger.OnFeed;
            case CardTriggerType.OnHealed: return CharacterTriggerData.Trigger.OnHeal;
			case CardTriggerType.OnKill: return CharacterTriggerData.Trigger.OnKill;
			case CardTriggerType.OnMonsterDeath: return CharacterTriggerData.Trigger.OnDeath;
		}
		return null;
	}

	/// <summary>
	/// Inverse of GetAssociatedCharacterTrigger over the same seven pairs, so a round trip in
	/// either direction returns the starting value. Any other character trigger gives null.
	/// </summary>
	public static CardTriggerType? GetAssociatedCardTrigger(CharacterTriggerData.Trigger charTrigger)
	{
		switch (charTrigger)
		{
			case CharacterTriggerData.Trigger.OnAnyHeroDeathOnFloor: return CardTriggerType.OnAnyHeroDeathOnFloor;
			case CharacterTriggerData.Trigger.OnAnyMonsterDeathOnFloor: return CardTriggerType.OnAnyMonsterDeathOnFloor;
			case CharacterTriggerData.Trigger.OnAnyUnitDeathOnFloor: return CardTriggerType.OnAnyUnitDeathOnFloor;
			case CharacterTriggerData.Trigger.OnFeed: return CardTriggerType.OnFeed;
            case CharacterTriggerData.Trigger.OnHeal: return CardTriggerType.OnHealed;
			case CharacterTriggerData.Trigger.OnKill: return CardTriggerType.OnKill;
			case CharacterTriggerData.Trigger.OnDeath: return CardTriggerType.OnMonsterDeath;
		}
		return null;
	}
}
