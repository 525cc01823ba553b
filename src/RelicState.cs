/*
 * Per-run state of a relic, built from a RelicData by Setup. Setup copies the data's id, keys,
 * icon and tooltip settings and creates one IRelicEffect per effect entry by reflection on the
 * effect's class name. Gameplay hooks such as OnCharacterAdded, OnCharacterStatusEffectApplied and
 * ApplyCardStateModifiers walk those effects in order and act only on those whose conditions hold
 * for the given CardStatistics. The source RelicData answers the divine, covenant, sin and
 * achievement queries, and each of these gives false when no source was set. The localization and
 * effect-count members let the text system read this relic's values and effects.
 */
using LansaLix;
using LansaLix.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds all the information required to resolve a relic for a playthrough.
/// </summary>
[Serializable]
public class RelicState : ILocalizationEffectPower
{
    /// <summary>
    /// Data ID of the RelicData.
    /// </summary>
    [SerializeField, HideInInspector] string relicDataID;

    /// <summary>
    /// Written and read only through SetAcquireTriggered and GetAcquireTriggered.
    /// </summary>
    bool acquireTriggered;

    string assetName;
    string nameKey;
    string descriptionKey;
    string relicActivatedKey;
    List<string> relicLoreTooltipKeys;
    RelicData.RelicLoreTooltipStyle relicLoreTooltipStyle;
    Sprite icon;
    public string RelicTypeKey { get; private set; }
    /// <summary>
    /// Filled by SetupEffects in the order of the data's effect entries, which is also the order in
    /// which every hook below runs them.
    /// </summary>
    List<IRelicEffect> effects = new List<IRelicEffect>();

    // Keep track of the data that created this state; this is for legacy support and state variations
    // on committedState. Use the appropriately named variation states instead of using this.
    RelicData _srcData;

    /// <summary>
    /// Until Setup runs, effects is empty, the keys are null and _srcData is null.
    /// </summary>
    public RelicState()
    {
    }

    public RelicState(RelicData relicData)
    {
        this.Setup(relicData);
    }

    public void Setup(RelicData relicData)
    {
        // Uses null rules, so no balance-editing mutations are registered.
        Setup(relicData, null);
    }

    public void Setup(RelicData relicData, MutableRules mutableRules = null)
    {
        Log.Verbose(LogGroups.Gameplay, "Running RelicState.Setup for " + relicData.GetAssetKey());

        _srcData = relicData;
        relicDataID = relicData.GetID();
        assetName = relicData.GetAssetKey();
        nameKey = relicData.GetNameKey();
        descriptionKey = relicData.GetDescriptionKey();
        icon = relicData.GetIcon();
        relicActivatedKey = relicData.GetRelicActivatedKey();
        relicLoreTooltipKeys = relicData.GetRelicLoreTooltipKeys();
        relicLoreTooltipStyle = relicData.GetRelicLoreTooltipStyle();

        SetupEffects(relicData, mutableRules);

        RelicTypeKey = relicData.RelicTypeKey;
    }

    void SetupEffects(RelicData relicData, MutableRules mutableRules)
    {
        var relicEffects = relicData.GetEffects();
        foreach (var effectData in relicEffects) {
            // The effect's class name is resolved with Type.GetType, and the new instance is
            // initialized with this state and its data before being stored.
            var effectState = Activator.CreateInstance(Type.GetType(effectData.GetEffectClassName())) as IRelicEffect;

            effectState.Initialize(this, relicData, effectData);
            effects.Add(effectState);

            // see if it is relic that actively modifies the game states.
            // if so add it to the mutation list, to handle cases where the relic is removed from the run
            // but game state (like statuses on the character) persists, which means we need to undo those state changes.
            if (mutableRules != null)
            {
                // Only effects that also implement IBalanceEditingRelicEffect are registered, and
                // only when rules were passed in.
                if(effectState is IBalanceEditingRelicEffect editingEffect)
                {
                    mutableRules.AddMutation(editingEffect);
                }
            }
        }
    }

    public string GetRelicDataID()
    {
        return relicDataID;
    }

    public void SetAcquireTriggered(bool triggered)
    {
        acquireTriggered = triggered;
    }

    public bool GetAcquireTriggered()
    {
        return acquireTriggered;
    }

    public string GetAssetName()
    {
        return assetName;
    }

    public string GetName()
    {
        // Localizes on every call, using the key copied at Setup.
        return nameKey.Localize();
    }

    public string GetDescription(RelicManager relicManager = null)
    {
        // Without a translation the description is empty; with one, it is localized through a
        // context built from this state and the relic manager, which may be null.
        if (descriptionKey.HasTranslation())
        {
            var cardEffectContext = new CardEffectLocalizationContext(this, relicManager, null, null);
            return descriptionKey.Localize(cardEffectContext);
        }
        return string.Empty;
    }

    public bool GetContainsMetaCondition()
    {
        // Ors the flag over all effects: true when any single effect reports a meta condition, and
        // false when there are no effects.
        bool contains = false;
        foreach (var effect in GetEffects())
        {
            contains |= effect.ContainsMetaCondition;
        }
        return contains;
    }

    public string GetConditionCountDisplay(CardStatistics cardStatistics)
    {
        var str = new StringBuilder();
        foreach (var effect in GetEffects())
        {
            // Every effect appends to the same builder, so the result is their text in effect
            // order, and empty when none append.
            effect.AppendConditionCountDisplay(str, cardStatistics);
        }
        return str.ToString();
    }

