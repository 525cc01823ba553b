/*
 * Builds ordered lists of TooltipContent for relics and for character previews. It walks their
 * data and adds one entry per status effect, trigger, keyword, generated card, relic or character,
 * and lore line. The relic path starts at GetRelicTooltips, which clears the caller's list and
 * then runs each Add helper in a fixed order, so list order is display order. Every helper
 * re-reads the relic's effects and picks out the effect interfaces it handles. The character path
 * builds a fresh list from character data and shares the status and trigger helpers with the relic
 * path. Nothing here removes duplicates, so two sources naming the same status add two entries.
 */
using LansaLix;
using LansaLix.Logging;
using System.Collections.Generic;
using UnityEngine;

public static class TooltipGenerator
{
    /// <summary>
    /// Bit flags combined with | and tested with HasFlag. For example, MainItem | ShowIcon (value
    /// 9) adds the relic's own titled tooltip with its icon. The default Lore alone (value 2) adds
    /// only the effect tooltips, plus lore when the lore preference is on.
    /// </summary>
    public enum OptionalFlags : byte
    {
        None = 0,
        MainItem = 1,
        Lore = 2,
        /// <summary>
        /// Adds lore regardless of the player's lore preference.
        /// </summary>
        ForceLore = 4,
        /// <summary>
        /// Only has an effect together with MainItem; on its own it changes nothing.
        /// </summary>
        ShowIcon = 8
    }

    /// <summary>
    /// Fills the given list in place, so callers can reuse one list between calls. saveManager may
    /// be null and is only read by the generated card and generated character tooltip builders.
    /// </summary>
    public static void GetRelicTooltips(List<TooltipContent> tooltips, RelicState relicState, StatusEffectManager statusEffectManager, RelicManager relicManager, OptionalFlags flags = OptionalFlags.Lore, SaveManager saveManager = null)
    {
        // Clearing comes before the null check, so a missing relic or manager leaves the caller
        // with an empty list rather than stale entries.
        tooltips.Clear();

        if (relicState == null || statusEffectManager == null)
        {
            return;
        }

        // The relic's own name and description go first, ahead of every effect tooltip.
        if (flags.HasFlag(OptionalFlags.MainItem))
        {
            TooltipContent relicTooltip = new TooltipContent(relicState.GetName(), relicState.GetDescription(), TooltipDesigner.TooltipDesignType.Default);
            if (flags.HasFlag(OptionalFlags.ShowIcon))
            {
                relicTooltip.icon = relicState.GetIcon();
                relicTooltip.iconPosition = TooltipUI.IconPosition.Content;
            }
            tooltips.Add(relicTooltip);
        }

        // The order of these calls is the order the tooltips appear in. Each helper scans all
        // relic effects again, so one effect implementing several interfaces can contribute to
        // several groups.
        AddStatusEffectTooltips(tooltips, relicState, statusEffectManager, relicManager);
        AddTriggerTooltips(tooltips, relicState, statusEffectManager);
        AddModifyExhaustTooltips(tooltips, relicState, statusEffectManager);
        AddUpgradeTooltips(tooltips, relicState, statusEffectManager, relicManager);
        AddCardModifierTooltips(tooltips, relicState);
        AddGeneratedRelicTooltips(tooltips, relicState, saveManager);
        AddGeneratedCardTooltips(tooltips, relicState, saveManager);
        // The relic's FromSin value is passed as the isEnemy argument for the spawned character
        // summary.
        AddGeneratedCharacterTooltips(tooltips, relicState, saveManager, relicState.FromSin);
        AddAdditionalTooltips(tooltips, relicState, statusEffectManager, relicManager);

        // ForceLore wins over the preference, while Lore alone needs the player's lore tooltip
        // setting on. With flags None (0), no lore is added.
        if (flags.HasFlag(OptionalFlags.ForceLore) || (flags.HasFlag(OptionalFlags.Lore) && PreferencesManager.Instance.LoreTooltipsEnabled))
        {
            AddRelicLoreTooltips(tooltips, relicState, statusEffectManager);
        }
    }

