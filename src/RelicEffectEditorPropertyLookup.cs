/*
 * Maps relic effect class names to labels for the generic parameters in RelicEffectData, so each
 * effect can give those fields names that fit what it does with them. A Properties object holds
 * one string per parameter, named after the matching RelicEffectData field; a null string means
 * the effect gives no label for that parameter. The table is built once in a static initializer
 * and only read afterwards, through GetCustomizedProperties, which also reports whether a class
 * name has an entry.
 */
using System;
using System.Collections.Generic;

public static class RelicEffectEditorPropertyLookup
{
    /// <summary>
    /// Keys are plain class-name strings, so renaming an effect class without renaming its key
    /// makes the lookup miss. Each key must be unique, because the collection initializer calls
    /// Add, which throws on a duplicate and makes this class's static initialization fail. One
    /// parameter can get different labels per effect: paramInt is "Count" for
    /// RelicEffectAddBattleCardToHandOnUnitTrigger but "% Chance (out of 100)" for
    /// RelicEffectChanceAddEffectOnDamageCardPlayed. Entries built as new Properties() have every
    /// label null but still count as found.
    /// </summary>
    private static readonly Dictionary<string, Properties> _lookupTable = new Dictionary<string, Properties>() {
        {
            "RelicEffectAddBattleCardToHandOnUnitTrigger",
            new Properties {
                paramCardPool = "Card Pool",
                paramSourceTeam = "Source Team",
                paramInt = "Count",
                paramTrigger = "Trigger",
                paramCharacterSubtype = "Required Subtype",
                paramCardUpgradeData = "Temp Upgrade",
            }
        },
        {
            "RelicEffectAddCardSetStartOfRun",
            new Properties {
                paramBool = "Do not show at start?",
                paramCardSetBuilder = "Card Set Builder",
            }
        },
        {
            "RelicEffectAddCardsStartOfRun",
            new Properties {
                paramBool = "Get All Cards In Pool?",
                paramCardPool = "Card Pool",
            }
        },
        {
            "RelicEffectAddRelic",
            new Properties {
                paramRelic = "Relic",
            }
        },
        {
            "RelicEffectAddRelicStartOfRun",
            new Properties {
                paramRelic = "Starting Relic"
            }
        },
        {
            "RelicEffectAddSpellUpgradeSlot",
            new Properties()
        },
        {
            "RelicEffectAddStartingUpgradeToCardDrafts",
            new Properties {
                paramEnhancerPool = "Enhancer Rewards"
            }
        },
        {
            "RelicEffectAddStatusEffectOnEnterPyreRoom",
            new Properties {
                paramBool = "Ignore Bosses?",
                paramStatusEffects = "Status Effects",
            }
        },
        {
            "RelicEffectAddStatusEffectOnFrontRoomPositionChange",
            new Properties {
                paramSourceTeam = "Target Team",
                paramStatusEffects = "Status Effects"
            }
        },
        {
            "RelicEffectAddStatusEffectOnOtherStatusRemoved",
            new Properties {
                paramString = "Other Status ID",
                paramSourceTeam = "Target Team",
                paramStatusEffects = "Status Effects"
            }
        },
        {
            "RelicEffectAddStatusEffectOnSpawn",
            new Properties {
                paramSourceTeam = "Target Team",
                paramInt = "Restrict to Room Index",
                paramBool = "Restrict to Room?",
                paramString = "NoCard / OnlyFromCard",
                paramCharacterSubtype = "Required Subtype",
                paramExcludeCharacterSubtypes = "Excluded Subtypes",
                paramStatusEffects = "Status Effects"
            }
        },
        {
            "RelicEffectAddStatusEffectOnStatusApplied",
            new Properties {
                paramBool = "Add Only if Non-Zero Stacks?",
                paramSourceTeam = "Target Team",
                paramStatusEffects = "Status Effects"
            }
        },
        {
            "RelicEffectAddStatusEffectOnTurnStart",
            new Properties {
                paramSourceTeam = "Target Team",
                paramStatusEffects = "Status Effects",
                paramCharacterSubtype = "Required Subtype",
                paramInt = "Turn Count",
                paramBool = "Do Not Animate?",
            }
        },
        {
            "RelicEffectAddTempUpgrade",
            new Properties {
                paramSourceTeam = "Source Team",
                paramCardUpgradeData = "Temp Upgrade",
            }
        },
        {
            "RelicEffectAddTempUpgradeToRandomCardInHand",
            new Properties {
                paramCardType = "Card Type",
                paramInt = "Num Cards to Upgrade",
                paramCardUpgradeData = "Temp Upgrade",
            }
        },
        {
            "RelicEffectAddTrait",
            new Properties {
                paramCardType = "Card Type",
                paramSourceTeam = "Team",
                paramTraits = "Traits",
                paramExcludedTraits = "Excluded Traits"
            }
        },
        {
            "RelicEffectRemoveTempTraitFromHandAfterPlay",
            new Properties {
                paramCardType = "Card Type",
                paramSourceTeam = "Team",
                paramTraits = "Traits",
                paramBool = "Remove if Card has Non Temp Trait",
                paramExcludedTraits = "Additional Traits that Trigger"
            }
        },
        {
            "RelicEffectAddTrigger",
            new Properties {
                paramSourceTeam = "Source Team",
                paramCharacterSubtype = "Required Subtype",
                paramTriggers = "Triggers"
            }
        },
        {
            "RelicEffectAddUnitUpgradeSlot",
            new Properties()
        },
        {
            "RelicEffectAdjustAttackByStatusEffect",
            new Properties {
                paramSourceTeam = "Source Team",
                paramStatusEffects = "Status Effect",
                paramInt = "Multiplier"
            }
        },
        {
            "RelicEffectAutoselectTrainPath",
            new Properties()
        },
        {
            "RelicEffectBumpOnTurnEnd",
            new Properties {
                paramInt = "Bump Direction",
                paramSourceTeam = "Afflicted Team",
            }
        },
        {
            "RelicEffectCardUpgrade",
            new Properties {
                paramCardUpgradeData = "Card Upgrade",
            }
        },
        {
            "RelicEffectChanceAddEffectOnDamageCardPlayed",
            new Properties {
                paramInt = "% Chance (out of 100)",
                paramCardEffects = "Card Effects",
            }
        },
        {
            "RelicEffectChangeTreasureUnitCount",
            new Properties {
                paramInt = "Additional Unit Count"
            }
        },
        {
            "RelicEffectChangeNumCardsToApplyRandomDraftEnhancerTo",
            new Properties {
                paramInt = "Additional Enhanced Cards"
            }
        },
        {
            "RelicEffectCopyCardOnCardPlay",
            new Properties {
                paramCardType = "Card Type",
                paramTraits = "Required Traits",
                paramInt = "Number of Copies"
            }
        },
        {
            "RelicEffectDamageOnCardPlayed",
            new Properties {
                paramInt = "Damage",
                paramCardType = "Card Type",
                paramSourceTeam = "Team",
                paramTargetMode = "Target Mode",
                paramTraits = "Required Traits"
            }
        },
        {
            "RelicEffectDamageOnExhaust",
            new Properties {
                paramInt = "Damage",
                paramSourceTeam = "Target Team",
                paramTargetMode = "Target Mode"
            }
        },
        {
            "RelicEffectDamageOnMonsterSummoned",
            new Properties {
                paramInt = "Damage",
                paramSourceTeam = "Team",
                paramTargetMode = "Target Mode",
                paramAppliedVFX = "Applied VFX"
            }
        },
        {
            "RelicEffectDamageOrHealUnitsEndOfTurn",
            new Properties {
                paramSourceTeam = "Source Team (NONE for ALL)",
                paramInt = "HP Delta",
                paramBool = "Is Heal?"
            }
        },
        {
            "RelicEffectDisableRoomPreview",
            new Properties()
        },
        {
            "RelicEffectDisableShards",
            new Properties()
        },
        {
            "RelicEffectEnergyAndCardDrawOnUnitSpawned",
            new Properties {
                paramInt = "Energy",
                paramSourceTeam = "Team Filter"
            }
        },
        {
            "RelicEffectEnergyOnCardEarlyDiscard",
            new Properties {
                paramInt = "Energy"
            }
        },
        {
            "RelicEffectEnergyOnUnitSpawned",
            new Properties {
                paramInt = "Energy",
                paramSourceTeam = "Team Filter"
            }
        },
        {
            "RelicEffectEatMorselOnMorselPlayed",
            new Properties()
        },
        {
            "RelicEffectEmberOnUnitTrigger",
            new Properties {
                paramInt = "Ember Amount",
                paramTrigger = "Trigger",
                paramSourceTeam = "Source Team",
                paramCharacterSubtype = "Subtype"
            }
        },
        {
            "RelicEffectEnableGooglyEyes",
            new Properties()
        },
        {
            "RelicEffectModifyBackInRoomCharacterMaxAttackEachTurn",
            new Properties {
                paramInt = "Attack Modifier"
            }
        },
        {
            "RelicEffectModifyCardTypeCost",
            new Properties {
                paramInt = "Cost Modifier",
                paramCardType = "Card Type"
            }
        },
        {
            "RelicEffectModifyCharacterAttackDamage",
            new Properties {
                paramSourceTeam = "Source Team",
                paramCharacterSubtype = "Required Subtype",
                paramExcludeCharacterSubtypes = "Excluded Subtypes",
                paramInt = "Damage Amount",
                paramTrigger = "Trigger",
                paramCardType = "Card Type",
                paramBool = "Use Upgrade Data?",
                paramCardUpgradeData = "Card Upgrade"
            }
        },
        {
            "RelicEffectModifyCharacterAttackOrHealthPercentage",
            new Properties {
                paramInt = "% Modification, e.g. 10 for +10%",
                paramBool = "Apply to Health?",
                paramCharacterSubtype = "Character subtype"
            }
        },
        {
            "RelicEffectModifyEnergy",
            new Properties {
                paramInt = "Energy"
            }
        },
        {
            "RelicEffectModifyFrontInRoomCharacterMaxHealthEachTurn",
            new Properties {
                paramCardUpgradeData = "Card Upgrade",
            }
        },
        {
            "RelicEffectModifyMonsterCapacity",
            new Properties {
                paramInt = "Capacity Modifier",
                paramString = "Monster Name (Optional)",
                paramCharacterSubtype = "Character Subtype",
                paramBool = "Modify All?"
            }
        },
        {
            "RelicEffectModifyTargetsRandom",
            new Properties()
        },
        {
            "RelicEffectModifyTowerMaxHealth",
            new Properties {
                paramInt = "Health Amount"
            }
        },
        {
            "RelicEffectSetPyreHealthOnDeparture",
            new Properties {
                paramInt = "Health Amount"
            }
        },
        {
            "RelicEffectGainShardsAfterBoss",
            new Properties {
                paramInt = "Crystals"
            }
        },
        {
            "RelicEffectGoldForPyreHealthOnDeparture",
            new Properties {
                paramInt = "Gold for Above Health"
            }
        },
        {
            "RelicEffectModifyTriggerCount",
            new Properties {
                paramInt = "Count Modifier",
                paramTrigger = "Trigger",
                paramBool = "All Triggers?",
                paramCardTriggers = "Excluded Card Triggers"
            }
        },
        {
            "RelicEffectMonstersAreAllSubtypes",
            new Properties()
        },
        {
            "RelicEffectOnlyTooltips",
            new Properties {
                paramCharacters = "Tooltip Character"
            }
        },
        {
            "RelicEffectPreventStatusEffectDecay",
            new Properties {
                paramSourceTeam = "Target Team",
                paramStatusEffects = "Status Effects"
            }
        },
        {
            "RelicEffectPurgeChampion",
            new Properties()
        },
        {
            "RelicEffectPurgeStarterDeck",
            new Properties()
        },
        {
            "RelicEffectRandomizeRandomContainers",
            new Properties()
        },
        {
            "RelicEffectRemoveSelf",
            new Properties {
                paramInt = "Battle Count"
            }
        },
        {
            "RelicEffectRemoveSpellUpgradeSlot",
            new Properties()
        },
        {
            "RelicEffectRemoveUnitUpgradeSlot",
            new Properties()
        },
        {
            "RelicEffectReplaceChampion",
            new Properties {
                paramCardPool = "Champion Pool"
            }
        },
        {
            "RelicEffectSpawnUnitStartOfCombat",
            new Properties {
                paramInt = "Room Index",
                paramSourceTeam = "Target Team",
                paramCharacters = "Characters"
            }
        },
        {
            "RelicEffectRandomCardCostOnDraw",
            new Properties {
                paramMinInt = "Param Min Int",
                paramMaxInt = "Param Max Int",
                paramBool = "Special Volatile Gauge Bias"
            }
        },
        {
            "RelicEffectAddPermanentCorruptionStartOfCombat",
            new Properties {
                paramInt = "Add Permanent Amount",
                paramFloat = "Floor Index"
            }
        },
        {
            "RelicEffectSuppressExhaust",
            new Properties {
                paramInt = "% Chance",
                paramCardType = "Card Type"
            }
        },
        {
            "RelicEffectNull",
            new Properties()
        },
        {
            "RelicEffectDrawToMaxStartOfCombat",
            new Properties()
        },
        {
            "RelicEffectCurrencyForPyreDamage",
            new Properties {
                paramBool = "Use Crystals Multiplier?",
                paramInt = "Currency Amount"
            }
        },
        {
            "RelicEffectDrawOnTrigger",
            new Properties {
                paramInt = "Num Cards",
                paramTrigger = "Trigger",
                paramSourceTeam = "Source Team",
                paramStatusEffects = "Status Effects",
                paramBool = "Hide Character Notification"
            }
        },
        {
            "RelicEffectDrawOnCorruptionAdded", 
            new Properties {
                paramInt = "Num Cards"
            }
        },
        {
            "RelicEffectUpgradeCardOnGain",
            new Properties {
                paramCardUpgradeData = "Upgrade",
            }
        },
        {
            "RelicEffectAddStatusEffectOnEnterRoomIndex",
            new Properties {
                paramStatusEffects = "Status Effects",
                paramInt = "Room Index",
                paramSourceTeam = "Source Team",
                paramBool = "First Wave Only",
            }
        },
        {
            "RelicEffectAddChampionCardToHand",
            new Properties() {
                paramRandomChampionPool = "Champion Card Pool",
            }
        },
    };

