/*
 * Runs the hero team, whose relics are shown as enemy relics, across the tower's rooms. It spawns
 * groups from a spawn pattern into the bottom room, moves heroes upward each turn, drives an outer
 * train boss or a linked Hellforged boss, and removes characters while deciding when combat is
 * won. The combat manager calls its coroutines: BeginInitialSpawn once, then DoTurn (turn-begin
 * triggers, EndTurn, DoAscension) and DoEndOfTurn (spawning), with PreCombat and PerformBossAction
 * around room combat. activeHeroes is the shared roster, spawnPatternPhase counts spawned groups
 * for the win and wave checks, and roomIndiciesWithAscendedHeroes gathers the rooms heroes entered
 * during a turn. Managers arrive through DepInjector and the Set methods, and they must be in
 * place before these coroutines run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// Acts as the hero team's ICharacterManager and as a DepInjector client and provider: Start
/// registers it, NewProviderAvailable fills in the manager references, and OnDestroy removes it
/// again.
/// </summary>
public sealed class HeroManager : MonoBehaviour, ICharacterManager, IClient, IProvider
{
    [SerializeField]
    AllGameData allGameData;
#pragma warning disable 0414
    [SerializeField]
    private GameObject defaultCharacterPrefab;
    /// <summary>
    /// Played on heroes placed in the middle of combat by DoSpecialCharacterSpawning and by
    /// SpawnHeroInRoom.
    /// </summary>
    [SerializeField]
    [VfxAtLoc(VfxAtLoc.LocAttr.Character)]
    private VfxAtLoc specialEnemySpawnVFXPrefab;
    /// <summary>
    /// GetDeathVFXPrefab matches entries by CharacterDeathVFX.type, and the first entry with a
    /// matching type wins. SetupDeathVfx gives each entry's prefab a pool of two.
    /// </summary>
    [SerializeField]
    private List<CharacterDeathVFX> deathVFXPrefabs;
    [SerializeField]
    private GameObject fireballVFXPrefab;
    /// <summary>
    /// Shown on the outer train boss right after it spawns.
    /// </summary>
    [SerializeField]
    [VfxAtLoc(VfxAtLoc.LocAttr.Character)]
    private VfxAtLoc bossSpawnVFXPrefab;
    /// <summary>
    /// Shown only on the Hellforged boss piece for floor 0.
    /// </summary>
    [SerializeField]
    [VfxAtLoc(VfxAtLoc.LocAttr.Character)]
    private VfxAtLoc hellforgedBossSpawnVFXPrefab;
    /// <summary>
    /// The boss action, queue and relentless prefabs each get a pool of one in SetVFXManager.
    /// StartCombat and StopCombat despawn any queue and relentless instances still active.
    /// </summary>
    [SerializeField]
    private GameObject bossActionVFXPrefab;
    [SerializeField]
    private GameObject bossQueueVFXPrefab;
    [SerializeField]
    [VfxAtLoc(VfxAtLoc.LocAttr.Character)]
    [Tooltip("Plays when the boss transitions to the relentless phase.")]
    private VfxAtLoc bossTransitionVFXPrefab;
    [SerializeField]
    private GameObject bossRelentlessVFXPrefab;
    /// <summary>
    /// Handed to every hero through CharacterStateSetup in CreateHeroState.
    /// </summary>
    [SerializeField]
    private GameObject displayIconPrefab;
#pragma warning restore 0414
    /// <summary>
    /// Shows custom wave messages, the last-wave message and the auto-battle message.
    /// </summary>
    [SerializeField]
    MessageUI messageUI;
    [SerializeField]
    private RoomManager roomManager;
    [SerializeField]
    private CombatManager combatManager;
    [SerializeField]
    private CardManager cardManager;
    [SerializeField]
    private MonsterManager monsterManager;
	[SerializeField]
	private SceneVFXManager sceneVfxManager;
	[SerializeField]
	private RoomUI roomUI;
	/// <summary>
	/// Supplies the entry door position per room that EnterTower uses to place newly spawned
	/// heroes.
	/// </summary>
	[SerializeField]
    private Ediface ediface;
    /// <summary>
    /// Used for the boss damage shake, the Hellforged spawn shake, the boss intro and each hero's
    /// setup.
    /// </summary>
    [SerializeField]
    private CameraControls gameCamera;
    [SerializeField]
    private Sprite treasureHeroRewardSprite;
    /// <summary>
    /// Notifications go out by index in the order listeners were added. A listener added twice is
    /// called twice.
    /// </summary>
    [SerializeField]
    private List<ICharacterNotificationsContainer> charactersNotifications;
    /// <summary>
    /// Extra upgrade, applied once in DoBypassHellforgedUpgrade to an outer train boss or miniboss
    /// that received at least one bypass upgrade, unless that character is a Hellforged boss piece.
    /// </summary>
    [SerializeField]
    private CardUpgradeData hellforgedBossShardUpgradeData;
    /// <summary>
    /// Camera shake played once, after the Hellforged boss pieces have been placed.
    /// </summary>
    [SerializeField]
    private ScreenManager.CameraShakeParams hellforgedBossSpawnShakeParams;

    /// <summary>
    /// Relics on the hero side. SetHeroBlessings withdraws each one from the save manager's
    /// mutators before clearing the list.
    /// </summary>
    private List<RelicState> heroBlessings = new List<RelicState>();
    /// <summary>
    /// The hero roster, and its order matters. CheckWinCondition compares against its first entry,
    /// GetBossHP returns its first miniboss, and the list is handed to
    /// CharacterState.RemoveCharacter together with removeHeroes.
    /// </summary>
    private List<CharacterState> activeHeroes = new List<CharacterState>();
    /// <summary>
    /// Handed to InnerCharacterDeath during preview deaths and emptied whenever the preview state
    /// changes. In preview mode, FilterIgnoredCharacters drops its members from other lists.
    /// </summary>
    private List<CharacterState> previewIgnoreHeroes = new List<CharacterState>();
    /// <summary>
    /// Characters handed over by RemoveCharacter for deferred destruction. ProcessRemovals destroys
    /// their GameObjects and empties the list.
    /// </summary>
    private List<CharacterState> removeHeroes = new List<CharacterState>();
    /// <summary>
    /// Scratch list shared by the three per-room phase coroutines and DoSpawning. Each one clears
    /// it before filling it, so two of them must not be iterating it at the same time.
    /// </summary>
    private List<CharacterState> toProcessHeroes = new List<CharacterState>();
    /// <summary>
    /// Scratch list for DoAscension. It first holds one room's heroes, and later the heroes that
    /// changed rooms.
    /// </summary>
    private List<CharacterState> ascensionHeroes = new List<CharacterState>();
    /// <summary>
    /// Pyre-room heroes taken as a snapshot by DoTowerAttacks so their information can be hidden
    /// again after the room fight.
    /// </summary>
    private List<CharacterState> towerAttackHeroes = new List<CharacterState>();
    private GameVFXManager vfxManager;
    private SoundManager soundManager;
    private StatusEffectManager statusEffectManager;
    private RelicManager relicManager;
    private AssetLoadingManager assetLoadingManager;
    private PlayerManager playerManager;
    private PopupNotificationManager popupNotificationManager;
    private SaveManager saveManager;
    private BattleModeManager battleModeManager;
    /// <summary>
    /// spawnPatternPhase counts the groups already spawned. SetSpawnPattern resets it to 0 and
    /// IncrementPhase adds one per group. GetSpawnQueueEmpty, IsLastSpawnWave and
    /// DoSpecialCharacterSpawning compare it with the group count.
    /// </summary>
    private SpawnPatternData spawnPattern;
    private int spawnPatternPhase;
    /// <summary>
    /// Both flags are read again from the save manager in StartCombat, so a change made during a
    /// combat takes effect in the next one.
    /// </summary>
    private bool treasureAndTraitorCharactersEnabled = false;
    private bool harderOuterTrainBossEnabled = false;
    /// <summary>
    /// Built in the first pass of DoAscension: for each destination room, every hero moving there
    /// is mapped to its old and new spawn point.
    /// </summary>
    private Dictionary<int, Dictionary<CharacterState, CharacterState.SpawnPointAscensionData>> roomIndexToCharacterSpawnPair = new Dictionary<int, Dictionary<CharacterState, CharacterState.SpawnPointAscensionData>>();
    /// <summary>
    /// Heroes whose movement speed is not 1, keyed by the room during which their movement-speed
    /// visual plays in the second pass of DoAscension.
    /// </summary>
    private Dictionary<int, List<CharacterState>> heroesWithMovementStatus = new Dictionary<int, List<CharacterState>>();
    /// <summary>
    /// Rooms that heroes entered this turn, kept without duplicates. HandlePostAscension, the
    /// spawning callbacks and special spawns fill it. It is cleared after each room's batch in
    /// DoAscension and at the end of DoSpawningCoroutine.
    /// </summary>
    private List<int> roomIndiciesWithAscendedHeroes = new List<int>();

    /// <summary>
    /// Scratch list for DoesCharacterPassSubtypeCheck, cleared at the start of every call.
    /// </summary>
    private List<CharacterState> toProcessSubtypeCharacters = new List<CharacterState>();

    /// <summary>
    /// RemoveBossActionQueuedVFX despawns this instance and clears it. StartCombat and StopCombat
    /// only drop the reference after despawning all queue instances.
    /// </summary>
    private GameObject currentBossQueueVFX = null;
    /// <summary>
    /// Set by DoOuterTrainBossSpawning, or by DoHellforgedBossSpawning to the piece at floor index
    /// 2. GetBossHP and the boss-action coroutines read it.
    /// </summary>
    private CharacterState outerTrainBoss = null;
    private bool hasHellforgedBoss = false;
    /// <summary>
    /// Becomes true the first time PerformBossAction sees a relentless Hellforged boss. The
    /// relentless sequence therefore runs on a later post-combat call, never on that first one.
    /// </summary>
    private bool hasHellforgedBossWaitedOnRelentless;

    /// <summary>
    /// Shared counter for debug ids, reset to 0 in Start. Real heroes take the current value and
    /// advance it, while preview heroes take its negative without advancing it. After three real
    /// heroes (ids 0, 1 and 2) the counter is 3, so a preview hero then gets -3.
    /// </summary>
    private static int HeroCheatId = 0;

    public CameraControls GameCamera { get { return gameCamera; } }

    /// <summary>
    /// Registers with DepInjector and logs any problem found in the combat manager's setup. It then
    /// listens for combat phase changes so the boss UI refreshes on each phase.
    /// </summary>
    void Start()
    {
        DepInjector.AddProvider(this);

        if (combatManager == null)
        {
            Log.Error(LogGroups.Engine, "combatManager is null in HeroManager.Start()");
        }
        else
        {
            if (!combatManager.isActiveAndEnabled)
            {
                Log.Error(LogGroups.Engine, "combatManager is not activeAndEnabled (possibly not in the scene?) in HeroManager.Start()");
            }
            if (combatManager.combatPhaseSignal == null)
            {
                Log.Error(LogGroups.Engine, "combatManager.combatPhaseSignal is null in HeroManager.Start()");
            }
        }
        combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseSignal);
        // Resetting here makes debug ids start at 0 again whenever a HeroManager starts.
        HeroCheatId = 0;
    }

    /// <summary>
    /// Destroys the characters still waiting in removeHeroes before unsubscribing.
    /// battleModeManager may never have been provided, hence the null-conditional.
    /// </summary>
    void OnDestroy()
    {
        DepInjector.Remove(this);
        ProcessRemovals();
        combatManager.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
        battleModeManager?.BattleModeAutoplaySignal.RemoveListener(HandleBattleModeAutoplay);
    }

    /// <summary>
    /// Called for each provider DepInjector offers; each MapProvider call fills its reference when
    /// the provider matches. The autoplay listener is attached only when MapProvider returns true
    /// for the battle mode manager.
    /// </summary>
    public void NewProviderAvailable(IProvider provider)
    {
        DepInjector.MapProvider(provider, ref statusEffectManager);
        DepInjector.MapProvider(provider, ref assetLoadingManager);
        DepInjector.MapProvider(provider, ref relicManager);
        DepInjector.MapProvider(provider, ref playerManager);
        DepInjector.MapProvider(provider, ref popupNotificationManager);
        DepInjector.MapProvider(provider, ref saveManager);
        if (DepInjector.MapProvider(provider, ref battleModeManager))
        {
            battleModeManager.BattleModeAutoplaySignal.AddListener(HandleBattleModeAutoplay);
        }
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    public void ProviderRemoved(IProvider provider)
    {
    }

    /// <summary>
    /// Null listeners are ignored and duplicates are not checked, so the same listener added twice
    /// receives every notification twice.
    /// </summary>
    public void AddCharactersNotification(ICharacterNotifications listener)
    {
        if (listener != null)
        {
            charactersNotifications.Add(new ICharacterNotificationsContainer() { Result = listener });
        }
    }

    /// <summary>
    /// Removes every container that holds this listener, duplicates included.
    /// </summary>
    public void RemoveCharactersNotification(ICharacterNotifications listener)
    {
        charactersNotifications.RemoveAll((ICharacterNotificationsContainer c) => { return c.Result == listener; });
    }

    /// <summary>
    /// Must run before combat. It stores the VFX manager that spawning, death and boss code use,
    /// and creates the single-instance boss pools and the death VFX pools.
    /// </summary>
    public void SetVFXManager(GameVFXManager setVfxManager)
    {
        vfxManager = setVfxManager;
        vfxManager.SetupVfxPool(bossActionVFXPrefab, null, 1, 1);
        vfxManager.SetupVfxPool(bossQueueVFXPrefab, null, 1, 1);
        vfxManager.SetupVfxPool(bossRelentlessVFXPrefab, null, 1, 1);
        
        SetupDeathVfx();
    }

    public void SetSoundManager(SoundManager setSoundManager)
    {
        soundManager = setSoundManager;
    }

    /// <summary>
    /// Resetting spawnPatternPhase to 0 is what lets BeginInitialSpawn run. saveManager must
    /// already be mapped, because the pattern reads its Hellforged variants from it here.
    /// </summary>
    public void SetSpawnPattern(SpawnPatternData setSpawnPattern)
    {
        spawnPatternPhase = 0;
        spawnPattern = setSpawnPattern;
        spawnPattern.SetHellforgedVariants(saveManager);
    }

    public List<RelicState> GetHeroBlessings()
    {
        return heroBlessings;
    }

	/// <summary>
	/// Reports the outer train boss if one exists, otherwise the first miniboss in roster order,
	/// otherwise 0/0. With no outer train boss and a roster of a grunt and then a miniboss at
	/// 40/60, hp is 40 and maxHP is 60.
	/// </summary>
	public void GetBossHP(out int hp, out int maxHP)
	{
        if (GetOuterTrainBossCharacter() != null)
        {
            hp = GetOuterTrainBossCharacter().GetHP();
            maxHP = GetOuterTrainBossCharacter().GetMaxHP();
            return;
        }
        
        foreach (CharacterState character in activeHeroes)
        {
            if (character.IsMiniboss())
            {
                hp = character.GetHP();
                maxHP = character.GetMaxHP();
                return;
            }
        }

		hp = 0;
		maxHP = 0;
	}

	/// <summary>
	/// Replaces the whole set: old blessings are withdrawn from the save manager's mutators and the
	/// list is cleared. A null or empty array stops there without a display request. Otherwise each
	/// non-null entry is added, and one delayed EnemyRelic display request is sent after all of
	/// them.
	/// </summary>
	public void SetHeroBlessings(RelicData[] relicData)
    {
        foreach(RelicState blessing in heroBlessings)
        {
            saveManager.RemoveMutator(blessing);
        }

        heroBlessings.Clear();

        if (relicData == null || relicData.Length == 0)
        {
            return;
        }

        for (int i = 0; i < relicData.Length; i++)
        {
            AddHeroBlessing(relicData[i]);
        }
        RelicManager.DelayedDisplayRequest.Dispatch(RewardType.EnemyRelic);
    }

    /// <summary>
    /// Creates a fresh RelicState on every call, so the same RelicData added twice yields two
    /// blessings. Each one is announced through RelicAdded for the hero team.
    /// </summary>
    public void AddHeroBlessing(RelicData relicData)
    {
        if (relicData == null)
        {
            return;
        }
        RelicState newState = new RelicState();
        newState.Setup(relicData);
        heroBlessings.Add(newState);
        RelicManager.RelicAdded.Dispatch(heroBlessings, newState, Team.Type.Heroes);
    }

    /// <summary>
    /// Yields nothing when there are no blessings. Otherwise it wraps each blessing as an
    /// EnemyRelic reward and shows the reward screen.
    /// </summary>
    public IEnumerator ShowOffEnemyRelics(ScreenManager screenManager)
    {
        if (IEnumerableUtility.IsNullOrEmpty(heroBlessings))
        {
            yield break;
        }

        List<IRewardDisplayable> rewards = new List<IRewardDisplayable>();
        foreach(RelicState rs in heroBlessings)
        {
            rewards.Add(new RelicDisplayedAsReward(rs, RewardType.EnemyRelic));
        }

        screenManager.ShowScreen(ScreenName.Reward, delegate (IScreen screen){ (screen as RewardScreen).ShowDisplayableRewards(rewards, GrantableRewardData.Source.None, null, true); });
        // Need to wait for exit to have played out
        yield return new WaitUntil(() => { return !screenManager.GetScreenActive(ScreenName.Reward); });
    }

    /// <summary>
    /// Clears boss VFX left from an earlier combat and captures this combat's special-character
    /// options.
    /// </summary>
    public void StartCombat()
    {
        vfxManager.DespawnAllInstances(bossQueueVFXPrefab);
        vfxManager.DespawnAllInstances(bossRelentlessVFXPrefab);
        currentBossQueueVFX = null;

        treasureAndTraitorCharactersEnabled = saveManager.GetSpecialCharacterEnabled(SpecialCharacterType.TreasureAndTraitorCharacters);
        harderOuterTrainBossEnabled = saveManager.GetSpecialCharacterEnabled(SpecialCharacterType.HarderOuterTrainBossCharacter);
    }

    /// <summary>
    /// SetHeroBlessings(null) drops every blessing and withdraws it as a mutator; the boss VFX are
    /// then cleared.
    /// </summary>
    public void StopCombat()
    {
        SetHeroBlessings(null);
        vfxManager.DespawnAllInstances(bossQueueVFXPrefab);
        vfxManager.DespawnAllInstances(bossRelentlessVFXPrefab);
        currentBossQueueVFX = null;
    }

    public int GetNumCharacters()
    {
        return activeHeroes.Count;
    }

    /// <summary>
    /// Empties the preview ignore list first, then puts every hero into the requested preview mode.
    /// A value other than Off, Calculating and On leaves heroes unchanged.
    /// </summary>
    public void SetCharacterPreviewState(CharacterState.CombatPreviewState previewState)
    {
        ClearPreviewList();
        foreach (CharacterState heroes in activeHeroes)
        {
            if(previewState == CharacterState.CombatPreviewState.Off)
            {
                heroes.DisableCombatPreviews();
            }
            else if(previewState == CharacterState.CombatPreviewState.Calculating)
            {
                heroes.EnableCombatPreviews();
            }
            else if(previewState == CharacterState.CombatPreviewState.On)
            {
                heroes.ShowCombatPreviewResults(false);
            }
        }
    }
    
    /// <summary>
    /// Indexes into the roster. An index outside 0..GetNumCharacters()-1 throws from the List
    /// indexer.
    /// </summary>
    public CharacterState GetCharacter(int atIndex)
    {
        return activeHeroes[atIndex];
    }
    /// <summary>
    /// Linear search by debug id. Preview heroes carry negated counter values (see HeroCheatId).
    /// </summary>
    public CharacterState Cheat_GetCharacterById(int id)
    {
        for (int i = 0; i < GetNumCharacters(); i++)
        {
            CharacterState c = GetCharacter(i);
            if(c?.CheatId == id)
            {
                return c;
            }
        }
        return null;
    }
    /// <summary>
    /// A null or None subtype passes any character. A living roster member is tested by collecting
    /// every roster hero that has the subtype and looking for it there. Anyone else, such as a dead
    /// character or one no longer in the roster, is asked directly.
    /// </summary>
    public bool DoesCharacterPassSubtypeCheck(CharacterState character, SubtypeData subtype)
	{
        toProcessSubtypeCharacters.Clear();

        if (subtype == null || subtype.IsNone)
        {
            return true;
        }

        if (character.IsAlive && activeHeroes.Contains(character))
        {
            AddCharactersWithSubtypeToList(toProcessSubtypeCharacters, subtype);
            return toProcessSubtypeCharacters.Contains(character);
        }
        else
        {
            return character.GetHasSubtype(subtype);
        }
    }

    /// <summary>
    /// Appends in roster order without clearing outCharacters.
    /// </summary>
    public void AddCharactersWithSubtypeToList(List<CharacterState> outCharacters, SubtypeData subtype)
    {
        foreach (CharacterState c in activeHeroes)
        {
            if (c.GetHasSubtype(subtype))
            {
                outCharacters.Add(c);
            }
        }
    }

    public bool HasCharacterWithStatusEffect(string statusID)
    {
        return GetCharacterWithStatusEffect(statusID) != null;
    }

    /// <summary>
    /// Returns the first roster hero that carries the status, or null.
    /// </summary>
    public CharacterState GetCharacterWithStatusEffect(string statusID)
    {
        for (int i = 0; i < activeHeroes.Count; i++)
        {
            CharacterState charState = activeHeroes[i];
            if (charState.HasStatusEffect(statusID))
            {
                return charState;
            }
        }
        return null;
    }

    public bool HasCharacterWithVisibleTrigger()
    {
        return GetCharacterWithVisibleTrigger() != null;
    }

    /// <summary>
    /// Returns the first roster hero with a visible trigger, skipping the outer train boss.
    /// </summary>
    public CharacterState GetCharacterWithVisibleTrigger()
    {
        for (int i = 0; i < activeHeroes.Count; i++)
        {
            CharacterState charState = activeHeroes[i];
            if ((charState.HasAnyVisibleTriggers()) && !charState.IsOuterTrainBoss())
            {
                return charState;
            }
        }
        return null;
    }

    /// <summary>
    /// Debug shortcut that ends combat, but only during the monster turn; in other phases it does
    /// nothing.
    /// </summary>
    public IEnumerator Cheat_EndBattle()
    {
        if (combatManager.GetCombatPhase() == CombatManager.Phase.MonsterTurn)
        {
            combatManager.combatFinishedSignal.Dispatch();
            yield return SendNoMoreHeroesNotifications();
        }
    }

    /// <summary>
    /// Removes at most one character per call: the one whose removal would end the combat. When no
    /// character qualifies, it only sends the no-more-heroes notifications.
    /// </summary>
    public IEnumerator RemoveAllCharactersAtScenarioEnd()
    {
        yield return RemoveCharactersForScenarioEnd();
    }

    IEnumerator RemoveCharactersForScenarioEnd()
    {
        // The scan below takes the first character from the end of the roster whose removal passes
        // CheckWinCondition. With the spawn queue empty and a roster of a grunt and then a boss,
        // the boss is found. With the grunt alone, the grunt qualifies.
        CharacterState removeCharacter = null;

        // Removing backwards is more likely to find the boss first
        for (int i = activeHeroes.Count - 1; i >= 0; --i)
        {
            CharacterState charState = activeHeroes[i];
            if (CheckWinCondition(charState))
            {
                removeCharacter = charState;
                break;
            }
        }

        if (removeCharacter != null)
        {
            Log.Verbose(LogGroups.Gameplay, string.Format("Removing character {0} - IsDead: {1}", removeCharacter, removeCharacter.IsDead));

            yield return RemoveCharacter(removeCharacter, false, true);
        }
        else
        {
            yield return SendNoMoreHeroesNotifications();
        }
    }

    /// <summary>
    /// Appends the heroes of every room, bottom room first. A null list is logged and ignored.
    /// </summary>
    public  void AddCharactersInTowerToList(List<CharacterState> outCharacters)
    {
        if (outCharacters == null)
        {
            Log.Error(LogGroups.Gameplay, "AddCharactersInTowerToList expects a non-NULL list parameter!");
            return;
        }

        int numRooms = roomManager.GetNumRooms();
        for (int roomIndex = 0; roomIndex < numRooms; ++roomIndex)
        {
            roomManager.GetRoom(roomIndex).AddCharactersToList(outCharacters, Team.Type.Heroes);
        }
    }

    /// <summary>
    /// A room index that GetRoom maps to null adds nothing.
    /// </summary>
    public void AddCharactersInRoomToList(List<CharacterState> outCharacters, int roomIndex)
    {
        if (outCharacters == null)
        {
            Log.Error(LogGroups.Gameplay, "AddCharactersInRoomToList expects a non-NULL list parameter!");
            return;
        }

        RoomState state = roomManager.GetRoom(roomIndex);
        if (state != null)
        {
            state.AddCharactersToList(outCharacters, Team.Type.Heroes);
        }
    }

    public CharacterState GetOuterTrainBossCharacter()
    {
        return outerTrainBoss;
    }

    /// <summary>
    /// Adds nothing. Heroes made here get spawnerCard = null in CreateHeroState, so none of them is
    /// tied to a card.
    /// </summary>
    public void AddCharactersSpawnedByCardToList(List<CharacterState> outCharacters, CardState cardState)
    {
    }

    public void ClearPreviewList()
    {
        previewIgnoreHeroes.Clear();
    }

    /// <summary>
    /// In preview mode only the simulated death runs, sharing previewIgnoreHeroes. A removal that
    /// would win stops the preview coroutine instead of ending combat.
    /// </summary>
    public IEnumerator RemoveCharacter(CharacterState removeCharacter, bool death, bool vanishUnit, bool isLastDeathInSet = false, bool ignoreTriggers = false, bool doNotFullyRemove = false, bool fireRemovedSignal = false)
    {
        if (saveManager.PreviewMode)
        {
            yield return removeCharacter.InnerCharacterDeath(death, previewIgnoreHeroes, ignoreTriggers);
            if (CheckWinCondition(removeCharacter))
            {
                combatManager.StopRunningBattlePreviewCoroutine();
            }
            yield break;
        }

        // The win test runs before the removal because activeHeroes goes into
        // CharacterState.RemoveCharacter, while the test reads that list's count and first entry.
        bool willWin = CheckWinCondition(removeCharacter);
        if (willWin)
        {
            // this triggers before other on death triggers
            relicManager.ApplyOnBossDefeatedRelicEffects(removeCharacter);
        }

        yield return removeCharacter.RemoveCharacter(death, vanishUnit, activeHeroes, removeHeroes, roomUI, isLastDeathInSet, ignoreTriggers, doNotFullyRemove, fireRemovedSignal);
        // On a win, combatFinishedSignal and the no-more-heroes notifications follow once the
        // removal has finished.
        if (willWin)
        {
            combatManager.combatFinishedSignal.Dispatch();
            yield return SendNoMoreHeroesNotifications();
        }
    }

    /// <summary>
    /// Acts only in preview mode. It walks backwards so RemoveAt does not shift the entries still
    /// to be checked.
    /// </summary>
    public void FilterIgnoredCharacters(List<CharacterState> otherList)
    {
        if (!saveManager.PreviewMode)
        {
            return;
        }

        for (int i = otherList.Count - 1; i >= 0; i--)
        {
            CharacterState character = otherList[i];
            if (previewIgnoreHeroes.Contains(character))
            {
                otherList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Skipped in preview mode. The prefab is the first deathVFXPrefabs entry whose type matches
    /// the character's death type.
    /// </summary>
    public void SpawnVfxAtPosition(CharacterState characterState, Vector3 deathVFXPos)
    {
        if (saveManager.PreviewMode)
        {
            // No VFX for preview sim
            return;
        }
        GameObject deathVFXPrefab = GetDeathVFXPrefab(characterState.GetDeathType());
        vfxManager.SpawnVfx(deathVFXPrefab, deathVFXPos, saveManager.PreviewMode);
    }

    public bool CheckWinCondition(CharacterState removeCharacter)
    {
        // A win happens when no groups remain and no heroes are left besides the one being removed.
        // Killing any outer train boss or miniboss also wins at once.
        if (GetSpawnQueueEmpty() && (activeHeroes.Count == 0 || (activeHeroes.Count == 1 && activeHeroes[0] == removeCharacter)))
        {
            // Worked case: with 3 groups and spawnPatternPhase at 3, a roster of only x while
            // removing x gives true. The same call with phase 2 gives false, unless x is an outer
            // train boss or a miniboss.
            return true;
        }

        if (removeCharacter.IsOuterTrainBoss())
        {
            return true;
        }

        if (removeCharacter.IsMiniboss())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True once the final group has spawned, because DoSpawning increments the phase before its
    /// wave-message check. With 4 groups it turns true right after the fourth spawn, when the phase
    /// becomes 4.
    /// </summary>
    bool IsLastSpawnWave()
    {
        return spawnPattern != null && spawnPattern.GetNumGroups(false) == spawnPatternPhase;
    }

    /// <summary>
    /// Does nothing once combat has stopped. Otherwise each listener's NoMoreHeroes runs to
    /// completion before the next one starts.
    /// </summary>
    IEnumerator SendNoMoreHeroesNotifications()
    {
        if (!combatManager.GetIsRunningCombat())
        {
            yield break;
        }

        for (int i = 0; i < charactersNotifications.Count; i++)
        {
            ICharacterNotificationsContainer c = charactersNotifications[i];
            yield return c.Result.NoMoreHeroes();
        }
    }

    /// <summary>
    /// Runs only while spawnPatternPhase is 0, so later calls do nothing once the first group has
    /// spawned. The first group spawns before any outer train or Hellforged boss, and other boss
    /// types spawn no boss here.
    /// </summary>
    public IEnumerator BeginInitialSpawn(BalanceData.TimingData timingData, CombatFtue combatFtue)
    {
        if (spawnPatternPhase == 0)
        {
            Log.Verbose(LogGroups.Gameplay, "Beginning initial hero spawn");

            // spawn units for the initial round
            yield return DoSpawning(timingData, true);
            yield return combatFtue.TryEnemyMovementIntroCoroutine(this);

            switch (spawnPattern.GetBossType())
            {
                case SpawnPatternData.BossType.OuterTrainBoss:
                    yield return DoOuterTrainBossSpawning(timingData, combatFtue);
                    break;
                case SpawnPatternData.BossType.HellforgedBoss:
                    yield return DoHellforgedBossSpawning(timingData);
                    break;
            }
        }
    }

    public IEnumerator DoTurn(BalanceData.TimingData timingData, BalanceData.AnimationTimingData animationTimingData)
    {
        Log.Verbose(LogGroups.Gameplay, "Running hero turn");

        // Hero turn order is: the begin pause, OnTeamTurnBegin triggers, each hero's EndTurn, then
        // ascension. Spawning happens separately, in DoEndOfTurn.
        yield return CoreUtil.WaitForSecondsOrBreak(timingData.HeroTurnBeginPause);

        // hero triggers
        yield return DoOnTeamTurnBeginEffects();
        yield return CoreUtil.WaitForSecondsOrBreak(timingData.HeroTeamBeginTurnTrigger);

        // end turn for heroes
        yield return EndTurn();

        // put these back up
        SetAllAdditionalInformationHidden(true);

        // ascension/descension
        yield return DoAscension(timingData, animationTimingData);
        // Tower fights during ascension can end the combat. In that case the information stays
        // hidden and the closing pause is skipped.
        if (!combatManager.GetIsRunningCombat())
        {
            yield break;
        }

        SetAllAdditionalInformationHidden(false);
        yield return CoreUtil.WaitForSecondsOrBreak(timingData.HeroTeamTurnEnd);
    }

    /// <summary>
    /// Spawns the next group, and possibly a treasure character, then reveals hero information
    /// unless spawning ended the combat.
    /// </summary>
    public IEnumerator DoEndOfTurn(BalanceData.TimingData timingData)
    {
        yield return DoSpawningCoroutine(timingData);
        if (!combatManager.GetIsRunningCombat())
        {
            yield break;
        }

        SetAllAdditionalInformationHidden(false);
        yield return CoreUtil.WaitForSecondsOrBreak(timingData.HeroTeamTurnEnd);
    }

    /// <summary>
    /// Queues OnTeamTurnBegin for every roster hero in roster order, then runs the queue once.
    /// </summary>
    IEnumerator DoOnTeamTurnBeginEffects()
    {
        Log.Verbose(LogGroups.Gameplay, "Hero team turn begin effects");

        foreach (CharacterState hero in activeHeroes)
        {
            combatManager.QueueTrigger(hero, CharacterTriggerData.Trigger.OnTeamTurnBegin);
        }
        yield return combatManager.RunTriggerQueue();
    }

    public IEnumerator PostRoomCombat(int roomIndex, BalanceData.TimingData timingData)
    {
        Log.Verbose(LogGroups.Gameplay, string.Format("Entering hero PostRoomCombat phase for room {0}", roomIndex));

        // Takes the room's heroes into toProcessHeroes up front, and skips any that died earlier
        // in the same loop.
        toProcessHeroes.Clear();
        roomManager.GetRoom(roomIndex).AddCharactersToList(toProcessHeroes, Team.Type.Heroes);
        foreach (CharacterState character in toProcessHeroes)
        {
            // When 'Atlas' is destroyed, the 'PostRoomCombat' phase could kill characters/proc their triggers
            if (character.IsAlive)
            {
                yield return character.PostCombat(timingData, roomUI);
            }
        }
    }

    public IEnumerator RoomCombatAlmostComplete(int roomIndex, BalanceData.TimingData timingData)
    {
        Log.Verbose(LogGroups.Gameplay, string.Format("Entering hero RoomCombatAlmostComplete phase for room {0}", roomIndex));

        // Same snapshot-and-skip pattern as PostRoomCombat, calling AlmostPostRoomCombat.
        toProcessHeroes.Clear();
        roomManager.GetRoom(roomIndex).AddCharactersToList(toProcessHeroes, Team.Type.Heroes);
        foreach (CharacterState character in toProcessHeroes)
        {
            // When 'Atlas' is destroyed, the 'PostRoomCombat' phase could kill characters/proc their triggers
            if (character.IsAlive)
            {
                yield return character.AlmostPostRoomCombat(timingData);
            }
        }
    }

    public IEnumerator RoomCombatComplete(int roomIndex, BalanceData.TimingData timingData)
    {
        Log.Verbose(LogGroups.Gameplay, string.Format("Entering hero RoomCombatComplete phase for room {0}", roomIndex));

        // Same snapshot-and-skip pattern, calling PostRoomCombat on each living hero.
        toProcessHeroes.Clear();
        roomManager.GetRoom(roomIndex).AddCharactersToList(toProcessHeroes, Team.Type.Heroes);
        foreach (CharacterState character in toProcessHeroes)
        {
            // When 'Atlas' is destroyed, the 'PostRoomCombat' phase could kill characters/proc their triggers
            if (character.IsAlive)
            {
                yield return character.PostRoomCombat(timingData);
            }
        }
    }

    /// <summary>
    /// Fires non-replayable PreCombat triggers for every hero, then checks whether any room below
    /// the top one is still enabled. With 4 rooms and rooms 0 to 2 all disabled, the outer train
    /// boss moves to room 3 and attacks the tower.
    /// </summary>
    public IEnumerator PreCombat(BalanceData.TimingData timingData, RoomUI roomUI)
    {
        Log.Verbose(LogGroups.Gameplay, "Entering hero PreCombat phase");

        foreach (CharacterState hero in activeHeroes)
        {
            combatManager.QueueTrigger(hero, CharacterTriggerData.Trigger.PreCombat, true, true, new CharacterState.FireTriggersData() { isReplayable = false });
        }
        yield return combatManager.RunTriggerQueue();

        if (GetOuterTrainBossCharacter() != null)
        {
            bool otherUsableRoom = false;
            for (int i = 0; i < (roomManager.GetNumRooms() - 1); ++i)
            {
                otherUsableRoom |= roomManager.GetRoom(i).IsRoomEnabled();
            }
            if (!otherUsableRoom)
            {
                yield return DoBossTowerAttack(timingData, roomUI);
            }
        }
    }

    /// <summary>
    /// The caller guarantees an outer train boss. The boss moves from Casting to Relentless once
    /// the spawn queue is empty, but never while a Hellforged boss is present. The boss then
    /// decides its next action, and if one exists it is shown, passing the phase-change flag along.
    /// </summary>
    IEnumerator PreCombatBossActionPrepare(BalanceData.TimingData timingData)
    {
        bool showPhaseChange = false;

        if (GetOuterTrainBossCharacter().GetBossState().GetCurrentAttackPhase() == BossState.AttackPhase.Casting && GetSpawnQueueEmpty() && !hasHellforgedBoss)
        {
            GetOuterTrainBossCharacter().GetCharacterUI().ShowEffectVFX(GetOuterTrainBossCharacter(), bossTransitionVFXPrefab);
            GetOuterTrainBossCharacter().GetBossState().AdvanceToAttackPhase(BossState.AttackPhase.Relentless);
            showPhaseChange = true;
        }

        GetOuterTrainBossCharacter().DecideNextAction(roomManager);
        if (GetOuterTrainBossCharacter().GetNextBossAction() != null)
        {
            yield return ShowNextBossAction(GetOuterTrainBossCharacter().GetNextBossAction(), timingData, showPhaseChange);
        }

    }

    public IEnumerator EndTurnPreHandDiscard(BalanceData.TimingData timingData)
    {
        Log.Verbose(LogGroups.Gameplay, "Entering hero EndTurnPreHandDiscard phase");

        foreach (CharacterState hero in activeHeroes)
        {
            // Queued as non-replayable, like PreCombat, and run in a single queue pass.
            combatManager.QueueTrigger(hero, CharacterTriggerData.Trigger.EndTurnPreHandDiscard, true, true, new CharacterState.FireTriggersData() { isReplayable = false });
        }
        yield return combatManager.RunTriggerQueue();
    }

    /// <summary>
    /// TriggerSetup must run before GetTargetedRoomIndex so the action has settled on its room. The
    /// local outerTrainBoss shadows the field and holds the same value.
    /// </summary>
    IEnumerator ShowNextBossAction(BossActionState actionState, BalanceData.TimingData timingData, bool showPhaseChange = false)
    {
        CharacterState outerTrainBoss = GetOuterTrainBossCharacter();
        int currentRoomIndex = outerTrainBoss.GetCurrentRoomIndex();

        actionState.TriggerSetup(outerTrainBoss, roomManager, currentRoomIndex);

        int nextRoomIndex =  actionState.GetTargetedRoomIndex();

        yield return HandleBossMovement(actionState, timingData, currentRoomIndex, nextRoomIndex, showPhaseChange, true);
    }

    /// <summary>
    /// After its action the boss returns to its post-action room, unless it is already there or the
    /// action destroyed rooms. The action is Reset whether or not the boss moves.
    /// </summary>
    IEnumerator ShowBossPostAction(BossActionState actionState, BalanceData.TimingData timingData)
    {
        CharacterState outerTrainBoss = GetOuterTrainBossCharacter();
        int currentRoomIndex = outerTrainBoss.GetCurrentRoomIndex();
        
        int nextRoomIndex = actionState.GetPostActionRoomIndex();

        if (currentRoomIndex == nextRoomIndex || actionState.IsRoomDestroyAction())
        {
            actionState.Reset();
            yield break;
        }

        yield return CoreUtil.WaitForSecondsOrBreak(timingData.BossCombatPause);

        yield return HandleBossMovement(actionState, timingData, currentRoomIndex, nextRoomIndex, false, false);

        actionState.Reset();
    }

    /// <summary>
    /// Does nothing unless the pattern's boss type is OuterTrainBoss. bossMovement is true when the
    /// room changes or a phase change must be shown. A move from room 1 to room 3 gives a
    /// difference of 2, so GetBumpDirection yields Up for the trigger call.
    /// </summary>
    IEnumerator HandleBossMovement(BossActionState actionState, BalanceData.TimingData timingData, int currentRoomIndex, int nextRoomIndex, bool showPhaseChange, bool moveCamera)
    {
        CharacterState outerTrainBoss = GetOuterTrainBossCharacter();
        if (spawnPattern.GetBossType() != SpawnPatternData.BossType.OuterTrainBoss)
        {
            yield break;
        }

        Log.Verbose(LogGroups.Determinism, string.Format("Boss Room [{0}]", nextRoomIndex));

        if (moveCamera)
        {
            yield return roomUI.SetSelectedRoom(nextRoomIndex);
        }

        bool bossMovement = (currentRoomIndex != nextRoomIndex) || showPhaseChange;
        if (bossMovement)
        {
            // Room selection is switched off here only when the camera follows the boss, and it is
            // switched back on after a phase change.
            if (moveCamera)
            {
                roomManager.EnableRoomSelection(false, RoomState.SelectionMode.Normal);
            }
            RoomState newRoomState = roomManager.GetRoom(nextRoomIndex);
            yield return newRoomState.MoveBossToRoom(outerTrainBoss, true, moveCamera);
        }

        outerTrainBoss.UpdateRoomRelentlessVfx(null);

        if (!actionState.IsEmptyAction())
        {
            if (showPhaseChange)
            {
                outerTrainBoss.GetCharacterUI().ApplyStateToUI(outerTrainBoss, popupNotificationManager);
            }
        }

        if (bossMovement)
        {
            if (currentRoomIndex != nextRoomIndex)
            {
                yield return PostAscensionDescensionSingularCharacterTrigger(outerTrainBoss, GetBumpDirection(nextRoomIndex - currentRoomIndex));
            }

            // A phase change is shown even without a room change: the boss is moved into its own
            // room, then hidden again while the camera settles, followed by a pause.
            if (showPhaseChange)
            {
                // Hide the boss
                outerTrainBoss.ShowCharacter(false);
                yield return roomUI.SetSelectedRoom(nextRoomIndex);
                roomManager.EnableRoomSelection(true, RoomState.SelectionMode.Normal);

                yield return CoreUtil.WaitForSecondsOrBreak(timingData.BossCharacterMovementPause);
            }
        }
    }

    /// <summary>
    /// Exits unless a living outer train boss exists. In the pre-combat boss phase, the next action
    /// is prepared and shown first.
    /// </summary>
    public IEnumerator PerformBossAction(BalanceData.TimingData timingData, RoomUI roomUI, CombatManager.Phase phase)
    {
        CharacterState outerTrainBoss = GetOuterTrainBossCharacter();
        if (outerTrainBoss == null || !outerTrainBoss.IsAlive)
        {
            yield break;
        }

        if (phase == CombatManager.Phase.BossActionPreCombat)
        {
            yield return PreCombatBossActionPrepare(timingData);
        }

        BossActionState action = outerTrainBoss.GetNextBossAction();
        // A relentless Hellforged boss skips the normal action. The first call only sets
        // hasHellforgedBossWaitedOnRelentless, and a later post-combat call runs the relentless
        // sequence, animated only below Ultra game speed.
        if (hasHellforgedBoss && outerTrainBoss.HasStatusEffect("relentless"))
        {
            if (hasHellforgedBossWaitedOnRelentless && phase == CombatManager.Phase.BossActionPostCombat)
            {
                bool animateHellforgedBossMovement = saveManager.GetActiveGameSpeed() < SaveManager.GameSpeed.Ultra;
                yield return PerformHellforgedBossRelentlessAction(timingData, roomUI, animateHellforgedBossMovement);
                yield break;
            }
            else
            {
                hasHellforgedBossWaitedOnRelentless = true;
            }
        }

        // && binds before ||, so this exits when the action is null, or is a room-destroy action
        // outside post-combat, or is any other action outside pre-combat, or whenever a Hellforged
        // boss is present. A Hellforged boss therefore never reaches the action code below; the
        // boss is hidden and room selection re-enabled instead.
        if (action == null || (action.IsRoomDestroyAction() && phase != CombatManager.Phase.BossActionPostCombat) || (!action.IsRoomDestroyAction() && phase != CombatManager.Phase.BossActionPreCombat || hasHellforgedBoss))
        {
            outerTrainBoss.ShowCharacter(false);
            roomManager.EnableRoomSelection(true, RoomState.SelectionMode.Normal);
            yield break;
        }

        if (!action.IsEmptyAction())
        {
            int roomIndex = outerTrainBoss.GetCurrentRoomIndex();
            // A room index of -1 means the boss is in no room, so nothing is shown or performed.
            if (roomIndex == -1)
            {
                yield break;
            }
            RoomState room = roomManager.GetRoom(roomIndex);

            roomManager.EnableRoomSelection(false, RoomState.SelectionMode.Normal);
            outerTrainBoss.ShowCharacter(true);

            yield return RemoveBossActionQueuedVFX();

            // Room-destroy actions use the plain attack animation, and every other action uses the
            // spell animation.
            CharacterUI.Anim anim = CharacterUI.Anim.Attack;

            if (!action.IsRoomDestroyAction())
            {
                anim = CharacterUI.Anim.Attack_Spell;
            }

            yield return roomUI.SetSelectedRoom(roomIndex);

            outerTrainBoss.PlayCharacterSound("Combat_BossSpellPrep");
            outerTrainBoss.DoMovementAttacking(timingData.UnitAttackWindUpDuration, timingData.UnitAttackDuration, null, anim);

            yield return CoreUtil.WaitForSecondsOrBreak(timingData.HitReactTime);

            gameCamera.DoDamageShake(saveManager.GetCameraShakeEnabled(), CharacterState.DamageShake.Boss);

            outerTrainBoss.ShowCharacter(false);
            roomManager.EnableRoomSelection(true, RoomState.SelectionMode.Normal);

            outerTrainBoss.GetCharacterUI().ShowEffectVFX(outerTrainBoss, outerTrainBoss.GetSourceCharacterData().GetBossSpellCastVfx());
            outerTrainBoss.GetCharacterStateThatHasMesh().GetCharacterUI().OnAnimEvent(CharacterUI.AnimNote.BossSpellCast);

            room.ShowEffectVFX(vfxManager, outerTrainBoss.GetSourceCharacterData().GetBossRoomSpellCastVfx());

            // Destroys rooms from the boss's room up to, but not including, its room index plus
            // movement speed, capped at the top room. From room 0 with speed 2 in 4 rooms, rooms 0
            // and 1 are destroyed. From room 2 with speed 3, the target is capped at 3, so only
            // room 2 goes.
            if (action.IsRoomDestroyAction())
            {
                int nextBossRoomIndex = room.GetRoomIndex();
                nextBossRoomIndex += outerTrainBoss.GetMovementSpeed();
                nextBossRoomIndex = Mathf.Clamp(nextBossRoomIndex, nextBossRoomIndex, roomManager.GetNumRooms() - 1);
                for (int i = room.GetRoomIndex(); i < nextBossRoomIndex; ++i)
                {
                    yield return DestroyRoom(timingData, roomManager.GetRoom(i));
                }
            }
        }
        else
        {
            outerTrainBoss.ShowCharacter(false);
            roomManager.EnableRoomSelection(true, RoomState.SelectionMode.Normal);
        }

        // The character performs its action whether or not the action is empty, and the return
        // move follows.
        yield return outerTrainBoss.PerformBossAction();

        yield return ShowBossPostAction(action, timingData);
    }
    
    /// <summary>
    /// Uses rooms 0, 1 and 2 as the feet, arms and head floors, with the pyre room as the
    /// destination. Spawn points are cleared while each floor is destroyed in turn, then restored,
    /// with the head's set to the pyre room's point. The head then attaches to the pyre anchor and
    /// the feet to the arms room's anchor, while the arms get no new anchor.
    /// </summary>
    IEnumerator PerformHellforgedBossRelentlessAction(BalanceData.TimingData timingData, RoomUI roomUI, bool animateHellforgedBossMovement)
    {
        RoomState feetRoom = roomManager.GetRoom(0);
        RoomState armsRoom = roomManager.GetRoom(1);
        RoomState headRoom = roomManager.GetRoom(2);

        RoomState pyreRoom = roomManager.GetPyreRoom();

        CharacterState tldFeet = feetRoom.GetOuterTrainBoss();
        CharacterState tldArms = armsRoom.GetOuterTrainBoss();
        CharacterState tldHead = headRoom.GetOuterTrainBoss();

        tldFeet.SetSpawnPoint(null);
        tldArms.SetSpawnPoint(null);
        tldHead.SetSpawnPoint(null);

        yield return PerformHellforgedBossRelentlessAction_DestroyRoom(timingData, tldFeet, feetRoom);
        yield return PerformHellforgedBossRelentlessAction_DestroyRoom(timingData, tldArms, armsRoom);
        yield return PerformHellforgedBossRelentlessAction_DestroyRoom(timingData, tldHead, headRoom);

        tldFeet.SetSpawnPoint(feetRoom.GetOuterTrainSpawnPoint());
        tldArms.SetSpawnPoint(armsRoom.GetOuterTrainSpawnPoint());
        tldHead.SetSpawnPoint(pyreRoom.GetOuterTrainSpawnPoint());

        tldHead.AttachToAnchor(pyreRoom.GetFirstBossAnchor(), animateHellforgedBossMovement);
        tldFeet.AttachToAnchor(armsRoom.GetFirstBossAnchor(), animateHellforgedBossMovement);

        yield return roomUI.SetSelectedRoom(pyreRoom.GetRoomIndex());
        // Fires the ascension trigger for outerTrainBoss, which is the floor-2 piece. An extra
        // pause is added only at SuperUltra speed.
        yield return PostAscensionDescensionSingularCharacterTrigger(outerTrainBoss, CardEffectBump.BumpDirection.Up);

        if (saveManager.GetActiveGameSpeed() == SaveManager.GameSpeed.SuperUltra)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(timingData.BossCharacterSpawnPause);
        }

        // hideAdditionalInformation is false here, so the pyre heroes' information is not revealed
        // for this fight.
        yield return DoTowerAttacks(timingData, false);
    }

    /// <summary>
    /// The VFX come from the state returned by GetCharacterStateThatHasMesh, and a movement pause
    /// precedes the room's destruction.
    /// </summary>
    IEnumerator PerformHellforgedBossRelentlessAction_DestroyRoom(BalanceData.TimingData timingData, CharacterState tld, RoomState room)
    {
        tld.GetCharacterUI().ShowEffectVFX(tld, tld.GetCharacterStateThatHasMesh().GetSourceCharacterData().GetBossSpellCastVfx());
        tld.GetCharacterStateThatHasMesh().GetCharacterUI().OnAnimEvent(CharacterUI.AnimNote.BossSpellCast);

        room.ShowEffectVFX(vfxManager, tld.GetCharacterStateThatHasMesh().GetSourceCharacterData().GetBossRoomSpellCastVfx());
        yield return CoreUtil.WaitForSecondsOrBreak(timingData.BossCharacterMovementPause);

        yield return (DestroyRoom(timingData, room));
    }

    /// <summary>
    /// Preview mode skips the queue VFX removal and the move, but the post-move trigger still
    /// fires, so previews include its effects. The relentless room VFX follow the boss only when it
    /// has the relentless status.
    /// </summary>
    public IEnumerator ForceMoveBoss(CharacterState bossCharacter, RoomState oldRoom, RoomState newRoom, CardEffectBump.BumpDirection direction)
    {
        if (!saveManager.PreviewMode)
        {
            yield return RemoveBossActionQueuedVFX();
            yield return newRoom.MoveBossToRoom(bossCharacter, true, false);

            if (bossCharacter.HasStatusEffect("relentless"))
            {
                roomManager.ShowRoomRelentlessVfx(newRoom);
            }
            
        }
        yield return PostAscensionDescensionSingularCharacterTrigger(bossCharacter, direction);
    }

    /// <summary>
    /// Selects the top room, moves the boss into it and fires PostAscension. It then runs the tower
    /// fight with information revealed, then pauses.
    /// </summary>
    public IEnumerator DoBossTowerAttack(BalanceData.TimingData timingData, RoomUI roomUI)
    {
        int topIndex = roomManager.GetNumRooms() - 1;
        RoomState topRoomState = roomManager.GetRoom(topIndex);

        yield return roomUI.SetSelectedRoom(topIndex);
        yield return topRoomState.MoveBossToRoom(GetOuterTrainBossCharacter(), true, false);

        yield return PostAscensionDescensionSingularCharacterTrigger(GetOuterTrainBossCharacter(), CardEffectBump.BumpDirection.Up);

        yield return DoTowerAttacks(timingData, true);

        yield return CoreUtil.WaitForSecondsOrBreak(timingData.BossCharacterMovementPause);
    }

    /// <summary>
    /// An outer train boss that moves during the hero turn fires nothing unless it is already
    /// Relentless. Otherwise attempt selects the PostAttempted variants, and direction selects
    /// ascension for Up or descension for anything else.
    /// </summary>
    public IEnumerator PostAscensionDescensionSingularCharacterTrigger(CharacterState charState, CardEffectBump.BumpDirection direction, bool attempt = false)
    {
        if (charState.IsOuterTrainBoss() && (combatManager.GetCombatPhase() == CombatManager.Phase.HeroTurn && charState.GetBossState().GetCurrentAttackPhase() != BossState.AttackPhase.Relentless))
        {
            yield break;
        }

        CharacterTriggerData.Trigger trigger = attempt ? (direction == CardEffectBump.BumpDirection.Up ? CharacterTriggerData.Trigger.PostAttemptedAscension : CharacterTriggerData.Trigger.PostAttemptedDescension) : (direction == CardEffectBump.BumpDirection.Up ? CharacterTriggerData.Trigger.PostAscension : CharacterTriggerData.Trigger.PostDescension);
        combatManager.QueueTrigger(charState, trigger);
        yield return combatManager.RunTriggerQueue();
    }

    /// <summary>
    /// Queues PostAscension for each character, then runs the queue once.
    /// </summary>
    IEnumerator PostAscensionCharacterTriggers(List<CharacterState> characters)
    {
        foreach (CharacterState charState in characters)
        {
            combatManager.QueueTrigger(charState, CharacterTriggerData.Trigger.PostAscension);
        }
        yield return combatManager.RunTriggerQueue();
    }

    /// <summary>
    /// Works in two passes. The first, from the top room down, assigns every non-boss hero its new
    /// spawn point without moving it; handling upper rooms first frees their points before lower
    /// heroes search. The second, also top down, animates the arrivals in each room, destroys rooms
    /// if required, waits for movement, fires PostAscension, and runs tower fights when heroes
    /// reached the pyre room. Enchantment updates stay off throughout, except during those tower
    /// fights.
    /// </summary>
    IEnumerator DoAscension(BalanceData.TimingData timingData, BalanceData.AnimationTimingData animationTimingData)
    {
        Log.Verbose(LogGroups.Gameplay, "Running hero ascension");
        // An empty roster skips everything, the music board update included.
        if (activeHeroes.Count == 0)
        {
            yield break;
        }

        roomManager.AllowEnchantmentUpdates = false;

        roomIndexToCharacterSpawnPair.Clear();
        heroesWithMovementStatus.Clear();
        // Every room gets an empty entry so the second pass can index by room without checks.
        for (int roomIndex = 0; roomIndex < roomManager.GetNumRooms(); roomIndex++)
        {
            roomIndexToCharacterSpawnPair.Add(roomIndex, new Dictionary<CharacterState, CharacterState.SpawnPointAscensionData>());
            heroesWithMovementStatus.Add(roomIndex, new List<CharacterState>());
        }

        for (int roomIndex = roomManager.GetNumRooms() - 1; roomIndex >= 0; --roomIndex)
        {
            ascensionHeroes.Clear();
            roomManager.GetRoom(roomIndex).AddCharactersToList(ascensionHeroes, Team.Type.Heroes);
            for (int i = 0; i < ascensionHeroes.Count; i++)
            {
                CharacterState charState = ascensionHeroes[i];
                if(!charState.IsOuterTrainBoss())
                {
                    SpawnPoint oldSpawnPoint = charState.GetSpawnPoint();
                    int movementSpeed = charState.GetMovementSpeed();

                    // Heroes that do not ascend automatically use speed 0. This keeps them in
                    // their room but can shift them to a lower free point (see
                    // FindNextSpawnPoint).
                    if (!charState.GetAscendsTrainAutomatically())
                    {
                        movementSpeed = 0;
                    }

                    SpawnPoint newSpawnPoint = FindNextSpawnPoint(roomIndex, movementSpeed, oldSpawnPoint);
                    // A hero whose speed is not 1 gets a movement visual. It is keyed by the
                    // destination room for positive speeds, or the room above it for 0 or negative
                    // speeds, capped at the top. In 4 rooms: speed 0 in room 2 gives key 3; speed
                    // -1 from room 2 into room 1 gives key 2; speed 2 from room 0 into room 2
                    // gives key 2.
                    if (movementSpeed != 1)
                    {
                        int roomIndexChangeInt = newSpawnPoint.GetRoomOwner().GetRoomIndex() + (movementSpeed > 0 ? 0 : 1);
                        roomIndexChangeInt = Mathf.Min(roomIndexChangeInt, roomManager.GetNumRooms() - 1);
                        heroesWithMovementStatus[roomIndexChangeInt].Add(charState);
                    }

                    roomIndexToCharacterSpawnPair[newSpawnPoint.GetRoomOwner().GetRoomIndex()].Add(charState, new CharacterState.SpawnPointAscensionData(oldSpawnPoint, newSpawnPoint));
                    // Claims the new point immediately (setPosition false), so later searches in
                    // this pass see it as taken.
                    SetHeroSpawnPoint(charState, newSpawnPoint, false);
                }
            }
        }

        // Iterate across groups so that we can move all hero team as possible into free rooms simultaneously
        for (int roomIndex = roomManager.GetNumRooms() - 1; roomIndex >= 0; --roomIndex)
        {
            RoomState room = roomManager.GetRoom(roomIndex);
            Dictionary<CharacterState, CharacterState.SpawnPointAscensionData> spawnPoints = roomIndexToCharacterSpawnPair[roomIndex];
            List<CharacterState> movementMonitoring = heroesWithMovementStatus[roomIndex];

            room.UpdateSpawnPointPositions(Team.Type.Heroes, -1, false, false); // this set the states to 'these-are-going-to-move' mode
            bool pyreRoomSpecialMovement = false;
            bool destroyRoom = false;
            CharacterState.SpawnPointAscensionData destroyRoomAscensionData = new CharacterState.SpawnPointAscensionData(null, null);
            int currentHeroIndex = 0;
            // highestDirectionMoveIndex tracks the highest destination among heroes that changed
            // rooms, for the camera. -1 means none did.
            int highestDirectionMoveIndex = -1;

            // NOTE: This iteration is done here to keep it separate from the ascension timing below this loop
            // NOTE: (Currently the timing is absolute, but this was done out of safety. Open to this being able to be refactored to sleeps after iteration if speed is poor, but maintain identical movement order)
            if (movementMonitoring.Count > 0)
            {
                foreach (CharacterState charState in movementMonitoring)
                {
                    yield return charState.VisuallyTriggerMovementSpeed();
                }
            }

            if (spawnPoints.Count > 0)
            {
                foreach (KeyValuePair<CharacterState, CharacterState.SpawnPointAscensionData> charPointPair in spawnPoints)
                {
                    CharacterState newHero = charPointPair.Key;
                    SpawnPoint oldSpawnPoint = charPointPair.Value.oldSpawnPoint;
                    SpawnPoint newSpawnPoint = charPointPair.Value.newSpawnPoint;

                    int newRoomIndex = newSpawnPoint.GetRoomOwner().GetRoomIndex();
                    bool changedRooms = newSpawnPoint.GetRoomOwner() != oldSpawnPoint.GetRoomOwner();

                    // If several room-changing heroes can destroy rooms, only the last one
                    // enumerated is kept for the destruction below.
                    if (changedRooms && newHero.CanDestroyRoom())
                    {
                        destroyRoom = true;
                        destroyRoomAscensionData = charPointPair.Value;
                    }

                    if (changedRooms)
                    {
                        newHero.ChatterClearedSignal.Dispatch(true);
                        yield return newHero.OnCharacterAscend(animationTimingData, oldSpawnPoint, newSpawnPoint, roomUI);
                        highestDirectionMoveIndex = Mathf.Max(newRoomIndex, highestDirectionMoveIndex);
                    }

                    pyreRoomSpecialMovement = pyreRoomSpecialMovement || newSpawnPoint.GetRoomOwner().GetIsPyreRoom();

                    if(changedRooms)
                    {
                        // currentHeroIndex is the hero's position in this room's enumeration,
                        // passed to MoveUpDownTrain. Destroyed heroes that stay in their room are
                        // not repositioned.
                        newHero.MoveUpDownTrain(newSpawnPoint, currentHeroIndex, roomIndex, () => { HandlePostAscension(newSpawnPoint); });
                    }
                    else if (!newHero.IsDestroyed)
                    {
                        newHero.SetSpawnPoint(newSpawnPoint, true, true, () => { HandlePostAscension(newSpawnPoint); });
                    }
                    currentHeroIndex++;
                }

                // Destroys every room from that hero's old room up to, but not including, its new
                // one. A move from room 0 to room 2 destroys rooms 0 and 1.
                if (destroyRoom)
                {
                    int oldRoomIndex = destroyRoomAscensionData.oldSpawnPoint.GetRoomOwner().GetRoomIndex();
                    int newRoomIndex = destroyRoomAscensionData.newSpawnPoint.GetRoomOwner().GetRoomIndex();

                    for (int i = oldRoomIndex; i < newRoomIndex; ++i)
                    {
                        yield return DestroyRoom(timingData, roomManager.GetRoom(i));
                    }
                }

                if (highestDirectionMoveIndex > -1 && roomUI.GetSelectedRoom() != highestDirectionMoveIndex)
                {
                    yield return roomUI.SetSelectedRoom(highestDirectionMoveIndex);
                }

                foreach (KeyValuePair<CharacterState, CharacterState.SpawnPointAscensionData> charPointPair in spawnPoints)
                {
                    CharacterState hero = charPointPair.Key;
                    // Wait while idle is active
                    yield return new WaitUntil(() => hero.IsMovementDone);
                }

                // Only living heroes that actually changed rooms receive PostAscension.
                ascensionHeroes.Clear();
                foreach (KeyValuePair<CharacterState, CharacterState.SpawnPointAscensionData> charPointPair in spawnPoints)
                {
                    CharacterState char1 = charPointPair.Key;
                    CharacterState.SpawnPointAscensionData spawnChange = charPointPair.Value;
                    if (char1 != null && char1.IsAlive && spawnChange.newSpawnPoint != null && spawnChange.oldSpawnPoint.GetRoomOwner().GetRoomIndex() != spawnChange.newSpawnPoint.GetRoomOwner().GetRoomIndex())
                    {
                        ascensionHeroes.Add(charPointPair.Key);
                    }
                }

                yield return PostAscensionCharacterTriggers(ascensionHeroes);

                // The rooms HandlePostAscension recorded during this room's batch are dropped once
                // its triggers have run.
                roomIndiciesWithAscendedHeroes.Clear();

                // Heroes that reached the pyre room fight the tower at once, with enchantment
                // updates allowed just for that fight. If the fight ends the combat, ascension
                // stops here.
                if (pyreRoomSpecialMovement)
                {
                    roomManager.AllowEnchantmentUpdates = true;
                    yield return DoTowerAttacks(timingData, true);
                    roomManager.AllowEnchantmentUpdates = false;
                    if (!combatManager.GetIsRunningCombat())
                    {
                        yield break;
                    }
                }
            }
        }

        roomManager.AllowEnchantmentUpdates = true;

        LansaLix.CoreSignals.AdaptiveMusicBoardUpdated.Dispatch();
    }

    IEnumerator DestroyRoom(BalanceData.TimingData timingData, RoomState roomToDestroy)
    {
        yield return roomToDestroy.DestroyRoom();
    }

    /// <summary>
    /// When hideAdditionalInformation is true, the pyre heroes are set to
    /// SetAdditionalInformationHidden(false) for the fight. Afterwards every hero in the snapshot
    /// that is not destroyed is hidden again.
    /// </summary>
    IEnumerator DoTowerAttacks(BalanceData.TimingData timingData, bool hideAdditionalInformation = true)
    {
        towerAttackHeroes.Clear();
        roomManager.GetPyreRoom().AddCharactersToList(towerAttackHeroes, Team.Type.Heroes);

        if (hideAdditionalInformation)
        {
            towerAttackHeroes.ForEach(hero => hero.SetAdditionalInformationHidden(false));
        }

        yield return combatManager.DoRoomCombat(monsterManager, this, roomManager.GetPyreRoom());

        towerAttackHeroes.ForEach(hero => { if (!hero.IsDestroyed) { hero.SetAdditionalInformationHidden(true); } });
    }

    IEnumerator EndTurn()
    {
        Log.Verbose(LogGroups.Gameplay, "Ending hero turn");

        // Runs each roster hero's EndTurn to completion, one at a time by index.
        for (int i = 0; i < activeHeroes.Count; i++)
        {
            CharacterState charState = activeHeroes[i];
            yield return charState.EndTurn();
        }
    }

    /// <summary>
    /// Entries whose object is already gone are skipped. The rest are marked Destroyed and their
    /// GameObjects destroyed, and the list is emptied either way.
    /// </summary>
    public void ProcessRemovals()
    {
        for (int i = 0; i < removeHeroes.Count; i++)
        {
            if (removeHeroes[i] != null && removeHeroes[i].gameObject != null)
            {
                Log.Verbose(LogGroups.Gameplay, string.Format("Destroying character: {0}", removeHeroes[i]));
                removeHeroes[i].SetDestroyedState(CharacterState.DestroyedState.Destroyed);
                Destroy(removeHeroes[i].gameObject);
            }
        }
        removeHeroes.Clear();
    }

    private void SetAllAdditionalInformationHidden(bool setHidden)
    {
        for (int i = 0; i < activeHeroes.Count; i++)
        {
            activeHeroes[i].SetAdditionalInformationHidden(setHidden);
        }
    }

    /// <summary>
    /// The target room is the current room plus speed, clamped to 0..top. A hero staying in the
    /// same room with a known point moves only if the first empty point is lower than its own: old
    /// index 2 with first empty 0 moves to 0, while old index 0 with first empty 1 stays. Otherwise
    /// the search goes upward from the target room and returns null if every room up to the top is
    /// full.
    /// </summary>
    SpawnPoint FindNextSpawnPoint(int currentRoomIndex, int movementSpeed, SpawnPoint oldPoint = null)
    {
        int nextRoomIndex = Mathf.Min(currentRoomIndex + movementSpeed, roomManager.GetNumRooms() - 1);
        nextRoomIndex = Mathf.Max(nextRoomIndex, 0);
        SpawnPoint freePoint = null;

        if (nextRoomIndex == currentRoomIndex && oldPoint != null)
        {
            int oldIndex = oldPoint.GetIndexInRoom();
            freePoint = roomManager.GetFirstEmptyHeroPoint(nextRoomIndex);
            if (freePoint == null || oldIndex < freePoint.GetIndexInRoom())
            {
                freePoint = oldPoint;
            }
            return freePoint;
        }

        while (freePoint == null && nextRoomIndex < roomManager.GetNumRooms())
        {
            freePoint = roomManager.GetFirstEmptyHeroPoint(nextRoomIndex);
            nextRoomIndex += 1;
        }

        return freePoint;
    }

    void HandlePostAscension(SpawnPoint newSpawnPoint)
    {
        // Records the room once and ignores a null point.
        if (newSpawnPoint != null)
        {
            int roomIndex = newSpawnPoint.GetRoomOwner().GetRoomIndex();
            if (!roomIndiciesWithAscendedHeroes.Contains(roomIndex))
            {
                roomIndiciesWithAscendedHeroes.Add(roomIndex);
            }
        }
    }

    /// <summary>
    /// Send this when a new character was added to the board, and it may have an inherited status effect...
    /// </summary>
    public IEnumerator SendAddedNotifications(CharacterState addedCharacter, CardState fromCard)
    {
        // Each listener's CharacterAdded finishes before the next one starts.
        for (int i = 0; i < charactersNotifications.Count; i++)
        {
            ICharacterNotificationsContainer c = charactersNotifications[i];
            yield return c.Result.CharacterAdded(addedCharacter, fromCard);
        }
    }

    public void SendStatusEffectAppliedNotifications(CharacterState characterState, StatusEffectState statusEffectState, bool spawnEffect = false)
    {
        // Calls every listener synchronously, in the order they were added.
        for (int i = 0; i < charactersNotifications.Count; i++)
        {
            ICharacterNotificationsContainer c = charactersNotifications[i];
            c.Result.CharacterStatusEffectApplied(characterState, statusEffectState, spawnEffect);
        }
    }

    public Ediface GetEdiface()
    {
        return ediface;
    }

    /// <summary>
    /// Releases the hero's old point, claims the new one, then updates the hero. The point
    /// bookkeeping takes effect at once even when setPosition is false.
    /// </summary>
    void SetHeroSpawnPoint(CharacterState hero, SpawnPoint newSpawnPoint, bool setPosition = true)
    {
        hero.GetSpawnPoint(false).SetCharacterState(null);
        newSpawnPoint.SetCharacterState(hero);
        hero.SetSpawnPoint(newSpawnPoint, false, setPosition);
    }

    IEnumerator DoSpecialCharacterSpawning(SpawnPatternData.SpecialCharacterType characterType, BalanceData.TimingData timingData)
    {
        // Spawns one special character in a random eligible room, but not while spawnPatternPhase
        // is at most 1 or at least the group count, and only while combat runs. With 5 groups it
        // can spawn only at phases 2, 3 and 4.
        bool wasError = true;
        
        // Don't add during first or last wave
        bool firstWave = (spawnPatternPhase - 1) <= 0;
        bool lastWave = spawnPatternPhase >= spawnPattern.GetNumGroups(false);

        if (spawnPattern.HasSpecialCharacter(characterType) && !firstWave && !lastWave && combatManager.GetIsRunningCombat())
        {
            // Pick a spot for the Goblin
            List<RoomState> availableRooms = roomManager.GetRoomsForSpecialCharacterSpawning();
            if (availableRooms != null && availableRooms.Count > 0)
            {
                // The room is chosen with RandomManager on the Spawning stream.
                int roomIndex = RandomManager.Range(0, availableRooms.Count, RngId.Spawning);
                RoomState room = availableRooms[roomIndex];
                room.UpdateSpawnPointPositions(Team.Type.Heroes, -1); // mark all as 'these-are-going-to-move'
                SpawnPoint spawningPoint = room.GetFirstEmptyHeroPoint();
                if (spawningPoint != null)
                {
                    CharacterData heroData = spawnPattern.GetRandomSpecialCharacter(characterType);
                    CharacterState newHeroState = null;
                    yield return CreateHeroState(heroData, (CharacterState character) => { newHeroState = character; }, true);
                    if (newHeroState != null)
                    {
                        // Parked far below view until the camera has reached the room and the hero
                        // gets its spawn point.
                        newHeroState.transform.localPosition = new Vector3(0, -2000, 0);
                        // Counting the newcomer in advance lets UpdateSpawnPointPositions make
                        // room for it.
                        int totalHeroesInRoom = room.GetNumCharacters(Team.Type.Heroes) + 1;

                        yield return roomUI.SetSelectedRoom(room.GetRoomIndex());

                        // pause after scrolling cameras before treasure character appears
                        if (timingData != null)
                        {
                            yield return CoreUtil.WaitForSecondsOrBreak(timingData.TreasureCharacterSpawnPause);
                        }

                        room.UpdateSpawnPointPositions(Team.Type.Heroes, totalHeroesInRoom); // gogo animation
                        newHeroState.SetSpawnPoint(spawningPoint);

                        activeHeroes.Add(newHeroState);
                        newHeroState.SetAdditionalInformationHidden(false);

                        // Add Effect to become Goblin
                        newHeroState.GetCharacterUI().ShowEffectVFX(newHeroState, specialEnemySpawnVFXPrefab);

                        yield return newHeroState.OnSpawn();
            
                        // Prepare to Execute Additional Triggers (Ascension)
                        if (!roomIndiciesWithAscendedHeroes.Contains(room.GetRoomIndex()))
                        {
                            roomIndiciesWithAscendedHeroes.Add(room.GetRoomIndex());
                        }

                        yield return combatManager.QueueAndRunTrigger(newHeroState, CharacterTriggerData.Trigger.AfterSpawnEnchant);
                        wasError = false;
                    }
                }
            }
            // Logged when no room is eligible, the room has no free hero point, or creation
            // produced nothing.
            if (wasError)
            {
                Log.Warning(LogGroups.Gameplay, "HeroManager could not find a spawnPoint to place a treasure goblin! No character will be spawned.");
            }
        }
    }

    IEnumerator DoSpawningCoroutine(BalanceData.TimingData timingData)
    {
        Log.Verbose(LogGroups.Gameplay, "Running hero spawning");

        // The regular group spawns first, and a treasure character may follow only if combat is
        // still running.
        yield return DoSpawning(timingData);
        if (!combatManager.GetIsRunningCombat())
        {
            yield break;
        }

        if (treasureAndTraitorCharactersEnabled && spawnPattern.HasSpecialCharacter(SpawnPatternData.SpecialCharacterType.Treasure))
        {
            yield return DoSpecialCharacterSpawning(SpawnPatternData.SpecialCharacterType.Treasure, timingData);
        }

        roomIndiciesWithAscendedHeroes.Clear();
    }

    /// <summary>
    /// Spawns the next group into the bottom room, inside a gate that ignores duplicate sound cues.
    /// A looping pattern wraps: with 3 groups, when the phase reaches 3 the pattern resets and
    /// group 3 % 3 = 0 spawns again. A pattern that does not loop stops once the phase reaches the
    /// group count.
    /// </summary>
    IEnumerator DoSpawning(BalanceData.TimingData timingData, bool isInitialSpawn = false)
    {
        int soundGateId = soundManager.IgnoreDuplicateSoundCues();

        if (spawnPattern.GetIsLoopingScenario() || spawnPattern.GetNumGroups(true) > spawnPatternPhase)
        {
            if (spawnPattern.GetIsLoopingScenario() && spawnPatternPhase > 0 && (spawnPatternPhase % spawnPattern.GetNumGroups(true) == 0))
            {
                spawnPattern.ResetLoopingPattern();
            }

            SpawnGroupData group = spawnPattern.GetGroup(spawnPatternPhase % spawnPattern.GetNumGroups(true));
            
            bool movedIntoFurnaceRoom = false;

            toProcessHeroes.Clear();

            List<CharacterData> characters = group.GetCharacters(saveManager.GetCovenants(), saveManager.GetGeneratedBoss());

            // The room 0 layout is updated for the new total, and the camera moves there, only
            // when the group has characters.
            if (characters.Count > 0)
            {
                RoomState initialRoom = roomManager.GetRoom(0);
                initialRoom.UpdateSpawnPointPositions(Team.Type.Heroes, initialRoom.GetNumCharacters(Team.Type.Heroes) + characters.Count); // gogo animation

                yield return roomUI.SetSelectedRoom(0);
            }

            // Characters spawn from the end of the list, and earlier list entries start later.
            // With 3 characters, index 2 gets a delay of 0, index 1 gets 0.1 and index 0 gets 0.2.
            for (int i = characters.Count - 1; i >= 0; --i)
            {
                CharacterData heroData = characters[i];
                CharacterData originalHeroData = characters[i];
                bool hellforgedUpgrade = false;
                
                // A Hellforged variant replaces the data, and the spawned hero is marked with the
                // original data.
                if(spawnPattern.GetHellforgedVariant(heroData, out CharacterData variant))
                {
                    heroData = variant;
                    hellforgedUpgrade = true;
                }

                CharacterState newHeroState = null;
                yield return CreateHeroState(heroData, (CharacterState character) => { newHeroState = character; });
                toProcessHeroes.Add(newHeroState);
                if(hellforgedUpgrade)
                {
                    newHeroState.MarkAsHellforgedVariant(originalHeroData, spawnPattern.GetIncreaseHellforgedVariantSize());
                }

                yield return DoBypassHellforgedUpgrade(heroData, newHeroState);

                // Add Intro Delay based on index order of a character in initial group so that movement timing is staggered
                float delay = (characters.Count - 1 - i) * 0.1f;

                // The callback runs when the hero reaches its point. It records the room (except
                // during the initial spawn) and whether that room is the pyre room.
                EnterTower(newHeroState, delay, (SpawnPoint point) =>
                    {
                        if (point != null && point.GetRoomOwner() != null)
                        {
                            int roomIndex = point.GetRoomOwner().GetRoomIndex();
                            if (!isInitialSpawn && !roomIndiciesWithAscendedHeroes.Contains(roomIndex))
                            {
                                roomIndiciesWithAscendedHeroes.Add(roomIndex);
                            }

                            if (point.GetRoomOwner().GetIsPyreRoom())
                            {
                                movedIntoFurnaceRoom = true;
                            }
                        }
                    });

                soundManager.PlaySfx("Combat_SpawnMiniboss");
            }

            // Covenant effects for all new heroes, then a wait for every entry movement, then
            // OnSpawn for each. The three separate loops let each stage finish for the whole group
            // before the next stage begins.
            foreach (CharacterState newHero in toProcessHeroes)
            {
                yield return newHero.OnSpawnCovenantEffects();
            }

            foreach (CharacterState newHero in toProcessHeroes)
            {
                yield return new WaitUntil(() => newHero.IsMovementDone);
            }

            foreach (CharacterState newHero in toProcessHeroes)
            {
                yield return newHero.OnSpawn();
            }

            // movedIntoFurnaceRoom is set inside the EnterTower callbacks, so it is checked only
            // after the movement wait. A tower fight that ends combat stops spawning before the
            // phase advances.
            if (movedIntoFurnaceRoom)
            {
                yield return DoTowerAttacks(timingData, true);
                if (!combatManager.GetIsRunningCombat())
                {
                    yield break;
                }
            }
            // The phase advances before the wave message so IsLastSpawnWave counts the group just
            // spawned.
            IncrementPhase();

            // Wave Messages
            if (group.HasWaveMessage())
            {
                // Play Custom Wave Message
                string waveMessage = group.GetWaveMessage();
                if (!string.IsNullOrEmpty(waveMessage))
                {
                    messageUI.ShowMessage(waveMessage);
                }
            }
            else if(IsLastSpawnWave() && "Message_LastWave".HasTranslation())
            {
                // A group with its own wave message suppresses this one, even when that text is
                // empty. The last-wave message also needs its key to have a translation.
                messageUI.ShowMessage("Message_LastWave".Localize());
            }

            yield return CoreUtil.WaitForSecondsOrBreak(timingData.CharacterSpawnPause);

            // After the spawn pause, AfterSpawnEnchant fires for the whole group in one queue run,
            // followed by the post-spawn relic effects.
            foreach (CharacterState newHero in toProcessHeroes)
            {
                combatManager.QueueTrigger(newHero, CharacterTriggerData.Trigger.AfterSpawnEnchant);
            }
            yield return combatManager.RunTriggerQueue();

            toProcessHeroes.Clear();

            yield return relicManager.ApplyPostHeroGroupSpawnRelicEffect();
        }
        
        CoreSignals.AdaptiveMusicBoardUpdated.Dispatch();
        soundManager.ReleaseIgnoreDuplicateCuesHandle(soundGateId);
    }

    void IncrementPhase()
    {
        spawnPatternPhase += 1;
    }

    private IEnumerator DoBypassHellforgedUpgrade(CharacterData heroData, CharacterState heroState)
    {
        // Acts only when the data lists bypass upgrades and the Hellforged DLC is enabled for the
        // run. Each entry whose WillUpgrade passes for the current crystal and covenant counts is
        // applied GetNumUpgrades(crystals) times.
        if(heroData.GetBypassPactCrystalsUpgradeDataList().Length > 0 && saveManager.IsDlcEnabledForCurrentRun(DLC.Hellforged))
        {
            int crystals = saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged).GetCrystals();
            bool hasUpgraded = false;
            foreach (CharacterShardUpgradeData upgrade in heroData.GetBypassPactCrystalsUpgradeDataList())
            {
                if (upgrade.WillUpgrade(crystals, saveManager.GetCovenantCount()))
                {
                    CardUpgradeState upgradeState = new CardUpgradeState();
                    upgradeState.Setup(upgrade.GetUpgradeData(), false);

                    int numUpgrades = upgrade.GetNumUpgrades(crystals);
                    for (int j = 0; j < numUpgrades; ++j)
                    {
                        hasUpgraded = true;
                        yield return heroState.ApplyCardUpgrade(upgradeState, true);
                    }
                }
            }

            // Also Make Boss Upgrade
            if(hasUpgraded && (heroState.IsOuterTrainBoss() || heroState.IsMiniboss()) && !heroState.IsHellforgedBoss())
            {
                // Only reached after at least one upgrade was applied; the extra upgrade is
                // applied once.
                CardUpgradeState upgradeState = new CardUpgradeState();
                upgradeState.Setup(hellforgedBossShardUpgradeData, false);

                yield return heroState.ApplyCardUpgrade(upgradeState, true);
            }
        }
    }

    private IEnumerator DoOuterTrainBossSpawning(BalanceData.TimingData timingData, CombatFtue combatFtue)
    {
        // Non-boss data is refused with an error. The boss gets its death signal and bypass
        // upgrades before choosing its initial action. It is placed in that action's targeted
        // room, and only then joins the roster and becomes outerTrainBoss.
        CharacterData heroData = spawnPattern.GetOuterTrainBossCharacter(harderOuterTrainBossEnabled);

        if (!heroData.IsOuterTrainBoss())
        {
            Log.Error(LogGroups.Gameplay, string.Format("Trying to place a NON-BOSS character in the BOSS location: {0}", heroData));
            yield break;
        }

        CharacterState newHeroState = null;
        yield return CreateHeroState(heroData, (CharacterState character) => { newHeroState = character; });

        newHeroState.AddDeathSignal(RemoveBossActionQueuedVFX, true);

        yield return DoBypassHellforgedUpgrade(heroData, newHeroState);

        newHeroState.DecideInitialAction(roomManager);
        BossActionState action = newHeroState.GetNextBossAction();
        if (action == null)
        {
            Log.Error(LogGroups.Gameplay, "Boss can't spawn because initial boss action is null.");
        }
        action.InitialSetup(newHeroState, roomManager);
        roomManager.EnableRoomSelection(false, RoomState.SelectionMode.Normal);

        yield return roomManager.GetRoom(action.GetTargetedRoomIndex()).MoveBossToRoom(newHeroState, false, true);
        
        activeHeroes.Add(newHeroState);
        this.outerTrainBoss = newHeroState;
        CoreSignals.BossSpawnedSignal.Dispatch(this.outerTrainBoss);

        yield return newHeroState.OnSpawnCovenantEffects();

        // Add Boss Effect
        newHeroState.GetCharacterUI().ShowEffectVFX(newHeroState, bossSpawnVFXPrefab);
        soundManager.PlaySfx("Combat_SpawnBoss");

        yield return newHeroState.OnSpawn();

        CoreSignals.AdaptiveMusicBoardUpdated.Dispatch();

        yield return CoreUtil.WaitForSecondsOrBreak(timingData.BossCharacterSpawnPause);

        yield return combatFtue.TryBigBossIntroCoroutine(newHeroState, gameCamera);
    }

    /*
     * Doesn't animate the spawning of Hellforged boss ladder pieces
     */
    IEnumerator DoHellforgedBossSpawning(BalanceData.TimingData timingData)
    {
        // Every floor piece is created before any is placed. Placement goes from the highest index
        // down, with room i holding piece i, and only piece 0 gets the first-piece flag. Piece 2
        // becomes outerTrainBoss, and the pieces join the roster together after placement.
        var charactersPerFloor = spawnPattern.GetBossCharactersPerFloor();
        var linkedCharacterStates = new List<CharacterState>(charactersPerFloor.Count);
        roomManager.EnableRoomSelection(false, RoomState.SelectionMode.Normal);

        for (int i = 0; i < charactersPerFloor.Count; i++)
        {
            CharacterState newHeroState = null;
            yield return CreateHeroState(charactersPerFloor[i], (CharacterState character) => { newHeroState = character; });
            newHeroState.MarkHellforgedBoss();

            newHeroState.AddDeathSignal(RemoveBossActionQueuedVFX, true);
            linkedCharacterStates.Add(newHeroState);
        }

        for (int i = linkedCharacterStates.Count - 1; i >= 0; --i)
        {
            var room = roomManager.GetRoom(i);
            var characterState = linkedCharacterStates[i];

            room.SetHellforgedBoss(characterState, i == 0);
            if (i == 2)
            {
                outerTrainBoss = characterState;
            }

            // Only animate bottom floor
            if (i == 0)
            {
                yield return roomManager.GetRoom(i).MoveBossToRoom(characterState, false, false);
                characterState.GetCharacterUI().ShowEffectVFX(characterState, hellforgedBossSpawnVFXPrefab);
            }

            // Apply Camera
            roomManager.GetRoom(i).UpdateHellforgedCameraInfo(characterState);

            yield return DoBypassHellforgedUpgrade(charactersPerFloor[i], characterState);
        }

        outerTrainBoss.ShowCharacter(true);
        gameCamera.Shake(saveManager.GetCameraShakeEnabled(), hellforgedBossSpawnShakeParams);
        hasHellforgedBoss = true;
        activeHeroes.AddRange(linkedCharacterStates);

        CoreSignals.BossSpawnedSignal.Dispatch(outerTrainBoss);

        // Covenant effects and then OnSpawn run per piece, one piece at a time.
        foreach (CharacterState char2 in linkedCharacterStates)
        {
            CharacterState heroState = char2;

            yield return heroState.OnSpawnCovenantEffects();

            yield return heroState.OnSpawn();
        }


        // Link all hellforged bosses to first bossd for events
        CharacterState firstBoss = linkedCharacterStates[0];
        foreach (CharacterState linkedCharacterState in linkedCharacterStates)
        {
            if (linkedCharacterState != firstBoss)
            {
                linkedCharacterState.SetLinkedCharacterState(firstBoss);
            }
        }

        CoreSignals.AdaptiveMusicBoardUpdated.Dispatch();
        yield return CoreUtil.WaitForSecondsOrBreak(timingData.HellforgedBossCharacterSpawnPause);
    }

    SpawnPoint EnterTower(CharacterState hero, float delay, System.Action<SpawnPoint> callback = null)
    {
        // Searches upward from room 0 for the first free point. The hero starts at that room's
        // entry door x and z, at the point's height, and moves there after delay. On arrival its
        // information is shown, its relentless VFX are updated and callback receives the point.
        SpawnPoint freePoint = FindNextSpawnPoint(-1, 1);
        if (freePoint != null)
        {
            Vector3 EdifaceDoorPos = ediface.GetEnterDoorPosition(freePoint.GetRoomOwner().GetRoomIndex());
            hero.transform.position = new Vector3(EdifaceDoorPos.x, freePoint.GetPosition().y, EdifaceDoorPos.z);
            hero.SetAdditionalInformationHidden(true);
            hero.SetSpawnPoint(freePoint, true, true, () => { hero.SetAdditionalInformationHidden(false); hero.UpdateRoomRelentlessVfx(null); callback?.Invoke(freePoint); }, delay);
            hero.GetCharacterUI().DoSpriteFadeout(0.1f, false, delay);

            // The hero joins the roster only if a point was found; otherwise null is returned.
            activeHeroes.Add(hero);
        }

        return freePoint;
    }

    /// <summary>
    /// Instantiates the hero and runs its Setup with this manager's dependencies and a debug id
    /// (see HeroCheatId). It then hooks card statistics into the hero's death and hands the hero to
    /// afterCharacterCreated, since a coroutine cannot return a value.
    /// </summary>
    IEnumerator CreateHeroState(CharacterData heroData, System.Action<CharacterState> afterCharacterCreated, bool isTreasureHero = false)
    {
        GameObject newHero = InstantiateCharacter(heroData);
        CharacterState newHeroState = newHero.GetComponent<CharacterState>();
        yield return newHeroState.Setup(
            new CharacterState.CharacterStateSetup()
            {
                cheatId = saveManager.PreviewMode ? -HeroCheatId : HeroCheatId++,
                characterData = heroData,
                spawnerCard = null,
                characterTeam = Team.Type.Heroes,
                characterManager = this,
                preferencesManager = saveManager.GetPreferencesManager(),
                combatManager = combatManager,
                statusEffectManager = statusEffectManager,
                vfxManager = vfxManager,
                relicManager = relicManager,
                soundManager = soundManager,
                roomManager = roomManager,
                saveManager = saveManager,
                gameCamera = gameCamera,
                popupNotificationManager = popupNotificationManager,
                displayIconPrefab = displayIconPrefab,
                characterSprite = CharacterData.GetSpriteFromCharacterPrefab(newHero),
                sceneVfxManager = this.sceneVfxManager
            });

        newHeroState.GetCharacterUI().DisplayCheatIds(combatManager.CheatUnitInfoEnabled);

        CardStatistics cardStatistics = cardManager.GetCardStatistics();
        newHeroState.AddDeathSignal(cardStatistics.OnCharacterDeath, true);

        afterCharacterCreated?.Invoke(newHeroState);
    }

    private GameObject InstantiateCharacter(CharacterData characterData)
    {
        // Falls back to defaultCharacterPrefab, and logs an art error, when the data has no prefab
        // variant.
        GameObject characterPrefab = null;

        if (characterData.HasCharacterPrefabVariant())
        {
            characterPrefab = characterData.GetCharacterPrefabVariant();
        }
        else
        {
            characterPrefab = defaultCharacterPrefab;
            characterData.LogCharacterArtMissingError();
        }

        return assetLoadingManager.Instantiate(characterPrefab, null);
    }

    /// <summary>
    /// Does nothing when the room has no free hero point. Otherwise the hero takes that point and
    /// runs OnSpawn before covenant effects and AfterSpawnEnchant, then gets bypass upgrades. It
    /// joins the roster last, and callers receive it through spawnedCallback.
    /// </summary>
    public IEnumerator SpawnHeroInRoom(CharacterData heroData, int roomIndex, CharacterState outCharacterState, Action<CharacterState> spawnedCallback = null)
    {
        RoomState room = roomManager.GetRoom(roomIndex);
        room.UpdateSpawnPointPositions(Team.Type.Heroes); // mark all as 'these-are-going-to-move'
        SpawnPoint freePoint = roomManager.GetFirstEmptyHeroPoint(roomIndex);
        if (freePoint != null)
        {
            int totalHeroesInRoom = roomManager.GetRoom(roomIndex).GetNumCharacters(Team.Type.Heroes) + 1;
            room.UpdateSpawnPointPositions(Team.Type.Heroes, totalHeroesInRoom); // gogo animation

            CharacterState newHeroState = null;
            yield return CreateHeroState(heroData, (CharacterState character) => { newHeroState = character; });

            newHeroState.SetSpawnPoint(freePoint);
            room.UpdateSpawnPointPositions(Team.Type.Heroes); // marks them back to ready mode

            newHeroState.GetCharacterUI().ShowEffectVFX(newHeroState, specialEnemySpawnVFXPrefab);

            yield return newHeroState.OnSpawn();
            yield return newHeroState.OnSpawnCovenantEffects();

            yield return combatManager.QueueAndRunTrigger(newHeroState, CharacterTriggerData.Trigger.AfterSpawnEnchant);
            yield return DoBypassHellforgedUpgrade(heroData, newHeroState);

            activeHeroes.Add(newHeroState);
            outCharacterState = newHeroState;
            spawnedCallback?.Invoke(newHeroState);
        }
    }

    private bool GetSpawnQueueEmpty()
    {
        // With 4 groups, phase 3 leaves one group queued and phase 4 means the queue is empty.
        return (spawnPatternPhase >= spawnPattern.GetNumGroups(false));
    }

    #region ICharacterManager Members

    public Team.Type GetTeamType()
    {
        return Team.Type.Heroes;
    }
    
    public void OnSpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint)
    {
        if ((newPoint != null && newPoint.IsOutsideTrain) || (prevPoint != null && prevPoint.IsOutsideTrain))
        {
            // We only want to send this signal manually so we hit this condition which is for outside the tower only
            return;
        }

        // Changes that involve no point outside the train are passed on to the room manager.
        roomManager.OnSpawnPointChanged(characterState, prevPoint, newPoint);
    }

    #endregion


    public void UnhoverCharacterStats()
    {
        // Roster entries that OrNull maps to null are skipped.
        foreach (CharacterState character in activeHeroes)
        {
            GameObjectUtil.OrNull(character)?.GetCharacterUI().UnhoverCharacterStats();
        }
    }

    public void SetCharacterStatsInteractable(bool interactable)
    {
        foreach (CharacterState character in activeHeroes)
        {
            // Same null-skipping walk as UnhoverCharacterStats.
            GameObjectUtil.OrNull(character)?.GetCharacterUI().SetInteractable(interactable);
        }
    }

    /// <summary>
    /// Refreshes the boss UI on every phase change, and does nothing when there is no boss.
    /// </summary>
    private void HandleCombatPhaseSignal(CombatManager.Phase phase)
    {
        if (GetOuterTrainBossCharacter() != null)
        {
            GetOuterTrainBossCharacter().UpdateCharacterStateUI();
        }
    }

    /// <summary>
    /// Shows the auto-battle message only while the game sequence is InBattle.
    /// </summary>
    private void HandleBattleModeAutoplay()
    {
        if (saveManager.GetGameSequence() == SaveData.GameSequence.InBattle)
        {
            messageUI.ShowMessage("Message_AutoBattle".Localize());
        }
    }

    /// <summary>
    /// Has the shape of a death signal callback and is also yielded before boss moves. It despawns
    /// the queued VFX if there is one and finishes at once.
    /// </summary>
    private IEnumerator RemoveBossActionQueuedVFX(CharacterDeathParams deathParams = null)
    {
        if (currentBossQueueVFX != null)
        {
            vfxManager.DespawnVfx(currentBossQueueVFX);
            currentBossQueueVFX = null;
        }

        yield break;
    }

    /// <summary>
    /// Returns the first entry with a matching type, or null.
    /// </summary>
    private GameObject GetDeathVFXPrefab(CharacterDeathVFX.Type type)
    {
        foreach (CharacterDeathVFX vfx in deathVFXPrefabs)
        {
            if (vfx.type == type)
            {
                return vfx.deathVfxPrefab;
            }
        }
        return null;
    }

    private void SetupDeathVfx()
    {
        foreach (CharacterDeathVFX vfx in deathVFXPrefabs)
        {
            vfxManager.SetupVfxPool(vfx.deathVfxPrefab, null, 2, 2);
        }
    }

    /// <summary>
    /// Positive amounts give Up, while zero and negative amounts give Down. GetBumpDirection(2) is
    /// Up and GetBumpDirection(-1) is Down.
    /// </summary>
    private CardEffectBump.BumpDirection GetBumpDirection(int bumpAmount)
    {
        return bumpAmount > 0 ? CardEffectBump.BumpDirection.Up : CardEffectBump.BumpDirection.Down;
    }
}
