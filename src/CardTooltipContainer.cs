/*
 * Builds the list of tooltips shown beside a card. UpdateTooltipsUI clears the container and then
 * walks the card's state in a fixed order: cost type, traits, upgrades, effects, spawned
 * character, triggers, extra stats, optional tips and lore. Each helper instantiates a keyed
 * tooltip on the container and initializes it. The public static helpers take any TooltipContainer
 * rather than this instance. Two static members are shared by every instance: the upgrade title
 * counter, and a StringBuilder that the content formatters clear and reuse. Awake and SetSide set
 * the position that UpdateLayoutAndPosition restores before the base layout runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;


/// <summary>
/// Card-specific tooltip container. It keeps a base position for the tooltip panel and fills the
/// panel from a CardState each time a card is selected.
/// </summary>
public sealed class CardTooltipContainer : TooltipContainer
{

    /// <summary>
    /// Decides whether lore tooltips are added. Preferences defers to the player's
    /// LoreTooltipsEnabled setting, Never blocks them and Always adds them regardless of that
    /// setting.
    /// </summary>
    public enum LoreTooltipSetting
    {
        Preferences,
        Never,
        Always
    }

    /// <summary>
    /// Rect whose horizontal anchors SetSide moves to the left or right edge. It is null-checked
    /// there, so leaving it unassigned only skips the anchor change.
    /// </summary>
    [SerializeField]
    private RectTransform tooltipsAnchor;
    /// <summary>
    /// Owning card view, read only by AddCardLoreTooltips to skip lore while the card's UI state is
    /// Hand.
    /// </summary>
    [SerializeField]
    private CardUI parentCardUI;
    /// <summary>
    /// When set, GetTooltipScale returns the Default scale mode instead of the base class's result.
    /// </summary>
    [SerializeField]
    private bool forceDefaultTooltipScale;
    /// <summary>
    /// Defaults to the enum's first value, Preferences, unless a caller sets it.
    /// </summary>
    public LoreTooltipSetting includeLoreTooltips { get; set; }

    /// <summary>
    /// Key and design-type pairing for the synthesis tooltip created in
    /// AddUpgradedCharacterTriggers.
    /// </summary>
    private const string SYNTHESIS_TOOLTIP_ID = "synthesis";

    /// <summary>
    /// When true, UpdateTooltipsUI shows only the tooltips of synthesisPreviewData and skips every
    /// other source.
    /// </summary>
    public bool onlyShowSynthesisPreviewTooltips;
    /// <summary>
    /// Upgrade previewed in synthesis-only mode. If it is null in that mode, the container ends up
    /// empty.
    /// </summary>
    public CardUpgradeData synthesisPreviewData;

    /// <summary>
    /// Local position that UpdateLayoutAndPosition restores before each layout pass. Awake fills it
    /// in, and SetSide resets it to zero.
    /// </summary>
    private Vector3 _cachedContainerInitialPosition = Vector3.zero;

    /// <summary>
    /// The base Awake must run first, because the cached value is read from
    /// tooltipsContainerRectTransform.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _cachedContainerInitialPosition = tooltipsContainerRectTransform.localPosition;
    }

    /// <summary>
    /// Re-applies layout after the base class enables the tooltips, so newly added tooltips are
    /// positioned from the cached base position.
    /// </summary>
    public override void EnableTooltips()
    {
        base.EnableTooltips();
        UpdateLayoutAndPosition();
    }

    /// <summary>
    /// Restoring the cached position first means that any offset left by a running animation is not
    /// carried into the base layout.
    /// </summary>
    protected override void UpdateLayoutAndPosition()
    {
        // Cancel out any container animation
        tooltipsContainerRectTransform.localPosition = _cachedContainerInitialPosition;
        base.UpdateLayoutAndPosition();
    }

    /// <summary>
    /// A null card logs an error and leaves the current tooltips untouched. Otherwise the list is
    /// rebuilt and then enabled, which also re-runs layout.
    /// </summary>
    public void SetSelectedCard(CardState cardState, SaveManager saveManager = null)
    {
        if (cardState == null)
        {
            Log.Error(LogGroups.UI, "Card tooltips must be set up by a card state.");
            return;
        }
           
        UpdateTooltipsUI(cardState, saveManager);
        EnableTooltips();
    }

    /// <summary>
    /// Left gives xValue 0, and any other side gives 1. The anchor moves to that edge and the pivot
    /// to the opposite one. For Left, the anchor x is 0 and the pivot x is 1, so the panel's right
    /// edge sits on the left side of the card.
    /// </summary>
    public void SetSide(TooltipSide side)
    {
        
        float xValue = side == TooltipSide.Left ? 0 : 1;

        if (tooltipsAnchor)
        {
            tooltipsAnchor.anchorMin = new Vector2(xValue, tooltipsAnchor.anchorMin.y);
            tooltipsAnchor.anchorMax = new Vector2(xValue, tooltipsAnchor.anchorMax.y);
        }

        if (tooltipsContainerRectTransform)
        { 
            tooltipsContainerRectTransform.pivot = new Vector2(1-xValue, tooltipsContainerRectTransform.pivot.y);
            // After a side change the base position becomes zero, so the next
            // UpdateLayoutAndPosition puts the panel at the new pivot instead of at the position
            // cached in Awake.
            _cachedContainerInitialPosition = Vector3.zero;
        }
    }

    protected override PreferencesManager.UIScaleMode GetTooltipScale()
    {
        return forceDefaultTooltipScale ? PreferencesManager.UIScaleMode.Default : base.GetTooltipScale();
    }

    /// <summary>
    /// Clearing runs before the null check, so a null card still leaves the container empty.
    /// </summary>
    private void UpdateTooltipsUI(CardState cardState, SaveManager saveManager)
    {
        ClearTooltipUIs();

        if (cardState == null)
        {
            return;
        }

        // Synthesis preview mode builds a temporary upgrade state from the preview data. The
        // second Setup argument is false. Only that upgrade's tooltips are added.
        if (onlyShowSynthesisPreviewTooltips)
        {
            if (synthesisPreviewData != null)
            {
                var upgradeState = new CardUpgradeState();
                upgradeState.Setup(synthesisPreviewData, false);
                AddTooltipsCardUpgrade(cardState, upgradeState, saveManager);
            }
            return;
        }

        // Add Cost Type Tooltip (optional)
        AddTooltipsCostType(cardState);

        // Add Tooltips for Traits named in card text
        AddTooltipsCardTraits(cardState);

        // Add Tooltips for cardState Upgraded Traits
        AddUpgradedCardTraits(cardState, cardState.GetTemporaryCardStateModifiers());

        // Add tooltips for StatusEffects, characters and cards that show up in card text
        AddTooltipsCardEffects(cardState, saveManager);

        // Add Tooltips for upgraded character data
        AddTooltipsCharacter(cardState,cardState.GetCardStateModifiers(), cardState.GetTemporaryCardStateModifiers(), saveManager);

        // Add Tooltips for Triggers
        AddTooltipsCardTriggers(cardState);

        //Add tooltips for Card Upgrades that give status effects
        AddTooltipsCardUpgrades(cardState, cardState.GetCardStateModifiers(), saveManager);
        // Permanent and temporary modifiers are passed separately, so upgrades from both sets are
        // listed. Each call advances the shared title counter.
        AddTooltipsCardUpgrades(cardState, cardState.GetTemporaryCardStateModifiers(), saveManager);

        // Add tooltips for additional stats
        AddTooltips(cardState.GetCardStateModifiers().GetAdditionalStatTooltips());
        // Merge tooltips read only the permanent modifiers, while additional stat tooltips are
        // read from both sets.
        AddTooltips(cardState.GetCardStateModifiers().GetMergeCardTooltips(saveManager));
        AddTooltips(cardState.GetTemporaryCardStateModifiers().GetAdditionalStatTooltips());

        // Add "strategy advice" tooltips
        if (PreferencesManager.Instance.TipTooltipsEnabled)
        {
            // Add Flavor Text Tooltips for Card that help explain mechanics
            AddTipTooltips(cardState);
        }

        // Lore is added when the setting is Always, or when it is Preferences and the player
        // preference is on. Never always excludes lore.
        if (includeLoreTooltips == LoreTooltipSetting.Always || (includeLoreTooltips == LoreTooltipSetting.Preferences && PreferencesManager.Instance.LoreTooltipsEnabled))
        {
            // Add tooltips for lore references
            AddCardLoreTooltips(cardState);
        }
    }

    /// <summary>
    /// Each pair's key serves both as the tooltip's instance key and as its title, and the value
    /// becomes the body. If instantiation returns null, that pair is skipped.
    /// </summary>
    private void AddTooltips(List<KeyValuePair<string, string>> tooltipContent)
    {
        foreach (var pair in tooltipContent)
        {
            TooltipUI tooltip = InstantiateTooltip(pair.Key);
            tooltip?.Set(pair.Key, pair.Value);
        }
    }
    /// <summary>
    /// Static, so the count is shared by every container. Nothing here clears it, so the number
    /// keeps rising across refreshes. For example, a title seen twice before yields the key
    /// "Title_3" on the next call.
    /// </summary>
    private static Dictionary<string, int> upgradeTooltipCount = new();
    /// <summary>
    /// Null modifiers add nothing. Otherwise each upgrade, in list order, goes through
    /// AddTooltipsCardUpgrade.
    /// </summary>
    private void AddTooltipsCardUpgrades(CardState cardState, CardStateModifiers cardStateModifiers, SaveManager saveManager)
    {
        if (cardStateModifiers == null)
        {
            return;
        }
        var cardUpgradeStates = cardStateModifiers.GetCardUpgrades();
        for (var i = 0; i < cardUpgradeStates.Count; i++)
        {
            var upgradeState = cardUpgradeStates[i];
            AddTooltipsCardUpgrade(cardState, upgradeState, saveManager);
        }
    }

    /// <summary>
    /// Adds everything one upgrade contributes: its own icon tooltip, status effects, card trigger
    /// effects, character triggers and, when tips are enabled, tip tooltips for the trigger
    /// effects.
    /// </summary>
    private void AddTooltipsCardUpgrade(CardState cardState, CardUpgradeState upgradeState, SaveManager saveManager)
    {       
        if (upgradeState.ShouldShowIcon())
        {
            // Starts at 1 when the title has not been seen before, and otherwise adds one to the
            // stored count. The stored count is then updated before the key is built.
            var upgradeCount = 1;
            if (upgradeTooltipCount.TryGetValue(upgradeState.GetUpgradeTitle(), out int count))
            {
                upgradeCount = count + 1;
            }
            upgradeTooltipCount[upgradeState.GetUpgradeTitle()] = upgradeCount;
            TooltipUI upgradeUI = InstantiateTooltip($"{upgradeState.GetUpgradeTitle()}_{upgradeCount}");
            upgradeUI?.InitCardUpgrade(upgradeState, cardState, StatusEffectManager.Instance);
            
        }

        // Each status effect that the upgrade grants gets a tooltip with the Normal title style.
        foreach (var statusEffectUpgrade in upgradeState.GetStatusEffectUpgrades())
        {
            InstantiateTooltipStatusEffect(statusEffectUpgrade.statusId, StatusEffectManager.Instance)?.InitStatusEffect(statusEffectUpgrade.statusId, StatusEffectManager.Instance, TooltipUI.TitleStyle.Normal);
        }
                
        // Card Effects
        foreach (CardTriggerEffectData cardTriggerUpgradeData in upgradeState.GetCardTriggerUpgrades())
        {
            // OnCast triggers have their effects explained directly. Other trigger
            // upgrades get a trigger tooltip built from a temporary state with no parent.
            if (cardTriggerUpgradeData.GetTrigger() == CardTriggerType.OnCast)
            {
                // Effect data is passed directly, without a parent state, so the data overload of
                // AddTooltipsCardEffect is used.
                foreach (CardEffectData cardEffect in cardTriggerUpgradeData.GetCardEffects())
                {
                    AddTooltipsCardEffect(this, cardEffect, saveManager);
                }
            }
            else
            {
                CardTriggerEffectState triggerEffectState = new CardTriggerEffectState();
                triggerEffectState.Setup(cardTriggerUpgradeData, null, saveManager);
                AddTooltipsCardTrigger(triggerEffectState);
            }
        }

        // Triggers
        foreach (CharacterTriggerData triggerData in upgradeState.GetTriggerUpgrades())
        {
            // Special ability triggers are skipped here, and the trigger tooltip is built only for
            // the remaining triggers.
            if (CharacterTriggerData.IsSpecialAbilityTrigger(triggerData.GetTrigger()))
            {
                continue;
            }
            var tooltipUI = InstantiateTooltipTrigger(triggerData, StatusEffectManager.Instance);
            tooltipUI?.InitCharacterTriggerOnCard(triggerData, (StatusEffectManager)StatusEffectManager.Instance);

            foreach (CardEffectData cardEffect in triggerData.GetEffects())
            {
                AddTooltipsCardEffect(this, cardEffect, saveManager);
            }
        }

        //AI Buttons & Action Explanation Flavor Text
        if (PreferencesManager.Instance.TipTooltipsEnabled)
        {
            // Effect states are built with this card as parent and a null third argument, so that
            // target mode and tip keys can be read. onUnit is true, so a room-wide target produces
            // the ability tip.
            foreach (CharacterTriggerData triggerData in upgradeState.GetTriggerUpgrades())
            {
                foreach (CardEffectData cardEffect in triggerData.GetEffects())
                {
                    CardEffectState cardEffectState = new CardEffectState();
                    cardEffectState.Setup(cardEffect, cardState, null);

                    TryAddRoomTargetTip(this, cardEffectState, onUnit: true);
                    CardTooltipContainer.TryAddCardEffectTip(this, cardEffectState);
                }
            }
        }

    }

    /// <summary>
    /// Only consume-remaining-energy cards get a cost tooltip. The enum member's name is its key,
    /// and fixed localization keys supply its title and body.
    /// </summary>
    private void AddTooltipsCostType(CardState cardState)
    {
        if (cardState.IsConsumeRemainingEnergyCostType())
        {
            InstantiateTooltip(CardData.CostType.ConsumeRemainingEnergy.ToString(), TooltipDesigner.TooltipDesignType.Keyword)?.
                InitCardExplicitTooltip("ConsumeRemainingEnergy_TooltipTitle", "ConsumeRemainingEnergy_TooltipText");
        }
    }

    /// <summary>
    /// Spawn effects produce tips from the spawned character: one per room modifier, plus tips for
    /// each trigger effect treated as a unit ability. All other effects produce spell tips from
    /// their own state.
    /// </summary>
    private void AddTipTooltips(CardState cardState)
    {
        foreach (var state in cardState.GetEffectStates())
        {
            if (state.GetCardEffect() is CardEffectSpawnMonster cardEffectSpawnMonster)
            {
                // Spawn Ability Targeting
                CharacterData characterData = state.GetParamCharacterData();

                foreach (var key in characterData.GetRoomModifiersData())
                {
                    CardTooltipContainer.TryAddRoomTargetTip(this, key.GetRoomStateModifierClassName());
                }

                foreach (CharacterTriggerData trigger in characterData.GetTriggers())
                {
                    foreach (CardEffectData cardEffectData in trigger.GetEffects())
                    {
                        CardEffectState cardEffectState = new CardEffectState();
                        cardEffectState.Setup(cardEffectData, cardState, null);
                        CardTooltipContainer.TryAddRoomTargetTip(this, cardEffectState, onUnit:true);
                        CardTooltipContainer.TryAddCardEffectTip(this, cardEffectState);
                    }
                }

            }
            else
            {
                CardTooltipContainer.TryAddRoomTargetTip(this, state, onUnit:false);
                CardTooltipContainer.TryAddCardEffectTip(this, state);
            }
        }
    }

    /// <summary>
    /// For example, the Room mode with a nonzero team returns true, and a single-target mode
    /// returns false for any team.
    /// </summary>
    private static bool IsRoomTarget(TargetMode targetMode, Team.Type targetTeam)
    {
        // A zero team type means the effect targets no team, so no room-wide tip is shown. Only
        // room and random-in-room targeting count as hitting the whole room.
        return targetTeam != 0 && (
            targetMode == TargetMode.Room || 
            targetMode == TargetMode.RandomInRoom
            );
    }
    /// <summary>
    /// Localization keys that double as tooltip keys. The ability variant is used for unit effects
    /// and room modifiers, and the spell variant for card effects.
    /// </summary>
    private const string ROOM_TARGET_SPELL_KEY = "TipTooltip_RoomTargetSpell";
    private const string ROOM_TARGET_ABILITY_KEY = "TipTooltip_RoomTargetAbility";
    /// <summary>
    /// Returns true only when a tip was requested. Tips must be enabled and the effect must hit a
    /// room. onUnit or the effect's GetShouldTest flag must be set. Enchant effects and hidden
    /// tooltips are excluded.
    /// </summary>
    public static bool TryAddRoomTargetTip(TooltipContainer tooltipContainer, CardEffectState cardEffectState, bool onUnit)
    {
        if (!PreferencesManager.Instance.TipTooltipsEnabled) return false;

        if (IsRoomTarget(cardEffectState.GetTargetMode(), cardEffectState.GetTargetTeamType()))
        {
            if (onUnit || cardEffectState.GetShouldTest())
            {
                if (cardEffectState.GetCardEffect() is not CardEffectEnchant && !cardEffectState.GetHideTooltip())
                {
                    string tooltipKey = onUnit ? ROOM_TARGET_ABILITY_KEY : ROOM_TARGET_SPELL_KEY;
                    // The title is null, and the body is the localized text of the same key.
                    tooltipContainer.InstantiateTooltip(tooltipKey)?.Set(null, tooltipKey.Localize());
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Room modifier class names that never trigger the ability tip in the string overload below.
    /// </summary>
    private static readonly List<string> GlobalRoomMods = new List<string>
    {
        "RoomStateHandSizeModifier",
        "RoomStateEnergyModifier"
    };
    /// <summary>
    /// Any modifier name not in GlobalRoomMods adds the ability tip and returns true. The two
    /// listed names return false. Disabled tips also return false.
    /// </summary>
    public static bool TryAddRoomTargetTip(TooltipContainer tooltipContainer, string roomModTypeName)
    {
        if (!PreferencesManager.Instance.TipTooltipsEnabled) return false;

        if (!GlobalRoomMods.Contains(roomModTypeName))
        {
            tooltipContainer.InstantiateTooltip(ROOM_TARGET_ABILITY_KEY)?.Set(null, ROOM_TARGET_ABILITY_KEY.Localize());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each trait adds a keyword tooltip if its runtime type name is supported, plus any extra
    /// tooltips the trait creates. Status effects named in the trait's parameters are then added,
    /// whether or not the type is supported.
    /// </summary>
    private void AddTooltipsCardTraits(CardState cardState)
    {
        foreach (var cardTraitState in cardState.GetTraitStates())
        {
            // Inspector CardTraits List
            var typeName = cardTraitState.GetType().Name;
            if (TraitSupportedInTooltips(typeName))
            {
                var tooltipUI = InstantiateTooltip(cardTraitState.GetCardTooltipId(), TooltipDesigner.TooltipDesignType.Keyword);
                tooltipUI?.InitCardTrait(cardTraitState);
                cardTraitState.CreateAdditionalTooltips(this);
            }

            // Status Effects in card text
            if (cardTraitState.GetParamStatusEffects() != null)
            {
                foreach (StatusEffectStackData statusEffectData in cardTraitState.GetParamStatusEffects())
                {
                    InstantiateTooltipStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance)?.InitStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance, TooltipUI.TitleStyle.Normal);
                }
            }
        }
    }

    /// <summary>
    /// Spawn-monster effects are skipped here, because AddTooltipsCharacter covers them.
    /// </summary>
    private void AddTooltipsCardEffects(CardState cardState, SaveManager saveManager)
    {
        foreach (var cardEffect in cardState.GetEffectStates())
        {
            if (cardEffect.GetCardEffect() is CardEffectSpawnMonster)
            {
                continue;
            }
            AddTooltipsCardEffect(this, cardEffect, TooltipUI.TitleStyle.Normal, saveManager);
        }
    }

    /// <summary>
    /// Maps an effect's type to the static getter that fills its status ID list. It is used only by
    /// the CardEffectData overload of AddTooltipsCardEffect. A type that is missing from the map
    /// gets no status list from this step. CardEffectAddStatusEffectNextMonster reuses the getter
    /// of CardEffectAddStatusEffect.
    /// </summary>
    public static readonly Dictionary<Type, TooltipsGetter> EffectsSupportedInTooltips = new()
    {
        { typeof(CardEffectAddStatusEffect) , CardEffectAddStatusEffect.GetTooltipsStatusList },
        { typeof(CardEffectAddStatusEffectNextMonster), CardEffectAddStatusEffect.GetTooltipsStatusList },
        { typeof(CardEffectRemoveStatusEffect) , CardEffectRemoveStatusEffect.GetTooltipsStatusList },
        { typeof(CardEffectRemoveStatusEffectOnStatusThreshold) , CardEffectRemoveStatusEffectOnStatusThreshold.GetTooltipsStatusList },
        { typeof(CardEffectEnchant), CardEffectEnchant.GetTooltipsStatusList },
        { typeof(CardEffectAddTempCardUpgradeToNextDrawnCard) , CardEffectAddTempCardUpgradeToNextDrawnCard.GetTooltipsStatusList },
        { typeof(CardEffectAddTempCardUpgradeToUnits) , CardEffectAddTempCardUpgradeToUnits.GetTooltipsStatusList },
        { typeof(CardEffectAddTempCardUpgradeToDeckScreenChosenCard) , CardEffectAddTempCardUpgradeToDeckScreenChosenCard.GetTooltipsStatusList },
        { typeof(CardEffectAddTempCardUpgradeToCardsInHand) , CardEffectAddTempCardUpgradeToCardsInHand.GetTooltipsStatusList },
    };

    // Effects with Triggers that should include tooltips
    private static readonly List<Type> effectsWithTriggerTooltips = new()
    {
        typeof(CardEffectReplayTrigger),
        typeof(CardEffectPlayUnitTrigger),
    };

    // Room modifiers for unit specific status effects that should include status effect tooltips
    public static readonly Dictionary<string, string> RoomModsWithStatusEffectTooltip = new()
    {
        {"RoomStateRegenModifier", "regen"},
        {"RoomStateSpikesDamageModifier", "spikes"},
        {"RoomStateBuffModifier", "buff"}
    };
    /// <summary>
    /// Wraps the data in a temporary state with no parent card, so the state overload can read the
    /// tooltip key.
    /// </summary>
    private static void AddTooltipsStatuslessCardEffects(TooltipContainer tooltipContainer, CardEffectData cardEffectData)
    {
        CardEffectState cardEffectState = new CardEffectState();
        cardEffectState.Setup(cardEffectData, null);
        AddTooltipsStatuslessCardEffects(tooltipContainer, cardEffectState);
    }

    /// <summary>
    /// The effect must implement ICardEffectStatuslessTooltip, must not hide its tooltip, and must
    /// return a non-empty base key. A base key "X" produces the keys "X_TooltipTitle" and
    /// "X_TooltipText".
    /// </summary>
    private static void AddTooltipsStatuslessCardEffects(TooltipContainer tooltipContainer, CardEffectState cardEffectState)
    {
        if (cardEffectState.GetCardEffect() is ICardEffectStatuslessTooltip cardEffectStatuslessTooltip &&
            !cardEffectState.GetHideTooltip())
        {
            var baseKey = cardEffectStatuslessTooltip.GetTooltipBaseKey(cardEffectState);
            if (!string.IsNullOrEmpty(baseKey))
            {
                TooltipUI tooltipUI = tooltipContainer.InstantiateTooltip(baseKey, TooltipDesigner.TooltipDesignType.Keyword);
                tooltipUI?.InitCardExplicitTooltip(baseKey+"_TooltipTitle", baseKey+"_TooltipText");
            }
        }
    }
    /// <summary>
    /// Only effects implementing ICardEffectTipTooltip with a non-empty key add a tip. The key is
    /// both the instance key and the body, and the title is left null. This method does not check
    /// the tip preference, so callers do.
    /// </summary>
    private static void TryAddCardEffectTip(TooltipContainer tooltipContainer, CardEffectState cardEffectState)
    {
        if (cardEffectState.GetCardEffect() is ICardEffectTipTooltip cardEffectTipTooltip && !cardEffectState.GetHideTooltip())
        {
            var tooltipKey = cardEffectTipTooltip.GetTipTooltipKey(cardEffectState);
            if (!string.IsNullOrEmpty(tooltipKey))
            {
                TooltipUI tooltipUI = tooltipContainer.InstantiateTooltip(tooltipKey);
                tooltipUI?.InitCardExplicitTooltip(null, tooltipKey);
            }
        }
    }

    /// <summary>
    /// Each room modifier can add three kinds of tooltip: its parameter status effects, an extra
    /// keyword tooltip when the title key is not string.Empty, and a status effect from
    /// RoomModsWithStatusEffectTooltip keyed by the modifier's class name.
    /// </summary>
    private void AddRoomModifierDataTooltips(List<RoomModifierData> roomModifiersData)
    {
        foreach (RoomModifierData roomModifierData in roomModifiersData)
        {
            foreach (StatusEffectStackData statusEffectData in roomModifierData.GetParamStatusEffects())
            {
                TooltipUI tooltipUI = InstantiateTooltipStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance);
                tooltipUI?.InitStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance, TooltipUI.TitleStyle.Normal);
            }

            if (roomModifierData.GetExtraTooltipTitleKey() != string.Empty) {
                TooltipUI tooltipUI = InstantiateTooltip(roomModifierData.GetExtraTooltipTitleKey(), TooltipDesigner.TooltipDesignType.Keyword);
                tooltipUI?.InitCardExplicitTooltip(roomModifierData.GetExtraTooltipTitleKey(), roomModifierData.GetExtraTooltipBodyKey());
            }

            if (RoomModsWithStatusEffectTooltip.ContainsKey(roomModifierData.GetRoomStateModifierClassName())) { 
                var statusEffectStringId = RoomModsWithStatusEffectTooltip[roomModifierData.GetRoomStateModifierClassName()];
                TooltipUI tooltipUI = InstantiateTooltipStatusEffect(statusEffectStringId, StatusEffectManager.Instance);
                tooltipUI?.InitStatusEffect(statusEffectStringId, StatusEffectManager.Instance, TooltipUI.TitleStyle.Normal);
            }
        }
    }

    /// <summary>
    /// Null modifiers add nothing. Otherwise each upgrade's room modifiers go through
    /// AddRoomModifierDataTooltips.
    /// </summary>
    private void AddUpgradedRoomModifierDataTooltips(CardStateModifiers cardStateModifiers)
    {
        if (cardStateModifiers == null)
        {
            return;
        }
        var cardUpgradeStates = cardStateModifiers.GetCardUpgrades();
        foreach (var cardUpgradeState in cardUpgradeStates)
        {
            AddRoomModifierDataTooltips(cardUpgradeState.GetRoomModifierUpgrades());
        }
    }

    /// <summary>
    /// Trait names from upgrades must resolve through Type.GetType to a type that Activator can
    /// construct without arguments. The new trait state is set up against this card, so its tooltip
    /// reflects the card.
    /// </summary>
    private void AddUpgradedCardTraits(CardState cardState, CardStateModifiers cardStateModifiers)
    {
        if (cardStateModifiers == null)
        {
            return;
        }
        var cardUpgradeStates = cardStateModifiers.GetCardUpgrades();
        foreach (var cardUpgradeState in cardUpgradeStates)
        {
            foreach (CardTraitData upgradeTrait in cardUpgradeState.GetTraitDataUpgrades())
            {
                var typeName = upgradeTrait.GetTraitStateName();
                if (TraitSupportedInTooltips(typeName))
                {
                    // The tooltip is requested by the trait name even when the card already has
                    // that trait. In that case it is not initialized from the upgrade.
                    TooltipUI tooltipUI = InstantiateTooltip(typeName, TooltipDesigner.TooltipDesignType.Keyword);
                    Type type = Type.GetType(typeName);

                    if (!cardState.HasTrait(type)) // If they have it as normal trait they already got the tooltip
                    {
                        CardTraitState traitState = (CardTraitState)Activator.CreateInstance(type);
                        traitState.Setup(upgradeTrait, cardState);
                        tooltipUI?.InitCardTrait(traitState);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each upgrade, a synthesis upgrade that has a source unit adds a titled synthesis
    /// tooltip. Every upgrade then adds its non-special trigger tooltips and the effect tooltips of
    /// those triggers.
    /// </summary>
    private void AddUpgradedCharacterTriggers(CardStateModifiers cardStateModifiers, SaveManager saveManager)
    {
        if (cardStateModifiers == null)
        {
            return;
        }
        var cardUpgradeStates = cardStateModifiers.GetCardUpgrades();
        foreach (var cardUpgradeState in cardUpgradeStates)
        {
            if (cardUpgradeState.IsUnitSynthesisUpgrade() && cardUpgradeState.GetSourceSynthesisUnit() != null)
            {
                var sourceUnit = cardUpgradeState.GetSourceSynthesisUnit();
                var synthesisTooltipUI = InstantiateTooltip(SYNTHESIS_TOOLTIP_ID, TooltipDesigner.TooltipDesignType.Synthesis);
                // The localized format's {0} receives the source unit's name, and the body is the
                // upgrade's localized description.
                string titleString = string.Format("CardFrameUI_SynthesisTextFormat".Localize(), sourceUnit.GetName());
                synthesisTooltipUI?.Set(titleString, cardUpgradeState.GetUpgradeDescriptionKey().Localize());
            }

            foreach (CharacterTriggerData triggerData in cardUpgradeState.GetTriggerUpgrades())
            {
                if (CharacterTriggerData.IsSpecialAbilityTrigger(triggerData.GetTrigger()))
                {
                    continue;
                }

                var tooltipUI = InstantiateTooltipTrigger(triggerData, StatusEffectManager.Instance);
                tooltipUI?.InitCharacterTriggerOnCard(triggerData, (StatusEffectManager)StatusEffectManager.Instance);

                foreach (CardEffectData cardEffect in triggerData.GetEffects())
                {
                    AddTooltipsCardEffect(this, cardEffect, saveManager);
                }
            }
        }
    }

    /// <summary>
    /// Only spawn-monster effects are handled. The character comes from the effect's parameters,
    /// while the status effects listed come from the card state itself.
    /// </summary>
    private void AddTooltipsCharacter(CardState cardState, CardStateModifiers cardModifiers, CardStateModifiers tempCardModifiers, SaveManager saveManager)
    {
        foreach (var cardEffect in cardState.GetEffectStates())
        {
            if (cardEffect.GetCardEffect() is not CardEffectSpawnMonster)
            {
                continue;
            }
            CharacterData characterData = cardEffect.GetParamCharacterData();
            AddSpecialAbilityTooltips(characterData);
            // spawn monster status effects
            foreach (StatusEffectStackData statusEffectData in cardState.GetStatusEffects())
            {
                TooltipUI tooltipUI = InstantiateTooltipStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance);
                tooltipUI?.InitStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance, TooltipUI.TitleStyle.Normal);
            }

            // triggers
            foreach (CharacterTriggerData triggerData in characterData.GetTriggers())
            {
                if (CharacterTriggerData.IsSpecialAbilityTrigger(triggerData.GetTrigger()))
                {
                    continue;
                }

                // A hidden trigger gets no tooltip of its own, but its effects are still processed
                // below.
                if (!triggerData.GetHideTriggerTooltip())
                {
                    var tooltipUI = InstantiateTooltipTrigger(triggerData, StatusEffectManager.Instance);
                    tooltipUI?.InitCharacterTriggerOnCard(triggerData, (StatusEffectManager)StatusEffectManager.Instance);
                }

                foreach (CardEffectData effectData in triggerData.GetEffects())
                {
                    AddTooltipsCardEffect(this, effectData, saveManager);
                }
            }

            // These calls sit inside the loop, so a card with more than one spawn effect adds the
            // upgrade-derived tooltips once per spawn effect.
            AddRoomModifierDataTooltips(characterData.GetRoomModifiersData());
            AddUpgradedRoomModifierDataTooltips(cardModifiers);
            AddUpgradedRoomModifierDataTooltips(tempCardModifiers);
            AddUpgradedCharacterTriggers(cardModifiers, saveManager);
            AddUpgradedCharacterTriggers(tempCardModifiers, saveManager);
        }
    }

    /// <summary>
    /// Only the healer effect is covered. Its effect state name is the tooltip key, and the tooltip
    /// is initialized as a character ability.
    /// </summary>
    private void AddSpecialAbilityTooltips(CharacterData characterData)
    {
        CardEffectData healerEffect = characterData.GetHealerEffect();
        if (healerEffect != null)
        {
            TooltipUI healerTooltipUI = InstantiateTooltip(healerEffect.GetEffectStateName());
            healerTooltipUI?.InitCharacterAbility(healerEffect, (StatusEffectManager)StatusEffectManager.Instance);
        }
    }


    /// <summary>
    /// State overload. Adds the statusless keyword, the status IDs from the state plus its
    /// target-mode filter, trigger tooltips for replay and play-unit effects, the statuses of the
    /// upgrade parameter, unhidden character and generated-card tooltips, and then additional
    /// tooltips filtered by the tip preference.
    /// </summary>
    public static void AddTooltipsCardEffect(TooltipContainer tooltipContainer, CardEffectState cardEffectState, TooltipUI.TitleStyle statusEffectTooltipStyle = TooltipUI.TitleStyle.Normal, SaveManager saveManager = null)
    {
        // Effect status tooltips
        AddTooltipsStatuslessCardEffects(tooltipContainer, cardEffectState);

        // Status effect status tooltips
        List<string> tooltipStatusEffects = new List<string>();
        // The state fills the list itself, so no lookup in EffectsSupportedInTooltips is needed.
        cardEffectState.GetTooltipsStatusList(ref tooltipStatusEffects);
        tooltipStatusEffects.AddRange(cardEffectState.GetTargetModeStatusEffectsFilter());

        foreach (var statusEffectKey in tooltipStatusEffects)
        {
            TooltipUI tooltipUI = tooltipContainer.InstantiateTooltipStatusEffect(statusEffectKey, StatusEffectManager.Instance);
            tooltipUI?.InitStatusEffect(statusEffectKey, StatusEffectManager.Instance, statusEffectTooltipStyle);
        }

        // Trigger status tooltips
        var effectType = Type.GetType(cardEffectState.GetSourceCardEffectData().GetEffectStateName());
        // The effect's state name must resolve through Type.GetType to one of the listed trigger
        // effect types. A trigger T uses the keys "Trigger_T_CardText" and
        // "Trigger_T_TooltipText".
        if (effectsWithTriggerTooltips.Contains(effectType))
        {
            CharacterTriggerData.Trigger trigger = cardEffectState.GetParamTrigger();
            TooltipUI tooltipUI = tooltipContainer.InstantiateTooltip(trigger.ToString(), TooltipDesigner.TooltipDesignType.Trigger);
            tooltipUI?.InitCardExplicitTooltip($"Trigger_{trigger}_CardText", $"Trigger_{trigger}_TooltipText");
        }

        // Card Upgrade Tooltips
        CardUpgradeData paramCardUpgradeData = cardEffectState.GetParamCardUpgradeData();
        if (paramCardUpgradeData != null)
        {
            foreach (var statusEffectData in paramCardUpgradeData.GetStatusEffectUpgrades())
            {
                TooltipUI tooltipUI = tooltipContainer.InstantiateTooltipStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance);
                tooltipUI?.InitStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance, statusEffectTooltipStyle);
            }
        }

        if (!cardEffectState.GetHideTooltip())
        {
            TryAddCharacterDataTooltip(tooltipContainer, cardEffectState.GetParamCharacterData(), saveManager);
            TryAddCharacterDataTooltip(tooltipContainer, cardEffectState.GetParamAdditionalCharacterData(), saveManager);
            // The generated card's state is passed along, so its text can reflect that state
            // instead of a fresh CardState.
            TryAddCardTooltip(tooltipContainer, cardEffectState.GetGeneratedCardDataForTooltip(), cardEffectState.GetGeneratedCardStateForTooltip(), saveManager);
        }

        // Additional Tooltips
        foreach (var additionalTooltipData in cardEffectState.GetAdditionalTooltips())
        {
            // Non-tip tooltips always show, and tip tooltips show only when tip tooltips are
            // enabled.
            if (PreferencesManager.Instance.TipTooltipsEnabled || !additionalTooltipData.isTipTooltip)
            {
                TooltipUI tooltipUI = tooltipContainer.InstantiateTooltip(additionalTooltipData.titleKey, additionalTooltipData.style);
                tooltipUI?.InitCardExplicitTooltip(additionalTooltipData.titleKey, additionalTooltipData.descriptionKey);
            }
        }
    }
    /// <summary>
    /// Data overload, used where no parent card state exists. It differs from the state overload in
    /// four ways: the status list comes from EffectsSupportedInTooltips, the trigger tooltip uses
    /// no explicit design type, the generated card gets a null state, and additional tooltips are
    /// not filtered by the tip preference.
    /// </summary>
    public static void AddTooltipsCardEffect(TooltipContainer tooltipContainer, CardEffectData cardEffectData, SaveManager saveManager)
    {
        // Effect status tooltips
        AddTooltipsStatuslessCardEffects(tooltipContainer, cardEffectData);

        // Status effect status tooltips
        List<string> tooltipStatusEffects = new List<string>();
        Type effectType = Type.GetType(cardEffectData.GetEffectStateName());
        
        // An unmapped type leaves func null, so the Invoke is skipped and only the target-mode
        // filter adds status IDs.
        EffectsSupportedInTooltips.TryGetValue(effectType, out var func);
        func?.Invoke(cardEffectData,ref tooltipStatusEffects);
        tooltipStatusEffects.AddRange(cardEffectData.GetTargetModeStatusEffectsFilter());

        foreach (var statusEffectKey in tooltipStatusEffects)
        {
            TooltipUI tooltipUI = tooltipContainer.InstantiateTooltipStatusEffect(statusEffectKey, StatusEffectManager.Instance);
            tooltipUI?.InitStatusEffect(statusEffectKey, StatusEffectManager.Instance, TooltipUI.TitleStyle.Normal);
        }

        // Trigger status tooltips
        if (effectsWithTriggerTooltips.Contains(effectType))
        {
            CharacterTriggerData.Trigger trigger = cardEffectData.GetParamTrigger();
            TooltipUI tooltipUI = tooltipContainer.InstantiateTooltip(trigger.ToString());
            tooltipUI?.InitCardExplicitTooltip($"Trigger_{trigger}_CardText", $"Trigger_{trigger}_TooltipText");
        }

        // Card Upgrade Tooltips
        CardUpgradeData paramCardUpgradeData = cardEffectData.GetParamCardUpgradeData();
        if (paramCardUpgradeData != null)
        {
            foreach (var statusEffectData in paramCardUpgradeData.GetStatusEffectUpgrades())
            {
                TooltipUI tooltipUI = tooltipContainer.InstantiateTooltipStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance);
                tooltipUI?.InitStatusEffect(statusEffectData.statusId, StatusEffectManager.Instance, TooltipUI.TitleStyle.Normal);
            }
        }

        if (!cardEffectData.GetHideTooltip())
        {
            TryAddCharacterDataTooltip(tooltipContainer, cardEffectData.GetParamCharacterData(), saveManager);
            TryAddCharacterDataTooltip(tooltipContainer, cardEffectData.GetParamAdditionalCharacterData(), saveManager);
            TryAddCardTooltip(tooltipContainer, cardEffectData.GetGeneratedCardDataForTooltip(), null, saveManager);
        }

        // Additional Tooltips
        foreach (var additionalTooltipData in cardEffectData.GetAdditionalTooltips())
        {
            TooltipUI tooltipUI = tooltipContainer.InstantiateTooltip(additionalTooltipData.titleKey, additionalTooltipData.style);
            tooltipUI?.InitCardExplicitTooltip(additionalTooltipData.titleKey, additionalTooltipData.descriptionKey);
        }
    }

    /// <summary>
    /// Walks the card's own trigger states in order.
    /// </summary>
    private void AddTooltipsCardTriggers(CardState cardState)
    {
        foreach (var trigger in cardState.GetTriggers())
        {
            // On a Spell, the OnCast trigger gets no tooltip. Every trigger on other card
            // types, and other triggers on Spells, still get one.
            if (cardState.GetCardType() != CardType.Spell || trigger.GetTrigger() != CardTriggerType.OnCast)
            {
                AddTooltipsCardTrigger(trigger);
            }
        }
    }

    /// <summary>
    /// Adds the trigger's tooltip, keyed by the trigger's name. Its effects that replay or play a
    /// unit trigger add a tooltip for the trigger they reference.
    /// </summary>
    private void AddTooltipsCardTrigger(CardTriggerEffectState trigger)
    {
        TooltipUI triggerUI = InstantiateTooltipTrigger(trigger.GetTrigger().ToString());
        // shows/hides description
        triggerUI?.InitCardTrigger(trigger, false);


        foreach (CardEffectState cardEffect in trigger.GetCardEffectParams())
        {
            Type effectType = Type.GetType(cardEffect.GetSourceCardEffectData().GetEffectStateName());
            if (effectsWithTriggerTooltips.Contains(effectType))
            {
                CharacterTriggerData.Trigger trigger1 = cardEffect.GetParamTrigger();
                TooltipUI tooltipUI = InstantiateTooltip(trigger1.ToString());
                tooltipUI?.InitCardExplicitTooltip($"Trigger_{trigger1}_CardText", $"Trigger_{trigger1}_TooltipText");
            }
        }
    }

    /// <summary>
    /// A null character adds nothing. The tooltip key is the character's asset key, and the title
    /// is the fixed spawn-monster title.
    /// </summary>
    private static void TryAddCharacterDataTooltip(TooltipContainer tooltipContainer, CharacterData characterData, SaveManager saveManager)
    {
        if (characterData != null)
        {
            string tooltipTitle = "CardEffectSpawnMonster_TooltipTitle".Localize();
            string tooltipContent = GetTooltipContentForGeneratedCharacter(characterData, saveManager);
            var tooltip = tooltipContainer.InstantiateTooltip(characterData.GetAssetKey());
            tooltip?.Set(tooltipTitle, tooltipContent);
        }
    }

    /// <summary>
    /// Formats up to four lines: the bold name, plus capacity pips for non-enemies; an italic line
    /// with the cost and subtype, or only the subtype; the starting status text and the card text;
    /// and finally attack and health. cardCost -1 means no cost is shown. The shared builder is
    /// cleared first, so the returned string must be taken before another formatter call.
    /// </summary>
    public static string GetTooltipContentForGeneratedCharacter(
        CharacterData characterData, 
        SaveManager saveManager = null, 
        int cardCost = -1, 
        bool includeName = true, 
        bool isEnemy = false,
        CharacterStatAdjustment statAdjustment = null)
    {
        string spaceTextFormat = "TextFormat_SpaceBetweenItems".Localize();
        stringBuilder.Clear();
        if (includeName)
        {
            stringBuilder.AppendFormat("<b>{0}</b>", characterData.GetName());
            if (!isEnemy)
            {
                stringBuilder.Append(spaceTextFormat);
                CharacterTooltipContainer.AppendCapacityPips(stringBuilder, characterData.GetSize());
            }  
            stringBuilder.AppendLine();
        }
        // The italic line appears when a cost is given, or when the character is not an enemy and
        // has a subtype. With a cost, the subtype is formatted even for enemies.
        if (cardCost > -1 || (!isEnemy && characterData.GetLocalizedSubtype() != null))
        {
            stringBuilder.Append("<i>");
            if (cardCost > -1)
            {
                var costFormatStr = "EmberFormat".Localize();
                stringBuilder.AppendFormat(costFormatStr, cardCost);
                stringBuilder.Append(spaceTextFormat);
                var subTypeStr = "UnitSubtypeFormat".Localize();
                stringBuilder.AppendFormat(subTypeStr, characterData.GetLocalizedSubtype());
            }
            else if (!isEnemy && characterData.GetLocalizedSubtype() != null)
            {
                stringBuilder.Append(characterData.GetLocalizedSubtype());
            }
            stringBuilder.Append("</i>");
            stringBuilder.AppendLine();
        }
        string startStatCardText = characterData.GetStartingStatusEffectText();
        if (!string.IsNullOrEmpty(startStatCardText))
        {
            stringBuilder.AppendLine(startStatCardText);
        }
        string cardText;
        // The card text is built with null for both middle arguments, and any empty result is
        // skipped.
        characterData.GetCharacterCardText(out cardText, null, null, saveManager);
        if (!string.IsNullOrEmpty(cardText))
        {
            stringBuilder.AppendLine(cardText);
        }
        int attack = characterData.GetAttackDamage();
        int health = characterData.GetHealth();
        // The adjustment is added to the base stats. For example, attack 3 with attackAdjustment 2
        // shows 5.
        if (statAdjustment != null)
        {
            attack += statAdjustment.attackAdjustment;
            health += statAdjustment.healthAdjustment;
        }
        string formatStr = "AttackFormat".Localize();
        stringBuilder.AppendFormat(formatStr, attack);
        stringBuilder.Append(spaceTextFormat);
        string formatStr2 = "HealthFormat".Localize();
        stringBuilder.AppendFormat(formatStr2, health);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// A null card adds nothing. The card's ID is the tooltip key, and the title is the fixed
    /// add-battle-card title.
    /// </summary>
    private static void TryAddCardTooltip(TooltipContainer tooltipContainer, CardData cardData, CardState cardState = null, SaveManager saveManager = null)
    {
        if (cardData != null)
        {
            string tooltipTitle = "CardEffectAddBattleCard_TooltipTitle".Localize();
            var tooltipContent = CardTooltipContainer.GetTooltipContentForGeneratedCard(cardData, cardState, saveManager);
            var tooltip = tooltipContainer.InstantiateTooltip(cardData.GetID());
            tooltip?.Set(tooltipTitle, tooltipContent);
        }
    }
    /// <summary>
    /// One builder shared by both content formatters across all instances. Each call clears it
    /// before writing.
    /// </summary>
    private static StringBuilder stringBuilder = new StringBuilder();
    public static string GetTooltipContentForGeneratedCard(CardData cardData, CardState cardState = null, SaveManager saveManager = null)
    {
        // Spawner cards are described as their spawned unit, with the card's cost passed in, so
        // the cost and subtype line appears.
        if (cardData.IsSpawnerCard())
        {
            return GetTooltipContentForGeneratedCharacter(cardData.GetSpawnCharacterData(),saveManager, cardData.GetCost());
        }

        string spaceTextFormat = "TextFormat_SpaceBetweenItems".Localize();
        stringBuilder.Clear();
        stringBuilder.AppendFormat("<b>{0}</b>", cardData.GetName());
        stringBuilder.AppendLine();
        stringBuilder.Append("<i>");
        string formatStr = "EmberFormat".Localize();
        stringBuilder.AppendFormat(formatStr, cardData.GetCost());
        stringBuilder.Append(spaceTextFormat);
        stringBuilder.Append(cardData.GetCardType().GetCardText());
        stringBuilder.Append("</i>");
        // Blight cards show only the name, cost and type. All other types add the card text on a
        // new line, built from a fresh CardState when none is given.
        if (cardData.GetCardType() != CardType.Blight)
        {
            stringBuilder.AppendLine();
            if (cardState == null)
            {
                cardState = new CardState(cardData);
            }
            // Double line breaks in the card text become the localized spacer, which keeps the
            // text compact.
            stringBuilder.Append(cardState.GetCardText((CardStatistics)null).Replace("<br><br>", spaceTextFormat));
        }
        
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Runs only when the card is not in the hand state. Card lore keys are added first and then
    /// the spawned character's lore keys. Each key without a translation logs a warning and is
    /// skipped.
    /// </summary>
    private void AddCardLoreTooltips(CardState cardState) {

        if (parentCardUI.GetUIState() != CardUI.CardUIState.Hand)
        {
            foreach (string key in cardState.GetCardLoreTooltipKeys())
            {
                if (!key.HasTranslation())
                {
                    Log.Warning(LogGroups.Localization, "Card lore tooltip mising localization. Card = " + cardState.GetAssetName());
                    continue;
                }
                // The title is null, the body is the localized key, and the key also identifies
                // the tooltip. It goes through ShowTooltip rather than InstantiateTooltip.
                TooltipContent tooltipContent = new TooltipContent(null, key.Localize(), TooltipDesigner.TooltipDesignType.LoreHerzal, key);
                this.ShowTooltip(tooltipContent);
            }

            CharacterData characterData = cardState.GetSpawnCharacterData();

            if (characterData != null) {
                foreach (string key in characterData.GetCharacterLoreTooltipKeys())
                {
                    if (!key.HasTranslation())
                    {
                        Log.Warning(LogGroups.Localization, "Character lore tooltip mising localization. Character = " + characterData.name);
                        continue;
                    }
                    TooltipContent tooltipContent = new TooltipContent(null, key.Localize(), TooltipDesigner.TooltipDesignType.LoreHerzal, key);
                    this.ShowTooltip(tooltipContent);
                }
            }
        }
    }
}