    /// <summary>
    /// Returns true and the entry when className is a key, and otherwise false with properties set
    /// to null. For "RelicEffectNull" it returns true with an all-null Properties; for a name
    /// absent from the table it returns false. A null className makes TryGetValue throw
    /// ArgumentNullException.
    /// </summary>
    public static bool GetCustomizedProperties(string className, out Properties properties)
    {
        properties = null;
        _lookupTable.TryGetValue(className, out properties);
        // Whether a key was found is judged by the out value. No stored value is null, so this
        // matches the result TryGetValue itself would give.
        return properties != null;
    }

    /// <summary>
    /// A plain label holder: each field names one RelicEffectData parameter, and its string is the
    /// text to show for that parameter, or null when the effect gives no label.
    /// </summary>
    public sealed class Properties
    {
        /// <summary>
        /// Label for the team filter. Effects use "Source Team", "Target Team" or "Source Team
        /// (NONE for ALL)" depending on how they read the team.
        /// </summary>
        public string paramSourceTeam;

        /// <summary>
        /// Label for the single integer, which is the most shared slot: counts, damage, energy,
        /// percentages and room indices all use it.
        /// </summary>
        public string paramInt;

        /// <summary>
        /// Label for the float; in this table only RelicEffectAddPermanentCorruptionStartOfCombat
        /// sets it, as "Floor Index".
        /// </summary>
        public string paramFloat;