    /// <summary>
    /// Returns a new list each call, ordered as: character summary, healer ability, starting
    /// statuses, then trigger definitions with the statuses and generated cards their effects
    /// mention. Room modifier tooltips and lore come last.
    /// </summary>
    public static List<TooltipContent> GetCharacterPreviewTooltips(CharacterData characterData, StatusEffectManager statusEffectManager, CharacterStatAdjustment statAdjustment)
    {
        List<TooltipContent> tooltips = new List<TooltipContent>();

        string characterContent = CardTooltipContainer.GetTooltipContentForGeneratedCharacter(characterData, null, -1, false, true, statAdjustment);
        tooltips.Add(new TooltipContent(characterData.GetName(), characterContent, TooltipDesigner.TooltipDesignType.Default));

        AddSpecialAbilityTooltips(tooltips, characterData, statusEffectManager);

        foreach (StatusEffectStackData statusEffectData in characterData.GetStartingStatusEffects())
        {
            // Status lookups use the relic manager reached through the status effect manager, so
            // relic modifiers to status magnitude show in the preview too.
            AddStatusEffectTooltip(tooltips, statusEffectData.statusId, statusEffectManager, statusEffectManager.GetRelicManager());
        }

        IList<CharacterTriggerData> characterTriggerDatas = characterData.GetTriggers();
        foreach (CharacterTriggerData characterTriggerData in characterTriggerDatas)
        {
            // Special ability triggers are skipped entirely, so neither their definition nor their
            // effects' statuses or generated cards appear.
            if (CharacterTriggerData.IsSpecialAbilityTrigger(characterTriggerData.GetTrigger()))
            {
                continue;
            }
            // A hidden trigger tooltip still lets its effects add status and generated card
            // tooltips below.
            if (!characterTriggerData.GetHideTriggerTooltip())
            {
                AddTriggerDefinitionTooltip(tooltips, characterTriggerData, statusEffectManager);
            }

            IList<CardEffectData> cardEffectDatas = characterTriggerData.GetEffects();
            foreach (CardEffectData cardEffectData in cardEffectDatas)
            {
                // A fresh list per effect, so status IDs gathered for one effect are not repeated
                // for the next.
                List<string> supportedStatusIDs = new List<string>();
                // Effects are matched by resolving their state class name to a Type and looking it
                // up in the table of effects that report which statuses they mention. An effect
                // type absent from the table leaves getter null and adds no status tooltips.
                System.Type cardEffectStateType = System.Type.GetType(cardEffectData.GetEffectStateName());
                CardTooltipContainer.EffectsSupportedInTooltips.TryGetValue(cardEffectStateType, out TooltipsGetter getter);
                getter?.Invoke(cardEffectData, ref supportedStatusIDs);
                foreach (string statusEffectID in supportedStatusIDs)
                {
                    AddStatusEffectTooltip(tooltips, statusEffectID, statusEffectManager, statusEffectManager.GetRelicManager());
                }
                // Hiding the effect's tooltip suppresses only the generated card entry, not the
                // status tooltips added just above.
                if (!cardEffectData.GetHideTooltip())
                {
                    CardData generatedCardData = cardEffectData.GetGeneratedCardDataForTooltip();
                    if (generatedCardData != null)
                    {
                        string generatedCardTooltipContent = CardTooltipContainer.GetTooltipContentForGeneratedCard(generatedCardData);
                        // The generated card's ID is passed as the tooltip identifier.
                        tooltips.Add(new TooltipContent("CardEffectAddBattleCard_TooltipTitle".Localize(), generatedCardTooltipContent, TooltipDesigner.TooltipDesignType.Default, generatedCardData.GetID()));
                    }
                }
            }
        }


        foreach (RoomModifierData roomModifierData in characterData.GetRoomModifiersData())
        {
            // Statuses passed as parameters to the room modifier are listed first.
            foreach (StatusEffectStackData paramStatusEffectData in roomModifierData.GetParamStatusEffects())
            {
                AddStatusEffectTooltip(tooltips, paramStatusEffectData.statusId, statusEffectManager, statusEffectManager.GetRelicManager());
            }
            string roomModifierTooltipTitleKey = roomModifierData.GetExtraTooltipTitleKey();
            // Only modifiers with an extra title key add a keyword tooltip. That key is localized
            // as the title and also used as the identifier.
            if (roomModifierTooltipTitleKey != string.Empty)
            {
                tooltips.Add(new TooltipContent(roomModifierTooltipTitleKey.Localize(), roomModifierData.GetExtraTooltipBodyKey().Localize(), TooltipDesigner.TooltipDesignType.Keyword, roomModifierTooltipTitleKey));
            }
            // Some room modifier classes map to a fixed status ID, which then gets its own status
            // tooltip.
            if (CardTooltipContainer.RoomModsWithStatusEffectTooltip.ContainsKey(roomModifierData.GetRoomStateModifierClassName()))
            {
                string stockStatusEffectID = CardTooltipContainer.RoomModsWithStatusEffectTooltip[roomModifierData.GetRoomStateModifierClassName()];
                AddStatusEffectTooltip(tooltips, stockStatusEffectID, statusEffectManager, statusEffectManager.GetRelicManager());
            }
        }

        // Character lore depends only on the preference, uses the LoreHerzal design for every
        // line, and adds every key without checking for a translation, unlike relic lore.
        if (PreferencesManager.Instance.LoreTooltipsEnabled)
        {
            IReadOnlyList<string> loreTooltipKeys = characterData.GetCharacterLoreTooltipKeys();
            foreach (string loreTooltipKey in loreTooltipKeys)
            {
                tooltips.Add(new TooltipContent(null, loreTooltipKey.Localize(), TooltipDesigner.TooltipDesignType.LoreHerzal));
            }
        }
        return tooltips;
    }

