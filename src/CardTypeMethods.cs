/*
 * Extension methods that turn a CardType into localized text. Each looks up a fixed key in one of
 * two dictionaries and localizes it. A type with no entry logs a warning and returns an empty
 * string instead of throwing.
 */
using LansaLix.Logging;
using System.Collections.Generic;

public static class CardTypeMethods
{
    static readonly Dictionary<CardType, string> cardTypeNames = new Dictionary<CardType, string>()
    {
        { CardType.Spell, "Enum_CardType_Spell" },
        { CardType.Monster, "Enum_CardType_Monster" },
        { CardType.Blight, "Enum_CardType_Blight" },
        { CardType.Junk, "Enum_CardType_Junk" },
    };

    static readonly Dictionary<CardType, string> cardTypeCardText = new Dictionary<CardType, string>()
    {
        { CardType.Spell, "Enum_CardType_Spell_CardText" },
        { CardType.Monster, "Enum_CardType_Monster_CardText" },
        { CardType.Blight, "Enum_CardType_Blight_CardText" },
        { CardType.Junk, "Enum_CardType_Junk_CardText" },
    };

    /// <summary>
    /// Example: CardType.Monster looks up Enum_CardType_Monster and returns its localized text,
    /// while GetCardText uses Enum_CardType_Monster_CardText instead.
    /// </summary>
    public static string GetLocalizedName(this CardType type)
    {
        if (cardTypeNames.TryGetValue(type, out string key))
        {
            return key.Localize();
        }

        Log.Warning(LogGroups.Gameplay, $"Could not find localized name for CardType: {type}");
        return string.Empty;
    }

    public static string GetCardText(this CardType type)
    {
        if (cardTypeCardText.TryGetValue(type, out string key))
        {
            return key.Localize();
        }

        Log.Warning(LogGroups.Gameplay, $"Could not find card text for CardType: {type}");
        return string.Empty;
    }
}
