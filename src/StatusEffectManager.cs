/*
 * Turns status ids into status state objects, runs a character's status effects for one trigger
 * stage in trigger order, and maps ids to localization keys and icon display data. It creates each
 * state by reflection from the state class name stored in the configured data. It registers itself
 * with the dependency injector on Start and as the static Instance. It gets its relic manager,
 * room manager and accessibility colors through the client callbacks, so Create, the trigger
 * methods and the icon lookups rely on those providers having arrived. Trigger processing yields
 * to room selection before removals and VFX, so it must run as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public sealed class StatusEffectManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Keys are lowercase status ids, and every lookup lowercases the id before checking. Values
    /// are key prefixes that the localization methods extend with a suffix. For example, "Poison"
    /// becomes "poison", which gives "StatusEffect_Poison_CardText".
    /// </summary>
    public static readonly Dictionary<string, string> StatusIdToLocalizationExpression =
        new ()
        {
            {"rooted", "StatusEffect_Rooted"},
            {"haste", "StatusEffect_Haste"},
            {"spikes", "StatusEffect_Spikes"},
            {"armor", "StatusEffect_Armor"},
            {"regen", "StatusEffect_Regen"},
            {"poison", "StatusEffect_Poison"},
            {"exploit poison", "StatusEffect_ExploitPoison"},
            {"ambush", "StatusEffect_Ambush"},
            {"multistrike", "StatusEffect_Multistrike"},
            {"dazed", "StatusEffect_Dazed"},
            {"buff", "StatusEffect_Buff"},
            {"debuff", "StatusEffect_Debuff"},
            {"spell weakness", "StatusEffect_SpellWeakness"},
            // spell weakness is increased damage taken for spells only
            {"damage shield", "StatusEffect_DamageShield"},
            {"relentless", "StatusEffect_Relentless"},
            // relentless gives the monster immunity to rooted
            {"attractdamage", "StatusEffect_AttractDamage"},
            {"heal multiplier", "StatusEffect_HealMultiplier"},
            {"heal immunity", "StatusEffect_HealImmunity"},
            {"ephemeral", "StatusEffect_Ephemeral"},
            {"hunter", "StatusEffect_Hunter"},
            {"captured_soul", "StatusEffect_CapturedSoul"},
            {"stygian_blessing", "StatusEffect_StygianBlessing"},
            {"stealth", "StatusEffect_Stealth"},
            {"inert", "StatusEffect_Inert"},
            {"spark", "StatusEffect_Spark"},
            {"lifesteal", "StatusEffect_Lifesteal"},
            {"splash", "StatusEffect_Splash"},
            {"scorch", "StatusEffect_Scorch"},
            {"inedible", "StatusEffect_Inedible"},
            {"immune", "StatusEffect_Immune"},
            {"immobile", "StatusEffect_Immobile"},
            {"revive", "StatusEffect_Revive"}, // when dies revives this character again.
            {"endless", "StatusEffect_Endless"},
            {"silenced", "StatusEffect_Silenced"},
            {"spell shield", "StatusEffect_SpellShield"}, // Prevents spell cards from dealing damage.
            {"trample", "StatusEffect_Trample"},
            {"cardless", "StatusEffect_Cardless"},
            {"fragile", "StatusEffect_Fragile"},
            {"hatch", "StatusEffect_Hatch"},
            {"corrupt_poison", "StatusEffect_CorruptPoison"},
            {"corrupt_regen", "StatusEffect_CorruptRegen"},
            {"untouchable", "StatusEffect_Untouchable"},
            {"eatmany", "StatusEffect_Eatmany"},
            {"melee weakness", "StatusEffect_MeleeWeakness"},
            {"cleardebuff", "StatusEffect_ClearDebuff"},
            {"shard_upgrade", "StatusEffect_ShardUpgrade"},
            {"pyrelock", "StatusEffect_PyreLock"},
        };

    /// <summary>
    /// Set in Start and cleared in OnDestroy only if it still points at the same object, so a newer
    /// manager's Instance is kept.
    /// </summary>
    public static StatusEffectManager Instance { get; private set; }

    /// <summary>
    /// Source list for Create and for the lookups by id and by state name; the first matching entry
    /// wins.
    /// </summary>
    [SerializeField] private StatusEffectsData statusEffectsData;
    /// <summary>
    /// Resolves status ids, triggers, card effects and room modifiers to icons, using the current
    /// accessibility colors.
    /// </summary>
    [SerializeField] private StatusEffectsDisplayData displayData;

    /// <summary>
    /// Filled and cleared by the IClient callbacks below. It is passed to every state in Create and
    /// queried for removal suppression while triggering.
    /// </summary>
    private RelicManager relicManager;
    /// <summary>
    /// Copied from the preferences manager when that provider arrives; ProviderRemoved does not
    /// clear it.
    /// </summary>
    private PreferencesManager.AccessibilityColors accessibilityColors;
    private RoomManager roomManager;

    private void Start()
    {
        AppManager.LogManagerStartBegin(GetType());
        
        DepInjector.AddProvider(this);
        Instance = this;
        
        AppManager.LogManagerStartEnd(GetType());
    }

    private void OnDestroy()
    {
        DepInjector.Remove<StatusEffectManager>(this);

        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Matches ids without regard to case, so "Rooted" finds "rooted". It instantiates the class
    /// named by the data through System.Type.GetType, so that name must resolve to a
    /// StatusEffectState type with a parameterless constructor. Setup receives the current
    /// relicManager. An unknown id logs an error and returns null.
    /// </summary>
    public StatusEffectState Create(string statusId, CharacterState character)
    {
        var statusEffects = this.statusEffectsData.GetStatusEffectData();
        for (var i = 0; i < statusEffects.Count; i++)
        {
            var statusEffect = statusEffects[i];
            if (statusEffect.GetStatusId().ToLowerInvariant() == statusId.ToLowerInvariant())
            {
                var statusEffectState = (StatusEffectState)System.Activator.CreateInstance(
                    System.Type.GetType(statusEffect.GetStatusEffectStateName()));
                statusEffectState.Setup(statusEffect, relicManager, character);
                return statusEffectState;
            }
        }

        Log.Error(LogGroups.Gameplay, "Could not find status effect with ID: " + statusId);
        return null;
    }

    public StatusEffectsData GetAllStatusEffectsData()
    {
        return statusEffectsData;
    }

    /// <summary>
    /// Compares the state class name exactly and case-sensitively; returns null and logs when
    /// nothing matches.
    /// </summary>
    public StatusEffectData GetStatusEffectData(string statusEffectStateName)
    {
        foreach (StatusEffectData statusEffect in this.statusEffectsData.GetStatusEffectData())
        {
            if (statusEffect.GetStatusEffectStateName() == statusEffectStateName)
            {
                return statusEffect;
            }
        }

        Log.Error(LogGroups.Gameplay,
            "Could not find status effect state with name: " + statusEffectStateName);
        return null;
    }

    public StatusEffectData GetStatusEffectDataById(string statusId)
    {
        return GetStatusEffectDataById(statusEffectsData, statusId);
    }

    /// <summary>
    /// Unlike Create, this comparison is exact and case-sensitive, so "Poison" does not find
    /// "poison" here. It returns null and logs on a miss. The static form lets callers search a
    /// data set other than this manager's.
    /// </summary>
    public static StatusEffectData GetStatusEffectDataById(StatusEffectsData statusEffectsData, string statusId)
    {
        foreach (StatusEffectData statusEffect in statusEffectsData.GetStatusEffectData())
        {
            if (statusEffect.GetStatusId() == statusId)
            {
                return statusEffect;
            }
        }

        Log.Error(LogGroups.Gameplay,
            "Could not find status effect state with status Id: " + statusId);
        return null;
    }

    /// <summary>
    /// Ascending by trigger order, so an effect with order 1 runs before one with order 5.
    /// </summary>
    private static int CompareTriggerOrder(CharacterState.StatusEffectStack a, CharacterState.StatusEffectStack b)
    {
        return a.State.GetTriggerOrder().CompareTo(b.State.GetTriggerOrder());
    }

    /// <summary>
    /// Walks the character's effects in trigger order. For each one whose stage matches and whose
    /// TestTrigger passes, it handles removal or shows the icon, then runs Trigger and feeds the
    /// results forward. inputTriggerParams is changed in place, so later effects see what earlier
    /// ones produced.
    /// </summary>
    public IEnumerator TriggerStatusEffectOnUnit(
        StatusEffectData.TriggerStage triggerStage,
        CharacterState characterState,
        StatusEffectState.InputTriggerParams inputTriggerParams,
        StatusEffectState.OutputTriggerParams outputTriggerParams)
    {
        // Starts unset so a caller reading it after an empty effect list sees false.
        outputTriggerParams.statusTriggered = false;

        characterState.GetStatusEffects(out List<CharacterState.StatusEffectStack> effects);
        // Sorts in place, so the order given by GetStatusEffects is not kept in the list.
        effects.Sort(CompareTriggerOrder);
        foreach (var item in effects)
        {
            // Don't process any further if the character dies from the last trigger.
            if (characterState.IsDestroyed)
            {
                break;
            }

            StatusEffectState statusEffect = item.State;
            if (statusEffect != null)
            {
                // For a treasure collector at the dazed combat-turn stage, rooted runs even when
                // that stage is not among its valid stages. In this case its stacks are not
                // removed below.
                bool collectorOnCombatTurnDazedIsRooted =
                    characterState.IsTreasureCollector() && triggerStage == StatusEffectData.TriggerStage.OnCombatTurnDazed && statusEffect is StatusEffectRootedState;
                if (statusEffect.IsValidTriggerStage(triggerStage) || collectorOnCombatTurnDazedIsRooted)
                {
                    // Cleared before each test so one effect's outcome does not carry into the
                    // next.
                    outputTriggerParams.statusTriggered = false;
                    if (statusEffect.TestTrigger(inputTriggerParams, outputTriggerParams))
                    {
                        RelicState suppressingRelic = null;
                        // check for relic suppression
                        if (relicManager.GetShouldRemove(statusEffect.GetRemoveWhenTriggered() ||
                                                         statusEffect.GetRemoveWhenTriggeredAfterCardPlayed()
                                                         || statusEffect.GetRemoveAtEndOfTurnIfTriggered(),
                                statusEffect.GetStatusId(), characterState, out suppressingRelic))
                        {
                            // Deferred removal modes take priority: removal after the card is
                            // played, then removal at end of turn, and only otherwise immediate
                            // removal.
                            if (statusEffect.GetRemoveWhenTriggeredAfterCardPlayed())
                            {
                                statusEffect.SetMarkForRemovalAfterCardPlayed(true);
                            }
                            else if (statusEffect.GetRemoveAtEndOfTurnIfTriggered())
                            {
                                statusEffect.SetRemoveAtEndOfTurn(true);
                            }
                            else
                            {
                                // Selects the character's room before removing stacks so the
                                // change happens in the room on view. This is skipped in preview
                                // mode or when the character has no spawn point.
                                if (!characterState.PreviewMode && characterState.GetSpawnPoint() != null)
                                {
                                    yield return this.roomManager.GetRoomUI()
                                        .SetSelectedRoom(
                                            characterState.GetSpawnPoint().GetRoomOwner().GetRoomIndex(), false);
                                }

                                if (!collectorOnCombatTurnDazedIsRooted)
                                {
                                    // Removes only as many stacks as the effect reported through
                                    // the output parameters, not necessarily all of them.
                                    characterState.RemoveStatusEffect(statusEffect.GetStatusId(), false,
                                        outputTriggerParams.GetNumStacks());
                                }
                            }
                        }
                        else
                        {
                            // The icon is shown only when the effect did not suppress it and its
                            // triggered VFX has a prefab for the character's current facing.
                            if (!outputTriggerParams.supressStatusEffectIcon)
                            {
                                VfxAtLoc vfxAtLoc = statusEffect?.GetSourceStatusEffectData()?.GetOnTriggeredVFX();
                                if (vfxAtLoc != null && vfxAtLoc.GetVfxPrefab(characterState.GetFacing()) != null)
                                {
                                    if (!characterState.PreviewMode && characterState.GetSpawnPoint() != null)
                                    {
                                        yield return roomManager.GetRoomUI()
                                            .SetSelectedRoom(characterState.GetSpawnPoint().GetRoomOwner().GetRoomIndex(), false);
                                    }

                                    characterState.ShowStatusEffectIcon(statusEffect.GetStatusId(), false);
                                }
                            }
                        }

                        // Lets Trigger and OnTriggered see the relic. For example, poison forwards
                        // it to ApplyDamageToTarget.
                        inputTriggerParams.suppressingRelic = suppressingRelic;
                        yield return statusEffect.Trigger(inputTriggerParams, outputTriggerParams);
                        // Copies this effect's outputs into the inputs, so the next effect in
                        // order works from the changed values.
                        inputTriggerParams.PropagateOutputResults(outputTriggerParams);
                        suppressingRelic = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the same ordered TestTrigger pass as TriggerStatusEffectOnUnit, without calling
    /// Trigger, without removing anything and without yielding. statusTriggered is set to true when
    /// any effect passes and is never reset here, so a true value already in the output stays true.
    /// </summary>
    public bool TestTriggerStatusEffects(
        StatusEffectData.TriggerStage triggerStage,
        CharacterState characterState,
        StatusEffectState.InputTriggerParams inputTriggerParams,
        StatusEffectState.OutputTriggerParams outputTriggerParams)
    {
        characterState.GetStatusEffects(out List<CharacterState.StatusEffectStack> effects);
        effects.Sort(CompareTriggerOrder);
        foreach (var item in effects)
        {
            StatusEffectState statusEffect = item.State;
            if (statusEffect.IsValidTriggerStage(triggerStage))
            {
                if (statusEffect.TestTrigger(inputTriggerParams, outputTriggerParams))
                {
                    outputTriggerParams.statusTriggered = true;
                    inputTriggerParams.PropagateOutputResults(outputTriggerParams);
                }
            }
        }

        return outputTriggerParams.statusTriggered;
    }

    public static bool ShouldShowTooltipOnCharacter(string statusId, CharacterState character)
    {
        // A pyre heart shows a tooltip only for armor; every other character shows one for any
        // status.
        if (character.IsPyreHeart())
        {
            if (statusId != "armor")
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns localized display text. The stacked key is used when showStacks is set and either
    /// the count exceeds one or the text is for a card body, and that text is formatted with
    /// stackCount. For example, "poison" with 3 stacks localizes
    /// "StatusEffect_Poison_Stack_CardText" and formats it with 3. A null or unknown id logs an
    /// error and returns the id itself.
    /// </summary>
    public static string GetLocalizedName(
        string statusId,
        int stackCount = 1,
        bool inBold = false,
        bool showStacks = true,
        bool inCardBodyText = false)
    {
        string lowerStatusId = statusId?.ToLowerInvariant();
        if (lowerStatusId != null && StatusIdToLocalizationExpression.ContainsKey(lowerStatusId))
        {
            string statusLocalized;
            if ((stackCount > 1 || inCardBodyText) && showStacks)
            {
                statusLocalized = (StatusIdToLocalizationExpression[lowerStatusId] + "_Stack_CardText").Localize();
                statusLocalized = string.Format(statusLocalized, stackCount);
            }
            else
            {
                statusLocalized = (StatusIdToLocalizationExpression[lowerStatusId] + "_CardText").Localize();
            }

            // Wraps the text in bold rich-text tags.
            if (inBold)
            {
                statusLocalized = "<b>" + statusLocalized + "</b>";
            }

            return statusLocalized;
        }

        Log.Error(LogGroups.Gameplay, "Missing localization for status Id: " + statusId);
        return statusId;
    }

    /// <summary>
    /// Returns a key, not localized text. An unknown id logs an error and returns the id unchanged.
    /// A null id throws on ToLowerInvariant.
    /// </summary>
    public static string GetLocalizedCardTooltipTextKey(string statusId)
    {
        string lowerStatusId = statusId.ToLowerInvariant();
        if (StatusIdToLocalizationExpression.ContainsKey(lowerStatusId))
        {
            string value = lowerStatusId;
            if (StatusIdToLocalizationExpression.TryGetValue(lowerStatusId, out string localised))
            {
                value = localised;
            }
            return value + "_CardTooltipText";
        }

        Log.Error(LogGroups.Gameplay, "Missing card tooltip localization for status Id: " + statusId);
        return statusId;
    }

    /// <summary>
    /// Builds the character tooltip key in the same way, using the "_CharacterTooltipText" suffix.
    /// </summary>
    public static string GetLocalizedCharacterTooltipTextKey(string statusId)
    {
        string lowerStatusId = statusId.ToLowerInvariant();
        if (StatusIdToLocalizationExpression.ContainsKey(lowerStatusId))
        {
            return StatusIdToLocalizationExpression[lowerStatusId] + "_CharacterTooltipText";
        }

        Log.Error(LogGroups.Gameplay, "Missing character tooltip localization for status Id: " + statusId);
        return statusId;
    }

    /// <summary>
    /// A null result means either that the status has no notification translation or that the id is
    /// unknown; only the unknown case is logged.
    /// </summary>
    public static string GetLocalizedNotificationText(string statusId)
    {
        string lowerStatusId = statusId.ToLowerInvariant();
        if (StatusIdToLocalizationExpression.ContainsKey(lowerStatusId))
        {
            string notificationKey = StatusIdToLocalizationExpression[lowerStatusId] + "_NotificationText";
            if (notificationKey.HasTranslation() == false)
            {
                return null;
            }

            return notificationKey.Localize();
        }

        Log.Error(LogGroups.Gameplay, "Missing localization for status Id: " + statusId);
        return null;
    }

    /// <summary>
    /// Uses the case-sensitive id lookup; a miss passes null data on to the display data.
    /// </summary>
    public StatusEffectsDisplayData.IconDisplayData GetIconDisplayData(string statusId)
    {
        StatusEffectData statusEffect = this.GetStatusEffectDataById(statusId);
        return displayData.GetDisplayData(statusEffect, accessibilityColors);
    }

    public StatusEffectsDisplayData.IconDisplayData GetIconDisplayData(CardTriggerEffectState cardTriggerState)
    {
        return displayData.GetDisplayData(cardTriggerState.GetTrigger(), accessibilityColors);
    }

    public StatusEffectsDisplayData.IconDisplayData GetIconDisplayData(CharacterTriggerState triggerState)
    {
        return displayData.GetDisplayData(triggerState, accessibilityColors);
    }

    public CharacterTriggerData.DisplayCategory GetDisplayCategory(CharacterTriggerData triggerData)
    {
        return displayData.GetDisplayCategory(triggerData);
    }

    public StatusEffectsDisplayData.IconDisplayData GetIconDisplayData(IRoomStateModifier roomStateModifier)
    {
        return displayData.GetDisplayData(roomStateModifier, accessibilityColors);
    }

    /// <summary>
    /// Resolves the icon display data and converts it into a TextMeshPro sprite tag for inline rich
    /// text. The overloads below do the same for triggers, card effects and room modifiers.
    /// </summary>
    public string GetTMPSpriteTag(string statusId)
    {
        StatusEffectData statusEffect = this.GetStatusEffectDataById(statusId);
        return StatusEffectsDisplayData.GetTMPSpriteTag(displayData.GetDisplayData(statusEffect, accessibilityColors));
    }

    public string GetTMPSpriteTag(CharacterTriggerState characterTriggerState)
    {
        return StatusEffectsDisplayData.GetTMPSpriteTag(
            displayData.GetDisplayData(characterTriggerState, accessibilityColors));
    }

    public string GetTMPSpriteTag(CharacterTriggerData characterTriggerData)
    {
        return StatusEffectsDisplayData.GetTMPSpriteTag(
            displayData.GetDisplayData(characterTriggerData, accessibilityColors));
    }

    public string GetTMPSpriteTag(CharacterTriggerData.Trigger trigger)
    {
        return StatusEffectsDisplayData.GetTMPSpriteTag(displayData.GetDisplayData(trigger, accessibilityColors));
    }

    public string GetTMPSpriteTag(CardTriggerType cardTrigger)
    {
        return StatusEffectsDisplayData.GetTMPSpriteTag(displayData.GetDisplayData(cardTrigger, accessibilityColors));
    }

    public string GetTMPSpriteTag(CardEffectData cardEffectData)
    {
        return StatusEffectsDisplayData.GetTMPSpriteTag(
            displayData.GetDisplayData(cardEffectData, accessibilityColors));
    }

    public string GetTMPSpriteTag(IRoomStateModifier roomStateModifier)
    {
        return StatusEffectsDisplayData.GetTMPSpriteTag(displayData.GetDisplayData(roomStateModifier,
            accessibilityColors));
    }

    public bool ShouldDisplayAsTriggerIcon(CharacterTriggerState triggerState)
    {
        return displayData.ShouldDisplayAsTrigger(triggerState);
    }

    public RelicManager GetRelicManager()
    {
        return relicManager;
    }

    #region IClient Implementation

    /// <summary>
    /// Called for each provider that appears. MapProvider fills a reference only when the provider
    /// has the matching type. The accessibility colors are read only at this moment.
    /// </summary>
    public void NewProviderAvailable(IProvider newProvider)
    {
        DepInjector.MapProvider(newProvider, ref relicManager);
        DepInjector.MapProvider(newProvider, ref roomManager);
        if (newProvider is PreferencesManager prefsMgr)
        {
            accessibilityColors = prefsMgr.GetAccessibilityColors();
        }
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    /// <summary>
    /// Clears the matching references. accessibilityColors keeps its last value.
    /// </summary>
    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider(removeProvider, ref relicManager);
        DepInjector.UnmapProvider(removeProvider, ref roomManager);
    }

    #endregion
}
