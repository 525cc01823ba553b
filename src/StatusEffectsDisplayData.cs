/*
 * Asset that turns status effects, triggers, card effects and room modifiers into IconDisplayData
 * for the UI. Each GetDisplayData overload picks an icon and a display category, then looks up
 * that category's background in one of two serialized dictionaries. It fills the struct with the
 * background sprite, default color and color type, falling back to defaultStatusEffectBg and
 * UNSET_DEFAULT_COLOR where data is missing. Trigger overloads first check whether a card effect
 * overrides the trigger's look, and prefer that effect's entry in cardEffectDisplayData when one
 * exists. Failed dictionary lookups log an error and return null, which the overloads absorb with
 * null-conditional access.
 */
using RotaryHeart.Lib.SerializableDictionary;
using LansaLix;
using LansaLix.Logging;
using System;
using UnityEngine;

/// <summary>
/// Contains display data for stats, notifications, and colors
/// </summary>
[CreateAssetMenu(menuName = "Hades/StatusEffectsDisplayData", order = 2403)]
public sealed class StatusEffectsDisplayData : ScriptableObject
{
    /// <summary>
    /// Value type, so each overload returns a copy; the stack, override and card effect overloads
    /// then adjust single fields on that copy.
    /// </summary>
    public struct IconDisplayData
    {
        public Sprite iconSprite;
        public Sprite bgSprite;
        public Sprite fallbackSprite;
        public Color defaultColor;
        public ColorDisplayData.ColorType colorType;
        public string notificationText;
        public int count;
        public bool showCount;
        public bool cannotBeSilenced;
        public TooltipContent tooltipContent;
        public PreferencesManager.AccessibilityColors accessibilityColors;
    }

    [Serializable]
    public sealed class IconBgData
    {
        public Sprite bannerSprite;
        public Color defaultBannerColor;
        public ColorDisplayData.ColorType colorType;
    }

    [Serializable]
    public sealed class CardEffectDisplayData
    {
        public Sprite icon;
        public CharacterTriggerData.DisplayCategory displayCategory; // Keep as trigger category to not require ui artwork to change
        public ColorDisplayData.ColorType colorType;
    }

    [Serializable]
    public sealed class LocalizedString
    {
        [LocalizedTextKey]
        public string key;
    }

    [Serializable]
    public sealed class StatusEffectBgDict : SerializableDictionaryBase<StatusEffectData.DisplayCategory, IconBgData> { }

    [Serializable]
    public sealed class TriggerBgDict : SerializableDictionaryBase<CharacterTriggerData.DisplayCategory, IconBgData> { }

    [Serializable]
    public sealed class TriggerSpriteDict : SerializableDictionaryBase<CharacterTriggerData.Trigger, Sprite> { }

    [Serializable]
    public sealed class TriggersNotificationDict : SerializableDictionaryBase<CharacterTriggerData.Trigger, LocalizedString> { }

    [Serializable]
    public sealed class CardEffectDictionary : SerializableDictionaryBase<string, CardEffectDisplayData> { }

    /// <summary>
    /// Transparent color, used when no background entry supplies one.
    /// </summary>
    public static readonly Color UNSET_DEFAULT_COLOR = Color.clear;

    [SerializeField]
    private Sprite defaultStatusEffectBg;

    [SerializeField] private Sprite defaultRoomModifierIcon;

    [SerializeField]
    private Sprite defaultTriggerIcon;

    [SerializeField]
    private TriggerSpriteDict triggerIcons;

    [SerializeField]
    private TriggersNotificationDict triggerNotificationList;

    [SerializeField]
    private StatusEffectBgDict statusEffectBackgroundData;

    [SerializeField]
    private TriggerBgDict triggerBackgroundData;
    
    [SerializeField]
    private CardEffectDictionary cardEffectDisplayData;

    /// <summary>
    /// Placeholder {0} is the sprite name and {1} the hex tint; both are filled by GetTMPSpriteTag.
    /// </summary>
    private const string tmpSpriteTagFormat = "<color=#{1}><sprite name=\"{0}\" tint=1></color>";
    /// <summary>
    /// Without accessibility colors the tint is white; otherwise it is the palette's color for the
    /// data's colorType, written as six RGB hex digits with no alpha. iconSprite must be set,
    /// because its name is read.
    /// </summary>
    public static string GetTMPSpriteTag(IconDisplayData displayData)
    {
        if (displayData.accessibilityColors == null)
        {
            return string.Format(tmpSpriteTagFormat, displayData.iconSprite.name, "FFFFFF");
        }

        Color c = displayData.accessibilityColors.GetColor(displayData.colorType);

        return string.Format(tmpSpriteTagFormat, displayData.iconSprite.name, ColorUtility.ToHtmlStringRGB(c));
    }

    /// <summary>
    /// Only card triggers that map to a character trigger get data; all others yield an empty
    /// default struct.
    /// </summary>
    public IconDisplayData GetDisplayData(CardTriggerType cardTrigger, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        if (CardTriggerTypeMethods.HasAssociatedCharacterTrigger(cardTrigger))
        {
            return GetDisplayData(CardTriggerTypeMethods.GetAssociatedCharacterTrigger(cardTrigger).Value, accessibilityColors);
        }

        return new IconDisplayData();
    }
   
