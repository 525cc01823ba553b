/*
 * Gathers the characters or cards that a card effect acts on. CollectTargets(effectState, params)
 * packs the effect's settings into a CollectTargetsData value. It sends card-pile modes to
 * CollectCardTargets and every other mode to the character overload, which picks by target mode,
 * filters room members and appends to the caller's list. Two static lists are shared across calls:
 * allTargets is a scratch buffer, and lastTargetedCharacters carries the targets of a played
 * card's first effect to later effects that use LastTargetedCharacters. Clear empties this state,
 * and the SetAttackInfo overloads fill reusable attack records.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

public static class TargetHelper
{
    private static readonly int startingTargetCapacity = 8;
    /// <summary>
    /// Scratch list of room members, cleared before each fill, so its contents only hold within a
    /// single collection call.
    /// </summary>
    static private List<CharacterState> allTargets = new List<CharacterState>(startingTargetCapacity);
    /// <summary>
    /// Reused by PruneEffectTargets to hold the positions it will remove.
    /// </summary>
    static private List<int> targetIndicesToPurge = new List<int>(startingTargetCapacity);
    
    /// <summary>
    /// Written when the first effect of a played card collects targets, or by a drop override in
    /// CheckTargetsOverride. Read back by effects in LastTargetedCharacters mode.
    /// </summary>
    static private List<CharacterState> lastTargetedCharacters = new List<CharacterState>(startingTargetCapacity);

    /// <summary>
    /// Carries every input the character and card collectors read, so callers outside a card effect
    /// can build one by hand, usually after Reset.
    /// </summary>
    public struct CollectTargetsData
    {
        public TargetMode targetMode;
        public List<string> targetModeStatusEffectsFilter;
        public CardEffectData.HealthFilter targetModeHealthFilter;
        public bool targetIgnoreBosses;
        public bool targetIgnorePyre;
        public Team.Type targetTeamType;
        public SubtypeData targetSubtype;
        public int roomIndex;
        public string statusId;
        public CharacterState selfTarget;
        public HeroManager heroManager;
        public MonsterManager monsterManager;
        public RoomManager roomManager;
        public CardManager cardManager;
        public CombatManager combatManager;
        public bool inCombat;
        public bool ignoreDead;
        /// <summary>
        /// Tri-state: null means no played-card information was available, and true or false says
        /// whether this effect counts as the card's first for targeting.
        /// </summary>
        public bool? firstEffectInPlayedCard;
        public bool isLimitedRangeCard;
        public CharacterState overrideTargetCharacter;
        public List<CharacterState> skipCharacters;
        public bool isTesting;

        /// <summary>
        /// Sets every field to a neutral value and allocates fresh empty filter and skip lists, so
        /// a reused value carries nothing over. Dead characters are ignored and both health states
        /// pass by default.
        /// </summary>
        public void Reset(TargetMode setTargetMode)
        {
            targetMode = setTargetMode;
            targetModeStatusEffectsFilter = new List<string>();
            targetModeHealthFilter = CardEffectData.HealthFilter.Both;
            targetIgnoreBosses = false;
            targetIgnorePyre = false;
            targetTeamType = Team.Type.None;
            targetSubtype = null;
            roomIndex = 0;
            statusId = null;
            selfTarget = null;
            heroManager = null;
            monsterManager = null;
            roomManager = null;
            cardManager = null;
            combatManager = null;
            inCombat = false;
            ignoreDead = true;
            firstEffectInPlayedCard = null;
            isLimitedRangeCard = false;
            overrideTargetCharacter = null;
            skipCharacters = new List<CharacterState>();
            isTesting = false;
        }
    }

    /// <summary>
    /// Empties all three shared lists, including the remembered last targets.
    /// </summary>
    public static void Clear()
    {
        allTargets.Clear();
        targetIndicesToPurge.Clear();
        lastTargetedCharacters.Clear();
    }

    /// <summary>
    /// For each sacrifice effect that has a real subtype parameter, removes the targets that fail
    /// that subtype check. The list is edited in place and other effects leave it untouched.
    /// </summary>
    public static void PruneEffectTargets(List<CardEffectState> effects, List<CharacterState> targets)
    {
        foreach (CardEffectState effectState in effects)
        {
            CardEffectBase effect = effectState?.GetCardEffect() as CardEffectBase;
            if ((effect is CardEffectSacrifice) && targets.Count > 0)
            {
                SubtypeData subtype = effectState.GetParamSubtype();
                if (subtype != null && !subtype.IsNone)
                {
                    targetIndicesToPurge.Clear();
                    for (int i = 0; i < targets.Count; ++i)
                    {
                        CharacterState target = targets[i];
                        if (!target.GetCharacterManager().DoesCharacterPassSubtypeCheck(target, subtype))
                        {
                            targetIndicesToPurge.Add(i);
                        }
                    }

                    // Removing from the highest index down keeps lower indices valid. For example,
                    // purging [1, 3] removes index 3 first, then 1.
                    targetIndicesToPurge.Sort();
                    targetIndicesToPurge.Reverse();
                    foreach (int indexToPurge in targetIndicesToPurge)
                    {
                        targets.RemoveAt(indexToPurge);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the collection inputs from an effect and its params, then fills either
    /// params.targetCards or params.targets depending on the target mode.
    /// </summary>
    public static void CollectTargets(CardEffectState effectState, CardEffectParams cardEffectParams, bool isTesting = false)
    {
        // Stays null when there is no played card, no effect state or no effects on the card,
        // which the character collector treats as "unset".
        bool? firstEffectInPlayedCard = null;
        bool isLimitedRangeCard = false;
        if (cardEffectParams.playedCard != null)
        {
            if (effectState != null)
            {
                List<CardEffectState> effects = cardEffectParams.playedCard.GetEffectStates();
                if (effects?.Count > 0)
                {
                    // True only when this effect is at index 0 of the played card's effects.
                    firstEffectInPlayedCard = effects.IndexOf(effectState) == 0;

                    // Second effect in card is actually the first one that matters to targeting if the first is NULL and asks for that.
                    CardEffectBase effect = effects[0].GetCardEffect() as CardEffectBase;
                    // Example: with effects [NULL (ignoring last target), Damage, Heal], the
                    // Damage effect at index 1 is treated as first, and the NULL effect is not.
                    if (effect is CardEffectNULL && ((CardEffectNULL)effect).ShouldIgnoreLastTarget())
                    {
                        firstEffectInPlayedCard = effects.IndexOf(effectState) == 1;
                    }
                }
            }

            // A limited-range card later loses all targets in rooms below the one just before the
            // pyre room.
            isLimitedRangeCard = cardEffectParams.playedCard.HasTrait(typeof(CardTraitLimitedRange));
        }

        // inCombat is always false here and skipCharacters stays null; the character overload
        // replaces a null skip list with an empty one.
        var data = new CollectTargetsData()
        {
            targetMode = effectState.GetTargetMode(),
            targetModeStatusEffectsFilter = effectState.GetTargetModeStatusEffectsFilter(),
            targetModeHealthFilter = effectState.GetTargetModeHealthFilter(),
            targetIgnoreBosses = effectState.GetTargetIgnoreBosses(),
            targetIgnorePyre = effectState.GetParentCardState() != null,     // Ignore Pyre if there is a parent card state, which means the effect is NOT happening through a card.
            targetTeamType = effectState.GetTargetTeamType(),
            targetSubtype = effectState.GetTargetCharacterSubtype(),
            roomIndex = cardEffectParams.selectedRoom,
            statusId = effectState.GetParamStr(),
            selfTarget = cardEffectParams.selfTarget,
            heroManager = cardEffectParams.heroManager,
            monsterManager = cardEffectParams.monsterManager,
            roomManager = cardEffectParams.roomManager,
            cardManager = cardEffectParams.cardManager,
            combatManager = cardEffectParams.combatManager,
            inCombat = false,
            ignoreDead = cardEffectParams.ignoreDeadInTargeting,
            firstEffectInPlayedCard = firstEffectInPlayedCard,
            isLimitedRangeCard = isLimitedRangeCard,
            overrideTargetCharacter = cardEffectParams.overrideTargetCharacter,
            isTesting = isTesting
        };

        // These five modes select cards from a pile rather than characters, so they fill
        // targetCards; every other mode fills the character list.
        if (data.targetMode == TargetMode.DrawPile || 
            data.targetMode == TargetMode.Discard || 
            data.targetMode == TargetMode.Exhaust || 
            data.targetMode == TargetMode.LastDrawnCard ||
            data.targetMode == TargetMode.Eaten)
        {
            CollectCardTargets(data, ref cardEffectParams.targetCards);
        }
        else
        {
            CollectTargets(data, ref cardEffectParams.targets);
        }
    }
    
    /// <summary>
    /// Appends the characters chosen by data.targetMode to targets without clearing what is already
    /// there, except for the limited-range rule. When the effect is the first of its played card,
    /// the list's final contents become the new last-targeted set.
    /// </summary>
    public static void CollectTargets(in CollectTargetsData data, ref List<CharacterState> targets)
    {
        TargetMode targetMode = data.targetMode;
        List<string> targetModeStatusEffectsFilter = data.targetModeStatusEffectsFilter;
        CardEffectData.HealthFilter targetModeHealthFilter = data.targetModeHealthFilter;
        bool targetIgnoreBosses = data.targetIgnoreBosses;
        bool targetIgnorePyre = data.targetIgnorePyre;
        Team.Type targetTeamType = data.targetTeamType;
        SubtypeData targetSubtype = data.targetSubtype;
        int roomIndex = data.roomIndex;
        string statusId = data.statusId;
        CharacterState selfTarget = data.selfTarget;
        HeroManager heroManager = data.heroManager;
        MonsterManager monsterManager = data.monsterManager;
        RoomManager roomManager = data.roomManager;
        CombatManager combatManager = data.combatManager;
        bool inCombat = data.inCombat;
        bool ignoreDead = data.ignoreDead;
        // A null flag reads as false here, while firstEffectInPlayedCardSet keeps the difference
        // between "not first" and "unknown" for the warning below.
        bool firstEffectInPlayedCard = data.firstEffectInPlayedCard.HasValue && data.firstEffectInPlayedCard.Value;
        bool firstEffectInPlayedCardSet = data.firstEffectInPlayedCard.HasValue;
        bool isLimitedRangeCard = data.isLimitedRangeCard;
        List<CharacterState> skipCharacters = data.skipCharacters != null ? data.skipCharacters : new List<CharacterState>();
        bool isTesting = data.isTesting;

        // Without a list to add to, the method returns before any branch runs or the last-targeted
        // set changes.
        if (targets == null)
        {
            Log.Error(LogGroups.Gameplay, "Cannot collect targets into a null list.");
            return;
        }

        if (targetMode == TargetMode.LastTargetedCharacters)
        {
            // The shared list is only refreshed at the end of a first-effect call, so reading it
            // during the first effect would return an earlier card's targets.
            if (firstEffectInPlayedCard)
            {
                Log.Warning(LogGroups.Gameplay, $"Cannot use {TargetMode.LastTargetedCharacters} as target mode for first effect of card.");
            }
            else
            {
                if (!firstEffectInPlayedCardSet)
                {
                    Log.Warning(LogGroups.Gameplay, "We are setting targets from lastTargetedCharacters even though it wasn't set by the first effect of the card.");
                }

                // Characters that were destroyed or died since they were recorded are dropped.
                foreach (CharacterState character in lastTargetedCharacters)
                {
                    if (!character.IsDestroyed && character.IsAlive)
                    {
                        targets.Add(character);
                    }
                }
            }
        }
        else if (targetMode == TargetMode.Self)
        {
            // A missing self target only logs a warning and adds nothing.
            if (selfTarget == null)
            {
                Log.Warning(LogGroups.Gameplay, "TargetHelper.CollectTargets() Self target chosen but there was no self target provided");
            }
            else
            {
                targets.Add(selfTarget);
            }
        }
        else if (targetMode == TargetMode.LastAttackedCharacter)
        {
            // With a self target, an override character wins; otherwise every member of the
            // selected teams in the room whose last attacker is the self target is added. Without
            // a self target, the combat manager's last attacked character is used.
            if (selfTarget != null)
            {
                if (data.overrideTargetCharacter != null)
                {
                    targets.Add(data.overrideTargetCharacter);
                }
                else
                {
                    allTargets.Clear();

                    if (targetTeamType.HasFlag(Team.Type.Heroes))
                    {
                        heroManager.AddCharactersInRoomToList(allTargets, roomIndex);
                    }

                    if (targetTeamType.HasFlag(Team.Type.Monsters))
                    {
                        monsterManager.AddCharactersInRoomToList(allTargets, roomIndex);
                    }

                    foreach (CharacterState character in allTargets)
                    {
                        if (character.GetLastAttackerCharacter() == selfTarget)
                        {
                            targets.Add(character);
                        }
                    }
                }
            }
            else
            {
                CharacterState lastAttacked = combatManager.GetLastAttackedCharacter();
                if (lastAttacked != null)
                {
                    targets.Add(lastAttacked);
                }
            }
        }
        else if (targetMode == TargetMode.LastAttackerCharacter)
        {
            // Adds the self target's last attacker, if there is one; no room or filter checks
            // apply.
            CharacterState lastAttacker = selfTarget.GetLastAttackerCharacter();
            if (lastAttacker != null)
            {
                targets.Add(lastAttacker);
            }
        }
        else if (targetMode == TargetMode.LastFeederCharacter)
        {
            // Adds the self target's last feeder, if there is one, also with no room or filter
            // checks.
            CharacterState lastFeeder = selfTarget.GetLastFeederCharacter();
            if (lastFeeder != null)
            {
                targets.Add(lastFeeder);
            }
        }
        else if (targetMode == TargetMode.Tower)
        {
            // Tower characters go straight into targets and skip every filter used by the room
            // modes below.
            if (targetTeamType.HasFlag(Team.Type.Heroes))
            {
                heroManager.AddCharactersInTowerToList(targets);
            }

            if (targetTeamType.HasFlag(Team.Type.Monsters))
            {
                monsterManager.AddCharactersInTowerToList(targets);
            }
        }
        else if (targetMode == TargetMode.Pyre)
        {
            //Stepping through each monster to locate the Pyre to hit
            for (int index = 0; index < monsterManager.GetNumCharacters(); index++)
            {
                // Only the first monster flagged as the pyre heart is taken.
                if (monsterManager.GetCharacter(index).IsPyreHeart())
                {
                    targets.Add(monsterManager.GetCharacter(index));
                    break;
                }
            }
            // This checks the whole list, so it logs only when the list passed in was empty and no
            // pyre heart was found.
            if (targets.Count == 0)
            {
                Log.Error(LogGroups.Gameplay, "Failed to find Pyre CharacterState.");
            }
        }
        else
        {
            // We have different logic for the behaviours where you give it a starting room and it picks the characters that would be targeted based on back/front/etc. or filters based on the status effect.
            // We want to do this first as a way to prioritize the logic for back/front as we would expect, before filtering down to specific room indices afterwards.
            allTargets.Clear();

            // Heroes are added before monsters, so when both teams are targeted, front and back
            // positions refer to this combined order.
            if (targetTeamType.HasFlag(Team.Type.Heroes))
            {
                heroManager.AddCharactersInRoomToList(allTargets, roomIndex);
            }

            if (targetTeamType.HasFlag(Team.Type.Monsters))
            {
                monsterManager.AddCharactersInRoomToList(allTargets, roomIndex);
            }

            // Do character filtering first
            ApplyTargetFilters(allTargets, targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype);

            // Example: with the pyre room at index 3, room 1 satisfies 1 < 2 and loses every
            // target, including any already in the caller's list, while room 2 keeps its targets.
            if (isLimitedRangeCard)
            {
                if (roomManager != null)
                {
                    // The pyre room's index is used as the room count.
                    int numRooms = roomManager.GetPyreRoom().GetRoomIndex();
                    if (roomIndex < (numRooms - 1))
                    {
                        allTargets.Clear();
                        targets.Clear();
                    }
                }
                else
                {
                    Log.Warning(LogGroups.Gameplay, "Cannot prune pyrebound card targets because room manager was not provided.");
                }
            }

            // The mode branches below run only when some room member survived filtering, so
            // LastSpawnedMorsel also needs a non-empty room.
            if (allTargets.Count > 0)
            {
                // This is a trim-for-removal loop, it should be fine
                for (int i = allTargets.Count - 1; i >= 0; --i)
                {
                    CharacterState character = allTargets[i];
                    // Beyond the shared filters, this removes skipped characters, any with the
                    // "untouchable" status, and any with a nonzero preview bump.
                    if ((ignoreDead && character.IsDead) || skipCharacters.Contains(character))
                    {
                        allTargets.RemoveAt(i);
                    }
                    else if (character.HasStatusEffect("untouchable"))
                    {
                        allTargets.RemoveAt(i);
                    }
                    else if (character.GetPreviewBumpAmount() != 0)
                    {
                        allTargets.RemoveAt(i);
                    }
                }

                // Room and DropTargetCharacter both take every remaining member; a dropped
                // character is narrowed later by CheckTargetsOverride.
                if (targetMode == TargetMode.Room)
                {
                    targets.AddRange(allTargets);
                }
                else if (targetMode == TargetMode.DropTargetCharacter)
                {
                    targets.AddRange(allTargets);
                }
                else if (targetMode == TargetMode.RandomInRoom)
                {
                    // Testing draws from the BattleTest random stream, and real play from Battle.
                    RngId currentRNGId = isTesting ? RngId.BattleTest : RngId.Battle;
                    if (allTargets.Count > 0)
                    {
                        targets.Add(allTargets[RandomManager.Range(0, allTargets.Count, currentRNGId)]);
                    }
                }
                else if (targetMode == TargetMode.FrontInRoom)
                {
                    if (allTargets.Count > 0)
                    {
                        targets.Add(allTargets[0]);
                    }
                }
                else if (targetMode == TargetMode.BackInRoom)
                {
                    if (allTargets.Count > 0)
                    {
                        targets.Add(allTargets[allTargets.Count - 1]);
                    }
                }
                else if (targetMode == TargetMode.FrontWithStatus)
                {
                    // Picks the frontmost member that has the status named by the effect's string
                    // parameter.
                    for (int i = 0; i < allTargets.Count; ++i)
                    {
                        CharacterState character = allTargets[i];
                        if (character.HasStatusEffect(statusId))
                        {
                            targets.Add(character);
                            break;
                        }
                    }
                }
                else if (targetMode == TargetMode.RoomHealTargets)
                {
                    for (int i = 0; i < allTargets.Count; ++i)
                    {
                        CharacterState character = allTargets[i];
                        if (character.GetCanBeHealed())
                        {
                            targets.Add(character);
                        }
                    }
                }
                else if (targetMode == TargetMode.Weakest)
                {
                    // Lowest current HP wins. The strict comparison keeps the earliest on ties, so
                    // HP values 5, 3, 3 select the second member.
                    CharacterState weakest = null; //guaranteed to exist
                    for (int i = 0; i < allTargets.Count; ++i)
                    {
                        CharacterState character = allTargets[i];
                        if (weakest == null || character.GetHP() < weakest.GetHP())
                        {
                            weakest = character;
                        }
                    }
                    if (weakest != null)
                    {
                        targets.Add(weakest);
                    }
                }
                else if (targetMode == TargetMode.LastDamagedCharacters)
                {
                    for (int i = 0; i < allTargets.Count; ++i)
                    {
                        CharacterState character = allTargets[i];
                        if (character.GetWasDamagedByLastAction())
                        {
                            targets.Add(character);
                        }
                    }
                }
                else if (targetMode == TargetMode.LastSpawnedMorsel)
                {
                    // Uses the monster manager's last spawned morsel, which may not be one of the
                    // filtered room members.
                    CharacterState lastSpawnedMorsel = monsterManager.GetLastSpawnedMorsel();
                    if (lastSpawnedMorsel != null)
                    {
                        targets.Add(lastSpawnedMorsel);
                    }
                }
            }
        }

        // Records a copy of the whole list, including anything the caller had put in it before
        // this call.
        if (firstEffectInPlayedCard)
        {
            lastTargetedCharacters.Clear();
            lastTargetedCharacters.AddRange(targets);
        }
    }

    /// <summary>
    /// Appends cards from the pile named by the mode. Modes outside these five, such as Hand, add
    /// nothing.
    /// </summary>
    public static void CollectCardTargets(CollectTargetsData data, ref List<CardState> targetCards)
    {
        switch (data.targetMode)
        {
            case TargetMode.DrawPile:
                {
                    targetCards.AddRange(data.cardManager.GetDrawPile());
                }
                break;
            case TargetMode.Discard:
                {
                    targetCards.AddRange(data.cardManager.GetDiscardPile());
                }
                break;
            case TargetMode.Exhaust:
                {
                    targetCards.AddRange(data.cardManager.GetExhaustedPile());
                }
                break;
            case TargetMode.LastDrawnCard:
                {
                    targetCards.Add(data.cardManager.GetLastDrawnCard());
                }
                break;
            case TargetMode.Eaten:
                {
                    targetCards.AddRange(data.cardManager.GetEatenPile());
                }
                break;
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift members that have not been checked yet.
    /// </summary>
    static void ApplyTargetFilters(List<CharacterState> targets, List<string> targetModeStatusEffectsFilter, CardEffectData.HealthFilter targetModeHealthFilter, bool targetIgnoreBosses, bool targetIgnorePyre, bool inCombat, bool ignoreDead, SubtypeData targetSubtype)
    {
        // This is a trim-for-removal loop, it should be fine
        for (int i = targets.Count - 1; i >= 0; --i)
        {
            if (CheckTargetFiltered(targets[i], targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype))
            {
                targets.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Returns true when the target must be excluded. Checks run in order: dead, missing any
    /// required status (all of them are needed, and an empty filter passes), a status that makes
    /// the unit untargetable, failing the health filter, being a miniboss or outer train boss when
    /// bosses are ignored, being the pyre heart when the pyre is ignored, and failing a non-empty
    /// subtype.
    /// </summary>
    static bool CheckTargetFiltered(CharacterState target, List<string> targetModeStatusEffectsFilter, CardEffectData.HealthFilter targetModeHealthFilter, bool targetIgnoreBosses, bool targetIgnorePyre, bool inCombat, bool ignoreDead, SubtypeData targetSubtype)
    {
        if (ignoreDead && target.IsDead)
        {
            return true;
        }

        foreach (string statusId in targetModeStatusEffectsFilter)
        {
            if (!target.HasStatusEffect(statusId)) // Missing a target status
            {
                return true;
            }
        }

        // Each status stack is asked whether the unit stays targetable for the current combat
        // state; any single refusal excludes it.
        target.GetStatusEffects(out List<CharacterState.StatusEffectStack> statusStacks, false);
        foreach (CharacterState.StatusEffectStack statusEffectStack in statusStacks)
        {
            if (!statusEffectStack.State.GetUnitIsTargetable(inCombat))
            {
                return true;
            }
        }

        if (!TargetPassesHealthFilter(target, targetModeHealthFilter))
            return true;

        if (targetIgnoreBosses
            && ((target.IsMiniboss()) || target.IsOuterTrainBoss()))
            return true;

        if (targetIgnorePyre && target.IsPyreHeart())
        {
            return true;
        }

        if (targetSubtype != null && !targetSubtype.IsNone)
        {
            return !target.GetCharacterManager().DoesCharacterPassSubtypeCheck(target, targetSubtype);
        }

        return false;
    }

    /// <summary>
    /// Damaged rejects units at full HP, Undamaged rejects units below max HP, and any other filter
    /// passes. For example, HP 10 of 10 with Damaged returns false.
    /// </summary>
    public static bool TargetPassesHealthFilter(CharacterState target, CardEffectData.HealthFilter healthFilter)
    {
        if (healthFilter == CardEffectData.HealthFilter.Damaged
            && (target.GetHP() == target.GetMaxHP()))
        {
            return false;
        }

        if (healthFilter == CardEffectData.HealthFilter.Undamaged
            && (target.GetHP() < target.GetMaxHP()))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reusable record of one attack: the attacker, its defenders, the nearest defender and the
    /// other room members. The lists are preallocated and emptied by Clear instead of being
    /// replaced.
    /// </summary>
    public class AttackInfo
    {
        public CharacterState attacker;
        public List<CharacterState> defenders = new List<CharacterState>(16);
        public List<CharacterState> othersInRoom = new List<CharacterState>(16);
        public CharacterState defenderNearest;
        public bool defenderIsTower;

        public void Clear()
        {
            attacker = null;
            defenders.Clear();
            defenderNearest = null;
            othersInRoom.Clear();
            defenderIsTower = false;
        }
    }
    
    /// <summary>
    /// Builds a localization key and returns its localized text. A team part is added unless both
    /// teams are targeted: Hero or Monster without a source team, Friendly or Enemy with one.
    /// Plural is added for group modes. For example, FrontInRoom against Monsters from a Heroes
    /// source gives "TargetHelper_Unit_Enemy".
    /// </summary>
    static string GetTargetUnitsString(TargetMode targetMode, Team.Type targetTeamType, Team.Type sourceTeamType = Team.Type.None)
    {
        string unitsStringSuffix = "TargetHelper_Unit";

        if (!(targetTeamType.HasFlag(Team.Type.Heroes) && targetTeamType.HasFlag(Team.Type.Monsters)))
        {
            if (sourceTeamType == Team.Type.None)
            {
                // Any single-team value other than Heroes, including None, takes the Monster form.
                unitsStringSuffix += targetTeamType == Team.Type.Heroes ? "_Hero" : "_Monster";
            }
            else
            {
                unitsStringSuffix += targetTeamType == sourceTeamType ? "_Friendly" : "_Enemy";
            }
        }

        switch (targetMode)
        {
            case TargetMode.Room:
            {
                unitsStringSuffix += "_Plural";
                break;
            }
            case TargetMode.RoomHealTargets:
            {
                unitsStringSuffix += "_Plural";
                break;
            }
            case TargetMode.Tower:
            {
                unitsStringSuffix += "_Plural";
                break;
            }
            case TargetMode.FrontInRoom:
                {
                    // Front and back pick one unit per team only when both teams are targeted,
                    // hence plural there.
                    if (Team.HasFlags(targetTeamType, Team.Type.Heroes, Team.Type.Monsters))
                    {
                        unitsStringSuffix += "_Plural";
                    }
                    break;
                }
            case TargetMode.BackInRoom:
                {
                    if (Team.HasFlags(targetTeamType, Team.Type.Heroes, Team.Type.Monsters))
                    {
                        unitsStringSuffix += "_Plural";
                    }
                    break;
                }
        }

        return unitsStringSuffix.Localize();
    }

    public static bool IsTargetStringRequired(TargetMode targetMode, Team.Type targetTeamType)
    {
        // False only for DropTargetCharacter aimed at both teams.
        return targetMode != TargetMode.DropTargetCharacter || !Team.HasFlags(targetTeamType, Team.Type.Heroes, Team.Type.Monsters);
    }

    /// <summary>
    /// When a card is dropped on a character, replaces the collected targets with that character if
    /// it passes the subtype check, and otherwise leaves the list empty. The drop also overwrites
    /// the last-targeted set for later effects.
    /// </summary>
    public static void CheckTargetsOverride(CardEffectState effectState, List<CharacterState> targets, SpawnPoint dropLocation, SubtypeData targetSubtype)
    {
        if (effectState.GetTargetMode() == TargetMode.DropTargetCharacter && dropLocation != null)
        {
            CharacterState characterDropped = dropLocation.GetCharacterState();
            targets.Clear();

            if (characterDropped != null && characterDropped.GetCharacterManager().DoesCharacterPassSubtypeCheck(characterDropped, targetSubtype))
            {
                targets.Add(characterDropped);
                lastTargetedCharacters.Clear();
                lastTargetedCharacters.Add(characterDropped);
            }
        }
    }

    public static bool IsCardDropTargetRoom(CardState card)
    {
        // True for a non-null card with no effect targeting a dropped-on character or itself,
        // meaning the card is dropped on the room instead.
        return card != null && !card.DoesAnyEffectTarget(TargetMode.DropTargetCharacter) && !card.DoesAnyEffectTarget(TargetMode.Self);
    }

    /// <summary>
    /// Fills the record for an attack on the given targets. othersInRoom gets both teams in the
    /// room, minus the attacker and each defender, whatever team the effect targeted.
    /// </summary>
    public static TargetHelper.AttackInfo SetAttackInfo(TargetHelper.AttackInfo attackInfo, TargetHelper.CollectTargetsData data, List<CharacterState> targets)
    {
        attackInfo.Clear();

        attackInfo.attacker = data.selfTarget;
        Log.Assert(attackInfo.attacker != null, LogGroups.Gameplay);

        attackInfo.defenders.AddRange(targets);
        data.heroManager.AddCharactersInRoomToList(attackInfo.othersInRoom, data.roomIndex);
        data.monsterManager.AddCharactersInRoomToList(attackInfo.othersInRoom, data.roomIndex);
        attackInfo.othersInRoom.Remove(attackInfo.attacker);

        foreach (CharacterState defender in attackInfo.defenders)
            attackInfo.othersInRoom.Remove(defender);

        // Nearest is by horizontal distance only, and ties keep the earlier defender. Example: an
        // attacker at x=0 with defenders at x=4 and x=-2 picks the one at -2, at distance 2.
        float currentClosestCharacterDistance = 0f;
        foreach (var defender in attackInfo.defenders)
        {
            float dist = UnityEngine.Mathf.Abs(attackInfo.attacker.transform.position.x - defender.transform.position.x);
            if (attackInfo.defenderNearest == null || dist < currentClosestCharacterDistance)
            {
                attackInfo.defenderNearest = defender;
                currentClosestCharacterDistance = dist;
            }
        }

        return attackInfo;
    }

    /// <summary>
    /// Fills only the room members for the given room, with no attacker or defenders.
    /// </summary>
    public static TargetHelper.AttackInfo SetAttackInfo(TargetHelper.AttackInfo attackInfo, HeroManager heroManager, MonsterManager monsterManager, int roomIndex)
    {
        attackInfo.Clear();

        heroManager.AddCharactersInRoomToList(attackInfo.othersInRoom, roomIndex);
        monsterManager.AddCharactersInRoomToList(attackInfo.othersInRoom, roomIndex);

        return attackInfo;
    }

    /// <summary>
    /// Sets up an attack on the tower: there are no defenders, and othersInRoom holds only the
    /// heroes in the room other than the attacker.
    /// </summary>
    public static TargetHelper.AttackInfo SetAttackInfo(TargetHelper.AttackInfo attackInfo, CharacterState attacker, HeroManager heroManager, int roomIndex)
    {
        attackInfo.Clear();
        attackInfo.attacker = attacker;
        attackInfo.defenderIsTower = true;
        heroManager.AddCharactersInRoomToList(attackInfo.othersInRoom, roomIndex);
        attackInfo.othersInRoom.Remove(attackInfo.attacker);
        return attackInfo;
    }

    /// <summary>
    /// True as soon as any effect of the card is a damage effect.
    /// </summary>
    public static bool GetIsADamageCard(CardState cardState)
    {
        foreach (CardEffectState cardEffectState in cardState.GetEffectStates())
        {
            if (cardEffectState.GetCardEffect() is CardEffectDamage)
            {
                return true;
            }
        }
        return false;
    }
}