    /// <summary>
    /// Adds one trigger definition per trigger-based effect. Effects that suppress trigger
    /// tooltips, and triggers marked hidden, add nothing; non-trigger effects are ignored.
    /// </summary>
    private static void AddTriggerTooltips(List<TooltipContent> tooltips, RelicState relicState, StatusEffectManager statusEffectManager)
    {
        IReadOnlyList<IRelicEffect> relicEffects = relicState.GetEffects();
        foreach (IRelicEffect relicEffect in relicEffects)
        {
            if (relicEffect.GetTriggerTooltipsSuppressed())
            {
                continue;
            }
            if (relicEffect is ITriggerRelicEffect triggerRelicEffect)
            {
                CharacterTriggerData.Trigger trigger = triggerRelicEffect.GetTrigger();
                if (!triggerRelicEffect.HideTriggerTooltip())
                {
                    tooltips.Add(GetTriggerDefinitionTooltip(trigger, statusEffectManager));
                }
            }
        }
    }

    /// <summary>
    /// Lists every status an effect applies, and a null status array is skipped. The same status
    /// appearing in two effects yields two tooltips.
    /// </summary>
    private static void AddStatusEffectTooltips(List<TooltipContent> tooltips, RelicState relicState, StatusEffectManager statusEffectManager, RelicManager relicManager)
    {
        IReadOnlyList<IRelicEffect> relicEffects = relicState.GetEffects();
        foreach (IRelicEffect relicEffect in relicEffects)
        {
            if (relicEffect is IStatusEffectRelicEffect statusEffectRelic)
            {
                StatusEffectStackData[] statusEffects = statusEffectRelic.GetStatusEffects();
                if (statusEffects != null)
                {
                    foreach (StatusEffectStackData stackData in statusEffects)
                    {
                        AddStatusEffectTooltip(tooltips, stackData.statusId, statusEffectManager, relicManager);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each exhaust effect adds its own copy of the exhaust keyword tooltip, so two such effects
    /// give two identical entries.
    /// </summary>
    private static void AddModifyExhaustTooltips(List<TooltipContent> tooltips, RelicState relicState, StatusEffectManager statusEffectManager)
    {
        IReadOnlyList<IRelicEffect> relicEffects = relicState.GetEffects();
        foreach (IRelicEffect relicEffect in relicEffects)
        {
            if (relicEffect is IExhaustRelicEffect)
            {
                string exhaustKeyword = "CardTraitExhaustState_CardText".Localize();
                string exhaustTooltipText = "CardTraitExhaustState_TooltipText".Localize();

                tooltips.Add(new TooltipContent(exhaustKeyword, exhaustTooltipText, TooltipDesigner.TooltipDesignType.Keyword));
            }
        }
    }

    /// <summary>
    /// Only card upgrade and card duplicator effects carry upgrade data here. For those, the
    /// upgrade's added statuses, traits and triggers each get a tooltip, in that order.
    /// </summary>
    private static void AddUpgradeTooltips(List<TooltipContent> tooltips, RelicState relicState, StatusEffectManager statusEffectManager, RelicManager relicManager)
    {
        IReadOnlyList<IRelicEffect> relicEffects = relicState.GetEffects();
        foreach (IRelicEffect relicEffect in relicEffects)
        {
            CardUpgradeData sourceUpgradeData = null;
            if (relicEffect is RelicEffectCardUpgrade cardUpgradeRelicEffect)
            {
                sourceUpgradeData = cardUpgradeRelicEffect.SourceRelicEffectData.GetParamCardUpgradeData();
            }
            else if (relicEffect is RelicEffectCardDuplicator cardDuplicatorRelicEffect)
            {
                sourceUpgradeData = cardDuplicatorRelicEffect.SourceRelicEffectData.GetParamCardUpgradeData();
            }
            if (sourceUpgradeData != null)
            {
                foreach (StatusEffectStackData statusEffectData in sourceUpgradeData.GetStatusEffectUpgrades())
                {
                    // Negative counts are skipped, so an upgrade listing a status at -1 adds no
                    // tooltip for it, while 0 and above do.
                    if (statusEffectData.count >= 0)
                    {
                        AddStatusEffectTooltip(tooltips, statusEffectData.statusId, statusEffectManager, relicManager);
                    }
                }

                foreach (CardTraitData cardTraitData in sourceUpgradeData.GetTraitDataUpgrades())
                {
                    string traitStateName = cardTraitData.GetTraitStateName();
                    // Traits are only shown when the tooltip container lists their state class.
                    if (TooltipContainer.TraitSupportedInTooltips(traitStateName))
                    {
                        // The trait state is built by reflection from its class name and set up
                        // from the upgrade's trait data, so it can produce its own text.
                        CardTraitState traitState = (CardTraitState)System.Activator.CreateInstance(System.Type.GetType(traitStateName));
                        traitState.Setup(cardTraitData, null, false);  // Not using persistent data, at least now we're not
                        string tooltipText = traitState.GetCardTooltipText();
                        // When the state yields no tooltip text, the text falls back to the
                        // localization key derived from the state's class name.
                        if (string.IsNullOrEmpty(tooltipText))
                        {
                            tooltipText = CardTraitData.GetTraitTooltipTextLocalizationKey(traitState.GetType().Name).Localize();
                        }
                        tooltips.Add(new TooltipContent(traitState.GetCardText(), tooltipText, TooltipDesigner.TooltipDesignType.Keyword));
                    }
                }

                foreach (CharacterTriggerData triggerData in sourceUpgradeData.GetTriggerUpgrades())
                {
                    CharacterTriggerData.Trigger trigger = triggerData.GetTrigger();
                    // Upgrade triggers get a plain Default-style entry with no icon, unlike
                    // trigger definitions built by the helpers at the end of the class.
                    string triggerLocalizedName = CharacterTriggerData.GetKeywordText(trigger, false);
                    string triggerTooltipText = CharacterTriggerData.GetTooltipText(trigger, false);
                    tooltips.Add(new TooltipContent(triggerLocalizedName, triggerTooltipText, TooltipDesigner.TooltipDesignType.Default));
                }
            }
        }
    }

    /// <summary>
    /// Only effects whose GetTooltip returns true add a keyword tooltip, using the keyword and body
    /// it outputs.
    /// </summary>
    private static void AddCardModifierTooltips(List<TooltipContent> tooltips, RelicState relicState)
    {
        IReadOnlyList<IRelicEffect> relicEffects = relicState.GetEffects();
        foreach (IRelicEffect relicEffect in relicEffects)
        {
            if (relicEffect is ICardModifierRelicEffect cardModRelic && cardModRelic.GetTooltip(out string tooltipKeyword, out string tooltipBody))
            {
                tooltips.Add(new TooltipContent(tooltipKeyword, tooltipBody, TooltipDesigner.TooltipDesignType.Keyword));
            }
        }
    }

    /// <summary>
    /// For each card-generating effect, adds one tooltip per generated card. The title is the
    /// shared add-card title only when the effect asks for it, and empty otherwise.
    /// </summary>
    private static void AddGeneratedCardTooltips(List<TooltipContent> tooltips, RelicState relicState, SaveManager saveManager)
    {
        IReadOnlyList<IRelicEffect> relicEffects = relicState.GetEffects();
        foreach (IRelicEffect relicEffect in relicEffects)
        {
            if (relicEffect is ICardGeneratingRelicEffect cardGenerationRelicEffect)
            {
                List<CardData> generatedCardDatas = cardGenerationRelicEffect.GetGeneratedCardDataForTooltip();
                List<CardState> generatedCardStates = cardGenerationRelicEffect.GetGeneratedCardStateForTooltip(out bool showTitle);
                // Card data and card state lists are read by the same index i, so entry i of each
                // must describe the same card. The assert logs when their counts differ.
                Log.Assert(generatedCardDatas.Count == generatedCardStates.Count, LogGroups.UI, $"Card data and card state lengths do not match for tooltips: {generatedCardDatas.Count} vs {generatedCardStates.Count}");
                for (int i = 0; i < generatedCardDatas.Count; i++)
                {
                    string tooltipTitle = showTitle ? "CardEffectAddBattleCard_TooltipTitle".Localize() : string.Empty;
                    string generatedCardTooltipContent = CardTooltipContainer.GetTooltipContentForGeneratedCard(generatedCardDatas[i], generatedCardStates[i], saveManager);
                    // The generated card's ID is the tooltip identifier.
                    tooltips.Add(new TooltipContent(tooltipTitle, generatedCardTooltipContent, TooltipDesigner.TooltipDesignType.Default, generatedCardDatas[i].GetID()));
                }
            }
        }
    }

    /// <summary>
    /// Each relic-generating effect that returns a generated relic adds one untitled entry. Its
    /// body is the bold name, a line break and the localized description.
    /// </summary>
    private static void AddGeneratedRelicTooltips(List<TooltipContent> tooltips, RelicState relicState, SaveManager saveManager)
    {
        IReadOnlyList<IRelicEffect> relicEffects = relicState.GetEffects();
        foreach (IRelicEffect relicEffect in relicEffects)
        {
            if (relicEffect is IRelicGeneratingRelicEffect relicGenerationRelicEffect)
            {
                RelicData generatedRelicData = relicGenerationRelicEffect.GetGeneratedRelicDataForTooltip();
                if (generatedRelicData != null)
                {
                    string tooltipTitle = null;
                    // The generated relic data is given as the localization context, so the
                    // description text is resolved against that relic.
                    string generatedRelicTooltipContent = $"<b>{generatedRelicData.GetName()}</b><br>{generatedRelicData.GetDescriptionKey().Localize(new CardEffectLocalizationContext(cardEffectContext: generatedRelicData))}";
                    tooltips.Add(new TooltipContent(tooltipTitle, generatedRelicTooltipContent, TooltipDesigner.TooltipDesignType.Default));
                }
            }
        }
    }

    /// <summary>
    /// Adds one spawn-titled tooltip per character-generating effect that returns a character,
    /// identified by that character's ID.
    /// </summary>
    private static void AddGeneratedCharacterTooltips(List<TooltipContent> tooltips, RelicState relicState, SaveManager saveManager, bool isEnemy)
    {
        foreach (IRelicEffect relicEffect in relicState.GetEffects())
        {
            if (relicEffect is ICharacterGeneratingRelicEffect characterGenerationRelicEffect)
            {
                CharacterData generatedCharacterData = characterGenerationRelicEffect.GetGeneratedCharacterDataForTooltip();
                if (generatedCharacterData != null)
                {
                    string tooltipTitle = "CardEffectSpawnMonster_TooltipTitle".Localize();
                    string generatedCharacterTooltipContent = CardTooltipContainer.GetTooltipContentForGeneratedCharacter(generatedCharacterData, saveManager, -1, true, isEnemy);
                    tooltips.Add(new TooltipContent(tooltipTitle, generatedCharacterTooltipContent, TooltipDesigner.TooltipDesignType.Default, generatedCharacterData.GetID()));
                }
            }
        }
    }

    /// <summary>
    /// Walks each effect's extra tooltip entries. Tip entries are dropped when tip tooltips are
    /// turned off, and every other entry is shown.
    /// </summary>
    private static void AddAdditionalTooltips(List<TooltipContent> tooltips, RelicState relicState, StatusEffectManager statusEffectManager, RelicManager relicManager)
    {
        IReadOnlyList<IRelicEffect> relicEffects = relicState.GetEffects();
        foreach (IRelicEffect relicEffect in relicEffects)
        {
            IReadOnlyList<AdditionalTooltipData> effectAdditionalTooltips = relicEffect.GetAdditionalTooltips();
            foreach (AdditionalTooltipData tooltipData in effectAdditionalTooltips)
            {
                if (PreferencesManager.Instance.TipTooltipsEnabled || !tooltipData.isTipTooltip)
                {
                    // A status entry needs a non-empty status ID. With such an ID but no status
                    // effect manager, it is skipped rather than shown as plain text. An entry
                    // flagged as status with an empty ID falls through to the trigger or plain
                    // branch.
                    if (tooltipData.isStatusTooltip && !string.IsNullOrEmpty(tooltipData.statusId))
                    {
                        if (statusEffectManager != null)
                        {
                            AddStatusEffectTooltip(tooltips, tooltipData.statusId, statusEffectManager, relicManager);
                        }
                    }
                    else if (tooltipData.isTriggerTooltip)
                    {
                        // The trigger path accepts a null status effect manager and only loses the
                        // icon.
                        tooltips.Add(GetTriggerDefinitionTooltip(tooltipData.trigger, statusEffectManager));
                    }
                    else
                    {
                        // Plain entries localize their title and description keys and keep the
                        // style the entry specifies.
                        tooltips.Add(new TooltipContent(
                            tooltipData.titleKey.Localize(),
                            tooltipData.descriptionKey.Localize(),
                            tooltipData.style));
                    }
                }
            }
        }
    }

    /// <summary>
    /// One style applies to all of a relic's lore keys, and a null key list adds nothing. Keys
    /// without a translation are skipped, and each added key doubles as the tooltip identifier.
    /// </summary>
    private static void AddRelicLoreTooltips(List<TooltipContent> tooltips, RelicState relicState, StatusEffectManager statusEffectManager)
    {
        List<string> loreTooltipKeys = relicState.GetRelicLoreTooltipKeys(out RelicData.RelicLoreTooltipStyle tooltipStyle);
        if (loreTooltipKeys != null)
        {
            foreach (string loreTooltipKey in loreTooltipKeys)
            {
                if (LocalizationExtensions.HasTranslation(loreTooltipKey))
                {
                    TooltipDesigner.TooltipDesignType tooltipDesignType = GetTooltipDesignType(tooltipStyle);
                    tooltips.Add(new TooltipContent(null, loreTooltipKey.Localize(), tooltipDesignType, loreTooltipKey));
                }
            }
        }
    }

    /// <summary>
    /// Maps a relic lore style to its design type. Herzal and any style not listed fall back to
    /// LoreHerzal.
    /// </summary>
    private static TooltipDesigner.TooltipDesignType GetTooltipDesignType(RelicData.RelicLoreTooltipStyle tooltipStyle)
    {
        switch (tooltipStyle)
        {
            case RelicData.RelicLoreTooltipStyle.Heph:
                return TooltipDesigner.TooltipDesignType.LoreHeph;
            case RelicData.RelicLoreTooltipStyle.Malicka:
                return TooltipDesigner.TooltipDesignType.LoreMalicka;
            case RelicData.RelicLoreTooltipStyle.Herzal:
            default:
                return TooltipDesigner.TooltipDesignType.LoreHerzal;
        }
    }

    /// <summary>
    /// Builds one status tooltip whose body is localized with the status magnitude. For example, a
    /// status whose data has param 2 and a relic manager modifier of 1 per stack is described with
    /// 3. Without a status effect manager, the title has no icon, the design falls back to Default,
    /// the base magnitude is 0 and two warnings are logged.
    /// </summary>
    private static void AddStatusEffectTooltip(List<TooltipContent> tooltips, string statusId, StatusEffectManager statusEffectManager, RelicManager relicManager)
    {
        string statusTitle;
        if (statusEffectManager != null)
        {
            statusTitle = TooltipUI.FormatTitleWithIcon(StatusEffectManager.GetLocalizedName(statusId), statusEffectManager.GetTMPSpriteTag(statusId));
        }
        else
        {
            statusTitle = StatusEffectManager.GetLocalizedName(statusId);
            Log.Warning(LogGroups.Gameplay, "RelicIconUI: Failed at status icon retreival, status effect manager required.");
        }
        TooltipDesigner.TooltipDesignType statusTooltipDesignType = TooltipDesigner.TooltipDesignType.Default;
        StatusEffectData statusEffectData = statusEffectManager != null ? statusEffectManager.GetStatusEffectDataById(statusId) : null;
        if (statusEffectData == null)
        {
            Log.Warning(LogGroups.Gameplay, $"Failed to find data for status with ID '{statusId}', using default tooltip design type");
        }
        else
        {
            // The status's display category decides the tooltip's design.
            statusTooltipDesignType = TooltipDesigner.GetTooltipDesignType(statusEffectData.GetDisplayCategory());
        }
        int statusMagnitude = statusEffectData != null ? statusEffectData.GetParamInt() : 0;
        if (relicManager != null)
        {
            // Relic modifiers are read for Team.Type.None.
            statusMagnitude += relicManager.GetModifiedStatusMagnitudePerStack(statusId, Team.Type.None);
        }
        // The card text key is preferred, and the character text key is used only when the card
        // key has no translation.
        var statusTooltipLocKey = StatusEffectManager.GetLocalizedCardTooltipTextKey(statusId);
        if (!LocalizationExtensions.HasTranslation(statusTooltipLocKey))  // Supports status effect used by both telefrag (if attacked) and heaven's bend (if thorns count reached)
        {
            statusTooltipLocKey = StatusEffectManager.GetLocalizedCharacterTooltipTextKey(statusId);
        }
        string statusTitleText = statusTooltipLocKey.Localize(new LocalizedInteger(statusMagnitude));
        tooltips.Add(new TooltipContent(statusTitle, statusTitleText, statusTooltipDesignType));
    }

    /// <summary>
    /// Only the healer effect is covered, so a character without one adds nothing here.
    /// </summary>
    private static void AddSpecialAbilityTooltips(List<TooltipContent> tooltips, CharacterData characterData, StatusEffectManager statusEffectManager)
    {
        CardEffectData healerEffect = characterData.GetHealerEffect();
        if (healerEffect != null)
        {
            tooltips.Add(GetHealerEffectTooltipContent(healerEffect, statusEffectManager));
        }
    }

    /// <summary>
    /// The title carries the heal keyword and the effect's icon, and the body carries the effect's
    /// integer parameter. The effect state class name serves as the identifier.
    /// </summary>
    private static TooltipContent GetHealerEffectTooltipContent(CardEffectData healerEffect, StatusEffectManager statusEffectManager)
    {
        string healerEffectTitle = TooltipUI.FormatTitleWithIcon("CharacterAbility_CardEffectHeal_CardText".Localize(), statusEffectManager.GetTMPSpriteTag(healerEffect));
        string healerEffectText = "CharacterAbility_CardEffectHeal_TooltipText".Localize(new LocalizedIntegers(healerEffect.GetParamInt()));
        return new TooltipContent(healerEffectTitle, healerEffectText, TooltipDesigner.TooltipDesignType.Default, healerEffect.GetEffectStateName());
    }

    /// <summary>
    /// Wraps GetTriggerDefinitionTooltipContent for callers that build into a list.
    /// </summary>
    public static void AddTriggerDefinitionTooltip(List<TooltipContent> tooltips, CharacterTriggerData characterTriggerData, StatusEffectManager statusEffectManager)
    {
        tooltips.Add(GetTriggerDefinitionTooltipContent(characterTriggerData, statusEffectManager));
    }

    /// <summary>
    /// Builds a trigger tooltip from full trigger data. Unlike the enum-only
    /// GetTriggerDefinitionTooltip, it can change the design for AfterSpawnEnchant, taking it from
    /// the display category the status effect manager reports for that trigger.
    /// </summary>
    public static TooltipContent GetTriggerDefinitionTooltipContent(CharacterTriggerData characterTriggerData, StatusEffectManager statusEffectManager)
    {
        TooltipDesigner.TooltipDesignType triggerTooltipDesignType = TooltipDesigner.TooltipDesignType.Trigger;
        CharacterTriggerData.Trigger trigger = characterTriggerData.GetTrigger();
        if (trigger == CharacterTriggerData.Trigger.AfterSpawnEnchant)
        {
            triggerTooltipDesignType = TooltipDesigner.GetTooltipDesignType(statusEffectManager.GetDisplayCategory(characterTriggerData));
        }
        string triggerLocalizedName = characterTriggerData.GetKeywordText(false);
        if (CharacterTriggerData.ShouldDisplayOnCharacter(characterTriggerData.GetTrigger()))  // Don't color triggers displayed only on relics, they simply lack icons but have the same coloring pattern as triggers in tooltips
        {
            triggerLocalizedName = TooltipUI.FormatTitleWithIcon(characterTriggerData.GetKeywordText(false), statusEffectManager.GetTMPSpriteTag(characterTriggerData));
        }
        // The trigger enum name is the identifier, so the same trigger from different sources gets
        // the same identifier.
        return new TooltipContent(triggerLocalizedName, characterTriggerData.GetTooltipText(false), triggerTooltipDesignType, trigger.ToString());
    }

    /// <summary>
    /// Builds a trigger tooltip from the enum alone, always with the Trigger design. A null status
    /// effect manager passes a null icon tag to the title formatter.
    /// </summary>
    public static TooltipContent GetTriggerDefinitionTooltip(CharacterTriggerData.Trigger trigger, StatusEffectManager statusEffectManager)
    {
        TooltipDesigner.TooltipDesignType triggerTooltipDesignType = TooltipDesigner.TooltipDesignType.Trigger;
        string triggerLocalizedName = CharacterTriggerData.GetKeywordText(trigger, false);
        if (CharacterTriggerData.ShouldDisplayOnCharacter(trigger))  // Don't color triggers displayed only on relics, they simply lack icons but have the same coloring pattern as triggers in tooltips
        {
            triggerLocalizedName = TooltipUI.FormatTitleWithIcon(triggerLocalizedName, statusEffectManager?.GetTMPSpriteTag(trigger));
        }
        return new TooltipContent(triggerLocalizedName, CharacterTriggerData.GetTooltipText(trigger, false), triggerTooltipDesignType, trigger.ToString());
    }
}