    /// <summary>
    /// If the trigger's override effect has its own display entry, the effect's icon and text are
    /// used outright. Otherwise the trigger's icon is kept, but when an override exists its
    /// activated description replaces the notification text.
    /// </summary>
    public IconDisplayData GetDisplayData(CharacterTriggerState triggerState, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        CardEffectState overrideEffect = triggerState.TryGetTriggerOverrideEffect();
        
        if (overrideEffect != null && HasDisplayData(overrideEffect.GetSourceCardEffectData()))
        {
            return GetDisplayData(overrideEffect, accessibilityColors);
        }
        
        IconDisplayData data = GetDisplayData(triggerState.GetTrigger(), accessibilityColors);
        if (overrideEffect != null)
        {
            data.notificationText = overrideEffect.GetCardEffect().GetActivatedDescription(overrideEffect);
        }

        return data;
    }

    /// <summary>
    /// Mirrors the choice in the overload above: true unless an override effect with its own
    /// display entry takes over.
    /// </summary>
    public bool ShouldDisplayAsTrigger(CharacterTriggerState triggerState)
    {
        CardEffectState overrideEffect = triggerState.TryGetTriggerOverrideEffect();

        return overrideEffect == null ||
               !HasDisplayData(overrideEffect.GetSourceCardEffectData());
    }

    /// <summary>
    /// Scans the trigger's effects in order and uses the first one that both claims the trigger UI
    /// and has a display entry; if none does, the trigger's own icon is used.
    /// </summary>
    public IconDisplayData GetDisplayData(CharacterTriggerData triggerData, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        foreach (CardEffectData effectData in triggerData.GetEffects())
        {
            if (CardEffectState.ShouldOverrideTriggerUI(effectData.GetEffectStateName()) && HasDisplayData(effectData))
            {
                return GetDisplayData(effectData, accessibilityColors);
            }
        }

        return GetDisplayData(triggerData.GetTrigger(), accessibilityColors);
    }

    /// <summary>
    /// Unlike the overload above, any effect with a display entry sets the category, without the
    /// override check; Normal is returned when no effect has an entry.
    /// </summary>
    public CharacterTriggerData.DisplayCategory GetDisplayCategory(CharacterTriggerData triggerData)
    {
        foreach (CardEffectData effectData in triggerData.GetEffects())
        {
            if (HasDisplayData(effectData))
            {
                return GetCardEffectDisplayData(effectData.GetEffectStateName()).displayCategory;
            }
        }

        return CharacterTriggerData.DisplayCategory.Normal;
    }

    public IconDisplayData GetDisplayData(CardEffectData cardEffectData, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        string effectName = cardEffectData.GetEffectStateName();
        CardEffectDisplayData cardEffectDisplayData = GetCardEffectDisplayData(effectName);
        // A missing effect entry makes the category fall back to the enum value 0 before the
        // background lookup.
        IconBgData bgData = GetIconBgData((CharacterTriggerData.DisplayCategory)(cardEffectDisplayData?.displayCategory ?? 0));
        return new IconDisplayData
        {
            iconSprite = cardEffectDisplayData?.icon,
            bgSprite = bgData?.bannerSprite,
            fallbackSprite = defaultStatusEffectBg,
            defaultColor = bgData?.defaultBannerColor ?? UNSET_DEFAULT_COLOR,
            colorType = bgData?.colorType ?? 0,
            accessibilityColors = accessibilityColors
        };
    }

    public IconDisplayData GetDisplayData(CardEffectState cardEffectState, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        // Reuses the card effect data overload and adds the effect's activated description as the
        // notification text.
        IconDisplayData returnIconData = GetDisplayData(cardEffectState.GetSourceCardEffectData(), accessibilityColors);
        returnIconData.notificationText = cardEffectState.GetCardEffect().GetActivatedDescription(cardEffectState);
        return returnIconData;
    }

    public IconDisplayData GetDisplayData(StatusEffectData statusEffectData, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        // Null data falls back to the Positive background, while the icon and status id stay null.
        IconBgData bgData = GetIconBgData(statusEffectData?.GetDisplayCategory() ?? StatusEffectData.DisplayCategory.Positive);

        return new IconDisplayData
        {
            iconSprite = statusEffectData?.GetIcon(),
            bgSprite = bgData?.bannerSprite,
            fallbackSprite = defaultStatusEffectBg,
            defaultColor = bgData?.defaultBannerColor ?? UNSET_DEFAULT_COLOR,
            colorType = bgData?.colorType ?? 0,
            accessibilityColors = accessibilityColors,
            notificationText = StatusEffectManager.GetLocalizedNotificationText(statusEffectData?.GetStatusId())
        };
    }