    public Sprite GetIcon()
    {
        return icon;
    }

    public string GetRelicActivatedKey()
    {
        return relicActivatedKey;
    }

    public List<string> GetRelicLoreTooltipKeys(out RelicData.RelicLoreTooltipStyle style)
    {
        style = relicLoreTooltipStyle;
        return relicLoreTooltipKeys;
    }

    public List<IRelicEffect> GetEffects()
    {
        return effects;
    }

    /// <summary>
    /// These three properties give false when the state has no source data.
    /// </summary>
    public bool IsDivineVariant => _srcData != null && _srcData.IsDivineVariant();

    public bool FromCovenant => _srcData != null && _srcData is CovenantData;

    public bool FromSin => _srcData != null && _srcData is SinsData;

    public List<T> GetEffectsOfType<T>() where T : IRelicEffect
    {
        // The capacity is the full effect count as an upper bound; the matches keep effect order.
        var result = new List<T>(effects.Count);
        foreach (var effect in effects)
            if (effect is T t)
                result.Add(t);
        return result;
    }

    public IEnumerator OnCharacterAdded(CharacterState characterState, CardState fromCard, RelicManager relicManager, SaveManager saveManager, CardStatistics cardStatistics, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
    {
        foreach (var effect in effects) {
            if (effect.AreConditionsTrue(cardStatistics))
            {
                // Each effect's coroutine is yielded in turn, so in a Unity coroutine the next
                // effect starts only after the previous one finishes.
                yield return effect.OnCharacterAdded(characterState, fromCard, relicManager, saveManager, playerManager, roomManager, combatManager, cardManager);
            }
        }
    }

    // returns the amount to adjust max health with: including defense effects
    public CharacterStatAdjustment GetCharacterStatAdjustmentsForPreview(CharacterData characterData, CardStatistics cardStatistics, Team.Type team, RelicManager relicManager)
    {
        CharacterStatAdjustment statAdjustment = new CharacterStatAdjustment();
        foreach (var effect in effects)
        {
            // Only effects implementing ICharacterStatAdjustmentRelicEffect whose conditions hold
            // contribute, and their adjustments are summed into one result that stays at its
            // defaults when none apply.
            if (effect is ICharacterStatAdjustmentRelicEffect statAdjustEffect && effect.AreConditionsTrue(cardStatistics))
            {
                statAdjustment.Add(statAdjustEffect.GetStatAdjustment(characterData, team, relicManager));
            }
        }
        return statAdjustment;
    }

    public void OnCharacterStatusEffectApplied(CharacterState characterState, StatusEffectState statusEffectState, RelicManager relicManager, CardStatistics cardStatistics, SaveManager saveManager, bool spawnEffect)
    {
        foreach (var effect in effects) {
            if (effect.AreConditionsTrue(cardStatistics) )
            {
                // In preview mode only effects flagged CanApplyInPreviewMode run; outside preview
                // mode every effect whose conditions hold runs.
                if (!saveManager.PreviewMode || effect.CanApplyInPreviewMode)
                {
                    effect.OnCharacterStatusEffectApplied(characterState, statusEffectState, relicManager, saveManager, spawnEffect);
                }
            }
        }
    }

    public void ApplyCardStateModifiers(CardState cardState, CardStatistics cardStatistics, RelicManager relicManager, SaveManager saveManager, CardManager cardManager)
    {
        foreach (var relicEffect in effects)
        {
            if (relicEffect is ICardModifierRelicEffect relicModifierEffect)
            {
                // The && short-circuits, so the modifier is not called when conditions fail, and
                // the relic is reported as triggered only when the modifier returns true.
                if (relicEffect.AreConditionsTrue(cardStatistics) && relicModifierEffect.ApplyCardStateModifiers(cardState, saveManager, cardManager, relicManager))
                {
                    relicManager.NotifyRelicTriggered(this, relicEffect);
                }
            }
        }
    }

    public bool IgnoreForNoRelicAchievement()
    {
        if(_srcData != null)
        {
            if(_srcData is CollectableRelicData collectableRelic)
            {
                // Only collectable relic data can opt out; other source types, or no source, give
                // false.
                return collectableRelic.IgnoreForNoRelicAchievement();
            }
        }
        return false;
    }

    #region ITooltipSource Interface

    public string GetDebugName()
    {
        return assetName;
    }
    #endregion ITooltipSource Interface

    #region IStatusEffect Interface

    public int GetNumEffects()
    {
        return effects.Count;
    }

    public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
    {
        // effectIdx indexes the effects in setup order, so an index outside 0 to GetNumEffects() -
        // 1 throws.
        return effects[effectIdx].GetCardEffectDataOrState();
    }

    public int GetNumTraits()
    {
        // Relic states expose no traits: the count is 0 and every index gives null.
        return 0;
    }

    public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx)
    {
        return null;
    }
    #endregion IStatusEffect Interface

    #region  ILocalizationEffectPower

    public string GetLocalizationParameterValue(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
    {
        // Delegates to the shared card text replacement, passing true as its final argument.
        return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, param, true);
    }

    public int? GetLocalizationParameterPluralAmount(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
    {
        // The found flag is discarded, and the nullable amount is returned as is.
        return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, param, out bool valueFound);
    }

    #endregion ILocalizationEffectPower

    public int GetCardPlayedCostStatModifier()
    {
        return 0;
    }
}
