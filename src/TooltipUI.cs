/*
 * Fills one tooltip panel with an optional title, an optional body and at most one icon, placed
 * beside the title or beside the content. Each Init method, or its static Get...Content builder,
 * turns one kind of game state into a title and a body string. Titles often get an inline sprite
 * tag in front of them through FormatTitleWithIcon. The strings then go through Set, which
 * switches the text and icon objects on or off. The size that replaces the ADDITIONAL_TEXT_SIZE
 * marker comes from the most recent SetDesignData call, so design data applied after Set does not
 * resize text already shown.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LansaLix;
using LansaLix.Logging;

public sealed class TooltipUI : MonoBehaviour
{
    /// <summary>
    /// SetDesignData swaps this sprite in only when the accessibility colour for the design type
    /// differs from its default colour.
    /// </summary>
    [SerializeField]
    Sprite recolorableBackgroundSprite; // Sprite must be sliced with middle part removed and center pivot.  There must also be a recolorable child (Tooltip_Graphics_Bg_Color).
    
    [SerializeField]
    Image titleIcon;
    [SerializeField]
    Image contentIcon;
    [SerializeField]
    TextMeshProUGUI titleText;
    [SerializeField]
    TextMeshProUGUI bodyText;

    [SerializeField]
    Image tooltipBackground;

    [SerializeField]
    private LayoutGroup contentLayout; //default content layout

    /// <summary>
    /// Shared by InitCardTrigger and InitCardUpgrade, and each clears it before use; 80 is only the
    /// starting capacity.
    /// </summary>
    StringBuilder stringBuilder = new StringBuilder(80);
    /// <summary>
    /// Builders write this into size tags and only Set resolves it, so a body built by a static
    /// Get...Content method still holds the raw marker until it passes through Set.
    /// </summary>
    const string ADDITIONAL_TEXT_SIZE_MARKER = "ADDITIONAL_TEXT_SIZE";
    const string ATTUNED_MAGIC_POWER_HINT_KEY = "TooltipHint_AttunedMagicPower";

    /// <summary>
    /// Looks up the RectTransform on first access and caches it for later calls.
    /// </summary>
    public RectTransform rectTransform => _rectTransform ?? (_rectTransform = GetComponent<RectTransform>());
    RectTransform _rectTransform;

    /// <summary>
    /// Stored through SetWidth only; nothing in this class applies it to the layout.
    /// </summary>
    public float width { get; private set; }

    /// <summary>
    /// Size relative to the default body text size to render the tertiary section (i.e. trait or effect) of the tooltip.
    /// </summary>
    public uint additionalTextRelativeSize { get; private set; }

    public enum IconPosition
    {
        None,
        Title,
        Content
    }

    public enum TitleStyle
    {
        Normal,
        Inline
    }

    /// <summary>
    /// Set also uses contentIcon and SetDesignData uses contentLayout, so those two must be
    /// assigned as well even though they are not asserted here.
    /// </summary>
    void Start()
    {
        Log.Assert(titleIcon != null, LogGroups.UI, "Tooltip title icon object must be set.");
        Log.Assert(titleText != null, LogGroups.UI, "Tooltip title text object must be set.");
        Log.Assert(bodyText != null, LogGroups.UI, "Tooltip body text object must be set.");
        Log.Assert(tooltipBackground != null, LogGroups.UI, "Tooltip background object must be set.");
    }

    /// <summary>
    /// Both icons are hidden first so an icon from an earlier use does not linger; the icon
    /// overload switches one back on afterwards. A null or empty title still goes to the text
    /// component but hides the title object. An empty body leaves bodyText's old text in place and
    /// only hides it.
    /// </summary>
    public void Set(string title, string body)
    {
        titleIcon.gameObject.SetActive(false);
        contentIcon.gameObject.SetActive(false);

        TextMeshProHelper.SetTextSafe(titleText, title);
        titleText.gameObject.SetActive(!string.IsNullOrEmpty(title));

        if (!string.IsNullOrEmpty(body))
        {
            // For example, with additionalTextRelativeSize 80, "<size=ADDITIONAL_TEXT_SIZE%>"
            // becomes "<size=80%>".
            body = body.Replace(ADDITIONAL_TEXT_SIZE_MARKER, additionalTextRelativeSize.ToString());
            TextMeshProHelper.SetTextSafe(bodyText, body);
        }

        bodyText.gameObject.SetActive(!string.IsNullOrEmpty(body));
    }

    /// <summary>
    /// With a null icon this acts like the two-argument Set; IconPosition.None matches no case, so
    /// no icon is shown.
    /// </summary>
    public void Set(string title, string body, Sprite icon, IconPosition iconPosition = IconPosition.Content)
    {
        Set(title, body);

        if (icon != null)
        {
            switch (iconPosition)
            {
                case IconPosition.Title:
                    titleIcon.sprite = icon;
                    titleIcon.gameObject.SetActive(true);
                    break;

                case IconPosition.Content:
                    contentIcon.sprite = icon;
                    contentIcon.gameObject.SetActive(true);
                    break;
            }
        }
    }

    /// <summary>
    /// Text the state supplies is used first. Otherwise localization keys are derived from the
    /// runtime type name, so renaming a trait subclass changes which keys are looked up.
    /// </summary>
    public void InitCardTrait(CardTraitState cardTraitState)
    {
        string title = cardTraitState.GetCardTooltipTitle();
        if (string.IsNullOrEmpty(title))
        {
            title = CardTraitData.GetTraitCardTextLocalizationKey(cardTraitState.GetType().Name).Localize();
        }

        string body = cardTraitState.GetCardTooltipText();
        if (string.IsNullOrEmpty(body))
        {
            body = CardTraitData.GetTraitTooltipTextLocalizationKey(cardTraitState.GetType().Name).Localize();
        }

        Set(title, body);
    }

    public void InitCardTrigger(CardTriggerEffectState trigger, bool includeTriggerEffects)
    {
        TooltipContent tooltipContent = GetCardTriggerTooltipContent(trigger, includeTriggerEffects, stringBuilder);
        Set(tooltipContent.title, tooltipContent.body);
    }

    /// <summary>
    /// Static so content can be built without a TooltipUI; a null builder gets a fresh one. With
    /// includeTriggerEffects, the body is the trigger description in small italics, followed on a
    /// new line by the trigger's own description if that has a translation. Without it, the body is
    /// only the plain trigger description. The builder is cleared again on exit, so the caller's
    /// buffer is left empty.
    /// </summary>
    public static TooltipContent GetCardTriggerTooltipContent(CardTriggerEffectState trigger, bool includeTriggerEffects, StringBuilder stringBuilder)
    {
        stringBuilder = stringBuilder ?? new StringBuilder();
        stringBuilder.Clear();

        CardTriggerType cardTriggerType = trigger.GetTrigger();
        CardTriggerTypeMethods.GetLocalizedName(cardTriggerType, out string title);
        CardTriggerTypeMethods.GetLocalizedTooltipText(cardTriggerType, out string triggerDescription);

        if (CardTriggerTypeMethods.HasAssociatedCharacterTrigger(cardTriggerType))
        {
            // Only triggers with a matching character trigger get the status sprite in front of
            // the title.
            title = FormatTitleWithIcon(title, StatusEffectManager.Instance.GetTMPSpriteTag(cardTriggerType));
        }

        string body;
        if (includeTriggerEffects)
        {
            // The closing </size> returns to the normal size, so the description appended after it
            // renders at full body size.
            stringBuilder.AppendFormat("<size={0}%><i>{1}</i></size>", ADDITIONAL_TEXT_SIZE_MARKER, triggerDescription);
            string descriptionKey = trigger.GetDescriptionKey();
            if (descriptionKey.HasTranslation())
            {
                stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append(descriptionKey.Localize());
            }
        }
        else
        {
            stringBuilder.Append(triggerDescription);
        }

        body = stringBuilder.ToString();

        stringBuilder.Clear();

        return new TooltipContent(title, body, TooltipDesigner.TooltipDesignType.Trigger, trigger.GetTrigger().ToString());
    }

    /// <summary>
    /// A null upgrade leaves the tooltip unchanged. If the description key has no translation, the
    /// body is empty and only the title and icon show. The attuned hint is added only after a
    /// translated description, when the upgrade heals and the card has the stronger magic power
    /// trait. AppendLine ends each part with a newline.
    /// </summary>
    public void InitCardUpgrade(CardUpgradeState upgrade, CardState cardState, StatusEffectManager statusEffectManager)
    {
        if (upgrade != null)
        {
            stringBuilder.Clear();

            if (upgrade.GetUpgradeDescriptionKey().HasTranslation())
            {
                stringBuilder.AppendLine(upgrade.GetUpgradeDescriptionKey().Localize());

                if (upgrade.GetAdditionalHeal() > 0 && cardState.HasTrait(typeof(CardTraitStrongerMagicPower)) && ATTUNED_MAGIC_POWER_HINT_KEY.HasTranslation())
                {
                    stringBuilder.AppendLine(ATTUNED_MAGIC_POWER_HINT_KEY.Localize());
                }
            }

            Set(upgrade.GetUpgradeTitle(), stringBuilder.ToString(), upgrade.GetUpgradeIcon());
        }
    }

    /// <summary>
    /// Uses the localized text as a format string with value as argument {0}. It appends nothing
    /// and returns false when value is zero, the builder is null or the key has no translation.
    /// </summary>
    bool TryAddUpgradeText(StringBuilder builder, string textKey, int value)
    {
        if (value != 0 && builder != null && textKey.HasTranslation())
        {
            builder.AppendFormat(textKey.Localize(), value);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The magnitude is 1 without a manager. With a manager it is the data's param plus any relic
    /// bonus per stack for Team.Type.None, so a param of 2 with a +1 relic gives 3. Inline style
    /// folds a bold title and the description into the body and clears the title, so Set hides the
    /// title row. Normal style prefixes the status sprite when a manager exists, and otherwise only
    /// logs a warning.
    /// </summary>
    public void InitStatusEffect(string statusId, StatusEffectManager statusEffectManager, TitleStyle style = TitleStyle.Normal)
    {
        string title = StatusEffectManager.GetLocalizedName(statusId);
        string tooltip = StatusEffectManager.GetLocalizedCardTooltipTextKey(statusId);
        string body = "";

        int statusEffectParamInt = 1;

        if (statusEffectManager != null) // Status effect manager can be null in CharacterTriggersUI
        {
            statusEffectParamInt = statusEffectManager.GetStatusEffectDataById(statusId).GetParamInt();

            if (statusEffectManager.GetRelicManager() != null)
            {
                statusEffectParamInt += statusEffectManager.GetRelicManager()
                    .GetModifiedStatusMagnitudePerStack(statusId, Team.Type.None);
            }
        }

        if (style == TitleStyle.Inline)
        {   
            // If using the Inline title style, append the title and effect amount to the effect description instead.
            body = string.Format(
                "TextFormat_Colon_Highlighted".Localize(),
                new string[]
                {
                    "b",
                    title,
                    tooltip.Localize(new LocalizedInteger(statusEffectParamInt))
                }
            );

            title = null;
        }
        else if (statusEffectManager != null) // Status effect manager can be null in the debug menu
        {
            title = FormatTitleWithIcon(title, statusEffectManager.GetTMPSpriteTag(statusId));
        }
        else
        {
            Log.Warning(LogGroups.Gameplay, "Failed at status icon retreival, status effect manager required.");
        }

        // Only the Inline branch fills body beforehand, so this runs for every other style.
        if (body == "")
        {
            body = tooltip.Localize(new LocalizedInteger(statusEffectParamInt));
        }

        Set(title, body);
    }

    public void InitStatusEffectCharacter(StatusEffectState statusEffectState, int stacks, StatusEffectManager statusEffectManager, CharacterState characterState)
    {
        TooltipContent tooltipContent = GetStatusEffectCharacterContent(statusEffectState, stacks, statusEffectManager, characterState);
        Set(tooltipContent.title, tooltipContent.body);
    }

    /// <summary>
    /// The title is the icon and name, followed by the stack count when the state shows it. When a
    /// relic manager exists and the character has a spawn point, the room's modification is added
    /// once to the per-stack magnitude and once per stack to the total. If the per-stack value is
    /// 2, the total for 3 stacks is 6, and the room adds 1, the result is 3 and 9. The description
    /// receives {effectMagnitude, magnitudePerStack} in that order.
    /// </summary>
    public static TooltipContent GetStatusEffectCharacterContent(StatusEffectState statusEffectState, int stacks, StatusEffectManager statusEffectManager, CharacterState characterState)
    {
        TooltipDesigner.TooltipDesignType tooltipDesignType = TooltipDesigner.TooltipDesignType.Default;
        StatusEffectData data = statusEffectManager?.GetStatusEffectDataById(statusEffectState.GetStatusId());
        if (data != null)
        {
            tooltipDesignType = TooltipDesigner.GetTooltipDesignType(data.GetDisplayCategory());
        }
        var stringBuilder = new StringBuilder();

        if (statusEffectManager != null)
        {
            stringBuilder.Append(
                FormatTitleWithIcon(
                    StatusEffectManager.GetLocalizedName(statusEffectState.GetStatusId()),
                    statusEffectManager.GetTMPSpriteTag(statusEffectState.GetStatusId())
                )
            );
        }
        else
        {
            stringBuilder.Append(StatusEffectManager.GetLocalizedName(statusEffectState.GetStatusId()));
            Log.Warning(LogGroups.Gameplay, "Failed at status icon retreival, status effect manager required.");
        }

        if (statusEffectState.ShowStackCount())
        {
            // Appended after a space, giving for example "Name 3".
            stringBuilder.AppendFormat(" {0}", stacks);
        }

        int magnitudePerStack = statusEffectState.GetMagnitudePerStack();
        int effectMagnitude = statusEffectState.GetEffectMagnitude(stacks);

        if (statusEffectManager != null && statusEffectManager.GetRelicManager() != null)
        {
            if (characterState?.GetSpawnPoint() != null)
            {
                int roomStatusEffectModification = characterState.GetSpawnPoint().GetRoomOwner().GetRoomStateStatusEffectModification(statusEffectState.GetStatusId(), characterState, characterState.GetCombatManager()?.GetHeroManager(), characterState.GetCombatManager()?.GetMonsterManager(), null, statusEffectManager.GetRelicManager());
                magnitudePerStack += roomStatusEffectModification;
                effectMagnitude += roomStatusEffectModification * stacks; // roomStatusEffectModification is defined as additional effectMagnitude per stack
            }
        }


        string statusEffectDescription = StatusEffectManager.GetLocalizedCharacterTooltipTextKey(statusEffectState.GetStatusId());
        string body = statusEffectDescription.Localize(new LocalizedIntegers(new int[] { effectMagnitude, magnitudePerStack }));

        return new TooltipContent(stringBuilder.ToString(), body, tooltipDesignType, statusEffectState.GetStatusId());
    }

    /// <summary>
    /// statusEffectManager is used only when the trigger displays on characters, so null is
    /// tolerated for other triggers.
    /// </summary>
    public void InitCharacterTriggerOnCard(CharacterTriggerData characterTriggerData, StatusEffectManager statusEffectManager)
    {
        string title = characterTriggerData.GetKeywordText(false);
        if (CharacterTriggerData.ShouldDisplayOnCharacter(characterTriggerData.GetTrigger()))
        {
            title = FormatTitleWithIcon(characterTriggerData.GetKeywordText(false), statusEffectManager.GetTMPSpriteTag(characterTriggerData));
        }

        Set(title, characterTriggerData.GetTooltipText(false));
    }

	/// <summary>
	/// A null key passes null on to Set, which hides that part.
	/// </summary>
	public void InitCardExplicitTooltip(string titleKey, string descriptionKey)
	{
		Set(titleKey?.Localize(), descriptionKey?.Localize());
	}

    /// <summary>
    /// A null or None subtype leaves the tooltip unchanged; otherwise the tooltip shows a title
    /// only.
    /// </summary>
    public void InitSubtypeOnCard(SubtypeData subtype)
    {
        if (subtype != null && !subtype.IsNone)
        {
            Set(subtype.LocalizedName, null);
        }
    }

    public void InitCharacterTriggerOnCharacter(CharacterState characterState, CharacterTriggerState characterTriggerState, StatusEffectManager statusEffectManager, RelicManager relicManager, SaveManager saveManager)
    {
        TooltipContent tooltipContent = GetTriggerOnCharacterContent(characterState, characterTriggerState, statusEffectManager, relicManager, saveManager);

        Set(tooltipContent.title, tooltipContent.body);
    }

    /// <summary>
    /// statusEffectManager must not be null because the title always uses its sprite tag.
    /// Description text appears only when its key has a translation. The hint is appended after a
    /// space even when no description came before it.
    /// </summary>
    public static TooltipContent GetTriggerOnCharacterContent(CharacterState characterState, CharacterTriggerState characterTriggerState, StatusEffectManager statusEffectManager, RelicManager relicManager, SaveManager saveManager)
    {
        CharacterTriggerData data = characterTriggerState.GetTriggerData();
        TooltipDesigner.TooltipDesignType tooltipDesignType = TooltipDesigner.TooltipDesignType.Trigger;

        if (data.GetTrigger() == CharacterTriggerData.Trigger.AfterSpawnEnchant)
        {
            // Copy the design type from status effects for the enchant icon
            tooltipDesignType = TooltipDesigner.GetTooltipDesignType(statusEffectManager.GetDisplayCategory(data));
        }

        string title = FormatTitleWithIcon(characterTriggerState.GetKeywordText(), statusEffectManager.GetTMPSpriteTag(characterTriggerState));
        var body = new StringBuilder();

        if (characterTriggerState.GetDescriptionKey().HasTranslation())
        {
            // <size=100%> restores the normal size, so the localized description after the newline
            // renders at full body size.
            body.AppendFormat("<size={0}%><i>{1}</i>{2}<size=100%>", ADDITIONAL_TEXT_SIZE_MARKER,
                characterTriggerState.GetTriggerData().GetTooltipText(), Environment.NewLine);
            body.Append(characterTriggerState.GetDescriptionKey().Localize(new CardEffectLocalizationContext(characterTriggerState, relicManager, saveManager, characterState)));
        }

        if (characterTriggerState.GetDisplayEffectHintText())
        {
            string hintText = characterTriggerState.GetEffectHintText(characterState);
            if (hintText.Length > 0)
            {
                body.AppendFormat(" {0}", hintText);
            }
        }

        return new TooltipContent(title, body.ToString(), tooltipDesignType, characterTriggerState.GetTrigger().ToString());
    }

    public void InitRoomModifierOnCharacter(IRoomStateModifier roomStateModifier, CharacterState characterState, StatusEffectManager statusEffectManager)
    {
        TooltipContent tooltipContent = GetRoomModifierOnCharacterContent(roomStateModifier, characterState, statusEffectManager);

        Set(tooltipContent.title, tooltipContent.body);
    }

    /// <summary>
    /// The in-play description key is preferred only when a character is given and that key has a
    /// translation. Otherwise the general key is used, and the body stays empty if that key has no
    /// translation either.
    /// </summary>
    public static TooltipContent GetRoomModifierOnCharacterContent(IRoomStateModifier roomStateModifier, CharacterState characterState, StatusEffectManager statusEffectManager)
    {

        string title = FormatTitleWithIcon(roomStateModifier.GetType().Name.Localize(), statusEffectManager.GetTMPSpriteTag(roomStateModifier));

        string descriptionKey = String.Empty;
        if (characterState != null)
        {
            string descriptionKeyInPlay = roomStateModifier.GetDescriptionKeyInPlay();
            if (descriptionKeyInPlay.HasTranslation())
            {
                descriptionKey = descriptionKeyInPlay;
            }
        }

        if (descriptionKey == String.Empty)
        {
            descriptionKey = roomStateModifier.GetDescriptionKey();
        }

        string body = String.Empty;
        if (descriptionKey.HasTranslation())
        {
            body = descriptionKey.Localize(new LocalizedRoomStateModifier(roomStateModifier, characterState));
        }

        return new TooltipContent(title, body, TooltipDesigner.TooltipDesignType.Persistent, roomStateModifier.GetType().Name);
    }

    /// <summary>
    /// Only heal effects produce a tooltip; any other effect leaves the panel unchanged.
    /// </summary>
    public void InitCharacterAbility(CardEffectState cardEffectState, StatusEffectManager statusEffectManager)
    {
        ICardEffect cardEffect = cardEffectState.GetCardEffect();
        if (cardEffect is CardEffectHeal)
        {
            string title = FormatTitleWithIcon("CharacterAbility_CardEffectHeal_CardText".Localize(), statusEffectManager.GetTMPSpriteTag(cardEffectState.GetSourceCardEffectData()));
            string body = "CharacterAbility_CardEffectHeal_TooltipText".Localize(new LocalizedIntegers(new int[] { cardEffectState.GetParamInt() }));

            Set(title, body);
        }
    }

    /// <summary>
    /// Matches on the effect state's type name, so a heal can be described from its data before any
    /// effect state exists.
    /// </summary>
    public void InitCharacterAbility(CardEffectData cardEffectData, StatusEffectManager statusEffectManager)
    {
        if (cardEffectData.GetEffectStateName() == nameof(CardEffectHeal))
        {
            string title = FormatTitleWithIcon("CharacterAbility_CardEffectHeal_CardText".Localize(), statusEffectManager.GetTMPSpriteTag(cardEffectData));
            string body = "CharacterAbility_CardEffectHeal_TooltipText".Localize(new LocalizedIntegers(new int[] { cardEffectData.GetParamInt() }));
            
            Set(title, body);
        }
    }

    /// <summary>
    /// A null design returns with nothing changed. The background defaults to the design sprite
    /// with a white tint. If the user's colour override for the mapped colour type differs from the
    /// default, the recolorable sprite is used and tinted with the override instead. Font style
    /// applies to the body only, while font colour applies to both texts.
    /// </summary>
    public void SetDesignData(TooltipDesigner.TooltipDesignData designData, PreferencesManager.AccessibilityColors accessibilityColors)
    {
        if (designData == null)
        {
            return;
        }

        Sprite backgroundSprite = designData.backgroundSprite;
        Color backgroundColor = Color.white;
        if (accessibilityColors != null && TooltipDesigner.DesignTypeToColorType.TryGetValue(designData.tooltipDesignType, out ColorDisplayData.ColorType colorType))
        {
            Color overrideColor = accessibilityColors.GetColor(colorType);
            Color defaultColor = accessibilityColors.GetDefaultColor(colorType);
            if (overrideColor != defaultColor)
            {
                backgroundSprite = recolorableBackgroundSprite;
                backgroundColor = overrideColor;
            }
        }
        tooltipBackground.sprite = backgroundSprite;
        tooltipBackground.color = backgroundColor;
        bodyText.fontStyle = designData.fontStyle;
        titleText.color = designData.fontColor;
        bodyText.color = designData.fontColor;

        additionalTextRelativeSize = designData.additionalTextRelativeSize;

        // x pads left and right and y pads top and bottom, so (12, 8) becomes RectOffset(12, 12,
        // 8, 8).
        Vector2Int padding = designData.contentPadding;
        contentLayout.padding = new RectOffset(padding.x, padding.x, padding.y, padding.y);
    }

    public void SetWidth(int width)
    {
        this.width = width;
    }

    /// <summary>
    /// Only the body text's localize component is reset; the title keeps its font.
    /// </summary>
    public void ResetFont()
    {
        TextMeshProHelper.GetLocalizeComponent(bodyText).ResetFont();
    }

    /// <summary>
    /// The true argument also reaches swappers on inactive children, so hidden parts are scaled
    /// before they appear.
    /// </summary>
    public void SetUIScale(PreferencesManager.UIScaleMode uiScaleMode)
    {
        foreach (UIScaleSwapper uiScaleSwapper in GetComponentsInChildren<UIScaleSwapper>(true))
        {
            uiScaleSwapper.SetUIScaleMode(uiScaleMode);
        }
    }

    /// <summary>
    /// A null or empty icon returns the title unchanged. Otherwise the localized spaced-items
    /// format receives the icon as {0} and the title as {1}.
    /// </summary>
    public static string FormatTitleWithIcon(string title, string icon)
    {
        return string.IsNullOrEmpty(icon) ? 
            title : 
            string.Format("TextFormat_SpacedItems".Localize(), icon, title);
    }
}