        /// <summary>
        /// Label for the lower bound of the integer range; only RelicEffectRandomCardCostOnDraw
        /// sets it, together with paramMaxInt.
        /// </summary>
        public string paramMinInt;

        /// <summary>
        /// Label for the upper bound, paired with paramMinInt in the same single entry.
        /// </summary>
        public string paramMaxInt;

        /// <summary>
        /// Label for the free string, which holds things such as a status id ("Other Status ID") or
        /// an optional monster name.
        /// </summary>
        public string paramString;

        /// <summary>
        /// Label for the flag, usually phrased as a question such as "Is Heal?" or "Ignore
        /// Bosses?".
        /// </summary>
        public string paramBool;

        /// <summary>
        /// Label for the card type, which acts as a filter or a target depending on the effect.
        /// </summary>
        public string paramCardType;

        /// <summary>
        /// Label for the card pool, for example "Champion Pool" for RelicEffectReplaceChampion.
        /// </summary>
        public string paramCardPool;

        /// <summary>
        /// Only RelicEffectAddChampionCardToHand sets this in the table.
        /// </summary>
        public string paramRandomChampionPool;

        /// <summary>
        /// Label for the single character trigger, which the draw and ember trigger effects use.
        /// </summary>
        public string paramTrigger;

        /// <summary>
        /// Label for the target mode; only the three damage effects set it.
        /// </summary>
        public string paramTargetMode;

