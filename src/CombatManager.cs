/*
 * Runs a turn-based battle as a Unity component. StartCombat records the scenario and starts the
 * RunCombat coroutine, which repeats pre-combat, boss actions, the player's card turn (the
 * MonsterTurn phase), room-by-room unit combat, the hero turn and end-of-turn steps until
 * StopCombat or ForceStopBattleCoroutine stops it. Played cards arrive through QueueEffect into
 * effectsQueue, and the MonsterTurn loop drains that queue through ApplyEffects. Character
 * triggers go through a FIFO trigger queue run by RunTriggerQueue, and RemoveDeadCharacters runs
 * after most steps. Battle previews and card-play previews rerun the same combat and effect code
 * with saveManager.PreviewMode set, so many steps check PreviewMode to skip animations, dialogs
 * and signals. Services come from serialized fields and from the dependency injector through
 * NewProviderAvailable, so most methods assume that mapping has already happened.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using DG.Tweening;

/// <summary>
/// Acts as an IProvider (registered in Start), as an IClient receiving services in
/// NewProviderAvailable, and as an ICharacterNotifications listener registered with both character
/// managers in Awake. Those notifications refresh the next-turn energy and draw displays.
/// </summary>
public sealed class CombatManager : MonoBehaviour, IProvider, IClient, ICharacterNotifications
{
    /// <summary>
    /// When false, RunCombat never enters the Placement phase, so no champion draw or placement
    /// energy happens.
    /// </summary>
    [SerializeField] private bool runPlacementPhase = true;

    [SerializeField] private AllGameData allGameData;
    [SerializeField] private HeroManager heroManager;
    [SerializeField] private MonsterManager monsterManager;
    [SerializeField] private RoomManager roomManager;
    [SerializeField] private CombatBackgroundManager backgroundManager;
    [SerializeField] private CardManager cardManager;
    [SerializeField] private RoomUI roomUI;
    [SerializeField] private Ediface ediface;
    [SerializeField] private CameraControls gameCamera;
    [SerializeField] private Chatter chatter;

    /// <summary>
    /// Default impact effect for DisplayDamageVFX, used when the attacking character has no impact
    /// VFX of its own.
    /// </summary>
    [SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.All)]
    private VfxAtLoc combatReactVFXPrefab;

    /// <summary>
    /// Only exposed through the FeedingVFX property; nothing in this class plays it.
    /// </summary>
    [SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character)]
    private VfxAtLoc feedingVFX;

    /// <summary>
    /// Scenarios in which RunCombat tries the trigger-unit FTUE each turn, after the pre-combat
    /// boss action.
    /// </summary>
    [SerializeField] private List<ScenarioData> triggerFtueCombatScenarios = new List<ScenarioData>();
    
    private ScenarioData currentScenarioData;
    private SoundManager soundManager;
    private AdaptiveCombatMusicDriver adaptiveMusic;
    private StatusEffectManager statusEffectManager;
    private RelicManager relicManager;
    private SaveManager saveManager;
    private GameVFXManager vfxManager;
    private PlayerManager playerManager;
    /// <summary>
    /// Projectiles that have a DOTween move in flight. FlyProjectile adds and removes entries, and
    /// OnDestroy kills the tweens of whatever is still listed.
    /// </summary>
    private List<GameObject> projectileTweenGameObjects = new List<GameObject>();
    private PopupNotificationManager popupNotificationManager;
    private ScreenManager screenManager;
    private GameStateManager gameStateManager;
    private BattleModeManager battleModeManager;
    private CardSelectionBehaviour cardSelectionBehaviour;
    private CombatFtue combatFtue = new CombatFtue();

    /// <summary>
    /// Per-character stats snapshot taken at the start of PreviewCardPlay, before the preview runs.
    /// It is compared against the stats after the preview to drive the preview visuals.
    /// </summary>
    private Dictionary<CharacterState, CharacterState.ComparableStats> previewCardPlayStats =
        new Dictionary<CharacterState, CharacterState.ComparableStats>();

    /// <summary>
    /// Characters whose turn-start status effects said they cannot attack or heal. RunUnitTurn
    /// fills this list, each iteration of the DoRoomCombat loop clears it, and DoUnitPostCombat
    /// reads what the last iteration left.
    /// </summary>
    private List<CharacterState> cannotAttackOrHealCharacters = new List<CharacterState>();
    /// <summary>
    /// Same as cannotAttackOrHealCharacters, but for characters that cannot fire triggers.
    /// </summary>
    private List<CharacterState> cannotFireTriggersCharacters = new List<CharacterState>();
    /// <summary>
    /// Scratch list shared by RunEndOfCombatCharacterEffects and the DoRoomCombat loop. Each use
    /// clears it before filling it.
    /// </summary>
    private List<CharacterState> toProcessCharacters = new List<CharacterState>();
    /// <summary>
    /// In RunUnitTurn this list holds the targets collected for the current strike, not the
    /// attackers.
    /// </summary>
    private List<CharacterState> unitCombatAttackerCharacters = new List<CharacterState>();
    /// <summary>
    /// Snapshot of every character in the attack room. It is used to spot deaths after an attack
    /// and to flip temporary preview state in RunBossKillPreview.
    /// </summary>
    private List<CharacterState> unitCombatTargetCharacters = new List<CharacterState>();
    /// <summary>
    /// Characters in the room being card-previewed. CardPlayPreviewStack uses it to limit
    /// dead-character removal, and OnCardPreviewPlayed uses it to limit unit triggers.
    /// </summary>
    private List<CharacterState> toPreviewCharacters = new List<CharacterState>();
    /// <summary>
    /// Shared by DoUnitCombat, DoUnitPostCombat, DoFeederRules and DoRemoveHatch. Each of them
    /// clears it and refills it from the room.
    /// </summary>
    private List<CharacterState> unitCombatMonsters = new List<CharacterState>();
    private List<CharacterState> unitCombatHeroes = new List<CharacterState>();
    private List<CharacterState> movingCharacterBuffer = new List<CharacterState>();

    /// <summary>
    /// Pool of reusable lists for ApplyCardTriggers. Nested calls that start while an outer call is
    /// still yielding each take a separate list, so they do not overwrite each other's iteration.
    /// </summary>
    private List<List<CharacterState>> applyCardTriggersCharactersPoolAvailable = new List<List<CharacterState>>(2);

    /// <summary>
    /// Per-room list of monsters followed by heroes, used for the turn-start status pass in
    /// RunMonsterTurn.
    /// </summary>
    private List<CharacterState> unitsInTower = new List<CharacterState>();

    /// <summary>
    /// Characters excluded from targeting by later effects of the same card in GetTargetCharacters,
    /// because an earlier damage effect is predicted to kill them.
    /// </summary>
    private List<CharacterState> skipCharacters = new List<CharacterState>(7);
    /// <summary>
    /// Removes duplicate entries from GetTargetCharacters results.
    /// </summary>
    private HashSet<CharacterState> uniqueTargetCharacters = new HashSet<CharacterState>();
    /// <summary>
    /// Targets that died in RunBossKillPreview's dry run. RunUnitTurn reads it to skip hit pauses
    /// and to trigger the un-teleport after a kill.
    /// </summary>
    private List<CharacterState> killedTargets = new List<CharacterState>();

    /// <summary>
    /// A non-null value means a combat is running (see GetIsRunningCombat). StopCombatLoop and
    /// ForceStopBattleCoroutine null it.
    /// </summary>
    private CoroutineController mainCombatLoop;
    private Phase combatPhase = Phase.Start;
    /// <summary>
    /// True only while RunMonsterTurn waits for the player's actions. ShouldShowEndTurnButton
    /// requires it.
    /// </summary>
    private bool monsterTurnPlayerHasControl;
    /// <summary>
    /// Set by ApplyDamageCoroutine for each living target it damages, including during preview
    /// runs.
    /// </summary>
    private CharacterState lastAttackedCharacter;

    /// <summary>
    /// RunCombat sets Placement, PreCombat, BossActionPreCombat, MonsterTurn, Combat, HeroTurn,
    /// EndMonsterTurn and BossActionPostCombat in that order each turn. EndMonsterTurn moves to
    /// MonsterTurnQueueClear or PreCombat, StartCombat sets Start, and StopCombat sets EndOfCombat.
    /// </summary>
    public enum Phase
    {
        Start,
        Placement,
        PreCombat,
        MonsterTurn,
        MonsterTurnQueueClear,
        BossActionPreCombat,
        Combat,
        HeroTurn,
        EndMonsterTurn,
        BossActionPostCombat,
        EndOfCombat
    }

    public Chatter Chatter => chatter;
    /// <summary>
    /// Returns -1 until saveManager has been mapped by NewProviderAvailable.
    /// </summary>
    public int NumSpawnPointsPerFloor => saveManager?.GetNumSpawnPointsPerFloor() ?? -1;
    public int CharacterCapacityPerFloor => saveManager?.GetCharacterCapacityPerFloor() ?? -1;
    public VfxAtLoc FeedingVFX => feedingVFX;
    /// <summary>
    /// Only stored here; nothing in this class reads or writes it.
    /// </summary>
    public bool IsBossDead { get; set; }

    /// <summary>
    /// One shared instance. FireCardTriggers overwrites its fields on every call instead of
    /// allocating a new one.
    /// </summary>
    private CardTriggerEventParams triggerEffectParams = new CardTriggerEventParams();
    /// <summary>
    /// One shared attack description. TargetHelper.SetAttackInfo refills it before each strike and
    /// after unit combat, and the move, teleport and hit-react helpers read it.
    /// </summary>
    private TargetHelper.AttackInfo attackInfo = new TargetHelper.AttackInfo();
    /// <summary>
    /// Resolves to the temporary queue while SetTemporaryStateEnabled has it on, so triggers queued
    /// during a dry run never reach the primary queue.
    /// </summary>
    private Queue<TriggerQueueData> TriggerQueue => temporaryTriggerQueueEnabled ? _temporaryTriggerQueue : _primaryTriggerQueue;
    /// <summary>
    /// Drives the battle-preview DoRoomCombat runs from inside RunMonsterTurn. It is pushed and run
    /// directly rather than started with StartCoroutine.
    /// </summary>
    private EnumeratorStack battlePreviewCoroutine = new EnumeratorStack();
    /// <summary>
    /// Drives CardPlayPreviewStack from PreviewCardPlay, which is not itself a coroutine.
    /// </summary>
    private EnumeratorStack cardPlayPreviewCoroutine = new EnumeratorStack();
    
    /// <summary>
    /// Called just before an effect is applied. FireCardEffectInternal passes null instead while
    /// PreviewMode is on.
    /// </summary>
    public delegate void ApplyPreEffectsVfxAction(CardEffectState effectState, CardEffectParams cardEffectParams);
    /// <summary>
    /// Called after the effect list if any effect fired or alwaysFirePostEffects is set. It
    /// receives the monster spawned by a CardEffectSpawnMonster, if any, and the union of all
    /// effect targets.
    /// </summary>
    public delegate IEnumerator ApplyEffectsAction(CharacterState characterState, List<CharacterState> targets);

    /// <summary>
    /// Arguments for one ApplyEffects call, stored so card plays and cheats can be queued in
    /// effectsQueue and applied later by the MonsterTurn loop or ManuallyProcessEffectsQueue.
    /// </summary>
    public struct EffectQueueData
    {
        public List<CardEffectState> effects;
        public int selectedRoom;
        public CardState playedCard;
        public bool fromPlayedCard;
        public RelicState sourceRelic;
        public CharacterState selfTarget;
        public SpawnPoint dropLocation;
        public bool ignoreDeadInTargeting;
        public ApplyPreEffectsVfxAction onPreEffectsFiredVfx;
        public ApplyEffectsAction onEffectsFired;
        public bool alwaysFirePostEffects;
    }

    /// <summary>
    /// Arguments for one CharacterState.FireTriggers call, queued by QueueTrigger and consumed in
    /// FIFO order by RunTriggerQueue.
    /// </summary>
    public struct TriggerQueueData
    {
        public CharacterState character;
        public CharacterTriggerData.Trigger trigger;
        public bool canAttackOrHeal;
        public bool canFireTriggers;
        public CharacterState.FireTriggersData fireTriggersData;
        public int triggerCount;
    }

    /// <summary>
    /// Dispatched by SetCombatPhase and by StopCombat. OnDestroy removes all of its listeners.
    /// </summary>
    public Signal<Phase> combatPhaseSignal = new Signal<Phase>();
    public Signal<bool> monsterTurnPlayerHasControlSignal = new Signal<bool>();
    /// <summary>
    /// Carries the current turn, the total wave count and whether the spawn pattern loops.
    /// </summary>
    public Signal<int, int, bool> turnCountSignal { get; } = new Signal<int, int, bool>();
    public Signal combatFinishedSignal = new Signal();
    public Signal killCamEnabledSignal = new Signal();
    public Signal killCamFinishedSignal = new Signal();
    public Signal<int, CharacterState.ApplyDamageParams> characterDamageSignal = new Signal<int, CharacterState.ApplyDamageParams>();
    /// <summary>
    /// Dispatched by RemoveDeadCharacters for each character just before its manager removes it.
    /// </summary>
    public Signal<CharacterState> characterRemovedSignal = new Signal<CharacterState>();
    public Signal<int> pyreArmorChangedSignal { get; } = new Signal<int>();
    public Signal<BattleResourceIncreaseDisplay.Data> energyNextTurnChangedSignal { get; } = new Signal<BattleResourceIncreaseDisplay.Data>();
    public Signal<BattleResourceIncreaseDisplay.Data> cardDrawNextTurnChangedSignal { get; } = new Signal<BattleResourceIncreaseDisplay.Data>();

    // Turn Actions
    private Queue<Action> delayedActionsQueue = new Queue<Action>(5);
    /// <summary>
    /// Every action in this list runs at the start of each MonsterTurn. Only StopCombat clears the
    /// list.
    /// </summary>
    private List<Action> everyTurnActionsList = new List<Action>(5);
    /// <summary>
    /// Card plays and cheat effects waiting to be applied in order by the MonsterTurn loop.
    /// </summary>
    private Queue<EffectQueueData> effectsQueue = new Queue<EffectQueueData>(10);
    private Queue<TriggerQueueData> _primaryTriggerQueue = new Queue<TriggerQueueData>(10);
    /// <summary>
    /// Used instead of the primary queue while temporaryTriggerQueueEnabled is set. On enable it is
    /// cleared and seeded with a copy of the primary queue.
    /// </summary>
    private Queue<TriggerQueueData> _temporaryTriggerQueue = new Queue<TriggerQueueData>(10);

    // Card playing
    private bool _allowExternalInput = true;
    /// <summary>
    /// Starts at 1 in StartCombat and goes up after each full loop of RunCombat. It also seeds the
    /// spawning RNG.
    /// </summary>
    private int turnCounter;
    /// <summary>
    /// Number of spawn groups in the scenario's spawn pattern, set by StartCombat.
    /// </summary>
    private int totalWaves;
    /// <summary>
    /// Set by HandleBattleModeAutoplay and never reset here. While set, hand draws are skipped and
    /// the MonsterTurn loop moves straight to HeroTurn.
    /// </summary>
    private bool battleModeAutoplay = false;
    private HandUI handUI;

    /// <summary>
    /// Static, so the recorded battle triggers outlive a single CombatManager instance. StartCombat
    /// clears them through InitializeBattleTriggerEvents.
    /// </summary>
    private static BattleTriggeredEvents battleTriggeredEvents;
    /// <summary>
    /// Preview copy of battleTriggeredEvents. GetBattleTriggerEffects reads or writes this one
    /// instead while PreviewMode is on.
    /// </summary>
    private static BattleTriggeredEvents battleTriggeredEventsPreview;
    /// <summary>
    /// One-shot energy change. It is added at the next MonsterTurn start and then reset to zero.
    /// </summary>
    private int modifiedEnergyNextTurn = 0;
    /// <summary>
    /// Persistent energy change, added at every MonsterTurn start.
    /// </summary>
    private int modifiedEnergyEveryTurn = 0;
    /// <summary>
    /// Dirty flag for the battle preview. When set during the MonsterTurn with previews enabled,
    /// the loop reruns every room's combat in preview mode and then clears the flag.
    /// </summary>
    private bool combatStateChanged = false;
    /// <summary>
    /// True from kill-cam start until its transition callback. While it is set,
    /// CheckIfUnitCombatShouldContinue ends relentless loops.
    /// </summary>
    private bool isKillCamActivated = false;

    // Animating
    private int cheatShakeLevel = -1;

    /// <summary>
    /// Captured in StopCombat when the combat is lost, and read back through GetBossHPAtGameLoss.
    /// </summary>
    private int bossHPAtGameLoss;
    private int bossMaxHPAtGameLoss;

    private bool temporaryTriggerQueueEnabled = false;

    // Controlling other systems
    private bool cardEffectResolving = false;

    private List<CharacterState> updateCharacterStates = new List<CharacterState>();

    /// <summary>
    /// Debug counters that record whether field initializers had already created
    /// characterRemovedSignal when the constructor body ran. Awake reports them if the signal is
    /// missing.
    /// </summary>
    private static bool _debugWasSignalInitializedInCtor = true;
    private static int _debugNumSignalInitializedInCtor = 0;
    private static int _debugNumCtorCalls = 0;

    /// <summary>
    /// Guards RunTriggerQueue against re-entry. RunUnitTurn also sets it during sweep attacks, so
    /// triggers queued by each hit pile up and run once after the sweep.
    /// </summary>
    public bool IsRunningTriggerQueue { get; private set; }

    /// <summary>
    /// Field initializers run before this body, so characterRemovedSignal is expected to be
    /// non-null here. The counters record each constructor call and each time that held.
    /// </summary>
    public CombatManager()
    {
        _debugNumCtorCalls++;
        _debugWasSignalInitializedInCtor = characterRemovedSignal != null;

        if (_debugWasSignalInitializedInCtor)
        {
            _debugNumSignalInitializedInCtor++;
        }
    }

    /// <summary>
    /// Runs before Start. It subscribes to the character managers and the card manager, which
    /// OnDestroy reverses.
    /// </summary>
    private void Awake()
    {
        Log.Verbose(LogGroups.Engine, $"CombatManager.Awake() - characterRemovedSignal is {characterRemovedSignal}");

        if (characterRemovedSignal == null)
        {
            Log.Error(LogGroups.Engine, $"CombatManager.Awake(): characterRemovedSignal isn't set. Was set in ctor: {_debugNumSignalInitializedInCtor}. Num Ctor calls: {_debugNumCtorCalls}.  Num times it was set in ctor: {_debugNumSignalInitializedInCtor}.");
        }

        combatFtue.Initialize();
        // The null-conditional calls let the component work when these serialized managers are
        // left unassigned.
        heroManager?.AddCharactersNotification(this);
        monsterManager?.AddCharactersNotification(this);
        cardManager?.DrawCountModifierChangedSignal.AddListener(DispatchCardDrawNextTurnSignal);

        if (cardManager != null)
        {
            cardManager.OnCardEffectResolving += OnCardEffectResolveChange;
        }
    }

    /// <summary>
    /// Registers this instance with the dependency injector, then builds the music driver from
    /// whatever room, status-effect and save managers are held at that moment.
    /// </summary>
    private void Start()
    {
        Log.Verbose(LogGroups.Engine, $"CombatManager.Start() - characterRemovedSignal is {characterRemovedSignal}");
        DepInjector.AddProvider(this);
        
        adaptiveMusic = new AdaptiveCombatMusicDriver(roomManager, statusEffectManager, saveManager);
    }

    /// <summary>
    /// Undoes the subscriptions from Awake and NewProviderAvailable, stops lingering projectile
    /// tweens, and restores global state such as Time.timeScale, which the kill cam sets to 0.5.
    /// </summary>
    private void OnDestroy()
    {
        Log.Verbose(LogGroups.Engine, "CombatManager.OnDestroy()");
        DepInjector.Remove<CombatManager>(this);
        combatPhaseSignal?.RemoveAllListeners();

        if (saveManager)
        {
            saveManager.pyreHPChangedSignal.RemoveListener(HandleTowerHPChanged);
            saveManager.battlePreviewChangedSignal.RemoveListener(ToggleCombatPreviewFromExternalSource);
            saveManager.gameSequenceChangedSignal.RemoveListener(HandleGameSequenceChange);
            // Clears preview mode so a CombatManager destroyed mid-preview does not leave the save
            // manager in preview state.
            saveManager.PreviewMode = false;
        }

        battleModeManager?.BattleModeAutoplaySignal.RemoveListener(HandleBattleModeAutoplay);
        battleModeManager?.BattleModeResetSignal.RemoveListener(ForceStopBattleCoroutine);
        screenManager?.screenChangedSignal.RemoveListener(HandleScreenChanged);
        cardSelectionBehaviour?.StateChangedSignal.RemoveListener(HandleCardSelectionStateChanged);

        // Cleanup any remaining vfx projectiles (TargetIndex VFX objects have no other way to shut them down)
        for (int ii = projectileTweenGameObjects.Count - 1; ii >= 0; ii--)
        {
            // Walks backward over the list. Entries are only killed, not removed, and null entries
            // for destroyed objects are skipped.
            GameObject go = projectileTweenGameObjects[ii];
            if (go != null)
            {
                go.transform.DOKill();
            }
        }
        
        soundManager.ResetDuplicateIgnore();
        adaptiveMusic.ClearMemory();
        
        Time.timeScale = 1;

        combatFtue.OnDestroy();
        TargetHelper.Clear(); // just in case but might not be necessary

        heroManager?.RemoveCharactersNotification(this);
        monsterManager?.RemoveCharactersNotification(this);
        cardManager?.DrawCountModifierChangedSignal.RemoveListener(DispatchCardDrawNextTurnSignal);

        if (cardManager != null)
        {
            cardManager.OnCardEffectResolving -= OnCardEffectResolveChange;
        }
    }

    /// <summary>
    /// Called once per provider that becomes available. MapProvider returns true when it filled the
    /// field, and listeners are attached only in that case, so each subscription is made when its
    /// service arrives.
    /// </summary>
    public void NewProviderAvailable(IProvider provider)
    {
        provider.MapProvider(ref soundManager);
        provider.MapProvider(ref relicManager);
        provider.MapProvider(ref handUI);
        provider.MapProvider(ref statusEffectManager);
        provider.MapProvider(ref playerManager);
        provider.MapProvider(ref popupNotificationManager);
        provider.MapProvider(ref gameStateManager);

        if (provider.MapProvider(ref screenManager))
        {
            screenManager.screenChangedSignal.AddListener(HandleScreenChanged);
        }

        if (provider.MapProvider(ref cardSelectionBehaviour))
        {
            cardSelectionBehaviour.StateChangedSignal.AddListener(HandleCardSelectionStateChanged);
        }

        if (provider.MapProvider(ref vfxManager))
        {
            Log.Verbose(LogGroups.Engine, $"GameVFXManager active VFX: {vfxManager.GetActiveVfxDump(Environment.NewLine)}");
        }

        if (provider.MapProvider(ref battleModeManager))
        {
            battleModeManager.BattleModeResetSignal.AddListener(ForceStopBattleCoroutine);
            battleModeManager.BattleModeAutoplaySignal.AddListener(HandleBattleModeAutoplay);
        }

        if (provider.MapProvider(ref saveManager))
        {
            saveManager.pyreHPChangedSignal.AddListener(HandleTowerHPChanged);
            // Every newly mapped save manager starts with battle-mode autoplay timing off.
            // HandleBattleModeAutoplay turns it back on.
            saveManager.SetActiveTimingBattleModeAutoplay(false);
            saveManager.battlePreviewChangedSignal.AddListener(ToggleCombatPreviewFromExternalSource);
            saveManager.gameSequenceChangedSignal.AddListener(HandleGameSequenceChange);
            saveManager.PreviewMode = false;
        }
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    public void ProviderRemoved(IProvider provider)
    {
    }

    public BalanceData.TimingData ActiveTiming => saveManager.GetActiveTiming();

    public BalanceData GetBalanceData()
    {
        return allGameData.GetBalanceData();
    }

    /// <summary>
    /// Sums each room's hand-size change, which may be negative. It is added on top of the saved
    /// base hand size.
    /// </summary>
    private int GetRoomStateHandSizeModification()
    {
        int total = 0;

        for (int ii = 0; ii < roomManager.GetNumRooms(); ii++)
        {
            RoomState roomState = roomManager.GetRoom(ii);
            total += roomState.GetRoomStateModifiedHandSize(heroManager, monsterManager, roomManager);
        }

        return total;
    }

    /// <summary>
    /// Worked example: a saved base of 5 and room changes totalling -7 give -2, which Mathf.Max
    /// raises to 0. With includeTemporaryEffects false, the room changes are skipped.
    /// </summary>
    public int GetStartOfTurnCards(bool includeTemporaryEffects = true)
    {
        int total = saveManager.GetStartOfTurnCards();

        if (includeTemporaryEffects)
        {
            total += GetRoomStateHandSizeModification();
        }

        return Mathf.Max(total, 0);
    }

    public CardManager GetCardManager()
    {
        return cardManager;
    }

    public Phase GetCombatPhase()
    {
        return combatPhase;
    }

    public int GetTurnCount()
    {
        return turnCounter;
    }

    /// <summary>
    /// Sets up a new battle and launches RunCombat. The scenario, background and wave count are
    /// assigned before the already-running check, and the remaining setup happens only if no combat
    /// loop exists.
    /// </summary>
    public void StartCombat(ScenarioData data)
    {
        Log.Verbose(LogGroups.Gameflow, $"Entered Battle {data.name} (trial enabled: {saveManager.GetTrialEnabled()} - {saveManager.GetTrialData()?.name ?? "None"})");

        currentScenarioData = data;
        backgroundManager.SetBackground(data.GetBackgroundData());
        totalWaves = data.GetSpawnPattern().GetNumGroups();

        if (GetIsRunningCombat())
        {
            Log.Error(LogGroups.Gameplay, "Cannot start combat because combat already is running.");
            return;
        }

        // Input stays blocked until the MonsterTurn loop turns it back on.
        _allowExternalInput = false;
        turnCounter = 1;
        saveManager.AnalyticsSetBattleStartTime();
        saveManager.SetActiveTimingLudacrisMode(false);
        // From here on, each card the card manager plays becomes an EffectQueueData entry in
        // effectsQueue.
        cardManager.OnCardPlayedCallback += QueueEffect;
        adaptiveMusic.StartBattle(data.GetBattleTrackNameData());
        InitializeBattleTriggerEvents(ref battleTriggeredEvents);

        turnCountSignal.Dispatch(turnCounter, totalWaves, data.GetSpawnPattern().GetIsLoopingScenario());
        heroManager.StartCombat();
        combatPhase = Phase.Start;

        // Assigning mainCombatLoop is what makes GetIsRunningCombat return true.
        mainCombatLoop = this.StartCoroutineController(RunCombat());
    }

    /// <summary>
    /// Stops the loop immediately, without StopCombat's scoring, music or end-game steps.
    /// Battle-mode reset and the GameOver sequence use it.
    /// </summary>
    private void ForceStopBattleCoroutine()
    {
        mainCombatLoop?.Stop();
        mainCombatLoop = null;
    }

    /// <summary>
    /// Does nothing unless a combat loop exists. Otherwise it waits for any card effect to finish
    /// resolving, stops the loop, records waves and analytics, and on a loss plays the pyre
    /// destruction before ending the game.
    /// </summary>
    public IEnumerator StopCombat(bool combatWon)
    {
        Log.Verbose(LogGroups.Gameplay, $"Stopping combat - combatWon: {combatWon}, runningCombat: {GetIsRunningCombat()}");

        if (GetIsRunningCombat())
        {
            Time.timeScale = 1f;

            adaptiveMusic.FinishBattle(combatWon, saveManager.GetRunType());
            soundManager.StopAllSfxByTag("RoomTargetLoop");
            
            yield return StopCombatLoop();

            combatPhase = Phase.EndOfCombat;
            combatPhaseSignal.Dispatch(combatPhase);
            delayedActionsQueue.Clear();
            everyTurnActionsList.Clear();

            heroManager?.StopCombat();
            
            roomUI.ClearSelectedRoom();

            // Worked example: a combat that ends on turn 4 with rooms 0, 1 and 2 all disabled
            // reports 5 waves cleared. Otherwise it reports 4.
            int wavesCleared = turnCounter;

            // offset wave count on a clear cause combatManager incrementes it after battle starts
            if (!roomManager.GetRoomEnabled(0) && !roomManager.GetRoomEnabled(1) && !roomManager.GetRoomEnabled(2))
            {
                wavesCleared++;
            }

            // The scoring cap is the wave count plus bonus waves, but a boss that reports
            // IsHellforgedBoss replaces it with a fixed wave count from balance data.
            int scoringMaxWaves = totalWaves + GetBalanceData().GetScoringBonusWaves();
            CharacterState boss = heroManager.GetOuterTrainBossCharacter();

            if (boss?.IsHellforgedBoss() ?? false)
            {
                scoringMaxWaves = GetBalanceData().GetScoringHellforgedBossWaves();
            }

            saveManager.SetWavesCleared(wavesCleared, scoringMaxWaves);
            saveManager.AnalyticsTrackBattleEnd(combatWon);

            if (!combatWon)
            {
                // The boss HP is captured before the destruction sequence so the game-over screen
                // can read it through GetBossHPAtGameLoss.
                heroManager.GetBossHP(out bossHPAtGameLoss, out bossMaxHPAtGameLoss);

                PyreRoomState pyreRoomState = roomManager.GetPyreRoom();

                // The stinger and EndGame run in the completion callback, after the pyre
                // destruction animation.
                StartCoroutine(pyreRoomState.ShowPyreDestruction(gameCamera, () =>
                {
                    soundManager.PlaySfx("BattleLoseStinger", AudioSfxPriority.MustPlay, true);
                    gameStateManager?.EndGame(GameStateManager.EndGameReason.None);
                }));
            }
        }
    }

    /// <summary>
    /// WaitWhile checks the flag every frame. Stopping the loop only after resolution finishes
    /// keeps a card effect from being cut off partway through.
    /// </summary>
    private IEnumerator StopCombatLoop()
    {
        // Wait while a card effect is resolving
        yield return new WaitWhile(() =>
        {
            return cardEffectResolving;
        });

        mainCombatLoop?.Stop();
        mainCombatLoop = null;
    }

    public void GetBossHPAtGameLoss(out int hp, out int maxHP)
    {
        hp = bossHPAtGameLoss;
        maxHP = bossMaxHPAtGameLoss;
    }

    /// <summary>
    /// Shows a slow-motion close-up on a killed boss-type character. A linked character state is
    /// shown in place of the character itself. The call returns early if the kill cam is already
    /// active. The hold and restore steps run in a separate coroutine, so this method finishes once
    /// the camera arrives.
    /// </summary>
    public IEnumerator ShowKillCam(CharacterState killedCharacter)
    {
        if (killedCharacter.GetLinkedCharacterState())
        {
            killedCharacter = killedCharacter.GetLinkedCharacterState();
        }

        if (ediface.IsKillCamActivated())
        {
            yield break;
        }

        isKillCamActivated = true;
        killCamEnabledSignal.Dispatch();
        cardManager.ClearCards();
        roomManager.ClearRelentlessVFX();
        bool cameraReachedPoint = false;

        Time.timeScale = 0.5f;
        roomManager.EnableRoomSelection(false, RoomState.SelectionMode.Normal);
        ediface.ActivateKillCam(killedCharacter);
        soundManager.PlaySfx("CameraZoom", AudioSfxPriority.Normal, false);

        // The one-time listener is attached before the wait so the arrival event cannot be missed.
        CoreSignals.CameraArrivedAtDestination.AddOneTimeListener(() => { cameraReachedPoint = true; });
        yield return new WaitUntil(() => cameraReachedPoint);
        adaptiveMusic.FinalKill();
        gameCamera.DoDamageShake(saveManager.GetCameraShakeEnabled(), CharacterState.DamageShake.Boss);

        float timeInBossKillView = saveManager.GetBalanceData().GetAnimationTimingData().killCamHoldDuration;

        if (killedCharacter.IsPyreHeart())
        {
            timeInBossKillView = saveManager.GetBalanceData().GetAnimationTimingData().pyrekillCamHoldDuration;
        }

        // The callback restores normal time scale and room selection and clears
        // isKillCamActivated. Until it runs, relentless combat loops stop repeating.
        StartCoroutine(ediface.TransitionKillCamera(killedCharacter, timeInBossKillView, () =>
        {
            Time.timeScale = 1;
            ediface?.DeactivateKillCam();
            roomManager?.EnableRoomSelection(true, RoomState.SelectionMode.Normal);

            // After a pyre heart kill, the last room index is selected.
            if (roomManager != null && killedCharacter.IsPyreHeart())
            {
                roomUI.SetSelectedRoom(roomManager.GetNumRooms() - 1);
            }

            isKillCamActivated = false;
            killCamFinishedSignal.Dispatch();
        }));
    }

    public bool GetIsRunningCombat()
    {
        return mainCombatLoop != null;
    }

    public bool IsCombatCoroutineExecuting()
    {
        return mainCombatLoop != null && mainCombatLoop.IsExecuting();
    }

    /// <summary>
    /// False while queued effects are being applied, before the first MonsterTurn pass, and
    /// whenever the save manager is in autoplay mode.
    /// </summary>
    public bool AllowExternalInput => _allowExternalInput && !saveManager.IsAutoplayMode;
    public bool IsPlayerActionPhase()
    {
        return combatPhase == Phase.MonsterTurn || combatPhase == Phase.Placement;
    }

    /// <summary>
    /// Music combat intensity is off only during the MonsterTurn phase, when the player is choosing
    /// cards, and on for every other phase.
    /// </summary>
    private void SetCombatPhase(Phase newPhase)
    {
        Log.Verbose(LogGroups.Gameplay, $"Setting combat phase to {newPhase}");

        if (newPhase == Phase.MonsterTurn)
        {
            adaptiveMusic.SetCombatActive(false);
        }
        else
        {
            adaptiveMusic.SetCombatActive(true);
        }

        combatPhase = newPhase;
        combatPhaseSignal.Dispatch(newPhase);
    }

    /// <summary>
    /// Runs only when DrawChampions succeeds. It grants start-of-turn energy and waits for
    /// EndMonsterTurn to move the phase to PreCombat. It then pauses, selects room 0 and removes
    /// all energy, so placement energy does not carry into the first turn.
    /// </summary>
    private IEnumerator PlacementPhase()
    {
        Log.Verbose(LogGroups.Gameplay, "Entering Placement phase");

        if (cardManager.DrawChampions())
        {
            playerManager.AddEnergy(allGameData.GetBalanceData().GetStartOfTurnEnergy());

            yield return new WaitUntil(() => combatPhase != Phase.Placement);

            yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.EndPlacementPause);

            // Select the first room. This prevents card chain processing during draw anim
            if (roomManager.GetNumRooms() > 0)
            {
                yield return roomUI.SetSelectedRoom(0);
            }

            playerManager.RemoveEnergy(playerManager.GetEnergy());
        }
        else
        {
            Log.Debug(LogGroups.Gameplay, "Tried to start Placement phase but player had no champion cards. Skipping to Pre-Combat...");
        }
    }

    /// <summary>
    /// Only marks the preview dirty. The MonsterTurn loop does the recalculation on its next pass.
    /// </summary>
    public void ToggleCombatPreviewFromExternalSource()
    {
        combatStateChanged = true;
    }

    private void SetCharacterPreviewState(CharacterState.CombatPreviewState previewState)
    {
        monsterManager.SetCharacterPreviewState(previewState);
        heroManager.SetCharacterPreviewState(previewState);
        roomManager.SetPreviewState(previewState);
    }
    
    /// <summary>
    /// Drops any triggers a preview run left queued in the active queue and clears the running
    /// flag, so the next real or preview run starts with an empty queue.
    /// </summary>
    private void ResetCombatManagerStateAfterPreview()
    {
        IsRunningTriggerQueue = false;
        TriggerQueue.Clear();
    }

    /// <summary>
    /// The main battle loop. It never exits by itself and ends only when mainCombatLoop is stopped.
    /// Everything before the while loop runs once per battle.
    /// </summary>
    private IEnumerator RunCombat()
    {
        roomManager.ResetRooms();
        bool firstTurn = true;
        yield return roomManager.GetPyreRoom().CreatePyreHeart();

        BalanceData.TimingData timingData = saveManager != null ? ActiveTiming : null;

        yield return CoreUtil.WaitForSecondsOrBreak(timingData.PreBattlePause);

        yield return heroManager.ShowOffEnemyRelics(screenManager);

        if (runPlacementPhase)
        {
            SetCombatPhase(Phase.Placement);
            yield return PlacementPhase();
        }

        RelicEffectParams relicEffectParams = new RelicEffectParams
        {
            relicManager = relicManager,
            cardManager = cardManager,
            monsterManager = monsterManager,
            heroManager = heroManager,
            roomManager = roomManager,
            playerManager = playerManager,
            combatManager = this,
            saveManager = saveManager,
        };

        yield return relicManager.ApplyStartOfCombatRelicEffects(relicEffectParams);
        yield return combatFtue.TryPyreIntroCoroutine(roomManager);
        
        yield return heroManager.BeginInitialSpawn(timingData, combatFtue);

        while (true)
        {
            Log.Verbose(LogGroups.Gameplay, $"Starting combat turn {turnCounter}");

            // Reseeding with the turn number makes spawning randomness depend only on the turn,
            // which DeterminismLogTurnBegin's log is used to compare.
            RandomManager.ResetRng(RngId.Spawning, turnCounter);

            DeterminismLogTurnBegin();

            turnCountSignal.Dispatch(turnCounter, totalWaves, currentScenarioData.GetSpawnPattern().GetIsLoopingScenario());

            SetCombatPhase(Phase.PreCombat);
            yield return RunPreCombat();

            CharacterState bossCharacter = heroManager.GetOuterTrainBossCharacter();

            // The boss acts only while it exists and is alive, and anything its action kills is
            // removed before play continues.
            if (bossCharacter != null && bossCharacter.IsAlive)
            {
                SetCombatPhase(Phase.BossActionPreCombat);
                yield return PerformBossAction(heroManager);
                yield return RemoveDeadCharacters();
            }

            // Forces a fresh battle preview at the start of every MonsterTurn.
            combatStateChanged = true;

            if (currentScenarioData != null && triggerFtueCombatScenarios.Contains(currentScenarioData))
            {
                yield return combatFtue.TryShowTriggerUnitIntroCoroutine(heroManager);
            }

            SetCombatPhase(Phase.MonsterTurn);
            yield return RunMonsterTurn(firstTurn);

            SetCombatPhase(Phase.Combat);
            yield return ResolveCombat(monsterManager, heroManager);

            SetCombatPhase(Phase.HeroTurn);
            yield return RunHeroTurn();
            
            SetCombatPhase(Phase.EndMonsterTurn);
            yield return RunEndMonsterTurn();

            bossCharacter = heroManager.GetOuterTrainBossCharacter();

            if (bossCharacter != null && bossCharacter.IsAlive)
            {
                SetCombatPhase(Phase.BossActionPostCombat);
                yield return PerformBossAction(heroManager);
                yield return RemoveDeadCharacters();
            }

            // End-of-turn housekeeping runs after the post-combat boss action. Pending manager
            // removals are processed before the turn counter increments.
            cardManager.GetCardStatistics().UpdateStatsForNextTurn();

            ProcessRemovals();

            firstTurn = false;
            turnCounter++;
        }
    }

    /// <summary>
    /// Monsters finish their pre-combat steps before heroes, and start-of-turn relics apply last.
    /// </summary>
    private IEnumerator RunPreCombat()
    {
        yield return monsterManager.PreCombat(ActiveTiming);
        yield return heroManager.PreCombat(ActiveTiming, roomUI);

        RelicEffectParams relicEffectParams = new RelicEffectParams
        {
            relicManager = relicManager,
            cardManager = cardManager,
            monsterManager = monsterManager,
            heroManager = heroManager,
            roomManager = roomManager,
            playerManager = playerManager,
            combatManager = this,
            saveManager = saveManager,
        };

        yield return relicManager.ApplyOnTurnStartRelicEffects(relicEffectParams);
    }

    /// <summary>
    /// The player's card turn. It grants energy, runs queued actions, relics, draw and turn-start
    /// statuses, then loops until the player ends the turn while applying queued card effects and
    /// refreshing battle previews. It ends with discard and energy cleanup.
    /// </summary>
    private IEnumerator RunMonsterTurn(bool isFirstTurn)
    {
        Log.Verbose(LogGroups.Gameplay, $"Running monster turn (first turn: {isFirstTurn})");

        // Setup for turn
        // Hide selection overlays on units when monster starts turn
        for (int roomIndex = 0; roomIndex < roomManager.GetNumRooms(); roomIndex++)
        {
            RoomState room = roomManager.GetRoom(roomIndex);
            yield return roomUI.CenterCharacters(room, true, false);
        }

        Log.Verbose(LogGroups.Gameplay, "Adding player energy at start of turn");
        // This is the unclamped total from GetModifiedEnergyPerTurn. Totals of zero or less add
        // nothing.
        int energyToAdd = GetModifiedEnergyPerTurn();

        if (energyToAdd > 0)
        {
            playerManager.AddEnergy(energyToAdd);
        }

        // The one-shot modification has now been applied, so it is cleared and the display
        // refreshed.
        modifiedEnergyNextTurn = 0;
        DispatchEnergyNextTurnSignal();

        // Delayed actions run once, and every-turn actions run again, before the draw.
        FireQueuedActions();

        RelicEffectParams relicEffectParams = new RelicEffectParams
        {
            relicManager = relicManager,
            monsterManager = monsterManager,
            heroManager = heroManager,
            cardManager = cardManager,
            roomManager = roomManager,
            playerManager = playerManager,
            combatManager = this,
            saveManager = saveManager,
        };

        yield return relicManager.ApplyTimingRelicEffects<IStartOfPlayerTurnBeforeDrawRelicEffect>(relicEffectParams);

        // Autoplay skips the hand draw and the draw-animation wait entirely.
        if (!battleModeAutoplay)
        {
            if (isFirstTurn)
            {
                Log.Verbose(LogGroups.Gameplay, "Drawing initial hand");
                yield return cardManager.DrawOpeningHand(GetStartOfTurnCards());

                RelicEffectParams relicEffectParams2 = new RelicEffectParams
                {
                    relicManager = relicManager,
                    cardManager = cardManager,
                    monsterManager = monsterManager,
                    heroManager = heroManager,
                    roomManager = roomManager,
                    playerManager = playerManager,
                    combatManager = this,
                    saveManager = saveManager,
                };

                yield return relicManager.ApplyPostOpeningDrawRelicEffects(relicEffectParams2);
            }
            else
            {
                Log.Verbose(LogGroups.Gameplay, "Drawing hand");
                yield return cardManager.DrawHand(GetStartOfTurnCards());
            }

            DispatchCardDrawNextTurnSignal();

            // Wait for the draw animation to finish
            BalanceData.AnimationTimingData drawTiming = saveManager.GetBalanceData().GetAnimationTimingData();
            // Worked example: a 0.1 s per-card delay, 5 cards and a 0.5 s duration wait 0.1 × 5 +
            // 0.5 = 1.0 s.
            yield return CoreUtil.WaitForSecondsOrBreak(drawTiming.cardDrawAnimationDelay * GetStartOfTurnCards() + drawTiming.cardDrawAnimationDuration);
        }

        yield return relicManager.ApplyTimingRelicEffects<IStartOfPlayerTurnAfterDrawBeforeOtherRelicsRelicEffect>(relicEffectParams);
        yield return relicManager.ApplyTimingRelicEffects<IStartOfPlayerTurnAfterDrawRelicEffect>(relicEffectParams);
        
        StatusEffectState.InputTriggerParams statusEffectInputParams = new StatusEffectState.InputTriggerParams(this)
        {
            roomManager = roomManager,
            playerManager = playerManager
        };

        StatusEffectState.OutputTriggerParams statusEffectOutputParams = new StatusEffectState.OutputTriggerParams();

        // Handle MonsterTurnStart statuses in bottom - up order
        for (int roomIndex = roomManager.GetNumRooms() - 1; roomIndex >= 0; roomIndex--)
        {
            RoomState room = roomManager.GetRoom(roomIndex);

            unitsInTower.Clear();

            room.AddCharactersToList(unitsInTower, Team.Type.Monsters);
            room.AddCharactersToList(unitsInTower, Team.Type.Heroes);

            foreach (CharacterState characterState in unitsInTower)
            {
                statusEffectInputParams.associatedCharacter = characterState;
                yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnMonsterTeamTurnBegin, characterState, statusEffectInputParams, statusEffectOutputParams);

                if (statusEffectOutputParams.statusTriggered)
                {
                    DispatchEnergyNextTurnSignal();
                    yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().StatusEffectTriggered);
                }
            }
        }

        cardManager.RefreshHandCards();
        handUI.UpdateAllCardUIs();

        screenManager.SelectDefaultGameObject();

        // Do combat FTUE
        yield return combatFtue.TryMonsterIntroCoroutine(handUI);

        if (saveManager.GetMainClass().GetRequiredDlc() == DLC.Hellforged || saveManager.GetSubClass().GetRequiredDlc() == DLC.Hellforged)
        {
            yield return combatFtue.TryChargedEchoesCapacityIntroCoroutine(roomManager);
            yield return combatFtue.TryWurmkinFirstPlayedIntroCoroutine();
        }

        // From here the end-turn button can show and the player can act.
        monsterTurnPlayerHasControl = true;
        monsterTurnPlayerHasControlSignal.Dispatch(monsterTurnPlayerHasControl);

        // EndMonsterTurn changes the phase to MonsterTurnQueueClear. The next pass drains the
        // remaining queued effects and switches to HeroTurn, which ends this loop.
        while (combatPhase == Phase.MonsterTurn || combatPhase == Phase.MonsterTurnQueueClear)
        {
            // Each queued card play is applied in order with input blocked, and dead characters
            // are removed after each one. The preview is marked dirty.
            while (effectsQueue.IsNullOrEmpty() == false)
            {
                _allowExternalInput = false;
                yield return ApplyEffects(effectsQueue.Dequeue());
                yield return RemoveDeadCharacters();

                combatStateChanged = true;
            }

            // True when the pass just applied effects, or when input was still blocked from
            // StartCombat. Only then is the default card refocused.
            bool didStopRunningEffects = !_allowExternalInput;
            _allowExternalInput = true;

            if (didStopRunningEffects)
            {
                handUI?.GetSelectionBehaviour().FocusDefaultCard(true);
            }

            yield return RemoveDeadCharacters();
            
            // Skip frame between playing card and draw to prevent large delay between two operations
            yield return null;

            // Autoplay leaves the loop on the first pass without waiting for the player.
            if (combatPhase == Phase.MonsterTurnQueueClear || battleModeAutoplay)
            {
                SetCombatPhase(Phase.HeroTurn);
            }

            // Reruns every room's combat in preview mode when previews are enabled and something
            // changed. Each room runs through battlePreviewCoroutine and the trigger queue is
            // reset after it, so the next room starts clean.
            if (combatPhase == Phase.MonsterTurn && saveManager.GetBattlePreviewEnabled())
            {
                if (combatStateChanged)
                {
                    Log.Verbose(LogGroups.Gameplay, "Game state has changed. Recalculating combat results for battle previews.");
                    VerifyTriggerQueueEmpty();

                    // Preview mode makes the combat code apply damage without animations and use
                    // the preview copy of the battle-trigger cache.
                    saveManager.PreviewMode = true;

                    CopyBattleTriggerEventsToPreview();
                    SetCharacterPreviewState(CharacterState.CombatPreviewState.Calculating);

                    // Handle preview for unit combat in bottom - up order
                    // Eadch room's parallel counts as 1 row for the purpose of attack precedence
                    // All heroes attack first. All monsters attack second. Home row attacks first, supply last.
                    for (int roomIndex = roomManager.GetNumRooms() - 1; roomIndex >= 0; roomIndex--)
                    {
                        RoomState room = roomManager.GetRoom(roomIndex);
                        battlePreviewCoroutine.Push(DoRoomCombat(monsterManager, heroManager, room));
                        battlePreviewCoroutine.Run();
                        ResetCombatManagerStateAfterPreview();
                    }

                    SetCharacterPreviewState(CharacterState.CombatPreviewState.On);

                    // For a boss that reports IsHellforgedBoss, damage is summed across non-pyre
                    // rooms by subtracting each room boss's PreviewDamageDelta and armor stacks.
                    // The sum stops once it reaches the boss's HP.
                    CharacterState boss = heroManager.GetOuterTrainBossCharacter();

                    if (boss != null && boss.IsHellforgedBoss())
                    {
                        int totalHellforgedBossHPDamage = 0;
                        // Worked example: boss HP 30. One room's delta of -20 with 0 armor gives
                        // 20, then another room's -15 gives 35, which is at least 30, so the loop
                        // breaks and every non-pyre room boss shows lethal preview results.
                        int currentBossHP = boss.GetHP();

                        for (int roomIndex = roomManager.GetNumRooms() - 1; roomIndex >= 0; roomIndex--)
                        {
                            RoomState room = roomManager.GetRoom(roomIndex);

                            if (!room.GetIsPyreRoom())
                            {
                                CharacterState roomBoss = room.GetOuterTrainBoss();
                                totalHellforgedBossHPDamage -= roomBoss.PreviewDamageDelta;
                                totalHellforgedBossHPDamage -= roomBoss.GetStatusEffectStacks("armor");

                                if (totalHellforgedBossHPDamage >= currentBossHP)
                                {
                                    // Break out since the boss will eventually just die
                                    break;
                                }
                            }
                        }

                        if (totalHellforgedBossHPDamage >= currentBossHP)
                        {
                            // fake out the boss pips down by spoofing their preview state based on failure from elsewhere
                            for (int roomIndex = 0; roomIndex < roomManager.GetNumRooms(); roomIndex++)
                            {
                                RoomState room = roomManager.GetRoom(roomIndex);

                                if (!room.GetIsPyreRoom())
                                {
                                    CharacterState roomBoss = room.GetOuterTrainBoss();
                                    roomBoss.PreviewMode = true;
                                    roomBoss.ShowCombatPreviewResults(true);
                                }
                            }
                        }
                    }

                    // Restores real mode before the UI refresh and FTUE, so they see real state.
                    saveManager.PreviewMode = false;
                    combatStateChanged = false;

                    VerifyTriggerQueueEmpty();

                    RefreshCharacterUIVisuals();

                    yield return combatFtue.TryShowBattlePreviewIntroCoroutine(monsterManager, roomManager, screenManager);
                }
            }
            else
            {
                // Preview visuals are off whenever previews are disabled or the phase has left
                // MonsterTurn.
                SetCharacterPreviewState(CharacterState.CombatPreviewState.Off);
            }

            if (combatPhase == Phase.MonsterTurn)
            {
                combatFtue.TryAutoEnableBattlePreview(roomManager);
                yield return combatFtue.TryShowFullRoomCoroutine(roomManager);
            }
        } // combat loop

        // End of the player's control. Turn-end steps follow: managers' pre-discard, relics,
        // unplayed-card triggers, the optional hand discard and the optional energy removal.
        monsterTurnPlayerHasControl = false;
        monsterTurnPlayerHasControlSignal.Dispatch(monsterTurnPlayerHasControl);
        SetCharacterPreviewState(CharacterState.CombatPreviewState.Off);
        yield return monsterManager.EndTurnPreHandDiscard(saveManager.GetActiveTiming());
        yield return heroManager.EndTurnPreHandDiscard(saveManager.GetActiveTiming());

        // At the end of the player turn, discard the hand
        yield return relicManager.ApplyEndOfTurnPreDiscardRelicEffects();
        yield return cardManager.TriggerOnUnplayedCardsInHand();

        if (relicManager.GetShouldDiscardHand())
        {
            yield return cardManager.DiscardHand();
        }

        // Always remove player energy at the end of the hero turn
        if (!relicManager.ShouldConserveEnergyEndOfTurn())
        {
            Log.Verbose(LogGroups.Gameplay, "Removing player energy at end of turn");
            playerManager.RemoveEnergy(playerManager.GetEnergy());
        }

        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.MonsterTeamTurnEnd);
        // Monster team-begin effects run after the turn-end pause and before RunCombat enters the
        // Combat phase.
        yield return monsterManager.DoOnTeamTurnBeginEffects();
        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.MonsterTeamBeginTurnTrigger);
    }

    public void StopRunningBattlePreviewCoroutine()
    {
        battlePreviewCoroutine.Stop();
    }

    /// <summary>
    /// Monsters finish their turn and any dead are removed before heroes run their end-of-turn
    /// steps.
    /// </summary>
    private IEnumerator RunEndMonsterTurn()
    {
        Log.Verbose(LogGroups.Gameplay, "Entering monster EndTurn phase");
        monsterManager.EndTurn();
        yield return RemoveDeadCharacters();
        yield return heroManager.DoEndOfTurn(ActiveTiming);
        yield return combatFtue.TryRelentlessIntroCoroutine(heroManager);
    }

    /// <summary>
    /// Fires OnEndOfCombat for every character in the tower that has that trigger, one at a time
    /// with a pause after each. Monsters are collected before heroes.
    /// </summary>
    private IEnumerator RunEndOfCombatCharacterEffects()
    {
        toProcessCharacters.Clear();
        monsterManager.AddCharactersInTowerToList(toProcessCharacters);
        heroManager.AddCharactersInTowerToList(toProcessCharacters);

        foreach (CharacterState character in toProcessCharacters)
        {
            if (character.HasEffectTrigger(CharacterTriggerData.Trigger.OnEndOfCombat))
            {
                yield return QueueAndRunTrigger(character, CharacterTriggerData.Trigger.OnEndOfCombat);
                yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.CharacterTriggerPostFire);
            }
        }

        toProcessCharacters.Clear();
    }

    /// <summary>
    /// Skipped in preview. Passing the smaller of max and current corruption caps it at the max.
    /// For example, max 5 and current 7 give 5, while current 3 passes 3.
    /// </summary>
    private IEnumerator RemoveOverchargeCorruptionAtEndOfTurn(RoomState room)
    {
        if (saveManager.PreviewMode)
        {
            yield break;
        }

        int maxCorruption = room.GetMaxCorruption();
        int currentCorruption = room.GetCurrentCorruption();
        int overflowCorruption = Mathf.Min(maxCorruption, currentCorruption);

        // Remove overcharge corruption based on max corruption
        yield return room.AdjustCorruption(this, relicManager, overflowCorruption, room.GetMaxCorruption());
    }
    
    private IEnumerator RunHeroTurn()
    {
        yield return heroManager.DoTurn(ActiveTiming, allGameData.GetBalanceData().GetAnimationTimingData());
    }

    /// <summary>
    /// Placement never satisfies this, because the control flag is set only inside RunMonsterTurn.
    /// In practice the button shows during MonsterTurn once control is granted.
    /// </summary>
    public bool ShouldShowEndTurnButton()
    {
        return IsPlayerActionPhase() && monsterTurnPlayerHasControl;
    }

    /// <summary>
    /// During MonsterTurn, the FTUE may first ask for confirmation before input is blocked and the
    /// queue-clear phase starts. During Placement, switching to PreCombat releases PlacementPhase's
    /// wait. In any other phase the call does nothing.
    /// </summary>
    public void EndMonsterTurn()
    {
        if (combatPhase == Phase.MonsterTurn)
        {
            combatFtue.ConfirmEndMonsterTurn(() =>
            {
                _allowExternalInput = false;
                SetCombatPhase(Phase.MonsterTurnQueueClear);
            });
        }
        else if (combatPhase == Phase.Placement)
        {
            SetCombatPhase(Phase.PreCombat);
        }
    }

    /// <summary>
    /// Takes a ref so a static cache that is still null can be created and initialized. An existing
    /// cache is cleared instead.
    /// </summary>
    private void InitializeBattleTriggerEvents(ref BattleTriggeredEvents useBattleTriggeredEvents)
    {
        // CLEAR Cached Events
        if (useBattleTriggeredEvents == null)
        {
            useBattleTriggeredEvents = new BattleTriggeredEvents();
            useBattleTriggeredEvents.Init();
        }
        else
        {
            useBattleTriggeredEvents.Clear();
        }
    }

    /// <summary>
    /// Resets the preview cache, then copies the real recorded triggers into it so preview replays
    /// match real state.
    /// </summary>
    private void CopyBattleTriggerEventsToPreview()
    {
        InitializeBattleTriggerEvents(ref battleTriggeredEventsPreview);

        if (battleTriggeredEvents != null)
        {
            battleTriggeredEvents.CopyTo(battleTriggeredEventsPreview);
        }
    }

    /// <summary>
    /// Records the effects that fired for a team and trigger so ReplayBattleTriggers can run them
    /// again. Every non-Self effect is flagged to ignore its drop location on replay. That flag is
    /// set on the passed effect states themselves.
    /// </summary>
    public void AddSuccessfulBattleTrigger(Team.Type team, CharacterTriggerData.Trigger trigger, List<CardEffectState> effects, CardState spawnerCard)
    {
        if (effects == null)
        {
            Log.Error(LogGroups.Gameplay, "Cannot cache effects from a null list");
            return;
        }

        // In preview mode this resolves to the preview cache, so preview runs never add to the
        // real recordings.
        BattleTriggeredEvents.BattleTriggers triggers = GetBattleTriggerEffects(team, trigger);

        if (triggers == null)
        {
            return;
        }

        foreach (CardEffectState effect in effects)
        {
            if (effect.GetTargetMode() != TargetMode.Self)
            {
                effect.SetIgnoreDropLocation();
            }
        }

        BattleTriggeredEvents.BattleTriggeredCardEffects battleTriggered = new BattleTriggeredEvents.BattleTriggeredCardEffects
        {
            spawnerCard = spawnerCard
        };
        battleTriggered.cardEffects.AddRange(effects);

        triggers.battleTriggeredCardEffects.Add(battleTriggered);
    }

    /// <summary>
    /// Replays each recorded effect group for the team and trigger in recorded order. The group's
    /// spawner card is used as the played card, fromPlayedCard is false and dead characters are
    /// ignored in targeting.
    /// </summary>
    public IEnumerator ReplayBattleTriggers(Team.Type team, CharacterTriggerData.Trigger trigger, int room, CardState card, CharacterState self, SpawnPoint drop)
    {
        BattleTriggeredEvents.BattleTriggers battleTriggers = GetBattleTriggerEffects(team, trigger);

        if (battleTriggers == null)
        {
            yield break;
        }

        for (var ii = 0; ii < battleTriggers.battleTriggeredCardEffects.Count; ii++)
        {
            BattleTriggeredEvents.BattleTriggeredCardEffects battleTriggered = battleTriggers.battleTriggeredCardEffects[ii];

            yield return ApplyEffects(
                battleTriggered.cardEffects, 
                room, battleTriggered.spawnerCard, 
                false, 
                null,
                self, 
                drop, true);
        }
    }

    /// <summary>
    /// Returns the recorded triggers for a team and trigger from the real or preview cache. It logs
    /// an error and returns null when either key is missing.
    /// </summary>
    private BattleTriggeredEvents.BattleTriggers GetBattleTriggerEffects(Team.Type team, CharacterTriggerData.Trigger trigger)
    {
        BattleTriggeredEvents tEvents = saveManager.PreviewMode ? battleTriggeredEventsPreview : battleTriggeredEvents;

        if (!tEvents.teamTriggerDictionaries.TryGetValue(team, out var triggerDictionaries))
        {
            Log.Error(LogGroups.Gameplay, $"Attempted to get trigger for non-team: {team}");
            return null;
        }

        if (!triggerDictionaries.triggerDictionary.TryGetValue(trigger, out var battleTrigger))
        {
            Log.Error(LogGroups.Gameplay, $"Attempt to get effect for non-trigger: {trigger}");
            return null;
        }

        return battleTrigger;
    }

    /// <summary>
    /// True as soon as any recorded effect for this team and trigger has a random target. Callers
    /// use it for cases where the outcome cannot be predicted.
    /// </summary>
    public bool GetAnyBattleTriggerEffectsRandom(Team.Type team, CharacterTriggerData.Trigger trigger)
    {
        BattleTriggeredEvents.BattleTriggers battleTrigger = GetBattleTriggerEffects(team, trigger);

        if (battleTrigger == null)
        {
            return false;
        }

        foreach (BattleTriggeredEvents.BattleTriggeredCardEffects battleTriggered in battleTrigger.battleTriggeredCardEffects)
        {
            foreach (CardEffectState cardEffect in battleTriggered.cardEffects)
            {
                if (cardEffect.HasRandomTarget(this))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public struct ApplyDamageToTargetParameters
    {
        public CardState playedCard;
        public bool finalEffectInSequence;
        public RelicState relicState;
        public Damage.Type damageType;
        public CharacterState selfTarget;
        public VfxAtLoc vfxAtLoc;
        public bool showDamageVfx;
    }

    /// <summary>
    /// The attacking side is taken as the opposite manager of the target's. Damage VFX is shown
    /// only when the caller asked for it and supplied a vfxAtLoc. That vfxAtLoc goes to the damage
    /// params, while the impact effect comes from DisplayDamageVFX.
    /// </summary>
    public IEnumerator ApplyDamageToTarget(int damage, CharacterState target, ApplyDamageToTargetParameters parameters)
    {
        ICharacterManager targetManager = target.GetCharacterManager();
        ICharacterManager attackerManager = (targetManager == monsterManager) ? heroManager : monsterManager;
        parameters.showDamageVfx &= parameters.vfxAtLoc != null;

        yield return ApplyDamageCoroutine(target, parameters.playedCard, parameters.finalEffectInSequence, parameters.relicState, targetManager,
            parameters.selfTarget, attackerManager, damage, parameters.damageType, parameters.vfxAtLoc, parameters.showDamageVfx);
    }

    public CharacterState GetLastAttackedCharacter()
    {
        return lastAttackedCharacter;
    }
    
    /// <summary>
    /// Checks whether a list of effects would do anything. A null list returns false and an empty
    /// list returns true. Otherwise the result is true if any tested effect passes, and effects
    /// with GetShouldTest false are ignored, so a list with only untested effects returns false.
    /// </summary>
    public bool TestEffects(List<CardEffectState> effects, int selectedRoom, CardState playedCard, CharacterState selfTarget = null, SpawnPoint dropLocation = null)
    {
        if (effects == null)
        {
            return false;
        }

        if (effects.Count == 0)
        {
            return true;
        }

        CardEffectParams cardEffectParams = new CardEffectParams
        {
            playedCard = playedCard,
            selfTarget = selfTarget,
            monsterManager = monsterManager,
            heroManager = heroManager,
            roomManager = roomManager,
            combatManager = this,
            cardManager = cardManager,
            playerManager = playerManager,
            statusEffectManager = statusEffectManager,
            screenManager = screenManager,
            saveManager = saveManager,
            popupNotificationManager = popupNotificationManager,
            selectedRoom = selectedRoom,
            dropLocation = dropLocation,
            allGameData = allGameData,
        };

        bool ret = false;

        for (int ii = 0; ii < effects.Count; ii++)
        {
            CardEffectState cardEffectState = effects[ii];
            // Targets are cleared per effect so each test starts from an empty target set.
            cardEffectParams.targets.Clear();
            cardEffectParams.targetCards.Clear();

            if (cardEffectState.GetShouldTest())
            {
                bool isTestSuccessful = false;

                if (GameEffectHelper.TestEffect(cardEffectState, cardEffectParams, saveManager.PreviewMode))
                {
                    isTestSuccessful = true;
                }

                if (isTestSuccessful == false)
                {
                    // Worked example: [Damage fails, Heal passes] returns true, but [Sacrifice
                    // fails, Heal passes] returns false as soon as the Sacrifice test fails.
                    if (cardEffectState.GetCardEffect() is CardEffectSacrifice || cardEffectState.GetCardEffect() is CardEffectRecursion)
                    {
                        // There are some effects we always want a target for. 
                        return false;
                    }
                }

                ret |= isTestSuccessful;
            }
        }

        return ret;
    }

    /// <summary>
    /// Queues one effect targeted at a specific character's room and spawn point. The callback
    /// runs, and the preview is marked dirty, once the effect fires.
    /// </summary>
    public void Cheat_QueueEffectOnCharacter(CardEffectState cardEffectState, CharacterState characterState, Action callback)
    {
        effectsQueue.Enqueue(new EffectQueueData
        {
            effects = new List<CardEffectState>() { cardEffectState },
            selectedRoom = characterState.GetCurrentRoomIndex(),
            dropLocation = characterState.GetSpawnPoint(),
            selfTarget = characterState,
            onEffectsFired = (_, __) => Cheat_OnEffectsFiredCallback(callback, _, __),
        });
    }

    /// <summary>
    /// Spawn effects get the first empty monster point from the back, or the first empty hero
    /// point. Other effects get no drop location.
    /// </summary>
    public void Cheat_QueueEffectInRoom(CardEffectState cardEffectState, int selectedRoom, Action callback)
    {
        SpawnPoint dropLocation = null;

        if (cardEffectState.GetCardEffect() is CardEffectSpawnMonster)
        {
            dropLocation = roomManager.GetFirstEmptyMonsterPointFromBack(selectedRoom);
        }
        else if (cardEffectState.GetCardEffect() is CardEffectSpawnHero)
        {
            dropLocation = roomManager.GetFirstEmptyHeroPoint(selectedRoom);
        }

        effectsQueue.Enqueue(new EffectQueueData
        {
            effects = new List<CardEffectState>() { cardEffectState },
            selectedRoom = selectedRoom,
            dropLocation = dropLocation,
            onEffectsFired = (_, __) => Cheat_OnEffectsFiredCallback(callback, _, __),
        });
    }

    private IEnumerator Cheat_OnEffectsFiredCallback(Action callback, CharacterState _, List<CharacterState> __)
    {
        callback?.Invoke();
        ToggleCombatPreviewFromExternalSource();
        yield break;
    }

    /// <summary>
    /// Subscribed to cardManager.OnCardPlayedCallback in StartCombat. Post effects are always fired
    /// for card plays. The room is marked for a monster spawn when the card has at least one
    /// spawn-monster effect.
    /// </summary>
    public void QueueEffect(CardState cardState, int roomIndex, SpawnPoint dropLocation, bool fromPlayedCard, ApplyPreEffectsVfxAction onPreEffectsFiredVfx, ApplyEffectsAction onEffectsFired)
    {
        effectsQueue.Enqueue(new EffectQueueData
        {
            effects = cardState.GetEffectStates(),
            selectedRoom = roomIndex,
            playedCard = cardState,
            fromPlayedCard = fromPlayedCard,
            dropLocation = dropLocation,
            ignoreDeadInTargeting = true,
            onPreEffectsFiredVfx = onPreEffectsFiredVfx,
            onEffectsFired = onEffectsFired,
            alwaysFirePostEffects = true,
        });
        
        foreach (CardEffectState cardEffectState in cardState.GetEffectStates())
        {
            if (cardEffectState.GetCardEffect() is CardEffectSpawnMonster)
            {
                roomManager.MarkRoomWillSpawnMonster(roomIndex);
                break;
            }
        }
    }

    /// <summary>
    /// Same drain as the MonsterTurn loop, but without touching input or focus, so code outside
    /// that loop can flush the queue.
    /// </summary>
    public IEnumerator ManuallyProcessEffectsQueue()
    {
        while (!effectsQueue.IsNullOrEmpty())
        {
            yield return ApplyEffects(effectsQueue.Dequeue());
            yield return RemoveDeadCharacters();
            combatStateChanged = true;
        }
    }

    public IEnumerator ApplyEffects(EffectQueueData effectQueueData)
    {
        yield return ApplyEffects(
            effectQueueData.effects,
            effectQueueData.selectedRoom,
            effectQueueData.playedCard,
            effectQueueData.fromPlayedCard,
            effectQueueData.sourceRelic,
            effectQueueData.selfTarget,
            effectQueueData.dropLocation,
            effectQueueData.ignoreDeadInTargeting,
            effectQueueData.onPreEffectsFiredVfx,
            effectQueueData.onEffectsFired,
            effectQueueData.alwaysFirePostEffects
        );
    }

    /// <summary>
    /// Applies a card's effects in order. For played cards, trait pre-play hooks run first: every
    /// trait except CardTraitCorruptRestricted, then the CardTraitCorruptRestricted ones. A
    /// selectedRoom of -1 means the currently selected room. All effects share one
    /// CardEffectParams.
    /// </summary>
    public IEnumerator ApplyEffects(List<CardEffectState> effects,
        int selectedRoom,
        CardState playedCard = null,
        bool fromPlayedCard = false,
        RelicState sourceRelic = null,
        CharacterState selfTarget = null,
        SpawnPoint dropLocation = null,
        bool ignoreDeadInTargeting = true,
        ApplyPreEffectsVfxAction onPreEffectsFiredVfx = null,
        ApplyEffectsAction onEffectsFired = null,
        bool alwaysFirePostEffects = false,
        CharacterState triggeredCharacter = null,
        int fireCount = 1,
        CharacterState overrideTargetCharacter = null,
        bool fromTrigger = false,
        CardTriggerType triggerType = CardTriggerType.OnDiscard)
    {
        if (fromPlayedCard && playedCard != null)
        {
            foreach (CardTraitState trait in playedCard.GetTraitStates())
            {
                if (trait is CardTraitCorruptRestricted)
                {
                    continue;
                }

                yield return trait.OnPreCardPlayed(playedCard, cardManager, roomManager, this, relicManager);
            }

            foreach (CardTraitState trait in playedCard.GetTraitStates())
            {
                if (!(trait is CardTraitCorruptRestricted))
                {
                    continue;
                }

                yield return trait.OnPreCardPlayed(playedCard, cardManager, roomManager, this, relicManager);
            }
        }

        selectedRoom = selectedRoom == -1 ? roomManager.GetSelectedRoom() : selectedRoom;
        // Records which characters were in the room when the card resolved, before any effect
        // changes it.
        playedCard?.CacheRoomStateCharactersAtTimeOfCardPlay(roomManager.GetRoom(selectedRoom));

        CardEffectParams cardEffectParams = new CardEffectParams
        {
            playedCard = playedCard,
            selfTarget = selfTarget,
            cardTriggeredCharacter = triggeredCharacter,
            monsterManager = monsterManager,
            heroManager = heroManager,
            roomManager = roomManager,
            combatManager = this,
            cardManager = cardManager,
            playerManager = playerManager,
            statusEffectManager = statusEffectManager,
            screenManager = screenManager,
            saveManager = saveManager,
            relicManager = relicManager,
            popupNotificationManager = popupNotificationManager,
            selectedRoom = selectedRoom,
            dropLocation = dropLocation,
            allGameData = allGameData,
            ignoreDeadInTargeting = ignoreDeadInTargeting,
            sourceRelic = sourceRelic,
            fireCount = fireCount,
            triggerType = triggerType,
            fromTrigger = fromTrigger
        };

        bool willFirePostEffects = alwaysFirePostEffects;
        CharacterState characterSummoned = null;

        List<CharacterState> cachedTargets = new List<CharacterState>(cardEffectParams.targets);
        List<CharacterState> allTargets = new List<CharacterState>();

        for (int ii = 0; ii < effects.Count; ii++)
        {
            cardEffectParams.selectedRoom = selectedRoom;
            // Worked example: with 3 effects, only the effect at index 2 is marked final.
            cardEffectParams.finalEffectInSequence = ii == (effects.Count - 1);
            CardEffectState effectState = effects[ii];

            // A replay-trigger effect that follows a monster summon in the same card uses the
            // summoned monster as its self target.
            if (characterSummoned != null && effectState.GetCardEffect() is CardEffectReplayTrigger)
            {
                cardEffectParams.selfTarget = characterSummoned;
            }

            cardEffectParams.overrideTargetCharacter = overrideTargetCharacter;
            // The callback runs only when the effect passes its test and is applied. It turns on
            // post effects and remembers a summoned monster.
            yield return FireCardEffectInternal(effectState, cardEffectParams, onPreEffectsFiredVfx, () =>
            {
                willFirePostEffects = true;

                if (effectState.GetCardEffect() is CardEffectSpawnMonster cardEffectSpawnMonster)
                {
                    characterSummoned = cardEffectSpawnMonster.GetSpawnedMonster();
                }
            });

            // Targets can be emptied by FireCardEffectInternal (for example, CardEffectPreviewArrows), so have backup storage for targets
            // the next effect may need
            if (cardEffectParams.targets.Count == 0)
            {
                // The previous effect's targets are restored when this effect left none, and every
                // effect's targets are merged into allTargets without duplicates.
                cardEffectParams.targets.AddRange(cachedTargets);
            }

            cachedTargets.Clear();
            cachedTargets.AddRange(cardEffectParams.targets);

            foreach (CharacterState target in cardEffectParams.targets)
            {
                if (!allTargets.Contains(target))
                {
                    allTargets.Add(target);
                }
            }
        }

        cachedTargets.Clear();

        if (willFirePostEffects)
        {
            if (onEffectsFired != null)
            {
                yield return onEffectsFired(characterSummoned, allTargets);
            }
        }
    }

    /// <summary>
    /// Clears targets, tests the effect and applies it only if the test passes. Once an effect has
    /// GetIgnoreDropLocation set, the drop location is nulled on the shared params, so later
    /// effects in the same ApplyEffects call also see null.
    /// </summary>
    private IEnumerator FireCardEffectInternal(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ApplyPreEffectsVfxAction onPreEffectsFiredVfx, Action effectsFiredAction = null)
    {
        cardEffectParams.targets.Clear();
        cardEffectParams.targetCards.Clear();

        if (cardEffectState.GetIgnoreDropLocation())
        {
            cardEffectParams.dropLocation = null;
        }

        if (GameEffectHelper.TestEffect(cardEffectState, cardEffectParams, saveManager.PreviewMode))
        {
            // Pre-effect VFX are suppressed in preview mode.
            onPreEffectsFiredVfx = saveManager.PreviewMode ? null : onPreEffectsFiredVfx;
            yield return GameEffectHelper.ApplyEffect(cardEffectState, cardEffectParams, onPreEffectsFiredVfx, saveManager);
            effectsFiredAction?.Invoke();
        }
    }

    /// <summary>
    /// Only logs assertion failures. It does not empty the queue or clear the flag.
    /// </summary>
    private void VerifyTriggerQueueEmpty()
    {
        Log.Assert(IsRunningTriggerQueue == false, LogGroups.Gameplay, "Error: IsRunningTriggerQueue is true");
        Log.Assert(TriggerQueue.Count == 0, LogGroups.Gameplay, "Error: TriggerQueue isn't empty");
    }

    /// <summary>
    /// Runs once, at the start of the next MonsterTurn.
    /// </summary>
    public void QueueActionForNextTurn(Action applyEffectCallback)
    {
        delayedActionsQueue.Enqueue(applyEffectCallback);
    }

    /// <summary>
    /// Runs at the start of every MonsterTurn until StopCombat clears the list.
    /// </summary>
    public void QueueEveryTurnsAction(Action everyTurnsAction)
    {
        everyTurnActionsList.Add(everyTurnsAction);
    }

    /// <summary>
    /// A change made during the turn shows in the next-turn energy display right away.
    /// </summary>
    public void ModifyEnergyForNextTurn(int modification)
    {
        modifiedEnergyNextTurn += modification;
        DispatchEnergyNextTurnSignal();
    }

    public void ModifyEnergyForEveryTurn(int modification)
    {
        modifiedEnergyEveryTurn += modification;
        DispatchEnergyNextTurnSignal();
    }

    /// <summary>
    /// Enqueues into whichever queue TriggerQueue currently resolves to, so calls made during a dry
    /// run go to the temporary queue.
    /// </summary>
    public void QueueTrigger(CharacterState character, CharacterTriggerData.Trigger trigger, bool canAttackOrHeal = true, bool canFireTriggers = true, CharacterState.FireTriggersData fireTriggersData = null, int triggerCount = 1)
    {
        TriggerQueue.Enqueue(new TriggerQueueData
        {
            character = character,
            trigger = trigger,
            canAttackOrHeal = canAttackOrHeal,
            canFireTriggers = canFireTriggers,
            fireTriggersData = fireTriggersData,
            triggerCount = triggerCount,
        });
    }

    public void QueueTrigger(TriggerQueueData triggerQueueData)
    {
        TriggerQueue.Enqueue(triggerQueueData);
    }

    /// <summary>
    /// If a queue run is already in progress, RunTriggerQueue returns at once and the outer run
    /// processes this trigger in FIFO order.
    /// </summary>
    public IEnumerator QueueAndRunTrigger(CharacterState character, CharacterTriggerData.Trigger trigger, bool canAttackOrHeal = true, bool canFireTriggers = true, CharacterState.FireTriggersData fireTriggersData = null, int triggerCount = 1)
    {
        QueueTrigger(character, trigger, canAttackOrHeal, canFireTriggers, fireTriggersData, triggerCount);
        yield return RunTriggerQueue();
    }

    /// <summary>
    /// Processes triggers first-in first-out, including triggers queued while earlier ones fire,
    /// until the queue is empty. Destroyed-state access is opened for each firing and restored to
    /// its previous value. Dead characters are removed once, after the queue empties.
    /// </summary>
    public IEnumerator RunTriggerQueue()
    {
        if (IsRunningTriggerQueue)
        {
            yield break;
        }

        IsRunningTriggerQueue = true;

        while (TriggerQueue.Count > 0)
        {
            TriggerQueueData data = TriggerQueue.Dequeue();

            if (data.character != null)
            {
                bool previousAccess = data.character.SetAllowDestroyedAccess(true);
                yield return data.character.FireTriggers(data.trigger, data.canAttackOrHeal, data.canFireTriggers, data.fireTriggersData, data.triggerCount, true);
                data.character.SetAllowDestroyedAccess(previousAccess);
            }
        }

        IsRunningTriggerQueue = false;
        yield return RemoveDeadCharacters();
    }

    /// <summary>
    /// Predicts a card's targets outside combat, for UI. Targets are collected per effect,
    /// characters an earlier damage effect would kill are skipped for later effects, and the result
    /// is pruned and deduplicated. The HashSet step does not keep the original order.
    /// </summary>
    public void GetTargetCharacters(List<CharacterState> outCharacters, CardState cardState, RoomState room)
    {
        if (outCharacters == null)
        {
            Log.Error(LogGroups.Gameplay, "CombatManager expects a non-NULL list to fill with characters!");
            return;
        }

        if (cardState != null && room != null)
        {
            skipCharacters.Clear();
            List<CardEffectState> cardEffectStates = cardState.GetEffectStates();

            int effectIndex = 0;

            for (int ii = 0; ii < cardEffectStates.Count; ii++)
            {
                CardEffectState cardEffectState = cardEffectStates[ii];

                // Trace: with a leading CardEffectNULL that ignores the last target, effectIndex
                // becomes -1, so that effect is not flagged first and the next effect is (-1 + 1 =
                // 0).
                if (ii == 0 && cardEffectState.GetCardEffect() is CardEffectNULL cardEffectNull && cardEffectNull.ShouldIgnoreLastTarget())
                {
                    // CardEffectNULL with IgnoreLastTarget = True will invert our lastTargetIndex tests
                    effectIndex--;
                }

                TargetHelper.CollectTargets(new TargetHelper.CollectTargetsData
                {
                    targetMode = cardEffectState.GetTargetMode(),
                    targetModeStatusEffectsFilter = cardEffectState.GetTargetModeStatusEffectsFilter(),
                    targetModeHealthFilter = cardEffectState.GetTargetModeHealthFilter(),
                    targetTeamType = cardEffectState.GetTargetTeamType(),
                    targetSubtype = cardEffectState.GetTargetCharacterSubtype(),
                    roomIndex = room.GetRoomIndex(),
                    statusId = cardEffectState.GetParamStr(),
                    heroManager = heroManager,
                    monsterManager = monsterManager,
                    roomManager = roomManager,
                    inCombat = false,
                    skipCharacters = skipCharacters,
                    isLimitedRangeCard = cardState.HasTrait(typeof(CardTraitLimitedRange)),
                    isTesting = true,
                    firstEffectInPlayedCard = effectIndex == 0,
                }, ref outCharacters);

                // Since we're not in combat, we don't have damage predictions. Predict based on common sense....
                if (cardEffectState.GetCardEffect() is CardEffectDamage cardEffectDamage)
                {
                    foreach (CharacterState targetCharacterState in outCharacters)
                    {
                        if (cardEffectDamage.WillEffectKillTarget(targetCharacterState, cardState, cardEffectState, out _))
                        {
                            skipCharacters.Add(targetCharacterState);
                        }
                    }
                }

                effectIndex++;
            }

            TargetHelper.PruneEffectTargets(cardEffectStates, outCharacters);

            uniqueTargetCharacters.Clear();
            uniqueTargetCharacters.UnionWith(outCharacters);

            outCharacters.Clear();
            outCharacters.AddRange(uniqueTargetCharacters);
            uniqueTargetCharacters.Clear();
        }
    }

    /// <summary>
    /// Collects every character of both teams in the room, with no status or health filter and
    /// nothing skipped.
    /// </summary>
    public void GetAllCharactersInRoom(List<CharacterState> outCharacters, RoomState room)
    {
        if (outCharacters == null)
        {
            Log.Error(LogGroups.Gameplay, "CombatManager expects a non-NULL list to fill with characters!");
            return;
        }

        if (room != null)
        {
            skipCharacters.Clear();

            TargetHelper.CollectTargetsData args = new TargetHelper.CollectTargetsData
            {
                targetMode = TargetMode.Room,
                targetModeStatusEffectsFilter = new List<string>(),
                targetTeamType = Team.Type.Heroes | Team.Type.Monsters,
                roomIndex = room.GetRoomIndex(),
                heroManager = heroManager,
                monsterManager = monsterManager,
                roomManager = roomManager,
                inCombat = false,
                skipCharacters = skipCharacters,
                isTesting = true,
            };

            TargetHelper.CollectTargets(args, ref outCharacters);
        }
    }

    /// <summary>
    /// Delayed actions added while the queue drains also run in this call. An every-turn action
    /// must not add to everyTurnActionsList while it runs, because the foreach would then throw.
    /// </summary>
    private void FireQueuedActions()
    {
        Log.Verbose(LogGroups.Gameplay, $"Firing delayed effects (count: {delayedActionsQueue.Count})");
        while (delayedActionsQueue.Count > 0)
        {
            delayedActionsQueue.Dequeue()();
        }

        Log.Verbose(LogGroups.Gameplay, $"Firing every turn effects (count: {everyTurnActionsList.Count})");
        foreach (Action everyTurnAction in everyTurnActionsList)
        {
            everyTurnAction();
        }
    }

    /// <summary>
    /// Fires a card's triggers of one type fireCount times each. Each firing applies the trigger's
    /// own effects and then its card effects, with the triggered character passed along. Nothing
    /// happens for a null card or a card without triggers.
    /// </summary>
    private IEnumerator FireCardTriggers(CardTriggerType triggerType, CardState playedCard, int roomIndex, bool ignoreDeadInTargeting, CharacterState triggeredCharacter, int fireCount, Action cardTriggerFiredCallback = null)
    {
        if (playedCard == null)
        {
            yield break;
        }

        List<CardTriggerEffectState> triggerEffectStateList = playedCard.GetTriggers();

        if (triggerEffectStateList.Count == 0)
        {
            yield break;
        }

        Log.Verbose(LogGroups.Gameplay, $"Firing card triggers for {playedCard.GetAssetName()} - count: {triggerEffectStateList.Count}");

        triggerEffectParams.playedCard = playedCard;
        triggerEffectParams.monsterManager = monsterManager;
        triggerEffectParams.heroManager = heroManager;
        triggerEffectParams.roomManager = roomManager;
        triggerEffectParams.combatManager = this;
        triggerEffectParams.cardManager = cardManager;
        triggerEffectParams.playerManager = playerManager;
        triggerEffectParams.saveManager = saveManager;
        triggerEffectParams.popupNotificationManager = popupNotificationManager;

        foreach (CardTriggerEffectState triggerState in triggerEffectStateList)
        {
            if (triggerState.GetTrigger() != triggerType)
            {
                continue;
            }

            for (int ii = 0; ii < fireCount; ii++)
            {
                yield return GameEffectHelper.ApplyCardTriggerEffects(triggerState, triggerEffectParams, ActiveTiming, saveManager.PreviewMode);
                yield return ApplyEffects(triggerState.GetCardEffectParams(), roomIndex, playedCard,
                    false, null, null, null,
                    ignoreDeadInTargeting, null, null, false, triggeredCharacter,
                    triggerType: triggerType, fromTrigger: true);

                cardTriggerFiredCallback?.Invoke();
            }
        }
    }

    /// <summary>
    /// Takes the last pooled list, or creates one when the pool is empty. Each call gets its own
    /// list while it is in use.
    /// </summary>
    private List<CharacterState> GetApplyCardTriggersCharactersFromPool()
    {
        if (applyCardTriggersCharactersPoolAvailable.Count == 0)
        {
            applyCardTriggersCharactersPoolAvailable.Add(new List<CharacterState>());
        }

        int lastIndex = applyCardTriggersCharactersPoolAvailable.Count - 1;
        var poolEntry = applyCardTriggersCharactersPoolAvailable[lastIndex];
        applyCardTriggersCharactersPoolAvailable.RemoveAt(lastIndex);
        return poolEntry;
    }

    /// <summary>
    /// The Contains check keeps a list from being pooled twice.
    /// </summary>
    private void ReleaseApplyCardTriggersCharactersToPool(List<CharacterState> applyCardTriggersCharacters)
    {
        if (!applyCardTriggersCharactersPoolAvailable.Contains(applyCardTriggersCharacters))
        {
            applyCardTriggersCharactersPoolAvailable.Add(applyCardTriggersCharacters);
        }
    }
    /// <summary>
    /// Fires card triggers of one type, repeated by the triggered character's fire count for the
    /// matching character trigger unless a relic says to ignore that count. With
    /// fireAllMonsterTriggersInRoom, the spawner card of every monster in the room fires instead of
    /// playedCard.
    /// </summary>
    public IEnumerator ApplyCardTriggers(CardTriggerType triggerType, CardState playedCard, bool fireAllMonsterTriggersInRoom, int roomIndex = -1, bool ignoreDeadInTargeting = true, CharacterState triggeredCharacter = null, Action cardTriggerFiredCallback = null)
    {
        int fireCount = 1;

        if (triggeredCharacter != null && !relicManager.ShouldIgnoreFireCountModification(triggerType))
        {
            CharacterTriggerData.Trigger? associatedTriggerType = triggerType.GetAssociatedCharacterTrigger();

            if (associatedTriggerType != null)
            {
                fireCount = triggeredCharacter.GetTriggerFireCount(associatedTriggerType.Value);
            }
        }

        if (fireAllMonsterTriggersInRoom)
        {
            List<CharacterState> applyCardTriggersCharacters = GetApplyCardTriggersCharactersFromPool();
            applyCardTriggersCharacters.Clear();
            monsterManager.AddCharactersInRoomToList(applyCardTriggersCharacters, roomIndex);

            foreach (CharacterState character in applyCardTriggersCharacters)
            {
                yield return FireCardTriggers(triggerType, character.GetSpawnerCard(), roomIndex, ignoreDeadInTargeting, triggeredCharacter, fireCount, cardTriggerFiredCallback);
            }

            applyCardTriggersCharacters.Clear();
            ReleaseApplyCardTriggersCharactersToPool(applyCardTriggersCharacters);
        }
        else
        {
            yield return FireCardTriggers(triggerType, playedCard, roomIndex, ignoreDeadInTargeting, triggeredCharacter, fireCount, cardTriggerFiredCallback);
        }
    }

    /// <summary>
    /// Fires a character trigger for everyone in a room: all monsters are queued and run, then all
    /// heroes. An index of -1 or one past the last room does nothing.
    /// </summary>
    public IEnumerator ApplyCharacterEffectsForRoom(CharacterTriggerData.Trigger triggerType, int roomIndex)
    {
        if (roomIndex == -1 || roomIndex >= roomManager.GetNumRooms())
        {
            yield break;
        }

        RoomState room = roomManager.GetRoom(roomIndex);

        // Fire monster character trigger
        List<CharacterState> applyRoomCharacterEffects = new List<CharacterState>();
        room.AddCharactersToList(applyRoomCharacterEffects, Team.Type.Monsters);

        foreach (CharacterState triggerCharacter in applyRoomCharacterEffects)
        {
            QueueTrigger(triggerCharacter, triggerType);
        }

        yield return RunTriggerQueue();

        // Fire hero character trigger
        applyRoomCharacterEffects.Clear();
        room.AddCharactersToList(applyRoomCharacterEffects, Team.Type.Heroes);

        foreach (CharacterState triggerCharacter in applyRoomCharacterEffects)
        {
            QueueTrigger(triggerCharacter, triggerType);
        }

        yield return RunTriggerQueue();
    }

    /// <summary>
    /// The current phase is passed along so the boss action can tell the pre-combat call from the
    /// post-combat call.
    /// </summary>
    private IEnumerator PerformBossAction(HeroManager heroManager)
    {
        yield return heroManager.PerformBossAction(ActiveTiming, roomUI, combatPhase);
    }

    /// <summary>
    /// Resolves combat room by room from the highest index down to 0, recentering each room
    /// afterward. End-of-combat character triggers and relics run after all rooms.
    /// </summary>
    private IEnumerator ResolveCombat(MonsterManager monsterManager, HeroManager heroManager)
    {
        Log.Verbose(LogGroups.Gameplay, "Entering resolve combat phase");

        // Handle unit combat in bottom - up order
        // Eadch room's parallel counts as 1 row for the purpose of attack precedence
        // All heroes attack first. All monsters attack second. Home row attacks first, supply last.
        for (int roomIndex = roomManager.GetNumRooms() - 1; roomIndex >= 0; roomIndex--)
        {
            RoomState room = roomManager.GetRoom(roomIndex);
            yield return DoRoomCombat(monsterManager, heroManager, room);
            yield return roomUI.CenterCharactersAfterRoomCombatDone(room);
        }

        yield return RunEndOfCombatCharacterEffects();
        yield return relicManager.ApplyEndOfCombatRelicEffects();
    }

    /// <summary>
    /// Runs one room's combat, repeating it while a relentless effect keeps both sides fighting,
    /// then runs post-combat triggers, end-of-turn relics, corruption cleanup and dead-character
    /// removal. RunMonsterTurn also calls it in preview mode to compute battle previews.
    /// </summary>
    public IEnumerator DoRoomCombat(MonsterManager monsterManager, HeroManager heroManager, RoomState room)
    {
        VerifyTriggerQueueEmpty();
        // Resetting the flag means the end-of-room pause happens only if something selected this
        // room during this combat.
        roomManager.GetRoomUI().ResetSelectedRoomCalled();

        int roomIndex = room.GetRoomIndex();

        bool roomHasUnits = room.GetCombatAllowed();

        if (room.GetCombatAllowed())
        {
            //======================== BOSS BATTLE FTUE =============================
            CharacterState boss = heroManager.GetOuterTrainBossCharacter();
            bool hasBoss = boss != null && boss.GetCurrentRoomIndex() == roomIndex;
            // A room counts as having units if either team has characters or the outer train boss
            // is in it. A room where combat is not allowed keeps false here and skips the loop.
            roomHasUnits = room.HasCharacters(Team.Type.Heroes | Team.Type.Monsters) || hasBoss;
            //=======================================================================

            //=================================== RELENTLESS ============================
            bool relentlessRoom = false;
            yield return CheckTriggerRelentless(room, hasRelentless => { relentlessRoom = hasRelentless; });
            //===========================================================================

            //======= LOOP =======
            int numCombats = 0;

            do
            {
                cannotAttackOrHealCharacters.Clear();
                cannotFireTriggersCharacters.Clear();

                // The speed-up FTUE is shown on the third pass of a real combat (numCombats == 2).
                if (!saveManager.PreviewMode && numCombats == 2)
                {
                    yield return combatFtue.TrySpeedUpCombatIntroCoroutine();
                }

                // Worked example: with a notification interval of 5, the check fires before passes
                // 6, 11 and so on. Preview runs end the whole room combat there. Autoplay and the
                // pyre room keep fighting without asking, and otherwise the player chooses.
                if (numCombats != 0 && (numCombats % GetBalanceData().GetRelentlessIterationsUntilNotification()) == 0)
                {
                    if (saveManager.PreviewMode)
                    {
                        yield break;
                    }

                    if (!battleModeAutoplay && !room.GetIsPyreRoom())
                    {
                        // Show user a popup with the option to keep fighting or run away.
                        bool continueBattling = false;

                        yield return screenManager.WaitForDialog(new Dialog.Data
                        {
                            content = "Combat_Relentless_Description".Localize(),
                            button1Text = "Combat_Relentless_Continue".Localize(),
                            button2Text = "Combat_Relentless_Abandon".Localize(),
                            callback1 = () => { continueBattling = true; },
                            callback2 = () => { continueBattling = false; },
                            anchor = Dialog.Anchor.Top,
                            showOverlay = false,
                        });

                        // user can cancel relentless combat
                        if (!continueBattling)
                        {
                            break;
                        }
                    }
                }

                // Do unit combat
                if (roomHasUnits)
                {
                    yield return DoUnitCombat(room, monsterManager, heroManager);
                    numCombats++;
                }

                // Do feeding rules
                if (roomHasUnits)
                {
                    yield return DoFeederRules(monsterManager, room);
                    yield return DoRemoveHatch(monsterManager, room);

                    // Aftermath
                    yield return heroManager.PostRoomCombat(roomIndex, ActiveTiming);
                    yield return monsterManager.PostRoomCombat(roomIndex, ActiveTiming);
                }

                // Status effects are cleared for every character in the room at the end of each
                // pass.
                toProcessCharacters.Clear();
                room.AddCharactersToList(toProcessCharacters, Team.Type.Heroes | Team.Type.Monsters);

                foreach (CharacterState character in toProcessCharacters)
                {
                    yield return character.ClearStatusEffects();
                }
            }
            while (CheckIfUnitCombatShouldContinue(room, relentlessRoom)); // Loop until nobody left to fight
        }

        // The almost-complete steps, post-combat triggers and complete steps run only if
        // characters remain after the loop.
        if (room.HasCharacters(Team.Type.Heroes | Team.Type.Monsters))
        {
            yield return heroManager.RoomCombatAlmostComplete(roomIndex, ActiveTiming);
            yield return monsterManager.RoomCombatAlmostComplete(roomIndex, ActiveTiming);
            yield return DoUnitPostCombat(room, monsterManager, heroManager);
            yield return heroManager.RoomCombatComplete(roomIndex, ActiveTiming);
            yield return monsterManager.RoomCombatComplete(roomIndex, ActiveTiming);
        }

        // Post combat
        yield return relicManager.ApplyEndOfTurnRelicEffects(room);
        yield return RemoveOverchargeCorruptionAtEndOfTurn(room);
        yield return RemoveDeadCharacters();

        if (roomHasUnits && roomUI.SetSelectedRoomCalled)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RoomCombatPause);
        }
    }

    /// <summary>
    /// Runs one exchange in a room. Ambushing monsters act first, then heroes, then the remaining
    /// monsters. The room is selected only when monsters face heroes or the outer train boss.
    /// </summary>
    private IEnumerator DoUnitCombat(RoomState room, MonsterManager monsterManager, HeroManager heroManager)
    {
        Log.Verbose(LogGroups.Gameplay, $"Performing unit combat for room {room.GetRoomIndex()}");

        unitCombatHeroes.Clear();
        room.AddCharactersToList(unitCombatHeroes, Team.Type.Heroes);

        unitCombatMonsters.Clear();
        room.AddCharactersToList(unitCombatMonsters, Team.Type.Monsters);

        CharacterState outerTrainBoss = heroManager.GetOuterTrainBossCharacter();
        bool bossIsPresent = outerTrainBoss != null && outerTrainBoss.GetCurrentRoomIndex() == room.GetRoomIndex();

        if (unitCombatMonsters.Count > 0 && (unitCombatHeroes.Count > 0 || bossIsPresent))
        {
            yield return roomUI.SetSelectedRoom(room.GetRoomIndex(), false);
        }

        //======================== AMBUSH =======================
        List<CharacterState> ambushMonsters = new List<CharacterState>();
        room.GetCharactersWithStatus(Team.Type.Monsters, "ambush", out var ambushCharacters);

        if (ambushCharacters.Count > 0)
        {
            foreach (CharacterState monster in ambushCharacters)
            {
                StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this);
                StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();

                // A monster whose ambush status fires takes its turn immediately and is excluded
                // from the normal monster pass.
                yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnAmbush, monster, inputParams, outputParams);

                if (outputParams.statusTriggered)
                {
                    // Ambushing monsters act now and skip their normal turn
                    ambushMonsters.Add(monster);
                    yield return RunUnitTurn(monster, monsterManager, heroManager, room.GetRoomIndex(), false);
                }
            }

            // Heroes are re-collected because ambush attacks may have removed some.
            unitCombatHeroes.Clear();
            room.AddCharactersToList(unitCombatHeroes, Team.Type.Heroes);
        }

        //========================= CHARACTER COMBAT ========================
        for (int heroIndex = 0; heroIndex < unitCombatHeroes.Count; heroIndex++)
        {
            yield return RunUnitTurn(unitCombatHeroes[heroIndex], heroManager, monsterManager, room.GetRoomIndex(), true);
        }

        // Monsters are re-collected so the list reflects spawns and deaths from the hero turns.
        unitCombatMonsters.Clear();
        room.AddCharactersToList(unitCombatMonsters, Team.Type.Monsters);

        for (int monsterIndex = 0; monsterIndex < unitCombatMonsters.Count; monsterIndex++)
        {
            if (ambushMonsters.Contains(unitCombatMonsters[monsterIndex]) == false)
            {
                yield return RunUnitTurn(unitCombatMonsters[monsterIndex], monsterManager, heroManager, room.GetRoomIndex(), false);
            }
        }

        unitCombatMonsters.Clear();
        unitCombatHeroes.Clear();

        room.AddCharactersToList(unitCombatMonsters, Team.Type.Monsters);
        room.AddCharactersToList(unitCombatHeroes, Team.Type.Heroes);

        // Reset any remaining forward moves
        if (saveManager.PreviewMode == false)
        {
            TargetHelper.SetAttackInfo(attackInfo, heroManager, monsterManager, room.GetRoomIndex());
            yield return DoForegroundMoveAnimations(attackInfo);
        }

        unitCombatHeroes.Clear();
        unitCombatMonsters.Clear();
    }

    /// <summary>
    /// Returns true on the first unit whose post-combat or post-combat-healing trigger effects pass
    /// TestEffects in its current room.
    /// </summary>
    private bool CheckIfAnyUnitWillTriggerInPostCombat(List<CharacterState> units)
    {
        foreach (CharacterState fromUnit in units)
        {
            foreach (CharacterTriggerState trigger in fromUnit.GetTriggers())
            {
                if (trigger.GetTrigger() == CharacterTriggerData.Trigger.PostCombatHealing ||
                    trigger.GetTrigger() == CharacterTriggerData.Trigger.PostCombat)
                {
                    if (TestEffects(trigger.GetEffects(true), fromUnit.GetSpawnPoint().GetRoomOwner().GetRoomIndex(),
                            null, fromUnit, null))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Runs the post-combat phase for units that have post-combat triggers. Heroes go first, then
    /// monsters, and each unit does healing before the general post-combat trigger. The can-act
    /// flags come from the last unit-combat pass, and the room is selected only if some trigger
    /// would actually do something.
    /// </summary>
    private IEnumerator DoUnitPostCombat(RoomState room, MonsterManager monsterManager, HeroManager heroManager)
    {
        Log.Verbose(LogGroups.Gameplay, $"Performing unit combat for room {room.GetRoomIndex()}");
        
        unitCombatHeroes.Clear();
        unitCombatMonsters.Clear();
        
        room.AddCharactersToList(unitCombatHeroes, Team.Type.Heroes);
        room.AddCharactersToList(unitCombatMonsters, Team.Type.Monsters);

        unitCombatHeroes.RemoveAll((CharacterState character) => 
        {
            return !character.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombatHealing) && !character.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombat);
        });

        unitCombatMonsters.RemoveAll((CharacterState character) =>
        { 
            return !character.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombatHealing) && !character.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombat);
        });

        bool anyUnitWillTrigger = CheckIfAnyUnitWillTriggerInPostCombat(unitCombatMonsters) || CheckIfAnyUnitWillTriggerInPostCombat(unitCombatHeroes);

        if (anyUnitWillTrigger)
        {
            yield return roomUI.SetSelectedRoom(room.GetRoomIndex(), false);
        }

        //========================= CHARACTER COMBAT ========================
        for (int ii = 0; ii < unitCombatHeroes.Count + unitCombatMonsters.Count; ii++)
        {
            CharacterState unit;

            if (ii < unitCombatHeroes.Count)
            {
                unit = unitCombatHeroes[ii];
            }
            else
            {
                unit = unitCombatMonsters[ii - unitCombatHeroes.Count];
            }

            if (unit.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombatHealing) || unit.HasEffectTrigger((CharacterTriggerData.Trigger.PostCombat)))
            {
                bool canAttackOrHeal = !cannotAttackOrHealCharacters.Contains(unit);
                bool canFireTriggers = !cannotFireTriggersCharacters.Contains(unit);

                yield return RunActionPhase(CharacterTriggerData.Trigger.PostCombatHealing, unit, canAttackOrHeal, canFireTriggers);
                yield return RunActionPhase(CharacterTriggerData.Trigger.PostCombat, unit, canAttackOrHeal, canFireTriggers);
            }
        }

        if (anyUnitWillTrigger)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RoomActionPause);
        }

        unitCombatHeroes.Clear();
        unitCombatMonsters.Clear();
    }

    /// <summary>
    /// Runs only when the room has both food units and feeder units. The same monster list is
    /// passed as both the food pool and the feeder pool.
    /// </summary>
    public IEnumerator DoFeederRules(MonsterManager monsterManager, RoomState room, RelicState srcRelicState = null)
    {
        unitCombatMonsters.Clear();
        room.AddCharactersToList(unitCombatMonsters, Team.Type.Monsters);

        if (CombatFeederRules.GetAnyFoodUnits(unitCombatMonsters) && CombatFeederRules.GetAnyFeederUnits(unitCombatMonsters))
        {
            yield return roomUI.SetSelectedRoom(room.GetRoomIndex(), false);
            yield return CombatFeederRules.RunFoodRules(this, statusEffectManager, unitCombatMonsters, unitCombatMonsters, FeederRuleTriggerTiming.EndOfTurn, srcRelicState);
        }
    }

    /// <summary>
    /// Runs the OnRemoveHatch action for each monster in the room that has that trigger, in room
    /// order.
    /// </summary>
    private IEnumerator DoRemoveHatch(MonsterManager monsterManager, RoomState room)
    {
        unitCombatMonsters.Clear();
        room.AddCharactersToList(unitCombatMonsters, Team.Type.Monsters);

        for (int ii = 0; ii < unitCombatMonsters.Count; ii++)
        {
            CharacterState unitCombatMonster = unitCombatMonsters[ii];

            if (unitCombatMonster.HasEffectTrigger(CharacterTriggerData.Trigger.OnRemoveHatch))
            {
                yield return RunActionPhase(CharacterTriggerData.Trigger.OnRemoveHatch, unitCombatMonster, true, true);
            }
        }
    }

    /// <summary>
    /// Collects a unit's attack targets from the opposing team in the room, with any health and no
    /// status filter. Target collection runs in testing mode during previews. It returns both the
    /// collection settings and the attack target mode.
    /// </summary>
    private TargetHelper.CollectTargetsData CollectTargetDataInRunAttack(CharacterState attackerState, ICharacterManager targetsManager, int roomIndex, List<CharacterState> targets, out TargetMode attackTargetMode)
    {
        attackTargetMode = attackerState.GetAttackTargetMode();
        
        TargetHelper.CollectTargetsData testData = new TargetHelper.CollectTargetsData
        {
            targetMode = attackTargetMode,
            targetModeStatusEffectsFilter = new List<string>(),
            targetModeHealthFilter = CardEffectData.HealthFilter.Both,
            targetTeamType = targetsManager.GetTeamType(),
            roomIndex = roomIndex,
            selfTarget = attackerState,
            heroManager = heroManager,
            monsterManager = monsterManager,
            roomManager = roomManager,
            inCombat = true,
            isTesting = saveManager.PreviewMode
        };
        
        TargetHelper.CollectTargets(testData, ref targets);
        return testData;
    }

    /// <summary>
    /// Runs one unit's turn. Dazed, inert and spark statuses are checked, OnTurnBegin fires, and
    /// then the unit either shows a no-attack notice or strikes once per attack. In preview mode,
    /// damage is applied directly and animations and boss-kill checks are skipped.
    /// </summary>
    private IEnumerator RunUnitTurn(CharacterState attackerState, ICharacterManager attackersManager,
        ICharacterManager targetsManager, int roomIndex, bool allowTheft)
    {
        unitCombatAttackerCharacters.Clear();
        unitCombatTargetCharacters.Clear();

        StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this)
        {
            associatedCharacter = attackerState,
        };

        StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();

        // See if Dazed
        yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnCombatTurnDazed, attackerState, inputParams, outputParams);

        if (outputParams.statusTriggered)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.StatusEffectTriggered);
        }

        // See if Inert
        yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnCombatTurnInert, attackerState, inputParams, outputParams);

        if (outputParams.statusTriggered)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.StatusEffectTriggered);
        }

        // See if Spark
        yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnCombatTurnSpark, attackerState, inputParams, outputParams);

        if (outputParams.statusTriggered)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.StatusEffectTriggered);
        }

        // These flags are read after all three status checks. Units that cannot act are recorded
        // so DoUnitPostCombat respects the same limits.
        if (!outputParams.canAttackOrHeal)
        {
            cannotAttackOrHealCharacters.Add(attackerState);
        }

        if (!outputParams.canFireTriggers)
        {
            cannotFireTriggersCharacters.Add(attackerState);
        }

        yield return QueueAndRunTrigger(attackerState, CharacterTriggerData.Trigger.OnTurnBegin, outputParams.canAttackOrHeal, outputParams.canFireTriggers);

        // A living unit that fails its attack conditions still collects targets, so it can show
        // the no-attack notice when it would have had some.
        if (!attackerState.CheckAttackConditions())
        {
            // Notify the monster that it would've had targets
            if (!attackerState.IsDestroyed)
            {
                TargetMode attackTargetMode;
                CollectTargetDataInRunAttack(attackerState, targetsManager, roomIndex, unitCombatAttackerCharacters, out attackTargetMode);

                if (unitCombatAttackerCharacters.Count > 0)
                {
                    attackerState.ShowNotification("NoAttack_NotificationText".Localize());
                    yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.UnitAttackDuration);
                }
            }
        }
        else if (outputParams.canAttackOrHeal)
        {
            int numAttacks = attackerState.GetNumAttacks();
            bool attackKillsBoss = false;

            for (int hits = 0; hits < numAttacks; hits++)
            {
                // A unit killed mid-sequence stops striking. A strike that finds no targets is
                // skipped, but it still uses up one of the attacks.
                if (attackerState.IsDead) break;

                // Collect targets
                TargetMode attackTargetMode;
                TargetHelper.CollectTargetsData dataTestTrigger = CollectTargetDataInRunAttack(attackerState, targetsManager, roomIndex, unitCombatAttackerCharacters, out attackTargetMode);

                if (unitCombatAttackerCharacters.Count <= 0)
                {
                    continue;
                }

                yield return attackerState.TriggerMultistrike(hits);

                // If there is only one target, set the attack info with the first target
                TargetHelper.SetAttackInfo(attackInfo, dataTestTrigger, unitCombatAttackerCharacters);

                if (saveManager.PreviewMode == false)
                {
                    Log.Verbose(LogGroups.Gameplay, $"Character {attackerState} attacking in room {roomIndex} - target count: {unitCombatAttackerCharacters.Count}");
                    chatter.CharacterAttacking(attackerState);
                    attackerState.PlayCharacterSound("Combat_AttackPrep");
                    yield return DoBackgroundMoveAnimations(attackInfo);
                    yield return DoTeleportAnimation(attackInfo);
                }

                // A Room-mode attack is a sweep. Marking the trigger queue as running makes
                // per-hit RunTriggerQueue calls return early, so their triggers run together after
                // the sweep. Duplicate sound cues are gated for the same span.
                bool isSweepAttack = attackTargetMode == TargetMode.Room;
                
                if (isSweepAttack)
                {
                    IsRunningTriggerQueue = true;
                }
                
                GameObject projectile = null;
                killedTargets.Clear();
                int damageGivenToTarget = 0;
                int soundGateId = SoundManager.INVALID_SOUND_GATE;

                if (isSweepAttack)
                {
                    soundGateId = soundManager.IgnoreDuplicateSoundCues();
                }

                for (int targetIdx = 0; targetIdx < unitCombatAttackerCharacters.Count; targetIdx++)
                {
                    CharacterState target = unitCombatAttackerCharacters[targetIdx];
                    RoomState attackRoom = roomManager.GetRoom(roomIndex);

                    // Preview path: snapshot the room, apply the unit's current attack damage (0
                    // if destroyed), remove dead and move to the next target.
                    if (saveManager.PreviewMode)
                    {
                        unitCombatTargetCharacters.Clear();
                        attackRoom.AddCharactersToList(unitCombatTargetCharacters, Team.Type.Heroes | Team.Type.Monsters);
                        damageGivenToTarget = attackerState.IsDestroyed ? 0 : attackerState.GetAttackDamage();
                        yield return ApplyDamageCoroutine(target, null, false, null, targetsManager, attackerState, attackersManager, damageGivenToTarget, Damage.Type.DirectAttack, null, false);
                        yield return RemoveDeadCharacters();
                        continue;
                    }

                    // Pause the unit turn with a slow motion effect if this attack will kill the Train or Pyre boss
                    yield return RunBossKillPreview(attackRoom, target, attackerState, targetsManager, attackersManager, () =>
                    {
                        attackKillsBoss = true;
                    });

                    // A sweep fires one projectile and one wind-up, on the first target. A normal
                    // attack winds up and fires for each target.
                    if (!isSweepAttack || targetIdx == 0)
                    {
                        // The projectile continues as the character moves forward.
                        float windUpDuration = attackerState.IsPyreHeart() ?  ActiveTiming.PyreAttackWindUpDuration : ActiveTiming.UnitAttackWindUpDuration;
                        attackerState.DoMovementAttacking(windUpDuration, ActiveTiming.UnitAttackDuration);
                        projectile = SpawnAttackerProjectile(attackerState);
                    }

                    yield return FlyProjectile(projectile, attackerState, targetIdx, unitCombatAttackerCharacters, isSweepAttack);
                    unitCombatTargetCharacters.Clear();
                    attackRoom.AddCharactersToList(unitCombatTargetCharacters, Team.Type.Heroes | Team.Type.Monsters);
                    // Damage is read after the projectile lands, so changes made during the flight
                    // count. A destroyed attacker deals 0.
                    damageGivenToTarget = attackerState.IsDestroyed ? 0 : attackerState.GetAttackDamage();

                    yield return ApplyDamageCoroutine(target, null, false, null, targetsManager, attackerState, attackersManager, damageGivenToTarget, Damage.Type.DirectAttack, null, true);

                    if (attackKillsBoss)
                    {
                        yield return CoreUtil.WaitForSecondsOrBreak(GetBalanceData().GetAnimationTimingData().bossKillDeathPause);
                    }

                    if (!isSweepAttack) 
                    {
                        yield return RemoveDeadCharacters();
                    }
                    
                    // Worked example: with numAttacks 3, strikes 0 and 1 wait MultiAttackDelay and
                    // strike 2 waits HitReactTime. A single attack waits HitReactTime. No pause
                    // follows a killed target.
                    if (!isSweepAttack && !killedTargets.Contains(target))
                    {
                        // Wait between successive projectile launches
                        if (numAttacks <= 1 || hits == numAttacks - 1)
                        {
                            yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.HitReactTime);
                        }
                        else
                        {
                            yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.MultiAttackDelay);
                        }
                    }

                    if (saveManager.PreviewMode == false)
                    {
                        projectile = null;
                    }
                } // end for each target

                soundManager.ReleaseIgnoreDuplicateCuesHandle(soundGateId);

                // After a sweep, the pause runs first, then the trigger flag is cleared and the
                // deferred triggers and deaths are processed.
                if (isSweepAttack)
                {
                    // Give time to show damage after sweep attack
                    if (numAttacks <= 1 || hits == numAttacks - 1)
                    {
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.HitReactTime);
                    }
                    else
                    {
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.MultiAttackDelay);
                    }
                    
                    IsRunningTriggerQueue = false;
                    yield return RunTriggerQueue();
                    yield return RemoveDeadCharacters();
                }

                if (saveManager.PreviewMode == false)
                {
                    // Wait until all hit reactions are finished
                    yield return new WaitUntil(() => HitReactAnimsAreDone(attackInfo));

                    // After a boss kill the kill cam takes over, so the teleport back is skipped.
                    // Otherwise the attacker returns after its last strike or any kill, with an
                    // extra beat after a kill.
                    if (!attackKillsBoss)
                    {
                        // Wait until we hit the last strike of our multistrike. Animate the re-teleport back if we hit
                        if (hits == numAttacks - 1 || killedTargets.Count > 0)
                        {
                            if (killedTargets.Count > 0)
                            {
                                // If we killed a target, do an extra pause to give the player a beat
                                yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.HitReactTime);
                            }

                            yield return DoUnTeleportAnimation(attackInfo);
                        }
                    }

                    if (CheckAnyCharactersAreDead(unitCombatTargetCharacters))
                    {
                        // Return to forward positions after hit reactions are done, in case any characters don't move via the Apply Damage death path.
                        yield return DoForegroundMoveAnimations(attackInfo);
                    }
                }

                killedTargets.Clear();
                unitCombatAttackerCharacters.Clear();
            } // end for each multistrike
        }

        yield return RemoveDeadCharacters();
        unitCombatAttackerCharacters.Clear();
        unitCombatTargetCharacters.Clear();
        VerifyTriggerQueueEmpty();
    }

    /// <summary>
    /// Dry-runs the attack in temporary preview state when the room has a boss. Targets that would
    /// die are recorded in killedTargets. A minion, outer train boss or pyre heart kill triggers
    /// the callback and the kill cam before the real hit lands. The kill cam starts before the
    /// temporary state ends, so PreviewMode stays on until the camera arrives.
    /// </summary>
    private IEnumerator RunBossKillPreview(RoomState attackRoom, CharacterState target, CharacterState attackerState, ICharacterManager targetsManager, ICharacterManager attackersManager, Action ifAttackKillsBoss)
    {
        if (!attackRoom.HasBoss())
        {
            yield break;
        }

        unitCombatTargetCharacters.Clear();
        attackRoom.AddCharactersToList(unitCombatTargetCharacters, Team.Type.Heroes | Team.Type.Monsters, true);

        SetTemporaryStateEnabled(true, unitCombatTargetCharacters);

        yield return ApplyDamageCoroutine(target, null, false, null, targetsManager, attackerState, attackersManager, attackerState.GetAttackDamage(), Damage.Type.DirectAttack, null, false);
        yield return RunTriggerQueue();
        yield return RemoveDeadCharacters();
        
        foreach (CharacterState checkChar in unitCombatTargetCharacters)
        {
            if (checkChar.IsDead)
            {
                killedTargets.Add(checkChar);

                if (checkChar.IsMiniboss() || checkChar.IsOuterTrainBoss() || checkChar.IsPyreHeart())
                {
                    ifAttackKillsBoss?.Invoke();
                    yield return ShowKillCam(checkChar);
                }
            }
        }

        SetTemporaryStateEnabled(false, unitCombatTargetCharacters);
    }

    /// <summary>
    /// Shows the predicted result of playing a card in a room. Stats are snapshotted, and the
    /// card's effects, triggers and relic reactions are then run on temporary state only when the
    /// preview is allowed. The before and after stats feed each character's preview visuals.
    /// </summary>
    public void PreviewCardPlay(bool setEnabled, CardState card, RoomState room, SpawnPoint dropLocation)
    {
        previewCardPlayStats.Clear();
        
        toPreviewCharacters.Clear();

        CopyBattleTriggerEventsToPreview();

        room?.AddCharactersToList(toPreviewCharacters, Team.Type.Heroes | Team.Type.Monsters);

        foreach (CharacterState character in toPreviewCharacters)
        {
            // Special case for pyre HP. HP change count down in a different fashion than all other trackers
            if (character.IsPyreHeart())
            {
                character.PreviewHpOnPyreHeart(saveManager.GetTowerHP());
            }

            previewCardPlayStats.Add(character, new CharacterState.ComparableStats
            {
                hp = character.GetHP(),
                maxHp = character.GetMaxHP(),
                armor = character.GetStatusEffectStacks("armor"),
                canAttack = character.GetCanAttack(),
                attack = character.GetAttackDamage(),
                numAttacks = character.GetNumAttacks(),
                unmodifiedAttack = character.GetAttackDamageWithoutStatusEffectBuffs(),
                bumpAmount = character.GetPreviewBumpAmount()
            });

            character.UpdateCardPlayPreviewVisuals(false, false, previewCardPlayStats[character], previewCardPlayStats[character]);
        }

        bool allowCaches = setEnabled;
        // The caller's flag still allows cache work, but visible previews also need a card, a
        // room, and either a targetless card or a drop location.
        setEnabled = setEnabled && card != null && room != null && (card.GetTargetless() || dropLocation != null);

        if (card != null)
        {
            // Previews are turned off for effects with random targets and for spawner cards whose
            // OnSpawn trigger targets RandomInRoom, since those outcomes cannot be predicted.
            foreach (CardEffectState cardEffectState in card.GetEffectStates())
            {
                if (cardEffectState.HasRandomTarget(this))
                {
                    setEnabled = false;
                    break;
                }
            }

            CharacterData spawnCharacterData = card.GetSpawnCharacterData();
            
            if (setEnabled && card.IsSpawnerCard() && spawnCharacterData != null)
            {
                foreach (CharacterTriggerData characterTrigger in spawnCharacterData.GetTriggers())
                {
                    if (characterTrigger.GetTrigger() != CharacterTriggerData.Trigger.OnSpawn)
                    {
                        continue;
                    }

                    foreach (CardEffectData cardEffectData in characterTrigger.GetEffects())
                    {
                        if (cardEffectData.GetTargetMode() == TargetMode.RandomInRoom)
                        {
                            setEnabled = false;
                            break;
                        }
                    }
                }
            }
        }

        if (allowCaches)
        {
            monsterManager.ClearPreviewList();
            heroManager.ClearPreviewList();
            roomManager.ResetRoomCorruptionPreviews();
            roomManager.SetCorruptionUIPreviewsAllowed(true);

            SetTemporaryStateEnabled(true, toPreviewCharacters, true);

            EffectQueueData effectQueueData = new EffectQueueData
            {
                effects = card.GetEffectStates(),
                selectedRoom = room.GetRoomIndex(),
                playedCard = card,
                fromPlayedCard = true,
                dropLocation = dropLocation,
                ignoreDeadInTargeting = true,
                alwaysFirePostEffects = true,
                onEffectsFired = (characterSummoned, targets) => OnCardPreviewPlayed(card, room)
            };

            // Run synchronously through the enumerator stack. When setEnabled is false,
            // CardPlayPreviewStack only runs the pre-play preview hook instead of the effects.
            cardPlayPreviewCoroutine.Push(CardPlayPreviewStack(effectQueueData, card, room, setEnabled));
            cardPlayPreviewCoroutine.Run();

            roomManager.SetCorruptionUIPreviewsAllowed(false);
            ResetCombatManagerStateAfterPreview();

            foreach (CharacterState character in toPreviewCharacters)
            {
                bool showMaxHP = ShouldShowMaxHPOnUnit(character, card, dropLocation);

                character.UpdateCardPlayPreviewVisuals(setEnabled, showMaxHP, previewCardPlayStats[character], new CharacterState.ComparableStats
                {
                    hp = character.GetHP(),
                    maxHp = character.GetMaxHP(),
                    armor = character.GetStatusEffectStacks("armor"),
                    canAttack = character.GetCanAttack(),
                    attack = character.GetAttackDamage(),
                    numAttacks = character.GetNumAttacks(),
                    unmodifiedAttack = character.GetAttackDamageWithoutStatusEffectBuffs(),
                    bumpAmount = character.GetPreviewBumpAmount()
                });
            }

            SetTemporaryStateEnabled(false, toPreviewCharacters, true);
        }
        else
        {
            // With caching off, no effects run. Monster preview states are cleared and each
            // character shows its snapshot against itself.
            monsterManager.ClearPreviewCharacterStates();
            handUI.UpdateAllCardUIs();

            foreach (CharacterState character in toPreviewCharacters)
            {
                bool showMaxHP = ShouldShowMaxHPOnUnit(character, card, dropLocation);
                character.UpdateCardPlayPreviewVisuals(setEnabled, showMaxHP, previewCardPlayStats[character], previewCardPlayStats[character]);
            }
        }

        toPreviewCharacters.Clear();
    }

    
    /// <summary>
    /// Preview sequence for a card: apply effects, fire OnCast card triggers and queued character
    /// triggers, run card-played relic effects with any unit at the drop location as the summoned
    /// character, then remove characters at 0 HP among those being previewed.
    /// </summary>
    private IEnumerator CardPlayPreviewStack(EffectQueueData queueData, CardState card, RoomState room, bool allowEffects)
    {
        // Fire monster effects
        if (allowEffects)
        {
            yield return ApplyEffects(queueData);
        }
        else
        {
            yield return cardManager.OnPreviewPreCardPlayed(card, room.GetRoomIndex(), room, queueData.dropLocation, true);
            yield break;
        }
        
        yield return ApplyCardTriggers(CardTriggerType.OnCast, card, false);
        yield return RunTriggerQueue();
        
        List<CharacterState> relicHandlerCharactersSummoned = new List<CharacterState>();

        if (queueData.dropLocation != null && queueData.dropLocation.GetCharacterState() != null)
        {
            relicHandlerCharactersSummoned.Add(queueData.dropLocation.GetCharacterState());
        }

        yield return relicManager.ApplyCardPlayedRelicEffects(card, room.GetRoomIndex(), relicHandlerCharactersSummoned);
        yield return RemoveDeadCharacters(overrideList: toPreviewCharacters);
    }
    
    /// <summary>
    /// Post-effect step for the preview. Unit card-played triggers fire for both teams, limited to
    /// the previewed characters. Cards with an exhaust trait, permanent or temporary, also fire
    /// CardExhausted triggers in the room.
    /// </summary>
    private IEnumerator OnCardPreviewPlayed(CardState card, RoomState room)
    {
        yield return cardManager.FireUnitTriggersForCardPlayed(monsterManager, card, room.GetRoomIndex(), toPreviewCharacters);
        yield return cardManager.FireUnitTriggersForCardPlayed(heroManager, card, room.GetRoomIndex(), toPreviewCharacters);

        // Apply character effects
        if (card.HasTrait(typeof(CardTraitExhaustState)) || card.HasTemporaryTrait(typeof(CardTraitExhaustState)))
        {
            yield return ApplyCharacterEffectsForRoom(CharacterTriggerData.Trigger.CardExhausted, room.GetRoomIndex());
        }
    }

    /// <summary>
    /// Decides whether a unit shows max HP in a card preview. A train heal on the pyre heart shows
    /// it. A tested effect that excludes the unit's team hides it, and a plain heal on the pyre
    /// heart hides it. Without any heal nothing shows. A non-room final effect shows only on the
    /// unit at the drop location.
    /// </summary>
    private bool ShouldShowMaxHPOnUnit(CharacterState unit, CardState card, SpawnPoint dropLocation)
    {
        if (card == null)
        {
            return false;
        }

        bool includesHeal = false;
        bool isRoomTargeted = false;

        foreach (CardEffectState cardEffectState in card.GetEffectStates())
        {
            ICardEffect cardEffect = cardEffectState.GetCardEffect();

            if (cardEffectState.GetShouldTest() == false)
            {
                continue;
            }

            // Overwritten by each tested effect, so the last one examined decides the
            // room-targeted check.
            isRoomTargeted = cardEffectState.GetTargetMode() == TargetMode.Room;

            if (cardEffect is CardEffectHealTrain && unit.IsPyreHeart())
            {
                includesHeal = true;
                break;
            }

            if (cardEffectState.GetTargetTeamType().HasFlag(unit.GetTeamType()) == false)
            {
                return false;
            }

            if (cardEffect is CardEffectHeal)
            {
                includesHeal = true;

                if (unit.IsPyreHeart())
                {
                    return false;
                }
            }
        }

        if (includesHeal == false)
        {
            return false;
        }

        if (!isRoomTargeted && dropLocation != null && unit.GetSpawnPoint() != dropLocation)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Switches preview state on or off. On enable, the temporary trigger queue is seeded from the
    /// primary queue and the battle-trigger cache is copied, so dry runs see pending triggers
    /// without consuming them. Outside card previews, disabling also refreshes every character's UI
    /// from real state.
    /// </summary>
    private void SetTemporaryStateEnabled(bool enable, List<CharacterState> characters, bool isCardPreview = false)
    {
        if (enable)
        {
            _temporaryTriggerQueue.Clear();

            foreach (TriggerQueueData data in _primaryTriggerQueue)
            {
                _temporaryTriggerQueue.Enqueue(data);
            }

            CopyBattleTriggerEventsToPreview();
        }

        temporaryTriggerQueueEnabled = enable;
        saveManager.PreviewMode = enable;
        roomManager.SetPreviewState(enable ? CharacterState.CombatPreviewState.Calculating : CharacterState.CombatPreviewState.Off);
        characters.ForEach(character => character.TemporaryPreviewsEnabled = enable);

        if (!enable && !isCardPreview)
        {
            RefreshCharacterUIVisuals();
        }
    }

    /// <summary>
    /// Fires one action trigger for the unit and removes anyone it kills before the next unit acts.
    /// </summary>
    private IEnumerator RunActionPhase(CharacterTriggerData.Trigger trigger, CharacterState attackerState, bool canAttackOrHeal, bool canFireTriggers)
    {
        yield return QueueAndRunTrigger(attackerState, trigger, canAttackOrHeal, canFireTriggers);
        yield return RemoveDeadCharacters();
    }

    /// <summary>
    /// Does nothing to a target that is already dead. Otherwise it records the target as last
    /// attacked, optionally shows impact VFX, plays the take-damage animation on the character that
    /// owns the mesh, and applies the damage.
    /// </summary>
    private IEnumerator ApplyDamageCoroutine(CharacterState target, CardState damageSourceCard, bool finalEffectInSequence, RelicState sourceRelicState, ICharacterManager targetsManager, CharacterState attacker, ICharacterManager attackersManager, int damage, Damage.Type damageType = Damage.Type.Default, VfxAtLoc vfxAtLoc = null, bool showDamageVFX = true)
    {
        if (!target.IsDead)
        {
            CharacterState.ApplyDamageParams adparams = new CharacterState.ApplyDamageParams
            {
                attacker = attacker,
                damageSourceCard = damageSourceCard,
                damageSourceCardFinishingResolution = finalEffectInSequence,
                damageSourceRelic = sourceRelicState,
                damageType = damageType,
                affectedVfx = vfxAtLoc,
            };

            lastAttackedCharacter = target;

            if (showDamageVFX)
            {
                DisplayDamageVFX(attacker, target);
            }

            target.GetCharacterStateThatHasMesh().GetCharacterUI().OnAnimEvent(CharacterUI.AnimNote.TakeDamage);
            yield return target.ApplyDamage(damage, adparams);
        }
    }

    /// <summary>
    /// Uses the attacker's own impact VFX when it has a non-empty one, otherwise the default combat
    /// react VFX.
    /// </summary>
    private void DisplayDamageVFX(CharacterState attacker, CharacterState target)
    {
        VfxAtLoc vfxAtLoc = combatReactVFXPrefab;

        if (attacker != null && !attacker.GetSourceCharacterData().GetImpactVfx().IsEmpty())
        {
            vfxAtLoc = attacker.GetSourceCharacterData().GetImpactVfx();
        }

        target.GetCharacterUI().ShowDamageVFX(target, vfxAtLoc);
    }

    private bool CheckAnyCharactersAreDead(List<CharacterState> characters)
    {
        foreach (CharacterState character in characters)
        {
            if (character.IsDead)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks whether a room's relentless statuses fire. The callback is invoked only when
    /// relentless characters exist and monsters face heroes or the outer train boss. It passes true
    /// if any status fired. Otherwise the caller keeps its own default.
    /// </summary>
    private IEnumerator CheckTriggerRelentless(RoomState room, Action<bool> hasRelentless)
    {
        room.GetCharactersWithStatus(Team.Type.Heroes | Team.Type.Monsters, "relentless", out var relentlessChars);

        if (relentlessChars.Count == 0)
        {
            yield break;
        }

        if (room.HasCharacters(Team.Type.Monsters))
        {
            if (room.HasCharacters(Team.Type.Heroes) || room.HasOuterTrainBoss())
            {
                bool anyTriggered = false;

                foreach (CharacterState relentlessChar in relentlessChars)
                {
                    StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams(this);
                    StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();

                    yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnRelentless, relentlessChar, inputParams, outputParams);

                    anyTriggered |= outputParams.statusTriggered;
                }

                hasRelentless(anyTriggered);
            }
        }
    }
    
    /// <summary>
    /// Continues the room loop only in a relentless room where at least one monster and one hero
    /// are alive, not destroyed and not untouchable. An active kill cam stops it. Worked example:
    /// one live monster and only an untouchable hero returns false.
    /// </summary>
    private bool CheckIfUnitCombatShouldContinue(RoomState room, bool relentlessRoom)
    {
        if (isKillCamActivated)
        {
            return false;
        }

        if (room.HasCharacters(Team.Type.Monsters))
        {
            if (room.HasCharacters(Team.Type.Heroes) || room.HasOuterTrainBoss())
            {
                var monsterAlive = false;
                var heroAlive = false;

                var charactersInRoom = new List<CharacterState>();
                room.AddCharactersToList(charactersInRoom, Team.Type.Heroes | Team.Type.Monsters);

                foreach (CharacterState characterState in charactersInRoom)
                {
                    if (characterState.GetTeamType() == Team.Type.Monsters)
                    {
                        monsterAlive |= characterState.IsAlive && !characterState.IsDestroyed && !characterState.HasStatusEffect("untouchable");
                    }
                    else if (characterState.GetTeamType() == Team.Type.Heroes)
                    {
                        heroAlive |= characterState.IsAlive && !characterState.IsDestroyed && !characterState.HasStatusEffect("untouchable");
                    }
                }

                return relentlessRoom && monsterAlive && heroAlive;
            }
        }

        return false;
    }

    /// <summary>
    /// Worked example: tower HP 50 and new HP 42 give 8 damage, which picks the shake size and
    /// lowers the tower by 8.
    /// </summary>
    public void AttackTower(CharacterState character, int newHP)
    {
        int damage = saveManager.GetTowerHP() - newHP;
        gameCamera.DoDamageShake(saveManager.GetCameraShakeEnabled(), GetTowerAttackShake(damage));

        playerManager.AdjustTowerHP(-damage);
    }

    /// <summary>
    /// Worked example: with a medium minimum of 5 and a large minimum of 10, damage 3 gives Small,
    /// 7 gives Medium and 12 gives Large.
    /// </summary>
    private CharacterState.DamageShake GetTowerAttackShake(int damage)
    {
        CharacterState.DamageShake shake = CharacterState.DamageShake.Small;

        if (damage >= GetBalanceData().GetAnimationTimingData().damageShakeLargeBucketMin)
        {
            shake = CharacterState.DamageShake.Large;
        }
        else if (damage >= GetBalanceData().GetAnimationTimingData().damageShakeMediumBucketMin)
        {
            shake = CharacterState.DamageShake.Medium;
        }

        return shake;
    }

    /// <summary>
    /// Adds characters that are initialized, dead, finished dying and not already being removed. A
    /// null list does nothing.
    /// </summary>
    private void CopyDeadCharactersToListForRemoval(ICharacterManager characterManager, ref List<CharacterState> list)
    {
        if (list == null)
        {
            return;
        }

        // Make a copy of the dead characters
        for (int characterIndex = 0; characterIndex < characterManager.GetNumCharacters(); characterIndex++)
        {
            CharacterState cachedCharacter = characterManager.GetCharacter(characterIndex);

            if (cachedCharacter.Initialized && cachedCharacter.IsDead && cachedCharacter.HasFinishedDying &&
                !cachedCharacter.IsBeingRemoved())
            {
                list.Add(cachedCharacter);
            }
        }
    }
    
    /// <summary>
    /// Removes dead characters through their managers. An override list selects characters with HP
    /// at or below 0 instead. All of them are flagged before any removal, so nested removals
    /// triggered along the way skip them. The last removal is told it is last. With nothing to
    /// remove it yields a BreakZeroFrame instead.
    /// </summary>
    public IEnumerator RemoveDeadCharacters(List<CharacterState> overrideList = null, bool ignoreTriggers = false, bool doNotFullyRemove = false)
    {
        List<CharacterState> removeCharList = new List<CharacterState>();

        if (overrideList != null)
        {
            foreach (CharacterState overrideCharState in overrideList)
            {
                if (overrideCharState.GetHP() <= 0 && !overrideCharState.IsBeingRemoved())
                {
                    removeCharList.Add(overrideCharState);
                }
            }
        }
        else
        {
            CopyDeadCharactersToListForRemoval(heroManager, ref removeCharList);
            CopyDeadCharactersToListForRemoval(monsterManager, ref removeCharList);
        }

        if (removeCharList.Count > 0)
        {
            foreach (CharacterState removeChar in removeCharList)
            {
                removeChar.SetIsBeingRemoved(true);
            }

            for (int ii = 0; ii < removeCharList.Count; ii++)
            {
                CharacterState character = removeCharList[ii];
                Log.Verbose(LogGroups.Gameplay, $"Removing dead character {character}");
                characterRemovedSignal?.Dispatch(character);
                yield return character.GetCharacterManager().RemoveCharacter(character, true, true, ii == removeCharList.Count - 1, ignoreTriggers: ignoreTriggers, doNotFullyRemove: doNotFullyRemove);
            }
        }
        else
        {
            yield return new BreakZeroFrame();
        }
    }

    /// <summary>
    /// Returns false with pyreAttack 0 when the room manager or pyre room is missing. Otherwise it
    /// passes on the pyre room's result.
    /// </summary>
    public bool TryGetPyreAttack(out int pyreAttack)
    {
        pyreAttack = 0;

        var result = roomManager?.GetPyreRoom()?.TryGetPyreAttack(out pyreAttack);
        if (!result.HasValue)
        {
            return false;
        }

        return result.Value;
    }

    public int GetModifiedPyreDamage(bool notifyRelicsTriggered = false)
    {
        return saveManager.GetBasePyreAttack(notifyRelicsTriggered);
    }

    /// <summary>
    /// A drop in tower HP updates adaptive music and plays the hit sound. HP at or below 0 stops
    /// combat as a loss.
    /// </summary>
    public void HandleTowerHPChanged(SaveManager.PyreHPChangedSignalData data)
    {
        if (data.newHP < data.prevHP)
        {
            CoreSignals.AdaptiveMusicBoardUpdated.Dispatch();
            soundManager.PlaySfx("Combat_TrainTakeDamage", AudioSfxPriority.Normal, false);
        }

        if (data.newHP <= 0)
        {
            StartCoroutine(StopCombat(false));
        }
    }

    /// <summary>
    /// Turns on autoplay and its timing. If the player is mid-turn, the turn ends at once.
    /// </summary>
    private void HandleBattleModeAutoplay()
    {
        battleModeAutoplay = true;
        Log.Verbose(LogGroups.Gameplay, $"Starting autoplay for battle mode battle index {saveManager.GetCurrentDistance()}");
        saveManager.SetActiveTimingBattleModeAutoplay(true);

        if (combatPhase == Phase.MonsterTurn)
        {
            EndMonsterTurn();
        }
    }

    public HeroManager GetHeroManager()
    {
        return heroManager;
    }

    public MonsterManager GetMonsterManager()
    {
        return monsterManager;
    }

    public SaveManager GetSaveManager()
    {
        return saveManager;
    }

    /// <summary>
    /// Whenever there is an attacker, damageSourceCard is ignored. A sacrificed attacker with a
    /// sacrifice card reports that card, and any other attacker reports its spawner card.
    /// </summary>
    public static CardState GetResponsibleCard(CharacterState attacker, CardState damageSourceCard)
    {
        CardState responsibleCard = damageSourceCard;

        if (attacker != null)
        {
            if (attacker.IsSacrifice && attacker.SacrificeCard != null)
            {
                responsibleCard = attacker.SacrificeCard;
            }
            else
            {
                responsibleCard = attacker.GetSpawnerCard();
            }
        }

        return responsibleCard;
    }

    /// <summary>
    /// With background true, other living characters in the room fade back using the balance data's
    /// alpha, grayscale and depth, while the attacker and defenders are brought forward from the
    /// background. With false, the others return to the foreground. It waits until every started
    /// movement reports done.
    /// </summary>
    private IEnumerator DoBackgroundMoveAnimations(TargetHelper.AttackInfo attackInfo, bool background = true)
    {
        // Styling
        float backgroundFadeTime = ActiveTiming.BackgroundFadeTime;
        float bgAlpha = GetBalanceData().GetCharacterAnimationData().backgroundFadeAlpha;
        float detailsAlpha = GetBalanceData().GetCharacterAnimationData().backgroundFadeDetailsAlpha;
        float fade = GetBalanceData().GetCharacterAnimationData().backgroundGrayscale;
        float distZ = GetBalanceData().GetCharacterAnimationData().backgroundFadeDistZ;
        float fadeDelay = ActiveTiming.BackgroundFadeDelayAfter;

        List<CharacterState.MovementDoneToken> movingChars = new List<CharacterState.MovementDoneToken>(
            attackInfo.othersInRoom.Count + attackInfo.defenders.Count + 1);

        foreach (CharacterState other in attackInfo.othersInRoom)
        {
            if (!other.IsDead)
            {
                if (background)
                {
                    CharacterState.MovementDoneToken doneToken = other.DoMovementBackgroundIn(
                        backgroundFadeTime, bgAlpha, detailsAlpha, fade, distZ);

                    if (!doneToken.IsDone())
                    {
                        movingChars.Add(doneToken);
                    }
                }
                else
                {
                    CharacterState.MovementDoneToken doneToken = other.DoMovementBackgroundOut(
                        backgroundFadeTime, 0);

                    if (!doneToken.IsDone())
                    {
                        movingChars.Add(doneToken);
                    }
                }
            }
        }

        // Attacker
        if (attackInfo.attacker != null && !attackInfo.attacker.IsDead &&
            attackInfo.attacker.GetMovementState() == CharacterState.MovementState.Background)
        {
            CharacterState.MovementDoneToken doneToken = attackInfo.attacker.DoMovementBackgroundOut(backgroundFadeTime, 2);

            if (!doneToken.IsDone())
            {
                movingChars.Add(doneToken);
            }
        }

        // Defenders
        foreach (CharacterState defender in attackInfo.defenders)
        {
            if (!defender.IsDead && defender.GetMovementState() == CharacterState.MovementState.Background)
            {
                CharacterState.MovementDoneToken doneToken = defender.DoMovementBackgroundOut(backgroundFadeTime, 1);

                if (!doneToken.IsDone())
                {
                    movingChars.Add(doneToken);
                }
            }
        }

        // Wait till everyone's done
        yield return new WaitUntil(() =>
        {
            foreach (CharacterState.MovementDoneToken doneTest in movingChars)
            {
                if (!doneTest.IsDone())
                {
                    return false;
                }
            }

            return true;
        });
    }

    /// <summary>
    /// The same routine in foreground mode. The attacker and defender step still runs in both
    /// modes.
    /// </summary>
    private IEnumerator DoForegroundMoveAnimations(TargetHelper.AttackInfo attackInfo)
    {
        yield return DoBackgroundMoveAnimations(attackInfo, false);
    }

    /// <summary>
    /// Moves a teleporting attacker next to its nearest defender or the tower. It needs an
    /// attacker, a nearest defender or tower target, and the teleport flag. The separation defaults
    /// to 3 when the UI does not set one.
    /// </summary>
    private IEnumerator DoTeleportAnimation(TargetHelper.AttackInfo attackInfo)
    {
        if (attackInfo.attacker == null)
        {
            yield break;
        }

        if (attackInfo.defenderNearest == null && !attackInfo.defenderIsTower)
        {
            yield break;
        }

        float teleportTime = ActiveTiming.TeleportTime;
        bool teleports = attackInfo.attacker.GetSourceCharacterData().IsAttackTeleportsToDefender();
        float separationDist = attackInfo.attacker.GetCharacterUI().ShouldUseTeleportSeparationDist() ?
                    attackInfo.attacker.GetCharacterUI().GetTeleportSeparationDist() : 3;
        float towerDist = GetBalanceData().GetCharacterAnimationData().teleportTowerWorldX;
        float bossDist = GetBalanceData().GetCharacterAnimationData().teleportBossWorldX;

        if (teleports == false)
        {
            yield break;
        }

        Transform transformAtt = attackInfo.attacker.transform;
        float attFacing = attackInfo.attacker.GetFacing();

        float defX = towerDist;
        if (attackInfo.defenderNearest != null)
        {
            defX = attackInfo.defenderNearest.IsOuterTrainBoss() ? bossDist : attackInfo.defenderNearest.transform.position.x;
        }
        bool defIsUnit = attackInfo.defenderNearest != null && !attackInfo.defenderNearest.IsOuterTrainBoss();

        // Worked example: facing 1, defender X 10 and separation 3 give 7. If the attacker stands
        // at 8, (7 − 8) × 1 < 0, so it stays at 8 and the defender is moved to 11.
        float attTeleDestX = defX + separationDist * -attFacing;
        float defTeleDestX = defX;

        // If teleport destination would force the target position behind the attacker instead turn around and teleport away
        if ((attTeleDestX - transformAtt.position.x) * attFacing < 0)
        {
            attTeleDestX = transformAtt.position.x;
            defTeleDestX = transformAtt.position.x + separationDist * attFacing;
        }

        CharacterState.MovementDoneToken movementDoneAttacker =
            attackInfo.attacker.DoMovementTeleportingIn(teleportTime, attTeleDestX, true);
        // Only a unit defender moves. For the tower or the outer train boss, a fresh token is used
        // in its place.
        CharacterState.MovementDoneToken movementDoneDefender =
            !defIsUnit ? new CharacterState.MovementDoneToken() :
             attackInfo.defenderNearest.DoMovementTeleportingIn(teleportTime, defTeleDestX, false);

        yield return new WaitUntil(() =>
        {
            return movementDoneAttacker.IsDone() && movementDoneDefender.IsDone();
        });
    }

    /// <summary>
    /// Teleports a living attacker and a living nearest defender back to the X of their spawn
    /// points, then waits for both.
    /// </summary>
    private IEnumerator DoUnTeleportAnimation(TargetHelper.AttackInfo attackInfo)
    {
        float teleportTime = ActiveTiming.TeleportTime;
        CharacterState.MovementDoneToken movementDoneAttacker = new CharacterState.MovementDoneToken();

        if (attackInfo.attacker != null && !attackInfo.attacker.IsDead)
        {
            movementDoneAttacker = attackInfo.attacker.DoMovementTeleportingOut(
                teleportTime, attackInfo.attacker.GetSpawnPoint().GetPosition().x);
        }

        CharacterState.MovementDoneToken movementDoneDefender = new CharacterState.MovementDoneToken();

        if (attackInfo.defenderNearest != null && !attackInfo.defenderNearest.IsDead)
        {
            movementDoneDefender = attackInfo.defenderNearest.DoMovementTeleportingOut(
                teleportTime, attackInfo.defenderNearest.GetSpawnPoint().GetPosition().x);
        }

        yield return new WaitUntil(() =>
        {
            return movementDoneAttacker.IsDone() && movementDoneDefender.IsDone();
        });
    }

    /// <summary>
    /// Polled by WaitUntil. It returns false while any living attacker, defender or other character
    /// in the room is still in the HitReact state.
    /// </summary>
    private bool HitReactAnimsAreDone(TargetHelper.AttackInfo attackInfo)
    {
        // Attacker
        if (attackInfo.attacker != null && !attackInfo.attacker.IsDead &&
            attackInfo.attacker.GetMovementState() == CharacterState.MovementState.HitReact)
        {
            return false;
        }

        // Defenders
        foreach (CharacterState defender in attackInfo.defenders)
        {
            if (!defender.IsDead && defender.GetMovementState() == CharacterState.MovementState.HitReact)
            {
                return false;
            }
        }

        // Others
        foreach (CharacterState other in attackInfo.othersInRoom)
        {
            if (!other.IsDead && other.GetMovementState() == CharacterState.MovementState.HitReact)
            {
                return false;
            }
        }


        return true;
    }

    /// <summary>
    /// Returns null, meaning no projectile, when the attacker casts a boss spell instead
    /// (CastTldSpell also plays that spell's effects), teleports, has no projectile speed, or has
    /// no projectile prefab. Otherwise it spawns the prefab from the attacker's launch point.
    /// </summary>
    private GameObject SpawnAttackerProjectile(CharacterState attacker)
    {
        // Exit if this character is casting their spell and not using a projectile
        if (CastTldSpell(attacker))
        {
            return null;
        }

        // Exit if this character is teleporting instead of using projectile
        if (attacker.GetSourceCharacterData().IsAttackTeleportsToDefender())
        {
            return null;
        }

        // Exit if this character has no projectile speed
        float projectileSpeed = attacker.IsPyreHeart() ? ActiveTiming.PyreProjectileSpeed : ActiveTiming.UnitProjectileSpeed;

        if (projectileSpeed <= 0)
        {
            return null;
        }

        // Determine projectile
        VfxAtLoc usedProjectile = attacker.GetSourceCharacterData().GetProjectilePrefab();

        GameObject projectile = usedProjectile?.GetVfxPrefab(attacker.GetFacing());

        if (projectile == null)
        {
            // Exit if no projectile
            return null;
        }

        // Ensure we have a neutral projectile VFX pool
        vfxManager.SetupVfxPool(projectile, null, 1u, 1u, true);

        Vector3 source = attacker.GetCharacterUI().GetProjectileStartPt(usedProjectile.GetSpawnLocation());
        return vfxManager.SpawnVfx(projectile, source, CharacterUI.GetVfxRotation(usedProjectile.GetFacing(), attacker.GetFacing()), true, true);
    }

    /// <summary>
    /// Flies a projectile to the first target only. For example, 12 world units at speed 24 take
    /// 0.5 s. A sweep then slides on to the team's sweep end X and stops when that tween completes,
    /// without being awaited. Other projectiles stop on arrival. Tracked tweens let OnDestroy kill
    /// them.
    /// </summary>
    private IEnumerator FlyProjectile(GameObject projectile, CharacterState attacker, int targetIdx, List<CharacterState> targets, bool sweep)
    {
        if(projectile == null)
        {
            yield break;
        }

        // Only the first target gets a projectile flight
        if (targetIdx > 0)
        {
            yield break;
        }

        float projectileSpeed = attacker.IsPyreHeart() ? ActiveTiming.PyreProjectileSpeed : ActiveTiming.UnitProjectileSpeed;
        CharacterState target = targets[targetIdx];

        // This is where the projectile starts
        Vector3 startPt = projectile.transform.position;

        // This is where the projectile ends
        Vector3 endPt = target.GetCharacterUI().GetProjectileHitPt();

        // Pyre projectiles keep their launch height
        if (attacker.IsPyreHeart())
        {
            endPt.y = startPt.y;
        }

        projectileTweenGameObjects.Add(projectile);

        // Travel in the world
        float travelTime = (startPt - endPt).magnitude / projectileSpeed;
        yield return projectile.transform.DOMove(endPt, travelTime).SetEase(Ease.Linear).WaitForCompletion();
        projectileTweenGameObjects.Remove(projectile);
        
        if (sweep && !target.IsPyreHeart())
        {
            // Sweep projectile should continue to far left of screen past the actual sweep target for style
            float worldSweepEndX = GetBalanceData().GetSweepProjectileEndWorldX(attacker.GetTeamType());

            Vector3 continueWorldPos = new Vector3(worldSweepEndX, endPt.y, endPt.z);
            float slideTime = (projectile.transform.position - continueWorldPos).magnitude / (projectileSpeed);

            projectileTweenGameObjects.Add(projectile);
            projectile.transform.DOMove(continueWorldPos, slideTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                GameVFXManager.StopVfxGently(projectile);
                projectileTweenGameObjects.Remove(projectile);
            });
        }
        else
        {
            // Destroy the projectile right away
            GameVFXManager.StopVfxGently(projectile);
        }
    }

    /// <summary>
    /// Only for attackers that report IsHellforgedBoss. It plays the boss spell-cast VFX and
    /// animation, plus the room's spell VFX, and returns true so no projectile spawns.
    /// </summary>
    private bool CastTldSpell(CharacterState attacker)
    {
        if (!attacker.IsHellforgedBoss())
        {
            return false;
        }

        attacker.GetCharacterUI().ShowEffectVFX(attacker, attacker.GetCharacterStateThatHasMesh().GetSourceCharacterData().GetBossSpellCastVfx());
        attacker.GetCharacterStateThatHasMesh().GetCharacterUI().OnAnimEvent(CharacterUI.AnimNote.BossSpellCast);
        roomManager.GetRoom(attacker.GetCurrentRoomIndex()).ShowEffectVFX(vfxManager, attacker.GetCharacterStateThatHasMesh().GetSourceCharacterData().GetBossRoomSpellCastVfx());

        return true;
    }

    public bool CheatUnitInfoEnabled { get; private set; }

    /// <summary>
    /// Toggles debug IDs on every hero and monster UI and hitboxes on every room.
    /// </summary>
    public void Cheat_ToggleUnitInfo()
    {
        CheatUnitInfoEnabled = !CheatUnitInfoEnabled;

        for (int ii = 0; ii < heroManager.GetNumCharacters(); ii++)
        {
            CharacterState character = heroManager.GetCharacter(ii);

            if (character != null)
            {
                character.GetCharacterUI().DisplayCheatIds(CheatUnitInfoEnabled);
            }
        }

        for (int ii = 0; ii < monsterManager.GetNumCharacters(); ii++)
        {
            CharacterState character = monsterManager.GetCharacter(ii);

            if (character != null)
            {
                character.GetCharacterUI().DisplayCheatIds(CheatUnitInfoEnabled);
            }
        }

        for (int ii = 0; ii < roomManager.GetNumRooms(); ii++)
        {
            roomManager.GetRoom(ii).DisplayHitbox(CheatUnitInfoEnabled);
        }
    }

    /// <summary>
    /// The first character selects the team ('E' for the hero manager, 'P' for the monster manager)
    /// and the rest is parsed as an integer. For example, "E12" looks up hero ID 12. Other letters
    /// return null, and a non-numeric rest makes Convert.ToInt32 throw.
    /// </summary>
    public CharacterState Cheat_GetCharacterById(string unitId)
    {
        if (string.IsNullOrEmpty(unitId) || unitId.Length < 2)
        {
            return null;
        }

        char team = unitId[0];
        int episodeId = Convert.ToInt32(unitId.Substring(1));

        if (team == 'E')
        {
            return heroManager.Cheat_GetCharacterById(episodeId);
        }
        else if (team == 'P')
        {
            return monsterManager.Cheat_GetCharacterById(episodeId);
        }

        return null;
    }

    /// <summary>
    /// Passes only when the room exists and holds no characters of the given team.
    /// </summary>
    public void Cheat_RoomValidateEmpty(Team.Type teamType, int roomIndex, out CheatManager.CheatTestResult result)
    {
        RoomState roomState = roomManager.GetRoom(roomIndex);

        if (roomState == null)
        {
            result = CheatManager.CheatTestResult.Fail;
            return;
        }

        int numCharactersInRoom = roomState.GetNumCharacters(teamType);
        result = (numCharactersInRoom != 0) ? CheatManager.CheatTestResult.Fail : CheatManager.CheatTestResult.Pass;
    }

    /// <summary>
    /// A null argument keeps the room's current value.
    /// </summary>
    public IEnumerator Cheat_SetCorruption(int? corruption, int? corruptionMax, int roomIndex)
    {
        var roomState = roomManager.GetRoom(roomIndex);

        if (roomState == null)
        {
            yield break;
        }

        corruption ??= roomState.GetCurrentCorruption();
        corruptionMax ??= roomState.GetMaxCorruption();

        yield return roomState.AdjustCorruption(this, relicManager, corruption.Value, corruptionMax.Value);
    }

    public Vector3 Cheat_GetCameraPosition()
    {
        return gameCamera.MainCameraPosition;
    }

    /// <summary>
    /// Cycles through shake levels 0, 1, 2, 3, 0 and so on.
    /// </summary>
    public void Cheat_ShakeCamera()
    {
        cheatShakeLevel = (cheatShakeLevel + 1) % 4;
        gameCamera.DoDamageShake(saveManager.GetCameraShakeEnabled(), (CharacterState.DamageShake)cheatShakeLevel);
    }

    /// <summary>
    /// Logs the piles and every character at turn start for determinism checks. The character list
    /// uses one combined index. Worked example: with 3 heroes and 2 monsters, indexes 0–2 read
    /// heroes 0–2 and indexes 3–4 read monsters 0–1. Missing values log as "null" or -1.
    /// </summary>
    public void DeterminismLogTurnBegin()
    {
        var sb = SaveManager.DeterminsimLog.stringBuilder;
        sb.Clear();
        sb.Append("Hand [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, cardManager.GetHand());
        sb.Append("] DrawPile [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, cardManager.GetDrawPile());
        sb.Append("] DiscardPile [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, cardManager.GetDiscardPile());
        sb.Append("] ConsumedPile [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, cardManager.GetExhaustedPile());
        sb.Append("] EatenPile [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, cardManager.GetEatenPile());
        sb.Append("] Chars [");
        sb.Append("{ \"chars\": [");

        for (var ii = 0; ii < heroManager.GetNumCharacters() + monsterManager.GetNumCharacters(); ii++)
        {
            ICharacterManager characterHeadCount;
            characterHeadCount = (ii < heroManager.GetNumCharacters()) ? heroManager : monsterManager;
            // yeah this is confusing. should just separate indexing for monster manager and hero manager during iteration, but this is how monsterCharUIControl works.
            int index = (ii < heroManager.GetNumCharacters()) ? ii : (ii - heroManager.GetNumCharacters());
            var charState = characterHeadCount.GetCharacter(index);
            var manager = characterHeadCount.GetTeamType();
            if (ii > 0)
            {
                sb.Append(", ");
            }

            sb.Append("{");
            sb.Append("\"side\": \"");
            sb.Append(manager);
            sb.Append("\", \"name\": \"");
            sb.Append(charState?.GetSourceCharacterData()?.GetAssetKey() ?? "null");
            sb.Append("\", \"room\": \"");
            sb.Append(charState?.GetSpawnPoint()?.GetRoomOwner()?.GetRoomIndex() ?? -1);
            sb.Append("\", \"order\": \"");
            sb.Append(charState?.GetSpawnPoint()?.GetIndexInRoom() ?? -1);
            sb.Append("\", \"strength\": \"");
            sb.Append(charState?.GetAttackDamage() ?? -1);
            sb.Append("\", \"health\": \"");
            sb.Append(charState?.GetHP() ?? -1);
            sb.Append("\"}");
        }

        sb.Append("] }");
        sb.Append("]");

        Log.Verbose(LogGroups.Determinism,
            $"TurnBegin " +
            $"TowerHP [{saveManager.GetTowerHP()}] " +
            $"{sb}");
    }

    public IEnumerator TryExhaustIntroFtue()
    {
        yield return combatFtue.TryExhaustIntroCoroutine();
    }

    /// <summary>
    /// Skipped during previews and once the FTUE scenario has been seen.
    /// </summary>
    public IEnumerator TryCapacityFtue()
    {
        if (saveManager.PreviewMode || saveManager.GetHasSeenFtueScenario())
        {
            yield break;
        }

        yield return combatFtue.TryCapacityIntroCoroutine(monsterManager, roomManager);
    }

    private void ProcessRemovals()
    {
        monsterManager.ProcessRemovals();
        heroManager.ProcessRemovals();
    }

    /// <summary>
    /// Returns a duplicate-sound gate handle at Fast game speed or above, or always when
    /// ignoreGameSpeed is set. Otherwise it returns the invalid handle. The caller releases it with
    /// ReleaseIgnoreDuplicateCuesHandle.
    /// </summary>
    public int IgnoreDuplicateSounds(bool ignoreGameSpeed = false)
    {
        bool shouldIgnore = true;

        if (!ignoreGameSpeed)
        {
            shouldIgnore = saveManager.GetActiveGameSpeed() >= SaveManager.GameSpeed.Fast;
        }

        if (!shouldIgnore)
        {
            return SoundManager.INVALID_SOUND_GATE;
        }

        return soundManager.IgnoreDuplicateSoundCues();
    }

    public void ReleaseIgnoreDuplicateCuesHandle(int soundGateId)
    {
        soundManager.ReleaseIgnoreDuplicateCuesHandle(soundGateId);
    }

    /// <summary>
    /// Reapplies real state to every character UI in every room, used after previews have changed
    /// what the UI shows.
    /// </summary>
    private void RefreshCharacterUIVisuals()
    {
        for (int roomIndex = 0; roomIndex < roomManager.GetNumRooms(); roomIndex++)
        {
            RoomState room = roomManager.GetRoom(roomIndex);

            updateCharacterStates.Clear();
            room.AddCharactersToList(updateCharacterStates, Team.Type.Heroes | Team.Type.Monsters);

            foreach (CharacterState characterState in updateCharacterStates)
            {
                characterState.GetCharacterUI().ApplyStateToUI(characterState, popupNotificationManager, int.MaxValue, true, true);
            }
        }
    }

    /// <summary>
    /// Worked example: base 3, rooms +1, next-turn +2 and every-turn -1 give 5. A relic that
    /// conserves energy at turn start makes the base 0, and without temporary effects only the base
    /// is returned.
    /// </summary>
    private int GetModifiedEnergyPerTurn(bool includeTemporaryEffects = true)
    {
        int total = relicManager.ShouldConserveEnergyStartOfTurn() ? 0 : allGameData.GetBalanceData().GetStartOfTurnEnergy();

        if (includeTemporaryEffects)
        {
            for (int ii = 0; ii < roomManager.GetNumRooms(); ii++)
            {
                RoomState roomState = roomManager.GetRoom(ii);
                total += roomState.GetRoomStateModifiedEnergy(heroManager, monsterManager, roomManager);
            }

            total += modifiedEnergyNextTurn;
            total += modifiedEnergyEveryTurn;
        }

        return total;
    }

    /// <summary>
    /// Adds the relic modification and clamps to 0 through max energy. For example, 5 + 1 with a
    /// max of 5 gives 5.
    /// </summary>
    private int GetEnergyNextTurn(bool includeTemporaryEffects = true)
    {
        return Mathf.Clamp(GetModifiedEnergyPerTurn(includeTemporaryEffects) + relicManager.GetEnergyPerTurnModification(), 0, GetBalanceData().GetMaxEnergy());
    }

    /// <summary>
    /// Suppressed during previews. It sends the base value and the value with all temporary
    /// changes, so the UI can highlight the difference.
    /// </summary>
    public void DispatchEnergyNextTurnSignal()
    {
        if (saveManager.PreviewMode)
        {
            return;
        }

        int energyBase = GetEnergyNextTurn(false);
        int energyViaIncreases = GetEnergyNextTurn(true);

        energyNextTurnChangedSignal.Dispatch(new BattleResourceIncreaseDisplay.Data
        {
            baseValue = energyBase, modifiedValue = energyViaIncreases, highlightModification = true
        });
    }

    /// <summary>
    /// Worked example: base 5, rooms -1 and a draw modifier of +2 give 6. Both values are clamped
    /// to 0 through the max hand size. Suppressed during previews.
    /// </summary>
    public void DispatchCardDrawNextTurnSignal()
    {
        if (saveManager.PreviewMode)
        {
            return;
        }

        int drawsBase = GetStartOfTurnCards(false);
        int drawsViaIncreases = GetStartOfTurnCards(true); // Includes room-state changes

        drawsViaIncreases += cardManager.GetDrawCountModifier(); // Includes mill card

        // Clamp
        drawsBase = Mathf.Clamp(drawsBase, 0, GetBalanceData().GetMaxHandSize());
        drawsViaIncreases = Mathf.Clamp(drawsViaIncreases, 0, GetBalanceData().GetMaxHandSize());

        cardDrawNextTurnChangedSignal.Dispatch(new BattleResourceIncreaseDisplay.Data
        {
            baseValue = drawsBase, modifiedValue = drawsViaIncreases, highlightModification = true
        });
    }
    
    /// <summary>
    /// Any change to the board can change room-based energy and draw modifiers, so both displays
    /// are refreshed.
    /// </summary>
    public IEnumerator CharacterAdded(CharacterState character, CardState fromCard)
    {
        DispatchEnergyNextTurnSignal();
        DispatchCardDrawNextTurnSignal();
        yield break;
    }

    public IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint)
    {
        DispatchEnergyNextTurnSignal();
        DispatchCardDrawNextTurnSignal();
        yield break;
    }

    public void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect)
    {
        DispatchEnergyNextTurnSignal();
    }

    public IEnumerator NoMoreHeroes()
    {
        yield break;
    }

    private void HandleScreenChanged()
    {
        monsterManager.UnhoverCharacterStats();
        heroManager.UnhoverCharacterStats();
    }

    /// <summary>
    /// Character stat panels cannot be interacted with while a card is selected.
    /// </summary>
    private void HandleCardSelectionStateChanged(CardSelectionBehaviour.BehaviorState state)
    {
        bool enabled = state != CardSelectionBehaviour.BehaviorState.Selected;
        monsterManager.SetCharacterStatsInteractable(enabled);
        heroManager.SetCharacterStatsInteractable(enabled);
    }

    private void OnCardEffectResolveChange(bool resolveState)
    {
        cardEffectResolving = resolveState;
    }

    /// <summary>
    /// Only the GameOver sequence stops the battle loop, without StopCombat's end steps.
    /// </summary>
    private void HandleGameSequenceChange()
    {
        if (saveManager == null)
        {
            return;
        }

        SaveData.GameSequence sequence = saveManager.GetGameSequence();

        // force stop battle coroutine if gameover is active and we go to start menu
        if (sequence == SaveData.GameSequence.GameOver)
        {
            ForceStopBattleCoroutine();
        }
    }
}