    public IconDisplayData GetDisplayData(StatusEffectState statusEffectState, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        IconBgData bgData = GetIconBgData(statusEffectState?.GetDisplayCategory() ?? StatusEffectData.DisplayCategory.Positive);

        return new IconDisplayData
        {
            iconSprite = statusEffectState?.GetIcon(),
            bgSprite = bgData?.bannerSprite,
            fallbackSprite = defaultStatusEffectBg,
            defaultColor = bgData?.defaultBannerColor ?? UNSET_DEFAULT_COLOR,
            colorType = bgData?.colorType ?? 0,
            accessibilityColors = accessibilityColors,
            notificationText = StatusEffectManager.GetLocalizedNotificationText(statusEffectState?.GetStatusId())
        };
    }

    /// <summary>
    /// Adds the stack count and whether to show it; State must be non-null here, because
    /// ShowStackCount is called on it directly.
    /// </summary>
    public IconDisplayData GetDisplayData(CharacterState.StatusEffectStack statusEffectStack, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        IconDisplayData data = GetDisplayData(statusEffectStack.State, accessibilityColors);
        data.count = statusEffectStack.Count;
        data.showCount = statusEffectStack.State.ShowStackCount();
        return data;
    }

    public IconDisplayData GetDisplayData(IRoomStateModifier roomStateModifier, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        // Room modifiers always use the Persistent background; a null modifier or icon falls back to
        // the default room icon.
        IconBgData bgData = GetIconBgData(StatusEffectData.DisplayCategory.Persistent);
        return new IconDisplayData
        {
            iconSprite = roomStateModifier?.GetIcon() ?? defaultRoomModifierIcon,
            bgSprite = bgData?.bannerSprite,
            fallbackSprite = defaultStatusEffectBg,
            defaultColor = bgData?.defaultBannerColor ?? UNSET_DEFAULT_COLOR,
            colorType = bgData?.colorType ?? 0,
            accessibilityColors = accessibilityColors
        };
    }

    /// <summary>
    /// Returns the localization key for the trigger's notification, or an empty string when none is
    /// configured.
    /// </summary>
    public string GetNotificationTriggeredKey(CharacterTriggerData.Trigger trigger)
    {
        if (triggerNotificationList.TryGetValue(trigger, out LocalizedString localizedNotif))
        {
            return localizedNotif.key;
        }

        return string.Empty;
    }

    /// <summary>
    /// Triggers always use the Normal background, and the icon falls back to defaultTriggerIcon.
    /// </summary>
    public IconDisplayData GetDisplayData(CharacterTriggerData.Trigger trigger, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        IconBgData bgData = GetIconBgData(CharacterTriggerData.DisplayCategory.Normal);
        return new IconDisplayData
        {
            iconSprite = GetIcon(trigger),
            bgSprite = bgData?.bannerSprite,
            fallbackSprite = defaultStatusEffectBg,
            defaultColor = bgData?.defaultBannerColor ?? UNSET_DEFAULT_COLOR,
            colorType = bgData?.colorType ?? 0,
            accessibilityColors = accessibilityColors
        };
    }

    /// <summary>
    /// Presence check only, so unlike GetCardEffectDisplayData it logs nothing on a miss.
    /// </summary>
    private bool HasDisplayData(CardEffectData cardEffectData)
    {
        string effectName = cardEffectData.GetEffectStateName();
        return cardEffectDisplayData.ContainsKey(effectName);
    }

    private Sprite GetIcon(CharacterTriggerData.Trigger trigger)
    {
        if (triggerIcons.TryGetValue(trigger, out Sprite sprite))
        {
            return sprite;
        }

        return defaultTriggerIcon;
    }

    /// <summary>
    /// Logs an error and returns null for a missing category; every GetDisplayData overload here
    /// reads the result through ?. and falls back.
    /// </summary>
    private IconBgData GetIconBgData(StatusEffectData.DisplayCategory statusEffectCategory)
    {
        if (statusEffectBackgroundData.TryGetValue(statusEffectCategory, out IconBgData bgData))
        {
            return bgData;
        }

        Log.Error(LogGroups.UI, $"Can't find StatusEffectDisplayData for StatusEffectData.Category {statusEffectCategory}");
        return null;
    }

    private IconBgData GetIconBgData(CharacterTriggerData.DisplayCategory triggerCategory)
    {
        if (triggerBackgroundData.TryGetValue(triggerCategory, out IconBgData bgData))
        {
            return bgData;
        }

        Log.Error(LogGroups.UI, $"Can't find TriggerDisplayData for CharacterTriggerData.DisplayCategory {triggerCategory}");
        return null;
    }

    /// <summary>
    /// Logs and returns null when the name is missing; the card effect overload tolerates that,
    /// while GetDisplayCategory calls this only after HasDisplayData has succeeded.
    /// </summary>
    private CardEffectDisplayData GetCardEffectDisplayData(string effectName)
    {
        if (cardEffectDisplayData.TryGetValue(effectName, out CardEffectDisplayData returnDisplayData))
        {
            return returnDisplayData;
        }
        Log.Error(LogGroups.UI, $"Can't find CardEffectDisplayData for card effect {effectName}");
        return null;
    }
}