        /// <summary>
        /// Label for the single subtype id, most often "Required Subtype".
        /// </summary>
        public string paramCharacterSubtype;

        /// <summary>
        /// Label for the excluded subtype list; every entry that sets it uses "Excluded Subtypes".
        /// </summary>
        public string paramExcludeCharacterSubtypes;

        /// <summary>
        /// Label for the relic reference used by the add-relic effects.
        /// </summary>
        public string paramRelic;

        /// <summary>
        /// Label for the upgrade, which different effects call "Temp Upgrade", "Card Upgrade" or
        /// "Upgrade".
        /// </summary>
        public string paramCardUpgradeData;

        public string paramCardFilter;

        /// <summary>
        /// Only RelicEffectAddStartingUpgradeToCardDrafts sets this, as "Enhancer Rewards".
        /// </summary>
        public string paramEnhancerPool;

        /// <summary>
        /// Only RelicEffectAddCardSetStartOfRun sets this.
        /// </summary>
        public string paramCardSetBuilder;

        /// <summary>
        /// Label for the character list, such as a tooltip character or the units to spawn.
        /// </summary>
        public string paramCharacters;

        /// <summary>
        /// Label for the array of status-effect stacks.
        /// </summary>
        public string paramStatusEffects;

        /// <summary>
        /// Corresponds to RelicEffectData's triggers list, not paramTrigger; RelicEffectAddTrigger
        /// sets it.
        /// </summary>
        public string paramTriggers;

        /// <summary>
        /// Corresponds to the cardTriggers list; RelicEffectModifyTriggerCount labels it as
        /// excluded card triggers.
        /// </summary>
        public string paramCardTriggers;

        /// <summary>
        /// Corresponds to paramCardEffects, the list of card effect data; only the
        /// chance-on-damage-card effect labels it.
        /// </summary>
        public string paramCardEffects;

        /// <summary>
        /// Corresponds to RelicEffectData's traits list; effects call it "Traits" or "Required
        /// Traits".
        /// </summary>
        public string paramTraits;

        /// <summary>
        /// Corresponds to excludedTraits; RelicEffectRemoveTempTraitFromHandAfterPlay uses this
        /// slot for additional traits that trigger the effect rather than exclude.
        /// </summary>
        public string paramExcludedTraits;

        /// <summary>
        /// Corresponds to appliedVfx despite the different capitalization; only
        /// RelicEffectDamageOnMonsterSummoned sets it.
        /// </summary>
        public string paramAppliedVFX;
    }
}
