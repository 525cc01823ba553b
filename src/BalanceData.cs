/*
 * Holds the game's tunable balance and pacing values as one editor-created asset and exposes them
 * through getters and a few lookup helpers. Nested serializable classes group related settings:
 * draft and duplicate costs are rows searched in order by key, and timing sets hold pause and
 * animation durations. TimingData sends every property read through GetTiming, which records the
 * last name and value read, and Copy builds a rescaled timing set from any serialized one. Class
 * progression relies on a single per-level XP list, which ApplyClassXP, the XP-required helpers
 * and the level checks all read, so they agree on the maximum level. Getters that return lists or
 * class instances hand back the stored objects themselves, so a caller that changes them changes
 * the loaded asset's data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Lets an instance be created from the editor's Create menu; values then come from that serialized
/// asset, and field initializers below only supply the defaults for a newly created asset.
/// </summary>
[CreateAssetMenu(fileName = "BalanceData", menuName = "Hades/BalanceData", order = 2502)]
public sealed class BalanceData : ScriptableObject
{
    // In the future we may want to have the champion options configurable by class.
    // Not for the time being however.
    public const int CHAMPION_OPTION_COUNT = 2;
    /// <summary>
    /// Sentinel returned by GetDraftCost when no row matches. Both components are -1, so callers
    /// can compare against this value or check for a negative range.
    /// </summary>
    public static readonly Vector2Int DraftCostNotFound = new Vector2Int(-1, -1);

    private static readonly List<string> TagsList = new List<string>()
    {
        "Timing",
    };

    /// <summary>
    /// Returned as-is by GetClassDatas, so callers share this list instance with the asset.
    /// </summary>
    [SerializeField] private List<ClassData> classDatas;
    /// <summary>
    /// Returned as-is by GetSpChallenges; the list instance is shared with callers.
    /// </summary>
    [SerializeField] private List<SpChallengeData> spChallenges;

    /// <summary>
    /// One row of the draft price table, keyed by reward type and rarity. GetDraftCost scans the
    /// rows in array order and uses the first one whose key matches.
    /// </summary>
    [Serializable]
    public sealed class DraftCost
    {
        [SerializeField] private RewardType rewardType;
        [SerializeField] private CollectableRarity rarity;
            
        /// <summary>
        /// Gold price as a pair of integers, returned unchanged when the Gold currency is
        /// requested.
        /// </summary>
        [SerializeField] private Vector2Int costRange;
        public Vector2Int CostRange => costRange;
        
        /// <summary>
        /// Crystal price pair, returned unchanged when the Crystals currency is requested.
        /// </summary>
        [SerializeField] private Vector2Int crystalsRange;
        public Vector2Int CrystalsRange => crystalsRange;

        /// <summary>
        /// The parameters share the fields' names, so the "this." qualifier is what makes the
        /// comparison read the stored key rather than the argument.
        /// </summary>
        public bool SameItem(RewardType rewardType, CollectableRarity rarity)
        {
            return this.rewardType == rewardType && this.rarity == rarity;
        }
    }
    
    /// <summary>
    /// Maps one rarity to a crystal amount; GetCrystalsOnDupeCostForRarity returns the first row
    /// whose rarity matches.
    /// </summary>
    [Serializable]
    public sealed class CrystalsOnDupeCost
    {
        [SerializeField] private CollectableRarity rarity;
        public CollectableRarity Rarity => rarity;
        
        [SerializeField] private int crystals;
        public int Crystals => crystals;
    }

    /// <summary>
    /// Per-battle duration override; GetBattleModeDuration picks the first row with a matching
    /// index. The 180 default equals the fallback used when no row matches.
    /// </summary>
    [Serializable]
    public class BattleModeTiming
    {
        public int battleIndex;
        public float battleDuration = 180;
    }

    /// <summary>
    /// A full set of pause and animation timings. Every property reads its backing field through
    /// GetTiming, so each read also updates LastNameUsed and LastTimeUsed; reading a property is
    /// therefore not free of side effects.
    /// </summary>
    [Serializable]
    public sealed class TimingData
    {
        /// <summary>
        /// nameof gives the backing field's name, so after this read LastNameUsed is
        /// "preBattlePause" (the field name), not the property name. The same pattern holds for
        /// every property below.
        /// </summary>
        public float PreBattlePause { get { return GetTiming(nameof(preBattlePause), preBattlePause); } }
        [Tooltip("Pause before drawing our opening hand and starting the battle.")]
        [SerializeField] private float preBattlePause;
        
        public float PreBattleHudAnimationPause { get { return GetTiming(nameof(preBattleHudAnimationPause), preBattleHudAnimationPause); } }
        [Tooltip("Pause before animating in the BattleHud at the start of battle.")]
        [SerializeField] private float preBattleHudAnimationPause;
           
        
        /// <summary>
        /// Space only adds a gap in the inspector; it has no effect at run time.
        /// </summary>
        [Space]
        public float MonsterTeamTurnEnd { get { return GetTiming(nameof(monsterTeamTurnEnd), monsterTeamTurnEnd); } }
        [Tooltip("Pause at the end of the monster turn")]
        [SerializeField] private float monsterTeamTurnEnd;

        public float MonsterTeamBeginTurnTrigger { get { return GetTiming(nameof(monsterTeamBeginTurnTrigger), monsterTeamBeginTurnTrigger); } }
        [Tooltip("After the OnTeamTurnBegin trigger happens for the monster team")]
        [SerializeField] private float monsterTeamBeginTurnTrigger;
        
        [Space]
        public float HeroTurnBeginPause { get { return GetTiming(nameof(heroTurnBeginPause), heroTurnBeginPause); } }
        [Tooltip("A pause before the hero turn begins")]
        [SerializeField] private float heroTurnBeginPause;
        
        public float HeroTeamBeginTurnTrigger { get { return GetTiming(nameof(heroTeamBeginTurnTrigger), heroTeamBeginTurnTrigger); } }
        [Tooltip("After the OnTeamTurnBegin trigger happens for the hero team")]
        [SerializeField] private float heroTeamBeginTurnTrigger;
        
        public float HeroTeamTurnEnd { get { return GetTiming(nameof(heroTeamTurnEnd), heroTeamTurnEnd); } }
        [Tooltip("Pause at the end of the hero turn")]
        [SerializeField] private float heroTeamTurnEnd;
        
        [Space]
        public float HeroAscensionPause { get { return GetTiming(nameof(heroAscensionPause), heroAscensionPause); } }
        [Tooltip("Pause for the camera to wait while the heroes ascend to a room")]
        [SerializeField] private float heroAscensionPause;
        
        public float BossCameraCombatMoveDuration { get { return GetTiming(nameof(bossCameraCombatMoveDuration), bossCameraCombatMoveDuration); } }
        [Tooltip("The amount of time it takes the camera to move between rooms before combat in the room")]
        [SerializeField] private float bossCameraCombatMoveDuration;
        
        [Space]
        public float RoomCombatPause { get { return GetTiming(nameof(roomCombatPause), roomCombatPause); } }
        [Tooltip("Pause immediately after combat finishes in a room")]
        [SerializeField] private float roomCombatPause;
        
        public float BossCombatPause { get { return GetTiming(nameof(bossCombatPause), bossCombatPause); } }
        [Tooltip("Pause immediately after combat finishes in a room")]
        [SerializeField] private float bossCombatPause;
        
        [Space]
        public float RoomActionPause { get { return GetTiming(nameof(roomActionPause), roomActionPause); } }
        [Tooltip("Pause immediately after post-combat actions finish in a room")]
        [SerializeField] private float roomActionPause;
        
        public float UnitCombatDeathPause { get { return GetTiming(nameof(unitCombatDeathPause), unitCombatDeathPause); } }
        [Tooltip("Pause after a unit dies in combat")]
        [SerializeField] private float unitCombatDeathPause;

        public float EndPlacementPause { get { return GetTiming(nameof(endPlacementPause), endPlacementPause); } }
        [Tooltip("Pause after the player finishes placing their champions.")]
        [SerializeField] private float endPlacementPause;
        
        [Space]
        public float BackgroundFadeTime { get { return GetTiming(nameof(backgroundFadeTime), backgroundFadeTime); } }
        [Tooltip("Time for character to move to background.")]
        [SerializeField] private float backgroundFadeTime;
        
        public float BackgroundFadeDelayAfter { get { return GetTiming(nameof(backgroundFadeDelayAfter), backgroundFadeDelayAfter); } }
        [Tooltip("Delay after characters move to background.")]
        [SerializeField] private float backgroundFadeDelayAfter;

        public float TeleportTime { get { return GetTiming(nameof(teleportTime), teleportTime); } }
        [Tooltip("Time for character to move to attack position.")]
        [SerializeField] private float teleportTime;

        public float MovementTime { get { return GetTiming(nameof(movementTime), movementTime); } }
        [Tooltip("Time for movement animations to happen.")]
        [SerializeField] private float movementTime;
        
        public float MultiAttackDelay { get { return GetTiming(nameof(multiAttackDelay), multiAttackDelay); } }
        [Tooltip("Pause after a character attacks when there are multiple attacks (except the last attack)")]
        [SerializeField] private float multiAttackDelay;
        
        public float UnitAttackWindUpDuration { get { return GetTiming(nameof(unitAttackWindUpDuration), unitAttackWindUpDuration); } }
        [Tooltip("Amount of time to wind up an attack, including move back and pause before attacking forward")]
        [SerializeField] private float unitAttackWindUpDuration;
        
        public float UnitAttackDuration { get { return GetTiming(nameof(unitAttackDuration), unitAttackDuration); } }
        [Tooltip("Amount of time to hold the attack pose after the wind up")]
        [SerializeField] private float unitAttackDuration;
        
        public float PyreAttackWindUpDuration { get { return GetTiming(nameof(pyreAttackWindUpDuration), pyreAttackWindUpDuration); } }
        [Tooltip("Amount of time to wind up before firing")]
        [SerializeField] private float pyreAttackWindUpDuration;
        
        public float StatusEffectTriggered { get { return GetTiming(nameof(statusEffectTriggered), statusEffectTriggered); } }
        [Tooltip("Pause after a status effect triggers")]
        [SerializeField] private float statusEffectTriggered;
        
        /// <summary>
        /// Unlike the other entries this is a speed, not a duration, so Copy divides it by the
        /// multiplier instead of multiplying it.
        /// </summary>
        public float UnitProjectileSpeed { get { return GetTiming(nameof(unitProjectileSpeed), unitProjectileSpeed); } }
        [Tooltip("Speed of character projectile")]
        [SerializeField] private float unitProjectileSpeed;
        
        /// <summary>
        /// Also a speed; Copy scales it inversely, the same way as the unit projectile speed.
        /// </summary>
        public float PyreProjectileSpeed { get { return GetTiming(nameof(pyreProjectileSpeed), pyreProjectileSpeed); } }
        [Tooltip("Speed of pyre projectile")]
        [SerializeField] private float pyreProjectileSpeed;
        
        [Space]
        public float RelicEffectStartOfTurnDelay { get { return GetTiming(nameof(relicEffectStartOfTurnDelay), relicEffectStartOfTurnDelay); } }
        [Tooltip("Pause after start of turn effect triggers on a relic")]
        [SerializeField] private float relicEffectStartOfTurnDelay;

        public float RelicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay { get { return GetTiming(nameof(relicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay), relicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay); } }
        [Tooltip("Pause in between spawning of successive units on a floor due to RelicEffectSpawnUnitStartOfCombat.")]
        [SerializeField] private float relicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay;
        
        public float RelicEffectPostUnitSpawnPause { get { return GetTiming(nameof(relicEffectPostUnitSpawnPause), relicEffectPostUnitSpawnPause); } }
        [Tooltip("Pause after spawning units via RelicEffect")]
        [SerializeField] private float relicEffectPostUnitSpawnPause;
        
        [Space]
        public float CharacterTriggerPreFire { get { return GetTiming(nameof(characterTriggerPreFire), characterTriggerPreFire); } }
        [Tooltip("Pause before a character trigger happens")]
        [SerializeField] private float characterTriggerPreFire;
        
        public float CharacterTriggerPostFire { get { return GetTiming(nameof(characterTriggerPostFire), characterTriggerPostFire); } }
        [Tooltip("Pause after a character trigger happens")]
        [SerializeField] private float characterTriggerPostFire;

        [Space]
        public float RelicEffectPreFire { get { return GetTiming(nameof(relicEffectPreFire), relicEffectPreFire); } }
        [Tooltip("Pause before a relic trigger happens")]
        [SerializeField] private float relicEffectPreFire;
        
        public float RelicEffectPostFire { get { return GetTiming(nameof(relicEffectPostFire), relicEffectPostFire); } }
        [Tooltip("Pause after a relic trigger happens")]
        [SerializeField] private float relicEffectPostFire;
        
        [Space]
        public float HitReactTime { get { return GetTiming(nameof(hitReactTime), hitReactTime); } }
        [Tooltip("Time for a character hit reaction, including moving back and then returning")]
        [SerializeField] private float hitReactTime;

        public float CharacterDeathSlideDuration { get { return GetTiming(nameof(characterDeathSlideDuration), characterDeathSlideDuration); } }
        [Tooltip("Amount of time to tween slide when dying before advancing")]
        [SerializeField] private float characterDeathSlideDuration;
        
        public float BossDeathSlideDuration { get { return GetTiming(nameof(bossDeathSlideDuration), bossDeathSlideDuration); } }
        [Tooltip("Amount of time to tween slide when dying before advancing")]
        [SerializeField] private float bossDeathSlideDuration;

        public float CharacterSpawnPause { get { return GetTiming(nameof(characterSpawnPause), characterSpawnPause); } }
        [Tooltip("Pause for the camera to wait while characterse spawns")]
        [SerializeField] private float characterSpawnPause;

        public float BossCharacterSpawnPause { get { return GetTiming(nameof(bossCharacterSpawnPause), bossCharacterSpawnPause); } }
        [Tooltip("Pause for the camera to wait while the final boss spawns")]
        [SerializeField] private float bossCharacterSpawnPause;

        public float HellforgedBossCharacterSpawnPause { get { return GetTiming(nameof(hellforgedBossCharacterSpawnPause), hellforgedBossCharacterSpawnPause); } }
        [Tooltip("Pause for the camera to wait while the final Hellforged boss spawns")]
        [SerializeField] private float hellforgedBossCharacterSpawnPause;

        public float BossCharacterMovementPause { get { return GetTiming(nameof(bossCharacterMovementPause), bossCharacterMovementPause); } }
        [Tooltip("Pause for the camera to wait while the final boss moves")]
        [SerializeField] private float bossCharacterMovementPause;

        public float TreasureCharacterSpawnPause { get { return GetTiming(nameof(treasureCharacterSpawnPause), treasureCharacterSpawnPause); } }
        [Tooltip("Pause for the camera to wait while the treasure character spawns")]
        [SerializeField] private float treasureCharacterSpawnPause;

        [Space]
        public float PostBattlePause { get { return GetTiming(nameof(postBattlePause), postBattlePause); } }
        [Tooltip("A pause immediately after the last hero is killed before the Battle Complete message is displayed")]
        [SerializeField] private float postBattlePause;

        [Space]
        // This section is for Reforge-only stuff, using the BalanceData as a convenient container
        [Tooltip("During upgrade card animation, seconds to show un-upgraded card.")]
        public float cardShowDelayBeforeUpgrade;
        /// <summary>
        /// These public fields bypass GetTiming, so reading them does not update LastNameUsed or
        /// LastTimeUsed, and Copy does not set them, so a copy holds 0 for each.
        /// </summary>
        [Tooltip("During upgrade card animation, seconds to show upgraded card.")]
        public float cardShowDelayAfterUpgrade;
        [Tooltip("During upgrade card animation, seconds to wait between stat upgrades.")]
        public float delayBetweenStatUpgrade;
        [Tooltip("During upgrade card animation, seconds to show upgraded card.")]
        public float addBattleCardShowDelay;
        
        /// <summary>
        /// Set by every property read on this instance. Reads are not synchronized, so the value
        /// only reflects whichever read happened last on this instance.
        /// </summary>
        public string LastNameUsed { get; private set; }
        /// <summary>
        /// Starts at 0 and, like LastNameUsed, is not carried over by Copy; a fresh copy starts
        /// with a null name and 0 time.
        /// </summary>
        public float LastTimeUsed { get; private set; } = 0;

        /// <summary>
        /// Records the name and value of the timing being read and returns the value unchanged, so
        /// callers get the serialized number while a debugger or display can inspect the last read.
        /// </summary>
        private float GetTiming(string name, float time)
        {
            LastNameUsed = name;
            LastTimeUsed = time;
            return time;
        }

        /// <summary>
        /// Builds a new set in which every duration that the initializer below assigns is
        /// multiplied and each projectile speed is divided. With multiplier 0.5, a preBattlePause
        /// of 2 becomes 1, and a unitProjectileSpeed of 10 becomes 10 / (0.5 + float.Epsilon),
        /// about 20, so projectiles cover the same distance in half the time. The default of 1
        /// yields equal values.
        /// </summary>
        public TimingData Copy(float multiplier = 1.0f)
        {
            // The object initializer can assign the private fields because this method sits inside
            // TimingData. Adding float.Epsilon to the divisor leaves normal multipliers unchanged,
            // since it is far below float precision at that size, but with a multiplier of 0 a
            // speed of 0 gives 0 instead of NaN from 0/0, while a positive speed overflows to
            // positive infinity.
            TimingData newTimingData = new TimingData
            {
                preBattlePause                = this.preBattlePause * multiplier,
                preBattleHudAnimationPause    = this.preBattleHudAnimationPause * multiplier,
                

                monsterTeamTurnEnd            = this.monsterTeamTurnEnd * multiplier,
                monsterTeamBeginTurnTrigger   = this.monsterTeamBeginTurnTrigger * multiplier,

                heroTurnBeginPause            = this.heroTurnBeginPause * multiplier,
                heroTeamBeginTurnTrigger      = this.heroTeamBeginTurnTrigger * multiplier,
                heroTeamTurnEnd               = this.heroTeamTurnEnd * multiplier,
                
                heroAscensionPause            = heroAscensionPause * multiplier,
                bossCameraCombatMoveDuration  = bossCameraCombatMoveDuration * multiplier,

                roomCombatPause               = this.roomCombatPause * multiplier,
                bossCombatPause               = this.bossCombatPause * multiplier,

                roomActionPause               = this.roomActionPause * multiplier,
                unitCombatDeathPause          = this.unitCombatDeathPause * multiplier,

                endPlacementPause             = this.endPlacementPause * multiplier,
                
                backgroundFadeTime            = this.backgroundFadeTime * multiplier,
                backgroundFadeDelayAfter      = this.backgroundFadeDelayAfter * multiplier,
                teleportTime                  = this.teleportTime * multiplier,
                movementTime                  = this.movementTime * multiplier,
                multiAttackDelay              = this.multiAttackDelay * multiplier,
                unitAttackWindUpDuration      = this.unitAttackWindUpDuration * multiplier,
                unitAttackDuration            =  this.unitAttackDuration * multiplier,
                pyreAttackWindUpDuration      = this.pyreAttackWindUpDuration * multiplier,
                statusEffectTriggered         = this.statusEffectTriggered * multiplier,
                unitProjectileSpeed           = unitProjectileSpeed / (multiplier + float.Epsilon),
                pyreProjectileSpeed           = pyreProjectileSpeed / (multiplier + float.Epsilon),

                relicEffectStartOfTurnDelay                              = this.relicEffectStartOfTurnDelay * multiplier,
                relicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay    = this.relicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay * multiplier,
                
                characterTriggerPreFire       = this.characterTriggerPreFire * multiplier,
                characterTriggerPostFire      = this.characterTriggerPostFire * multiplier,
                
                relicEffectPreFire            = this.relicEffectPreFire * multiplier,
                relicEffectPostFire           = this.relicEffectPostFire * multiplier,
                hitReactTime                  = this.hitReactTime * multiplier,
                characterDeathSlideDuration   = this.characterDeathSlideDuration * multiplier,
                bossDeathSlideDuration        = this.bossDeathSlideDuration * multiplier,

                characterSpawnPause           = this.characterSpawnPause * multiplier,
                bossCharacterSpawnPause       = this.bossCharacterSpawnPause * multiplier,
                bossCharacterMovementPause    = this.bossCharacterMovementPause * multiplier,
                treasureCharacterSpawnPause   = this.treasureCharacterSpawnPause * multiplier,

                postBattlePause               = this.postBattlePause * multiplier,
            };

            // The caller owns the new instance; the set it was copied from is not modified.
            return newTimingData;
        }
    }

    /// <summary>
    /// Card, camera, UI and chatter animation values. These are plain public fields, so reads are
    /// not recorded and nothing here scales them the way TimingData.Copy does.
    /// </summary>
    [Serializable]
    public class AnimationTimingData
    {
        [Tooltip("Time for player scroll input, independent of game speed")]
        public float playerScrollRoomDuration;
        
        [Tooltip("Tween time to character's resting location when a monster is spawning in.")]
        public float characterShiftTween;
        
        [Tooltip("Delay time before units recenter after a character has been killed")]
        public float characterDeathShiftDelay;
        
        [Tooltip("The amount of time it takes for the dissolve to complete")]
        public float characterDeathDissolveDuration;
        
        [Tooltip("The amount of time it takes to reveal the card tooltips for a card once it is hovered on.")]
        public float cardFocusedTooltipsDelay;
        
        [Tooltip("Seconds it takes for a relentless enemy to wind up for a room destroy attack.")]
        public float relentlessEnemyRoomDestroyWindup;
        
        [Tooltip("Seconds for relentless enemy in attack pose for a room destroy attack.")]
        public float relentlessEnemyRoomDestroyAttackDuration;

        [Space]
        [Tooltip("Duration of a single card play animation.")]
        public float cardPlayAnimationDuration;
        [Tooltip("Duration of a single card discard animation.")]
        public float cardDiscardAnimationDuration;
        [Tooltip("Duration of a single card added animation.")]
        public float cardAddedAnimationDuration;
        [Tooltip("Duration of a frozen card animation.")]
        public float cardFrozenAnimationDuration;
        [Tooltip("Duration of a single treasure card discard animation.")]
        public float cardTreasureDiscardDelayDuration;
        [Tooltip("Duration of a single card discard animation when triggered by another card.")]
        public float cardTriggerDiscardDelayDuration;
        [Tooltip("Duration of a single card discard animation.")]
        public float cardSpawnVFXDelay;
        [Tooltip("Time between the discard animations of each card discarded at the end of the turn.")]
        public float handDiscardAnimationDelay;
        [Tooltip("Time between the discard animations of each card discarded by a Card Effect.")]
        public float cardEffectDiscardAnimationDelay;
        [Tooltip("Duration of a single card draw animation.")]
        public float cardDrawAnimationDuration;
        [Tooltip("Duration of a single card draw animation.")]
        public float cardConsumeReturnAnimationDuration;
        [Tooltip("Time between the draw animations when drawing multiple cards at once.")]
        public float cardDrawAnimationDelay;
        [Tooltip("Pause before Reserve discard animation.")]
        public float preDiscardReservePause;
        [Tooltip("Pause after Reserve discard animation.")]
        public float postDiscardReservePause;
        /// <summary>
        /// The initializer values on this and the fields below are defaults for a new instance
        /// only; a value saved in the asset replaces them.
        /// </summary>
        [Tooltip("Time to hold the camera at the kill position.")]
        public float killCamHoldDuration = 1.5f;

        [Tooltip("Time to hold the camera at the kill position.")]
        public float pyrekillCamHoldDuration = 0.75f;
        
        [Tooltip("Time to hold the camera at the kill position.")]
        public float pyrekillCamTranslationDuration = 0.75f;

        [Tooltip("Time to pause before removing the boss unit.")]
        public float bossKillDeathPause = 0.25f;
        
        [Space]
        [Tooltip("Multiplied by the distance a floating reward has to travel when collecting rewards.")]
        public float floatingRewardMoveDuration;

        [Tooltip("Duration of the presence notification tween entrance/exit.")]
        public float presenceNotificationTweenDuration;

        [Tooltip("Time a live presence notification stays onscreen before disappearing.")]
        public float presenceNotificationShowTime;

        [Tooltip("Delay before music notification is shown at the beginning of battle.")]
        public float musicNotificationDelayTime;

        [Space]
        [Tooltip("How long each line of merchant chatter (including greetings and thanks) shows for.")]
        public float merchantChatterShowTime;
        [Tooltip("How long between lines of chatter while the merchant is idle.")]
        public float merchantChatterIdleTime;
        [Tooltip("How long between lines of chatter while the merchant is idle.")]
        public float battleChatterIdleTime;

        [Space]
        [Tooltip("How long it takes the ice to fade when reaching a new map section.")]
        public float mapSectionIceFadeDuration;
        [Tooltip("How long it takes the player train to across the map (multiplied by the distance it's moving.)")]
        public float mapTrainMovementFactor;

        [Space]
        [Tooltip("Minimum damage to trigger SMALL damage screen shake.")]
        public int damageShakeSmallBucketMin;
        
        [Tooltip("Minimum damage to trigger MEDIUM damage screen shake.")]
        public int damageShakeMediumBucketMin;
        
        [Tooltip("Minimum damage to trigger LARGE damage screen shake.")]
        public int damageShakeLargeBucketMin;

        /// <summary>
        /// Header only groups the following fields under a label in the inspector.
        /// </summary>
        [Header("GameOver animation")]
        public float gameOverScoreTweenDuration;
        public float gameOverTimeBetweenTweens;
        public float gameOverXpTweenDuration;
        
        public float scoreDisplayNotificationDuration;
        public float scoreDisplayNotificationYOffset;

        [Tooltip("Amount of time to wait before closing the deck screen after upgrading a card")]
        public float deckScreenUpgradeVFXDuration = 1.5f;

        [Tooltip("Trigger a map node that we just clicked on before the train is finished driving there, at this % of the distance traveled (1 is not early at all.)")]
        public float percentTraveledIntoSectionToTriggerMapNode = 1.0f;
        
        [Header("Card draft animation")]
        public float draftCardSpreadDelay = 0.3f;
        public float draftCardSpreadDuration = 0.3f;
        /// <summary>
        /// Evaluates to -5.
        /// </summary>
        public float draftCardSpreadRotation = 5.0f * -1;
        public float draftCardFlipDelay = 0.1f;

        [Header("DeckScreen animation")]
        public float deckScreenCardAnimateInDelay = 0.15f;
        public float deckScreenCardAnimateInDuration = 0.1f;
        public float deckScreenCardAnimateInInterval = 0.03f;

        public float deckScreenCardAnimateOutDuration = 0.05f;
    }


    /// <summary>
    /// World-space positions, distances and visual values for character movement and background
    /// fading. GetSweepProjectileEndWorldX reads the two sweep end positions from here.
    /// </summary>
    [Serializable]
    public class CharacterAnimationData
    {
        [Tooltip("Alpha of background characters.")]
        public float backgroundFadeAlpha = 0.7f;

        [Tooltip("Alpha of UI under background characters.")]
        public float backgroundFadeDetailsAlpha;

        [Tooltip("Grayscale of background characters.")]
        public float backgroundGrayscale = 1f;

        [Tooltip("Distance to move away from camera for background characters.")]
        public float backgroundFadeDistZ = 3f;
        
        [Space]
        [Tooltip("When attacking tower, position of tower for teleporting next to it.")]
        public float teleportTowerWorldX = 6f;
        
        [Tooltip("The right far wall of the room where a player sweep projectile ends.")]
        public float sweepProjectileEndWorldX;
        
        [Tooltip("The left wall of the room where an enemy sweep projectile ends.")]
        public float sweepProjectileEndLeftWorldX;
        
        [Tooltip("When attacking boss, position of boss for teleporting next to it.")]
        public float teleportBossWorldX = 9f;

        [Tooltip("Distance to move back when hit.")]
        public float hitReactBackDist = 0.1f;

        /// <summary>
        /// A fraction between 0 and 1; the remaining share of the hit react time is spent returning
        /// to position.
        /// </summary>
        [Tooltip("How much (0-1) of the hit react is moving back.  The rest is returning to position.")]
        public float hitReactBackTimePct = 0.4f;

        [Tooltip("Distance to slide back when dying.")]
        public float deathSlideDist = 0.7f;
    }
    /// <summary>
    /// Pauses for the ftue intro sequences, kept apart from the TimingData sets and not scaled by
    /// Copy.
    /// </summary>
    [Serializable]
    public class FtueTimingData
    {
        [Tooltip("Time to pause after scrolling the camera to the top room during the pyre intro.")]
        public float pyreIntroPause = 0.25f;
        
        [Tooltip("Time to pause before selecting the champion in their hand during the monster intro.")]
        public float monsterIntroPause = 1.0f;
        
        [Tooltip("Time to pause before highlighting the boss for the relentless intro.")]
        public float relentlessIntroPause = 1.0f;
        
        [Tooltip("Time to pause before highlighting the consume pile with a message.")]
        public float exhaustIntroPause = 1.0f;
        
        [Tooltip("Time to pause before highlighting the explosive unit and explaining triggers.")]
        public float triggerUnitIntroPause = 1.0f;
    }

    /// <summary>
    /// Reveal pacing for story event text and choice buttons.
    /// </summary>
    [Serializable]
    public class StoryEventTiming
    {
        [Tooltip("Time for each line of the story event to fade in.")]
        public float contentAppearDuration = 0.5f;

        /// <summary>
        /// Applied per character, so longer text takes proportionally longer to type in.
        /// </summary>
        [Tooltip("Delay between each character as the text is typed in.")]
        public float textCharacterDelay = 0.02f;

        [Tooltip("Pause between revealing story content (blocks of text and choice buttons.)")]
        public float pause = 0.2f;
    }

    /// <summary>
    /// Duration and spacing values for checklist change animations.
    /// </summary>
    [Serializable]
    public class ChecklistChangeAnimationTiming
    {
        public float changeAnimationDuration = 0.5f;
        public float changeAnimationSpacing = 0.1f;
    }

    /// <summary>
    /// Declared uint, so the serialized value can never be negative.
    /// </summary>
    [SerializeField]
    private uint numRunsNonRandomBoss = 3;

    public uint NumRunsNonRandomBoss()
    {
        return numRunsNonRandomBoss;
    }

    /// <summary>
    /// Returned unchanged by GetScoringBonusWaves.
    /// </summary>
    [SerializeField]
    [Tooltip("The number of additional waves to add to tracking, due to Relentless boss climbs")]
    private int scoringBonusWaves = 3;

    public int GetScoringBonusWaves()
    {
        return scoringBonusWaves;
    }

    [SerializeField]
    [FormerlySerializedAs("scoringHellforgedFinalBossWaves")]
    [Tooltip("The number of hard-set waves for TLD, due to infinite scenario")]
    private int scoringHellforgedBossWaves = 10;
    public int GetScoringHellforgedBossWaves()
    {
        return scoringHellforgedBossWaves;
    }
    
    /// <summary>
    /// The getter returns this list itself, so callers that modify it change the asset's data.
    /// </summary>
    [SerializeField] private List<RarityTicket> cardRarityTicketValues = new List<RarityTicket>();
    public List<RarityTicket> GetCardRarityTicketValues()
    {
        return cardRarityTicketValues;
    }
    
    /// <summary>
    /// Returned by reference, like the card rarity list above.
    /// </summary>
    [SerializeField] private List<RarityTicket> enhancerRarityTicketValues = new List<RarityTicket>();
    public List<RarityTicket> GetEnhancerRarityTicketValues()
    {
        return enhancerRarityTicketValues;
    }
    
    /// <summary>
    /// Returned by reference, like the other rarity ticket lists.
    /// </summary>
    [SerializeField] private List<RarityTicket> relicRarityTicketValues = new List<RarityTicket>();
    public List<RarityTicket> GetRelicRarityTicketValues()
    {
        return relicRarityTicketValues;
    }

    /// <summary>
    /// Indexed by distance in GetHellforgedThreatLevelAtDistance; the attribute loads data saved
    /// under the older field name.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs("crystalsDangerMarker")]
    private List<HellforgedThreatLevel> hellforgedThreatLevels = new List<HellforgedThreatLevel>();

    /// <summary>
    /// Clamps the distance so out-of-range values reuse the nearest entry. With 4 entries, -3 reads
    /// index 0 and 99 reads index 3. With an empty list the upper bound is -1, Mathf.Clamp yields
    /// -1, and the list indexer throws.
    /// </summary>
    public HellforgedThreatLevel GetHellforgedThreatLevelAtDistance(int distance)
    {
        distance = Mathf.Clamp(distance, 0, hellforgedThreatLevels.Count - 1);
        return hellforgedThreatLevels[distance];
    }
    
    [FormerlySerializedAs("runData")]
    [SerializeField] private RunData primaryRunData;
    [SerializeField] private RunData ftueRunData;
    [SerializeField] private RelicPool ftueBlessingPool;
    [SerializeField] private StatusEffectsDisplayData statusEffectsDisplayData;
    [SerializeField] private ColorDisplayData colorDisplayData;
    /// <summary>
    /// Picks the ftue run data when asked for it, otherwise the primary run data.
    /// </summary>
    public RunData GetRunData(bool forFtue) { return forFtue ? ftueRunData : primaryRunData; }

    [SerializeField] private TextAsset masterStoryFile;

    public TextAsset MasterStoryFile { get { return masterStoryFile; } }

    [SerializeField] private UnitSynthesisMapping unitSynthesisMapping;
    public UnitSynthesisMapping SynthesisMapping { get { return unitSynthesisMapping; } }

    /// <summary>
    /// No initializer, so a new asset starts with 0 gold until a value is set.
    /// </summary>
    [SerializeField] private int startingGold;
    [SerializeField] private int startingTowerHP = 10;

    [SerializeField] private CardSetBuilder initialStarterDeck;
    [SerializeField] private ClassData reformClassData;

    /// <summary>
    /// Default limits for the hand and energy; the serialized asset values replace them.
    /// </summary>
    [SerializeField] private int maxHandSize = 10;
    [SerializeField] private int startOfTurnEnergy = 3;
    [SerializeField] private int maxEnergy = 10;
    [SerializeField] private int startOfTurnCards = 5;
    
    [Tooltip("Whether champion cards should be drawn in the opening hand. (Done before drawing any other cards)")]
    [SerializeField] private bool drawChampionsInOpeningHand;

    [SerializeField]
    [Tooltip("The amount of damage done to enemies that reach the top room")]
    private int towerAttackDamage = 5;
    
    [SerializeField] private int unitUpgradeSlots = 2;
    [SerializeField] private int spellUpgradeSlots = 2;
    
    /// <summary>
    /// A struct, so GetGoldForSkippingRewards returns a copy and changes made by callers do not
    /// reach the asset.
    /// </summary>
    [SerializeField] private GoldForSkippingRewardsData goldForSkippingRewards;

    /// <summary>
    /// Gold amounts, one per kind of reward that can be skipped.
    /// </summary>
    [Serializable]
    public struct GoldForSkippingRewardsData
    {
        public int cardDraft;
        public int blessingDraft;
        public int championUpgradeDraft;
        [Space]
        public int individualBlessing;
        public int individualCard;
        public int purge;
        public int levelUpUnit;
    }

    [SerializeField] private int numSpawnPointsPerFloor = 7;
    [SerializeField] private int characterCapacityPerFloor = 5;
    [SerializeField] private int relentlessIterationsUntilNotification = 10;
    [SerializeField] private int maxMutatorCount = 3;
    [SerializeField] private int championUpgradesShown = 2;
    /// <summary>
    /// GetClanXpFactor returns this factor for the main clan and the sub clan factor otherwise.
    /// </summary>
    [SerializeField] private float mainClanXpFactor = 1f;
    [SerializeField] private float subClanXpFactor = 1f;
    [SerializeField] private int alternateChampionUnlockLevel = 5;
    

    /// <summary>
    /// Searched in array order by GetDraftCost and GetCrystalsOnDupeCostForRarity; if two rows
    /// share a key, the earlier one wins.
    /// </summary>
    [SerializeField] DraftCost[] draftCosts;
    [SerializeField] CrystalsOnDupeCost[] crystalsOnDupeCosts;

    /// <summary>
    /// Searched by battle index in GetBattleModeDuration.
    /// </summary>
    [SerializeField] private BattleModeTiming[] battleModeTimings;

    /// <summary>
    /// Four serialized timing sets, one per game speed, each returned as the stored instance by its
    /// getter.
    /// </summary>
    [SerializeField] private TimingData normalTiming;
    [SerializeField] private TimingData fastTiming;
    [SerializeField] private TimingData ultraTiming;
    [SerializeField] private TimingData superUltraTiming;

    /// <summary>
    /// Static, so one instance is shared by every BalanceData object. It is created on first
    /// request and never serialized.
    /// </summary>
    private static TimingData _instantTimingData;

    [SerializeField] private AnimationTimingData animationTiming;
    [SerializeField] private CharacterAnimationData characterAnimationData;

    [SerializeField] private FtueTimingData ftueTiming;

    [SerializeField] private StoryEventTiming storyEventTiming;

    [SerializeField] private ChecklistChangeAnimationTiming checklistAnimationTiming;

    /// <summary>
    /// Returns the serialized list itself, not a copy.
    /// </summary>
    public List<ClassData> GetClassDatas() { return classDatas; }

    public List<SpChallengeData> GetSpChallenges() { return spChallenges; }

    public int GetStartingGold() { return startingGold; }

    public int GetStartingTowerHP() { return startingTowerHP; }
    public int GetMaxHandSize() { return maxHandSize; }
    public int GetStartOfTurnEnergy() { return startOfTurnEnergy; }
    public int GetMaxEnergy() { return maxEnergy; }
    public int GetStartOfTurnCards() { return startOfTurnCards; }

    /// <summary>
    /// Starts from the slot count for spells or monsters, then adds the Value of each relic effect
    /// whose CardType matches. Any other card type returns 0 before the relics are looked at. For a
    /// monster with 2 base slots and effects of Monster +1, Spell +2 and Monster -5, the count is 2
    /// + 1 - 5 = -2, which is raised to 0.
    /// </summary>
    public int GetUpgradeSlots(CardType cardType, List<IModifyCardUpgradeSlotCountRelicEffect> relicEffects)
    {
        int count = 0;
        switch (cardType)
        {
            case CardType.Spell:
                count = spellUpgradeSlots;
                break;
            case CardType.Monster:
                count = unitUpgradeSlots;
                break;
            default:
                return 0;
        }
        // A null list means no relic adjustments, so the base count is used unchanged.
        if (relicEffects != null)
        {
            foreach (IModifyCardUpgradeSlotCountRelicEffect effect in relicEffects)
            {
                // Value is read from every effect, including those whose card type does not match
                // and are skipped.
                int relicValue = effect.Value;
                if (cardType == effect.CardType)
                {
                    count += relicValue;
                }
            }
        }

        // Keeps negative relic totals from producing a negative slot count.
        return Mathf.Max(count, 0);
    }

    [SerializeField] private ScoringData scoreEventData;

    [SerializeField] private SubtypeManager subtypesData;

    [SerializeField] private MultiplayerEmoteDefinitionData multiplayerEmoteDefinitionData;
    public MultiplayerEmoteDefinitionData GetMultiplayerEmoteDefinitionData() { return multiplayerEmoteDefinitionData; }

    public CardSetBuilder GetInitialStarterDeck() { return initialStarterDeck; }

    public ClassData GetReformClassData() { return reformClassData; }
    
    public int GetTowerAttackDamage() { return towerAttackDamage; }

    public int GetNumSpawnPointsPerFloor() { return numSpawnPointsPerFloor; }
    public int GetCharacterCapacityPerFloor() { return characterCapacityPerFloor; }
    public int GetRelentlessIterationsUntilNotification() { return relentlessIterationsUntilNotification; }
    public int GetMaxMutatorCount() { return maxMutatorCount; }
    public int GetChampionUpgradesShown() { return championUpgradesShown; }
    public bool GetDrawChampionsInOpeningHand() { return drawChampionsInOpeningHand; } 
    public float GetClanXpFactor(bool forMainClan) { return forMainClan ? mainClanXpFactor : subClanXpFactor; }
    public int GetAlternateChampionUnlockLevel() { return alternateChampionUnlockLevel; }

    /// <summary>
    /// Returns the range for the requested currency from the first row matching reward type and
    /// rarity, with Gold as the default currency. If a matching row is found but the currency is
    /// neither Gold nor Crystals, the switch falls through and the scan continues, so the result
    /// ends up as DraftCostNotFound.
    /// </summary>
    public Vector2Int GetDraftCost(RewardType rewardType, CollectableRarity rarity, MerchantData.Currency currency = MerchantData.Currency.Gold)
    {
        foreach (DraftCost cost in draftCosts)
        {
            if (cost.SameItem(rewardType, rarity))
            {
                switch (currency)
                {
                    case MerchantData.Currency.Gold:
                        return cost.CostRange;
                    case MerchantData.Currency.Crystals:
                        return cost.CrystalsRange;
                }
            }
        }

        return DraftCostNotFound;
    }

    /// <summary>
    /// Returns the crystal amount from the first row matching the rarity, or 0 when no row matches,
    /// so a missing rarity gives no crystals rather than an error.
    /// </summary>
    public int GetCrystalsOnDupeCostForRarity(CollectableRarity rarity)
    {
        foreach (CrystalsOnDupeCost cost in crystalsOnDupeCosts)
        {
            if (cost.Rarity == rarity)
            {
                return cost.Crystals;
            }
        }

        return 0;
    }

    public TimingData GetNormalTimingData() { return normalTiming; }
    public TimingData GetFastTimingData() { return fastTiming; }
    public TimingData GetUltraTimingData() { return ultraTiming; }
    public TimingData GetSuperUltraTimingData() { return superUltraTiming; }
    /// <summary>
    /// Returns a timing set whose fields are all 0, so every pause read from it is zero. It is
    /// created once with ??= and reused.
    /// </summary>
    public TimingData GetInstantTimingData()
    {
        // Because the instance is static and shared, LastNameUsed and LastTimeUsed on it reflect
        // reads made through any BalanceData object.
        _instantTimingData ??= new TimingData();
        return _instantTimingData;
    }
    public AnimationTimingData GetAnimationTimingData() { return animationTiming; }
    public CharacterAnimationData GetCharacterAnimationData() { return characterAnimationData; }
    public StoryEventTiming GetStoryEventTimingData() { return storyEventTiming; }
    public ChecklistChangeAnimationTiming GetChecklistAnimationTimingData() { return checklistAnimationTiming; }

    /// <summary>
    /// Returns the duration of the first row whose battleIndex matches. If none matches it returns
    /// 180, the same as the BattleModeTiming field default.
    /// </summary>
    public float GetBattleModeDuration(int battleIndex)
    {
        foreach (BattleModeTiming battleModeTiming in battleModeTimings)
        {
            if (battleModeTiming.battleIndex == battleIndex)
            {
                return battleModeTiming.battleDuration;
            }
        }

        return 180f;
    }

    public FtueTimingData GetFtueTimingData() { return ftueTiming; }
    public ScoringData GetScoringData() { return scoreEventData; }
    public SubtypeManager GetSubtypesData() { return subtypesData; }

    /// <summary>
    /// Entry i is the XP needed to advance from level i - 1 to level i, so entry 0 is read only for
    /// a level of -1, and the maximum level is Count - 1.
    /// </summary>
    [SerializeField] private List<int> xpRequiredPerClassLevel;

    /// <summary>
    /// Spends XP on as many level-ups as it covers, updating both references in place. With the
    /// list [0, 100, 200, 300], level 0 and 350 XP: 350 covers 100 (level 1, 250 left), 250 covers
    /// 200 (level 2, 50 left), and 50 falls short of 300, so the result is level 2 with 50 XP.
    /// </summary>
    public void ApplyClassXP(ref int level, ref int xp)
    {
        // classLevel starts at level + 1 and rises together with level, so it always indexes the
        // cost of the next level up.
        for (int classLevel = level + 1; classLevel < xpRequiredPerClassLevel.Count; classLevel++)
        {
            if (xp < xpRequiredPerClassLevel[classLevel])
            {
                break;
            }

            xp -= xpRequiredPerClassLevel[classLevel];
            level++;
        }

        // At the maximum level leftover XP is discarded. With the list above and 700 XP from level
        // 0: 700 - 100 - 200 - 300 leaves 100 at level 3, which is the maximum, so the XP becomes
        // 0.
        if (!HasNextClassLevel(level))
        {
            xp = 0;
        }
    }

    /// <summary>
    /// Adds up the costs of every level above the given one and subtracts the XP already held. With
    /// the list above, level 1 and 50 XP give -50 + 200 + 300 = 450. At the maximum level the sum
    /// is just -currentXP, which is raised to 0.
    /// </summary>
    public int GetXPRequiredForMaxClassLevel(int level, int currentXP)
    {
        int xpRequired = -currentXP;
        for (int classLevel = level + 1; classLevel < xpRequiredPerClassLevel.Count; classLevel++)
        {
            xpRequired += xpRequiredPerClassLevel[classLevel];
        }

        return Mathf.Max(xpRequired, 0);
    }

    /// <summary>
    /// Reads the cost of the level after the given one. With the list above, level 2 gives 300,
    /// while level 3 (the maximum) would index past the end and returns 0. Level -1 reads entry 0.
    /// </summary>
    public int GetXPRequiredForNextClassLevel(int classLevel)
    {
        int nextClassLevel = classLevel + 1;
        if (nextClassLevel >= 0 && nextClassLevel < xpRequiredPerClassLevel.Count)
        {
            return xpRequiredPerClassLevel[nextClassLevel];
        }

        return 0;
    }

    /// <summary>
    /// Compares against Count - 1, so with an empty list the maximum is -1 and no level counts as
    /// having a next level.
    /// </summary>
    public bool HasNextClassLevel(int classLevel) { return classLevel < GetMaximumClassLevel(); }

    public int GetMaximumClassLevel() { return xpRequiredPerClassLevel.Count - 1; }

    /// <summary>
    /// Returns a copy of the struct.
    /// </summary>
    public GoldForSkippingRewardsData GetGoldForSkippingRewards() { return goldForSkippingRewards; }

    public RelicPool GetFtueBlessingPool() { return ftueBlessingPool; }

    public StatusEffectsDisplayData GetStatusEffectsDisplayData() { return statusEffectsDisplayData; }

    public ColorDisplayData GetColorDisplayData() { return colorDisplayData; }

    /// <summary>
    /// Returns the right-hand end position only when the attacker is the Monsters team; any other
    /// team value gets the left-hand end position.
    /// </summary>
    public float GetSweepProjectileEndWorldX(Team.Type attackerTeam)
    {
        if (attackerTeam != Team.Type.Monsters)
        {
            return characterAnimationData.sweepProjectileEndLeftWorldX;
        }
        return characterAnimationData.sweepProjectileEndWorldX;
    }
}
