/*
 * Keeps the player's runs and cross-run progress in memory and on disk, and answers nearly every
 * gameplay query about the current run. It holds one SaveData per run slot (single player, daily,
 * matchmaker, and one per share code) beside a single MetagameSaveData, and activeRunType with
 * activeSharecode pick the slot that ActiveSaveData, and so most methods, read and write. Loads,
 * saves, resets and deletions are queued as LoadingScreen tasks tied to the signed-in player and
 * run asynchronously through SaveDataIO; InitUser queues the metagame load and then a
 * load-or-reset for each fixed slot. A new run flows from ResetSave or SetChallenge through class
 * and starter-deck setup into SetupRun, which draws the map, rewards, story events and merchant
 * goods from the seeded RandomManager state. Collaborating managers arrive through DepInjector
 * callbacks, and changes go out through the Signal fields.
 */
using Ink.Runtime;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Logging;
using LansaLix.Networking;
using static LansaLix.Platform;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Threading.Tasks;
using LansaLix.Loading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

/// <summary>
/// Registered with DepInjector as a provider in Start and, as a client, told through
/// NewProviderAvailable and ProviderRemoved when the managers it uses appear or go away; those
/// manager references stay null until their provider arrives, so code that runs early has to allow
/// for missing managers.
/// </summary>
public sealed class SaveManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// These run-level signals stay null until Initialize assigns fresh instances from Start, so
    /// subscribing before Start finds null. ResetSave dispatches the reset and changed signals
    /// without a null check, so it needs Initialize to have run first.
    /// </summary>
    public LansaLix.Signal       saveGameResetSignal = null;
    public LansaLix.Signal       saveGameChangedSignal = null;
    public LansaLix.Signal       gameSequenceChangedSignal = null;
    public LansaLix.Signal       gameSpeedChangedSignal = null;
    public LansaLix.Signal       manualRichPresenceUpdateSignal = null;
    public LansaLix.Signal       battlePreviewChangedSignal = null;
    
    /// <summary>
    /// Created in Initialize; every dispatch in this class goes through ?., once per newly unlocked
    /// class and once per class from the unlock-all cheat.
    /// </summary>
    public LansaLix.Signal<ClassData> unlockClassSignal = null;
    /// <summary>
    /// Unlike the fields above, these get-only signal properties are built with the object and can
    /// never be replaced, so they can be subscribed to before Start.
    /// </summary>
    public LansaLix.Signal<GoldChangedSignalData> goldChangedSignal { get; } = new LansaLix.Signal<GoldChangedSignalData>();
    public LansaLix.Signal<PyreHPChangedSignalData> pyreHPChangedSignal { get; } = new LansaLix.Signal<PyreHPChangedSignalData>();
    public LansaLix.Signal<int> pactCrystalsChangedSignal { get; } = new LansaLix.Signal<int>();
    /// <summary>
    /// AddRelic and SetGold resend this with fresh values from GetDisplayedPyreAttack and
    /// GetDisplayedPyreNumAttacks.
    /// </summary>
    public LansaLix.Signal<int /*pyreAttackDamage*/, int /*numAttacks*/> pyreAttackChangedSignal { get; } = new LansaLix.Signal<int, int>();

    /// <summary>
    /// None until the first user event; InitUser sets UserLoading, a queued LoadInstantly task
    /// later sets UserLoaded, and ClearUser sets NoUser when nobody is signed in.
    /// </summary>
    public SaveManagerUserState UserState { get; private set; }                 // Loading or loaded state
    /// <summary>
    /// Snapshot taken from the live save when PreviewMode turns on; while the mode is on,
    /// ActiveSaveData returns this copy, so every query and change routed through ActiveSaveData
    /// touches the copy instead of the real run.
    /// </summary>
    private SaveData previewSaveData;
    /// <summary>
    /// One slot per fixed run kind; GetGameSavePath adds the game save directory and a .json
    /// extension to each filename, and saveData stays null until a load or reset fills it.
    /// </summary>
    private SaveRunTypeData singlePlayerSave = new SaveRunTypeData("save-singlePlayer");
    private SaveRunTypeData dailyChallengeSave = new SaveRunTypeData("save-dailyChallenge");
    private SaveRunTypeData hellRoyaleSave = new SaveRunTypeData("save-hellRoyale");
    /// <summary>
    /// Share-code slots, rebuilt from the metagame's recent share codes after every metagame load
    /// and extended by ResetSave when a new code is reset; ActiveSaveRunTypeData finds entries by a
    /// substring test on the filename.
    /// </summary>
    private List<SaveRunTypeData> sharecodeSaves = new List<SaveRunTypeData>(10);
    /// <summary>
    /// Together these choose the slot that ActiveSaveData reads. LoadAsync, ResetSave,
    /// SetChallenge, SendFeedback and EnableTestScenario change them for good, while HasRun swaps
    /// them only for one lookup and then restores them.
    /// </summary>
    private RunType activeRunType = RunType.None;
    private string activeSharecode = string.Empty;
    public LansaLix.Signal xpChangeSignal = new LansaLix.Signal();
    public LansaLix.Signal enabledDlcChangedSignal = new LansaLix.Signal();

    /// <summary>
    /// Stamped into each new run save and into the metagame before every metagame write. A run file
    /// loads only at this version or, where upgrading is allowed, at one that HasUpgradeTo accepts;
    /// a metagame file at another version loses its recent share codes.
    /// </summary>
    public const int SaveVersion = 65;
    private const string MetagameSaveFileName = "metagameSave";

    private static bool hasLoggedMetagameSaveError = false;

    /// <summary>
    /// Number of numbered metagame archives kept when the platform supports backup files: .1 is the
    /// newest copy and .10 the oldest, which is deleted before each rotation.
    /// </summary>
    private const int MetagameArchiveCount = 10;

    [SerializeField] private AllGameData allGameData;
    [SerializeField] private RoomData defaultRoom;
    [SerializeField] private RoomData defaultTreasureRoom;

    /// <summary>
    /// A nonzero value replaces the random seed in ResetSave; Cheat_ForceSeed sets it. Because zero
    /// means not forced, a forced seed of zero cannot be requested.
    /// </summary>
    [Tooltip("When not 0, use this seed for randomization")]
    [SerializeField] private int forceSeed = 0;

    /// <summary>
    /// Returned by GetScenarioData and GetCurrentScenarioData for every distance while
    /// InTestScenario is true.
    /// </summary>
    private ScenarioData testScenario = null;

    /// <summary>
    /// Pairs a run slot's filename, without directory or extension, with its in-memory SaveData; a
    /// null saveData means no run is held for that slot.
    /// </summary>
    private sealed class SaveRunTypeData
    {
        public SaveData saveData = null;
        public string filename;

        public SaveRunTypeData(string filename)
        {
            this.filename = filename;
        }
    }

    /// <summary>
    /// Rule set against which relic, covenant and mutator states register their balance edits
    /// during setup. ResetSave, LoadAsync and ClearUser replace it, so states must be set up again
    /// against the new object, which the Load*FromFile methods do.
    /// </summary>
    private MutableRules mutableRules = null;
    /// <summary>
    /// Cross-run progress for the signed-in user. Initialize, ClearUser and ResetAllAsync replace
    /// it with an empty object, and a successful load replaces it with the parsed file.
    /// </summary>
    private MetagameSaveData metagameSaveData = null;

    public const string FileIOErrorLocKey = "SaveManager_SaveErrorText";
    [Space][SerializeField][LocalizedTextKey]
    private string saveErrorTextKey = string.Empty;

    /// <summary>
    /// Merged card states recorded while no save is active, so that their ids can still be
    /// resolved; see AddMergedCardState.
    /// </summary>
    private List<CardState> tempMergedCardStates = new List<CardState> ();
    /// <summary>
    /// Cards whose add-to-deck animation is still running; they are already in the deck but are
    /// left out of GetVisibleDeckCount until the animation callback removes them.
    /// </summary>
    private List<CardState> pendingAddedCards = new List<CardState>();
    /// <summary>
    /// Filled by start-of-run relic effects in SetupRun; these cards are subtracted from the
    /// visible deck count until RemoveStartingCardFromPending takes them out.
    /// </summary>
    private List<CardData> startOfRunShowcaseCards = new List<CardData>(5);
    /// <summary>
    /// Measures play time since the last flush; UpdateRunTimeAccumulator adds the elapsed span to a
    /// save and restarts it, and ResetSave stops and zeroes it.
    /// </summary>
    private Stopwatch runTimeAccumulator = new Stopwatch();
    /// <summary>
    /// Listeners given the deck list and the visible deck count after most deck changes;
    /// RemoveMatchingCardsFromDeck changes the deck without telling them.
    /// </summary>
    private List<IDeckNotifications> deckNotifications = new List<IDeckNotifications>();

    /// <summary>
    /// Manager references filled by NewProviderAvailable as each provider appears; until then they
    /// are null, which is why several getters test them before use.
    /// </summary>
    private PreferencesManager preferencesManager = null;        // Preferences
    private CheatScreen cheatScreen = null;
    private StoryManager storyManager = null;
    private RelicManager relicManager = null;
    private CardManager cardManager = null;
    private CombatManager combatManager = null;
    private ScreenManager screenManager = null;
    private BattleModeManager battleModeManager = null;
    private GameStateManager gameStateManager = null;
    private FileCacheManager fileCacheManager = null;
    private CardStatistics cardStatistics = null;
    private RunHistoryManager runHistoryManager = null;
    private LansaLix.IPlatformServices platformServices = null;

    /// <summary>
    /// Turns the battle preview on regardless of preference, though a mutator with
    /// RelicEffectDisableRoomPreview still wins in GetBattlePreviewEnabled.
    /// </summary>
    private bool temporaryBattlePreviewEnabled = false;
    /// <summary>
    /// Run upload still awaiting a network answer; on application quit it is handed to the file
    /// cache, and either upload callback clears it.
    /// </summary>
    private RunAggregateData runAggregateDataSaveInProgress = null;
    /// <summary>
    /// False until LoadMetagameAsync finishes; StartSavingMetagame refuses to write before then, so
    /// the empty object built at startup or sign-in cannot overwrite the file on disk.
    /// </summary>
    private bool hasLoadedMetagame = false;
    /// <summary>
    /// _logLevel holds the log level saved when PreviewMode turned on and restored when it turns
    /// off.
    /// </summary>
    private bool _previewMode = false;
    private LogLevel _logLevel;
    /// <summary>
    /// Set by SetWavesCleared and written into the battle record by BattleComplete and BattleLost.
    /// </summary>
    private int turnsLasted = 0;
    private int totalWaves = 0;

    /// <summary>
    /// Toggles flipped by the cheat screen entries registered in NewProviderAvailable.
    /// </summary>
    public struct CheatFlags
    {
        public bool UnlimitedEmber;
        public bool MonsterGodMode;
    }

    public CheatFlags Cheats = new CheatFlags();

    /// <summary>
    /// IsTotalReset marks gold set by a reset or class setup rather than earned or spent; SetGold
    /// also skips the GoldEarned stat when it is set.
    /// </summary>
    public struct GoldChangedSignalData
    {
        public int prevGold;
        public int newGold;
        public bool IsTotalReset;
    }

    /// <summary>
    /// totalHP is GetMaxTowerHP, the stored maximum plus relic bonuses.
    /// </summary>
    public struct PyreHPChangedSignalData
    {
        public int newHP;
        public int totalHP;
        public int prevHP;
    }

    /// <summary>
    /// Progress of the per-user load started by InitUser.
    /// </summary>
    public enum SaveManagerUserState
    {
        None,
        NoUser,
        UserLoading,
        UserLoaded,
    }

    /// <summary>
    /// Larger values are faster: GetActiveGameSpeed compares them as integers with Mathf.Max, so
    /// the order matters; Instant sits well above the rest and is what PreviewMode returns.
    /// </summary>
    public enum GameSpeed
    {
        Normal = 0,
        Fast = 1,
        Ultra = 2,
        SuperUltra = 3,
        Instant = 100
    }

    public List<CardData> StartOfRunShowcaseCards => startOfRunShowcaseCards;
    /// <summary>
    /// Both are set by SetupRun: the opening info always, the mutator showcase only when the run
    /// has at least one mutator.
    /// </summary>
    public bool NeedToShowOffMutators { get; set; }
    public bool NeedToShowRunOpeningInfo { get; set; }
    public RelicManager RelicManager => relicManager;
    public StoryManager StoryManager => storyManager;
    public RunHistoryManager RunHistoryManager => runHistoryManager;

    /// <summary>
    /// An upload still in flight is handed to the file cache so it is kept for a later attempt;
    /// then the run is saved as on sign-out.
    /// </summary>
    private void HandleApplicationQuit()
    {
        if( runAggregateDataSaveInProgress != null )
        {
            fileCacheManager.AddSaveDataToCache( runAggregateDataSaveInProgress );
        }
        SaveGameBeforeSigningOut();
    }

    /// <summary>
    /// Outside a battle the full in-memory run is written. Inside a battle it is not; only the play
    /// time since the last flush is added to the copy already on disk, and nothing is written at
    /// all if the stopwatch is stopped.
    /// </summary>
    public void SaveGameBeforeSigningOut()
    {
        if( GetGameSequence() != SaveData.GameSequence.InBattle )
        {
            Save( writeToFile: true );
        }
        else
        {
            if( IsRunTimeAccumulating() )
            {
                StartSaveRunTimeOnly();
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        AppManager.LogManagerStartBegin(GetType());

        AppManager.PlatformServices.PlayerIDChanged += HandleUserIdChanged;

        // Initialize must create the signals and rules before HandleUserIdChanged, because signing
        // in can reset saves and ResetSave dispatches those signals.
        Initialize();

        HandleUserIdChanged();

        // Registered as a provider only after the user state has been set up, so components that
        // map this manager find it initialized.
        DepInjector.AddProvider(this);

        SlackMessenger.SaveManagerInstance = this;
        CoreSignals.QuittingApplicationSignal.AddListener(HandleApplicationQuit);

        AppManager.LogManagerStartEnd(GetType());
    }

    /// <summary>
    /// Undoes each registration made in Start and drops the cheat entries added under the
    /// SaveManager group.
    /// </summary>
    void OnDestroy()
    {
        AppManager.PlatformServices.PlayerIDChanged -= HandleUserIdChanged;
        CoreSignals.QuittingApplicationSignal.RemoveListener(HandleApplicationQuit);
        SlackMessenger.SaveManagerInstance = null;
        DepInjector.Remove<SaveManager>(this);
        cheatScreen?.RemoveCheats("SaveManager");
    }
    
    /// <summary>
    /// Metagame changes that set the dirty flag are written from here, at most one queued save per
    /// frame. Before the metagame has loaded, StartSavingMetagame returns early without touching
    /// the flag, so this keeps retrying every frame until loading completes.
    /// </summary>
    void Update()
    {
        AppManager.LogManagerUpdate( GetType(), "" );

        // Just write out metagame if it changed
        if ( metagameSaveData != null && metagameSaveData.dirty )
        {
            StartSavingMetagame( MetagameSaveFileName );
        }

        AppManager.LogManagerUpdate( GetType(), "2" );
    }

    void OnGUI()
    {
        CheatManager.OnGUI();
    }

    public void CloseAllDebugWindows()
    {
        CheatManager.CloseAllWindows();
    }

    /// <summary>
    /// Queues one spinner task that first creates the file for sharecodeCreate and then deletes
    /// each listed share file; the task carries the current player ID, and its body stops if
    /// IsValidUser fails.
    /// </summary>
    public void StartCreatingAndDeletingShareSaveFiles(string sharecodeCreate, List<string> sharecodesDelete)
    {
        LansaLix.Logging.Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartCreatingAndDeletingShareSaveFiles: No player is signed in");

        var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Other, null, SaveDataFileTaskBase.FileOp.Other);
        LoadingScreen.AddTask(new SaveDataFileTask(
            loadingTask =>
            {
                return CreateAndDeleteShareSaveFilesAsync(loadingTask, sharecodeCreate, sharecodesDelete);
            },
            LoadingScreen.DisplayStyle.Spinner,
            "CreateAndDeleteShareSaveFiles",
            AppManager.PlatformServices.GetPlayerUniquePlatformID(),
            restrictId,
            false, null, null));
    }

    /// <summary>
    /// The steps are awaited one after another, so the create finishes before the first delete
    /// starts; a failure in one step is logged inside that step and the remaining steps still run.
    /// </summary>
    private async Task CreateAndDeleteShareSaveFilesAsync(
        SaveDataFileTaskBase loadingTask,
        string sharecodeCreate,
        List<string> sharecodesDelete)
    {
        if (!loadingTask.IsValidUser(logWarning: true))
            return;

        await CreateShareSaveFileAsync(sharecodeCreate);

        foreach (var sharecodeDelete in sharecodesDelete)
        {
            await DeleteShareSaveFileAsync(sharecodeDelete);
        }
    }

    /// <summary>
    /// Writes an empty file only when none exists, so an existing share save is left as it is;
    /// 65536 is passed as FileCreateEmpty's size argument. Failures become a logged, signaled IO
    /// error instead of an exception.
    /// </summary>
    private async Task CreateShareSaveFileAsync(string sharecode)
    {
        string saveFilePath = GetGameSavePath(GetShareRunFilename(sharecode));
        try
        {
            if (!await SaveDataIO.FileExists(saveFilePath))
            {
                await SaveDataIO.FileCreateEmpty(saveFilePath, 65536);
            }
        }
        catch (Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey);
        }
    }

    /// <summary>
    /// Delete errors are logged and signaled rather than thrown.
    /// </summary>
    private async Task DeleteShareSaveFileAsync(string sharecode)
    {
        try
        {
            await SaveDataIO.FileDelete(GetGameSavePath(GetShareRunFilename(sharecode)));
        }
        catch (Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey);
        }
    }

    /// <summary>
    /// Example: share code ABC gives save-shareCode-ABC, which GetGameSavePath turns into
    /// save-shareCode-ABC.json in the game save directory.
    /// </summary>
    private static string GetShareRunFilename(string sharecode)
    {
        return "save-" + "shareCode" + "-" + sharecode;
    }

    /// <summary>
    /// When the platform suppresses file IO errors only a warning is logged; otherwise the error is
    /// logged and FileIOErrorSignal carries the message key to its listeners.
    /// </summary>
    public static void LogFileIOError(Exception ex, string saveErrorTextKey = FileIOErrorLocKey)
    {
        if (AppManager.PlatformServices.IsSuppressingFileIOErrors())
        {
            Log.Warning(LogGroups.Save, "Suppressed file IO Error: " + ex.GetType().FullName + ": " + ex.Message + "\n" + ex.StackTrace);
            return;
        }

        Log.Error(LogGroups.Save, ex.GetType().FullName + ": " + ex.Message + "\n" + ex.StackTrace);
        CoreSignals.FileIOErrorSignal.Dispatch(saveErrorTextKey);
    }

    /// <summary>
    /// Example: metagameSave resolves to metagameSave.json inside the metagame save directory, the
    /// path every metagame load and save here uses.
    /// </summary>
    public static string GetMetagameSavePath(string filename)
    {
        string directory = SaveDir.GetMetagameSaveDirectory();
        return Path.Combine(directory, filename + ".json");
    }

    /// <summary>
    /// Same file name under the production save directory; CopyDataFileFromProduction seeds other
    /// environments from it.
    /// </summary>
    private static string GetMetagameSaveProductionPath(string filename)
    {
        ISaveDir saveDirProduction = SaveDir.GetProductionSaveDir();
        string productionPath = saveDirProduction.GetMetagameSaveDirectory();
        return Path.Combine(productionPath, filename + ".json");
    }

    private static string GetMetagameSavePathInTemp(string filename)
    {
        string directory = SaveDir.GetTempDirectory();
        if (directory == null)
        {
            return null;
        }
        return Path.Combine(directory, filename + ".txt");
    }

    /// <summary>
    /// Run saves live in the game save directory, which ResetAllAsync deletes and recreates as a
    /// whole.
    /// </summary>
    public static string GetGameSavePath(string filename)
    {
        string directory = SaveDir.GetGameSaveDirectory();
        return Path.Combine(directory, filename + ".json");
    }

    public AllGameData GetAllGameData()
    {
        return allGameData;
    }

    /// <summary>
    /// Class and Custom runs share the single-player slot. A Share run needs a share code and
    /// returns the first share slot whose filename contains it, or null when none matches;
    /// RunType.None and any other value also give null.
    /// </summary>
    private SaveRunTypeData ActiveSaveRunTypeData
    {
        get
        {
            switch ( activeRunType )
            {
            case RunType.Class:
            case RunType.Custom:
                return singlePlayerSave;
            case RunType.Daily:
                return dailyChallengeSave;
            case RunType.Matchmaker:
                return hellRoyaleSave;
            case RunType.Share:
                if ( string.IsNullOrEmpty ( activeSharecode ) )
                {
                    return null;
                }
                foreach( var save in sharecodeSaves )
                {
                    if ( save.filename.Contains( activeSharecode ) )
                    {
                        return save;
                    }
                }
                return null;
            default:
                return null;
            }
        }
    }

    /// <summary>
    /// PreviewMode takes precedence, so the preview copy is returned even when no slot is active.
    /// </summary>
    private SaveData ActiveSaveData
    {
        get { return PreviewMode ? previewSaveData : ActiveSaveRunTypeData?.saveData; }
    }

    /// <summary>
    /// Unaffected by PreviewMode; null when no slot is selected or the share code has no slot.
    /// </summary>
    public string ActiveSavePath
    {
        get
        {
            var path = ActiveSaveRunTypeData?.filename;
            if ( string.IsNullOrEmpty ( path ) == false )
            {
                return GetGameSavePath( path );
            }
            return null;
        }
    }

    public BalanceData GetBalanceData()
    {
        return allGameData.GetBalanceData();
    }

    public MetagameSaveData GetMetagameSave()
    {
        return metagameSaveData;
    }

    public int GetNumSpawnPointsPerFloor()
    {
        return GetBalanceData().GetNumSpawnPointsPerFloor();
    }

    /// <summary>
    /// The balance value is only the default handed to the AdditionalCharactersPerFloor rule;
    /// MutableRules produces the value actually used.
    /// </summary>
    public int GetCharacterCapacityPerFloor()
    {
        int mult = GetBalanceData().GetCharacterCapacityPerFloor();
        
        return mutableRules.GetRule(MutableRules.Condition.AdditionalCharactersPerFloor, mult);
    }

    /// <summary>
    /// Passes 1 and GetMaxHandSize as the extra limit arguments of the ChangeStartingHandSize rule,
    /// along with the balance base.
    /// </summary>
    public int GetStartOfTurnCards()
    {
        int startingCardsBase = GetBalanceData().GetStartOfTurnCards();
        int maxPossibleCards = GetBalanceData().GetMaxHandSize();
        
        return mutableRules.GetRule(MutableRules.Condition.ChangeStartingHandSize, startingCardsBase, 1, maxPossibleCards);
    }

    public int GetNumberTreasureUnitSpawns( int count )
    {
        return mutableRules.GetRule( MutableRules.Condition.TreasureUnitMultiplier, count );
    }

    /// <summary>
    /// These three rules start from a base of 1 with 1 as the further argument;
    /// GetNumCopiesOfAddedCards sets how many copies AddCardStateFromData makes when asked to apply
    /// the mutator.
    /// </summary>
    public int GetNumCopiesOfAddedCards()
    {
        return mutableRules.GetRule(MutableRules.Condition.AdditionalCardsWhenAddedToDeck, 1, 1);
    }

    public int GetNumCorruptionAddedPerTraitCorrupt()
    {
        return mutableRules.GetRule(MutableRules.Condition.CorruptionAddedOnTraitCorrupt, 1, 1);
    }

    public int GetNumCardsToApplyRandomDraftEnhancerTo()
    {
        return mutableRules.GetRule(MutableRules.Condition.NumCardsToApplyRandomDraftEnhancerTo, 1, 1);
    }

    /// <summary>
    /// Multiplayer runs always count as seen, so the first-time scenario is only ever offered to
    /// single-player runs.
    /// </summary>
    public bool GetHasSeenFtueScenario()
    {
        return IsMultiplayerRun() || metagameSaveData.GetHasSeenFtueScenario();
    }

    /// <summary>
    /// Only a Class run that has moved past distance 0 marks the first-time scenario seen;
    /// GetCurrentDistance returns -1 without a run state, which the &gt; 0 test already excludes.
    /// ResetSave calls this before replacing the save, so leaving a Class run after its first node
    /// counts.
    /// </summary>
    public void SetFtueScenarioSeenIfAdvanced()
    {
        if ( GetRunType() == RunType.Class && GetCurrentDistance() > 0 && GetCurrentDistance () != -1 )
        {
            metagameSaveData.SetHasSeenFtueScenario();
            StartSavingMetagame( MetagameSaveFileName );
        }
    }

    /// <summary>
    /// An empty or null class ID yields 0 without reaching the metagame; GetMainClassXP relies on
    /// this when no save is active.
    /// </summary>
    public int GetClassXP(string classID)
    {
        if ( string.IsNullOrEmpty( classID ) )
        {
            return 0;
        }
        return metagameSaveData.GetXP ( classID );
    }

    public int GetClassLevel(string classID)
    {
        if ( string.IsNullOrEmpty( classID ) )
        {
            return 0;
        }
        return metagameSaveData.GetLevel ( classID );
    }

    public int GetMainClassXP()
    {
        return GetClassXP(ActiveSaveData?.GetMainClassID());
    }

    public int GetMainClassLevel()
    {
        return GetClassLevel(ActiveSaveData?.GetMainClassID());
    }

    /// <summary>
    /// No save gives 0. A stored level of 0 means the starting conditions carried no level, and the
    /// balance maximum is reported instead.
    /// </summary>
    public int GetStartingConditionsMainClassLevel()
    {
        if ( ActiveSaveData == null )
        {
            return 0;
        }

        int mainLevel = ActiveSaveData.GetStartingConditionsMainClassLevel();

        if( mainLevel == 0 ) //couldn't parse value or it was never set
        {
            return GetBalanceData().GetMaximumClassLevel();
        }

        return mainLevel;
    }

    public int GetSubClassLevel()
    {
        return GetClassLevel(ActiveSaveData.GetSubClassID());
    }

    public int GetSubClassXP()
    {
        return GetClassXP(ActiveSaveData.GetSubClassID());
    }

    /// <summary>
    /// Same rule as the main class: 0 without a save, the balance maximum when no level was stored.
    /// </summary>
    public int GetStartingConditionsSubClassLevel()
    {
        if ( ActiveSaveData == null )
        {
            return 0;
        }

        int subLevel = ActiveSaveData.GetStartingConditionsSubClassLevel();

        if( subLevel == 0 ) //couldn't parse value or it was never set
        {
            return GetBalanceData().GetMaximumClassLevel();
        }

        return subLevel;
    }

    /// <summary>
    /// Adds XP to one class in the metagame, records any level change, queues a metagame save and
    /// fires xpChangeSignal; an empty class ID only logs a warning.
    /// </summary>
    public void AddXPToClass(string classId, int addXP, bool isMainClan)
    {
        if (string.IsNullOrEmpty(classId))
        {
            Log.Warning(LogGroups.Gameplay, "Can't AddXPToClass when no class has been chosen!");
            return;
        }


        // The raw amount is scaled by the main or sub clan factor and rounded with
        // Mathf.RoundToInt, which rounds halves to even: 25 XP at a factor of 0.5 gives 12.5,
        // rounded to 12.
        addXP = Mathf.RoundToInt( addXP * GetBalanceData().GetClanXpFactor( isMainClan ) );

        int oldXP = GetClassXP( classId );

        int xpToAdd = oldXP + addXP;
        int currentLevel = GetClassLevel( classId );
        int oldClassLevel = currentLevel;

        // The stored XP plus the scaled amount goes in by reference with the current level;
        // ApplyClassXP may change both, and the results are what get stored below.
        GetBalanceData().ApplyClassXP( ref currentLevel, ref xpToAdd );

        // A level change is sent to analytics and recorded as a checklist change before the new
        // level and XP are stored.
        if( oldClassLevel != currentLevel )
        {
            AnalyticsTrackClassLevelUp( isMainClan ? GetMainClass()?.name : GetSubClass().name, currentLevel );

            metagameSaveData.AddChecklistChange( new ChecklistChangeData()
            {
                feature     = ChecklistFeature.ClassLevel,
                mainClassId = classId,
                oldValue    = oldClassLevel,
                newValue    = currentLevel
            } );
        }
        
        metagameSaveData.SetLevelAndXP(classId, currentLevel, xpToAdd);
        
        StartSavingMetagame(MetagameSaveFileName);
        xpChangeSignal?.Dispatch();
    }

    public bool GetStoryChoiceSeen( Choice choice )
    {
        return metagameSaveData.GetStoryChoiceSeen( choice );
    }

    public void SetStoryChoiceSeen( Choice choice )
    {
        metagameSaveData.SetStoryChoiceSeen( choice );

        StartSavingMetagame( MetagameSaveFileName );
    }

    /// <summary>
    /// The class argument is not used; every class starts with the balance starting gold, and the
    /// health method below likewise returns the balance starting HP.
    /// </summary>
    public int GetStartingGoldForClass(ClassData classData)
    {
        return GetBalanceData().GetStartingGold();
    }

    public int GetStartingHealthForClass(ClassData classData)
    {
        return GetBalanceData().GetStartingTowerHP();
    }

    /// <summary>
    /// Adds count copies to the live deck list of the active save, so a missing save fails at the
    /// first Add. count is 1 unless applyExtraCopiesMutator asks the AdditionalCardsWhenAddedToDeck
    /// rule. Each copy is a new CardState that takes the permanent upgrades of startingModifiers,
    /// optionally the existing relic modifiers, and triggers one deck notification; the last copy
    /// is returned.
    /// </summary>
    private CardState AddCardStateFromData( CardData cardData, CardStateModifiers startingModifiers, bool applyExistingRelicModifiers = false,
        bool applyExtraCopiesMutator = false, bool notifyDeckCounts = true, bool setupStartingUpgrades = true )
    {
        List<CardState> cardStates = GetDeckState();
        int count = applyExtraCopiesMutator ? GetNumCopiesOfAddedCards() : 1;

        CardState returnState = null;
        for (int i = 0; i < count; i++) 
        {
            CardState cardState = new CardState( cardData, relicManager, this, setupStartingUpgrades );

            if( startingModifiers != null )
            {
                cardState.CopyPermanentUpgrades( startingModifiers, allGameData, this, null );
            }

            cardStates.Add( cardState );
            returnState = cardState;

            if( applyExistingRelicModifiers )
            {
                relicManager.ApplyCardStateModifiers(cardState);
            }

            if( notifyDeckCounts )
            {
                deckNotifications.ForEach( rn =>
                {
                    rn.DeckChangedNotification(cardStates, GetVisibleDeckCount() );
                });
            }
        }

        return returnState;
    }

    public void RemoveStartingCardFromPending( CardData cardData )
    {
        //removes the card and all copies of it, but GetVisibleDeckCount() will deduct based on the number of items,
        //so we need this hack to let us know the right total amount of this type of card
        startOfRunShowcaseCards.RemoveAll( data => cardData == data  );
        // Listeners get the unchanged deck together with the larger visible count that results.
        deckNotifications.ForEach( rn =>
        {
            rn.DeckChangedNotification( GetDeckState(), GetVisibleDeckCount() );
        } );
    }

    /// <summary>
    /// Sums the max-health bonus of every IModifyTowerMaxHealthRelicEffect across collected relics,
    /// covenants and mutators; with effects worth 5 and 10 the pyre maximum rises by 15.
    /// </summary>
    private int GetAdditionalMaxHpFromRelics()
    {
        int amount = 0;

        List<RelicState> relicStates = GetAllRelics();
        foreach(RelicState relicState in relicStates)
        {
            foreach(IRelicEffect relicEffect in relicState.GetEffects())
            {
                if(relicEffect is IModifyTowerMaxHealthRelicEffect effect)
                {
                    amount += effect.GetHealthAmount();
                }
            }
        }

        return amount;
    }

    /// <summary>
    /// Waits one frame and ends; started when the ScreenManager provider arrives.
    /// </summary>
    private IEnumerator TryAutoRunscriptAfterInitializationDelay()
    {
        yield return null;
    }

    /// <summary>
    /// Called once per provider that becomes available. Each MapProvider call fills its field only
    /// when the provider has that type and reports a match, which guards the one-time hookups
    /// below; a provider of an unrelated type passes every check without effect.
    /// </summary>
    public void NewProviderAvailable(IProvider provider)
    {
        // Platform services arriving after a save exists stamp the player's ID and display name
        // into it; ResetSave does the same for saves made later.
        if( DepInjector.MapProvider<IPlatformServices>( provider, ref platformServices ))
        {
            if( ActiveSaveData != null )
            {
                ActiveSaveData.SetPlayerIdentity(
                    platformServices.GetPlayerUniquePlatformID(),
                    platformServices.GetPlayerDisplayName() );
            }
        }

        if( DepInjector.MapProvider<PreferencesManager>( provider, ref preferencesManager ))
        {
            // Preference changes are forwarded through this manager's own signals, so listeners
            // need only subscribe here.
            preferencesManager.gameSpeedChanged.AddListener( (arg) =>
            {
                gameSpeedChangedSignal?.Dispatch();
            } );

            preferencesManager.battlePreviewChanged.AddListener( (arg) =>
            {
                battlePreviewChangedSignal?.Dispatch();
            } );
        }

        DepInjector.MapProvider<RelicManager>( provider, ref relicManager );
        DepInjector.MapProvider<StoryManager>( provider, ref storyManager );
        DepInjector.MapProvider<RunHistoryManager>( provider, ref runHistoryManager );
        if( DepInjector.MapProvider<CardManager>( provider, ref cardManager ))
        {
            // Played cards feed the metagame's unit and spell counters and the class unlock check
            // in CheckPlayedCard.
            cardManager.OnCardPlayedCallback += CheckPlayedCard;
        }

        DepInjector.MapProvider<CardStatistics>( provider, ref cardStatistics );

        if( DepInjector.MapProvider<CombatManager>( provider, ref combatManager ))
        {
            if( combatManager.characterRemovedSignal == null )
            {
                Log.Error( LogGroups.Engine, "combatManager.characterRemovedSignal is null in SaveManager.NewProviderAvailable()" );
            }
            // Removed characters feed the kill counter and the class unlock check in
            // CheckRemovedCharacter.
            combatManager.characterRemovedSignal.AddListener( CheckRemovedCharacter );
        }

        if( DepInjector.MapProvider<ScreenManager>( provider, ref screenManager ) )
        {
            // Console commands need both this manager and the screen manager, so they are set up
            // once the latter arrives.
            CheatManager.SetupConsoleCommands( this, screenManager );
            StartCoroutine( TryAutoRunscriptAfterInitializationDelay() );
        }

        DepInjector.MapProvider<BattleModeManager>( provider, ref battleModeManager );
        DepInjector.MapProvider<GameStateManager>( provider, ref gameStateManager );

        if( DepInjector.MapProvider<FileCacheManager>( provider, ref fileCacheManager  ))
        {
            fileCacheManager.Initialize( this );
        }

        if( DepInjector.MapProvider<CheatScreen>( provider, ref cheatScreen ) )
        {
            // Every entry is registered under the SaveManager group, which OnDestroy removes in
            // one call.
            cheatScreen.AddCheat( "-1 HP", "SaveManager", () => AdjustTowerHP( -1 ) );
            cheatScreen.AddCheat( "HP = 1", "SaveManager", () => SetTowerHP( 1 ) );
            cheatScreen.AddCheat( "+1 HP", "SaveManager", () => AdjustTowerHP( 1 ) );
            cheatScreen.AddCheat( "+10 Gold", "SaveManager", () => CheatManager.Command_AdjustGold( "+10" ) );
            cheatScreen.AddCheat( "+100 Gold", "SaveManager", () => CheatManager.Command_AdjustGold( "+100" ) );
            cheatScreen.AddCheat( "-100 Gold", "SaveManager", () => CheatManager.Command_AdjustGold( "-100" ) );
            // Goes through AddXPToClass, so the clan factor applies and levels can change.
            cheatScreen.AddCheat( "+100 Class XP", "SaveManager", () => AddXPToClass(ActiveSaveData.GetMainClassID(), 100, true ) );

            // The level cheats set XP to 0 and change the level by one, only when a next level
            // exists or the level is above 1; unlike AddXPToClass they queue no metagame save
            // themselves.
            cheatScreen.AddCheat( "Class Level +1", "SaveManager", () =>
            {
                int cLevel = GetMainClassLevel();
                if( GetMainClass() != null && GetBalanceData().HasNextClassLevel( cLevel ) )
                {
                    metagameSaveData.SetLevelAndXP( GetMainClass().GetID(), cLevel + 1, 0 );
                    Log.Debug( LogGroups.Save, $"{GetMainClass().GetTitle()} is now level {GetMainClassLevel()}" );
                }
            } );

            cheatScreen.AddCheat( "Class Level -1", "SaveManager", () =>
            {
                int cLevel = GetMainClassLevel();
                if( GetMainClass() != null && cLevel > 1 )
                {
                    metagameSaveData.SetLevelAndXP( GetMainClass().GetID(), cLevel - 1, 0 );
                    Log.Debug( LogGroups.Save, $"{GetMainClass().GetTitle()} is now level {GetMainClassLevel()}" );
                }
            } );

            cheatScreen.AddCheat( "Unlock All Classes", "SaveManager", () =>
            {
                metagameSaveData.Cheat_UnlockAllClasses( this );
                foreach( var classData in GetBalanceData().GetClassDatas() )
                {
                    unlockClassSignal?.Dispatch( classData );
                }
            } );

            cheatScreen.AddCheat( "Win all class combos", "SaveManager", () => metagameSaveData.Cheat_WinWithAllClassCombos( GetBalanceData().GetClassDatas() ) );

            const string enableUnlimitedEmber = "Enable Unlimited Ember";
            const string disableUnlimitedEmber = "Disable Unlimited Ember";

            // The first label follows the flag's current value, so the entry reads correctly if
            // the flag was already set; each press swaps the label and then flips the flag.
            var enableUnlimitedEmberLabel = Cheats.UnlimitedEmber ? disableUnlimitedEmber : enableUnlimitedEmber;
            cheatScreen.AddCheat(
                enableUnlimitedEmberLabel,
                "SaveManager",
                () =>
                {
                    if ( Cheats.UnlimitedEmber )
                    {
                        cheatScreen.Relabel( disableUnlimitedEmber, enableUnlimitedEmber );
                    }
                    else
                    {
                        cheatScreen.Relabel( enableUnlimitedEmber, disableUnlimitedEmber );
                    }
                    Cheats.UnlimitedEmber = !Cheats.UnlimitedEmber;
                } );

            const string enableMonsterGodMode = "Enable Monster God Mode";
            const string disableMonsterGodMode = "Disable Monster God Mode";

            var enableMonsterGodModeLabel = Cheats.MonsterGodMode ? disableMonsterGodMode : enableMonsterGodMode;
            cheatScreen.AddCheat(
                enableMonsterGodModeLabel,
                "SaveManager",
                () =>
                {
                    if ( Cheats.MonsterGodMode )
                    {
                        cheatScreen.Relabel( disableMonsterGodMode, enableMonsterGodMode );
                    }
                    else
                    {
                        cheatScreen.Relabel( enableMonsterGodMode, disableMonsterGodMode );
                    }
                    Cheats.MonsterGodMode = !Cheats.MonsterGodMode;
                } );

            // Unlike the other entries, this one closes the cheat screen when triggered.
            cheatScreen.AddCheat( "Win Run", "SaveManager", Cheat_WinRun, closeCheatScreenOnTrigger: true );
            cheatScreen.AddCheat("Unlock All Card Frames", "SaveManager", () =>
            {
                foreach (MasteryFrameType frameType in Enum.GetValues(typeof(MasteryFrameType)))
                {
                    metagameSaveData.UnlockMasteryFrameType(frameType);
                }
            } );

            cheatScreen.AddCheat("See all one time messages", "SaveManager", () =>
            {
                foreach ( OneTimeMessage message in Enum.GetValues(typeof(OneTimeMessage) ) )
                {
                    if ( message != OneTimeMessage.NONE )
                    {
                        metagameSaveData.MarkOneTimeMessageComplete( message );
                    }
                }

            } );

            cheatScreen.AddCheat("Complete FTUE", "SaveManager", () => metagameSaveData.SetHasSeenFtueScenario() );
        }
    }

    /// <summary>
    /// When the run type allows XP, both classes earn the run score as XP, each through its clan
    /// factor; lifetime run stats are merged when it allows advanced progression. The slot is then
    /// reset at once, so the finished run is gone from memory and, through ResetSave's Save, from
    /// disk.
    /// </summary>
    public void FinishRun()
    {
        if ( HasMainClass() )
        {
            if ( RunTypeUtil.AllowXPGain( GetRunType() ) )
            {
                AddXPToClass( ActiveSaveData.GetMainClassID(), GetScore(), true );
                AddXPToClass( ActiveSaveData.GetSubClassID(), GetScore(), false );
            }

            if ( RunTypeUtil.AllowAdvancedProgression( GetRunType() ) )
            {
                UpdateLifetimeRunStats();
            }
        }

        ResetSave( activeRunType, activeSharecode );
    }

    /// <summary>
    /// Starts from an empty checklist. For progression runs a win counts toward class victories,
    /// card wins and the ascension cap, with Hellforged or better also tracking the boss defeat,
    /// while a loss resets the win streak. Mastery criteria are updated for every run type, then
    /// the metagame is saved.
    /// </summary>
    public void TrackRunResults()
    {
        metagameSaveData.ClearChecklistChanges();

        if ( HasMainClass() && RunTypeUtil.AllowAdvancedProgression( GetRunType() ) )
        {
            var victoryType = GetVictoryType();
            // Relies on the VictoryType declaration order None, Standard, Hellforged.
            if ( victoryType > VictoryType.None )
            {
                if ( victoryType >= VictoryType.Hellforged )
                {
                    metagameSaveData.TrackHellforgedBossDefeat( new HellforgedMetagameSaveData.RunTrackingParameters
                    {
                        mainClassId = GetMainClass().GetID(),
                        subClassId = GetSubClass().GetID(),
                        covenantLevel = GetCovenantCount(),
                        spChallengeId = GetSpChallengeId(),
                        championIndex = GetMainChampionIndex()
                    } );
                }
                TrackClassVictory();
                TrackCardWins( victoryType >= VictoryType.Hellforged );
                IncreaseAscensionLevel();
            }
            else
            {
                TrackClassDefeat();
            }
        }

        UpdateUnlockedMasteryCriteria();
        StartSavingMetagame( MetagameSaveFileName );
    }

    private bool HasAscensionCovenants()
    {
        foreach( var covenant in GetCovenants() )
        {
            if( covenant.IsAscension )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only a win at the current maximum raises the cap. Example: maximum 3, won at 3, cap becomes
    /// 4, so the loop adds a pending covenant unlock for level 4 if one exists. If
    /// IncreaseMaxAscensionLevel leaves the cap unchanged, neither the analytics event nor the loop
    /// runs.
    /// </summary>
    private void IncreaseAscensionLevel()
    {
        if( GetAscensionLevel () == metagameSaveData.GetMaxAscensionLevel ( false ) )
        {
            int oldMaxLevel = metagameSaveData.GetMaxAscensionLevel( false );
            metagameSaveData.IncreaseMaxAscensionLevel();
            int newMaxLevel = metagameSaveData.GetMaxAscensionLevel( false );

            if( newMaxLevel > oldMaxLevel )
            {
                AnalyticsTrackCovenantUnlock( newMaxLevel );
            }

            for( int i = oldMaxLevel + 1; i <= newMaxLevel; i++ )
            {
                CovenantData ascensionCovenantForLevel = allGameData.GetAscensionCovenantForLevel( i );
                if( ascensionCovenantForLevel != null )
                {
                    AddPendingUnlock( MetagameSaveData.UnlockedFeature.Covenant, ascensionCovenantForLevel.GetID() );
                }
            }

            CheckIfSpChallengesUnlocked();
        }
    }

    public int GetClassWinCount( string classId )
    {
        return metagameSaveData.GetMainClassWins( classId );
    }

    private void TrackClassVictory()
    {
        metagameSaveData.TrackClassVictory( GetMainClass().GetID(), GetSubClass().GetID(), GetAscensionLevel(), GetMainChampionIndex(), GetSpChallengeId() );
        StartSavingMetagame( MetagameSaveFileName );
    }

    /// <summary>
    /// Skipped for runs without advanced progression and for SP challenge runs; otherwise, when a
    /// main class is set, the streak for the run's ascension level is reset and saved.
    /// </summary>
    public void TrackClassDefeat()
    {
        if ( !RunTypeUtil.AllowAdvancedProgression( GetRunType() ) || HasSpChallenge() )
        {
            return;
        }

        if ( GetMainClass() != null )
        {
            metagameSaveData.ResetWinStreak( GetAscensionLevel() );

            StartSavingMetagame( MetagameSaveFileName );
        }
    }

    /// <summary>
    /// Null for the runs that keep no streak, the same cases TrackClassDefeat skips.
    /// </summary>
    public WinStreak GetWinStreakDataForActiveRunType()
    {
        return ( RunTypeUtil.AllowAdvancedProgression( GetRunType() ) && !HasSpChallenge() ) ? metagameSaveData.GetCurrentWinStreakForLevel( GetAscensionLevel() ) : null;
    }

    /// <summary>
    /// The snapshot taken here is what TrackCardWins reads; Cheat_WinRun takes it before ending the
    /// game.
    /// </summary>
    public void CacheDeckState()
    {
        ActiveSaveData?.CacheDeckState();
    }

    /// <summary>
    /// Reads the deck snapshot from CacheDeckState, not the live deck; runs at ascension 0 or less
    /// track nothing, and Blight and Junk cards are never counted.
    /// </summary>
    public void TrackCardWins( bool divineWin )
    {
        if ( GetAscensionLevel() <= 0 )
        {
            return;
        }

        foreach ( var cardState in GetCachedDeckState() )
        {
            if ( cardState.GetCardType() != CardType.Blight && cardState.GetCardType() != CardType.Junk )
            {
                metagameSaveData.TrackCardWin( cardState, divineWin, allGameData );
            }
        }
    }

    /// <summary>
    /// Queues the wipe as a spinner task tied to the current player and hands doneCallback to that
    /// task.
    /// </summary>
    public void StartResetAll(bool keepMetagameSave, Action doneCallback)
    {
        LansaLix.Logging.Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartResetAll: No player is signed in");

        var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Other, null, SaveDataFileTaskBase.FileOp.Other);
        LoadingScreen.AddTask(new SaveDataFileTask(
            loadingTask =>
            {
                return ResetAllAsync(loadingTask, keepMetagameSave);
            },
            LoadingScreen.DisplayStyle.Spinner,
            "ResetAll",
            AppManager.PlatformServices.GetPlayerUniquePlatformID(),
            restrictId,
            false, null, doneCallback));
    }

    /// <summary>
    /// Deletes the game save directory with its contents and recreates it, then resets the three
    /// fixed slots, each writing a fresh file through Save, and leaves Class active. Share slot
    /// entries are dropped, their files having gone with the directory. The metagame is replaced
    /// and saved only when keepMetagameSave is false; an IO exception stops the remaining steps and
    /// is reported.
    /// </summary>
    private async Task ResetAllAsync(SaveDataFileTaskBase loadingTask, bool keepMetagameSave)
    {
        if (!loadingTask.IsValidUser(logWarning: true))
            return;

        try
        {
            await SaveDataIO.DirectoryDelete(SaveDir.GetGameSaveDirectory(), true);
            await SaveDataIO.DirectoryCreate(SaveDir.GetGameSaveDirectory());

            sharecodeSaves.Clear();

            ResetSave( RunType.Class, string.Empty );
            ResetSave( RunType.Daily, string.Empty );
            ResetSave(RunType.Matchmaker, string.Empty);
            SetActiveRunType(RunType.Class);

            if (!keepMetagameSave)
            {
                metagameSaveData = new MetagameSaveData();
                StartSavingMetagame(MetagameSaveFileName);
            }
        }
        catch (Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey);
        }
    }

    /// <summary>
    /// With no argument the active slot and share code are reset; with a run type the given share
    /// code is used, defaulting to empty. RunType.None does nothing. The chosen slot becomes active
    /// and receives a new SaveData with a fresh seed, random state, version, HP, gold, combat score
    /// and stopped run timer, which is written to disk before the reset and changed signals fire.
    /// </summary>
    public void ResetSave(RunType? runTypeNullable = null, string sharecode = "")
    {
        RunType runType = RunType.None;

        if (!runTypeNullable.HasValue)
        {
            runType = activeRunType;
            sharecode = activeSharecode;
        }
        else
        {
            runType = runTypeNullable.Value;
        }

        if ( runType == RunType.None )
        {
            return;
        }

        activeRunType = runType;
        activeSharecode = sharecode;
        Log.Verbose( LogGroups.Save, $"Resetting save of type {runType} (sharecode: {sharecode})" );

        // A share code with no slot yet gets one here, so ActiveSaveRunTypeData below finds it.
        if ( activeRunType == RunType.Share && ActiveSaveRunTypeData == null )
        {
            var newData = new SaveRunTypeData( GetShareRunFilename( activeSharecode ) );
            sharecodeSaves.Add( newData );
        }

        // Runs before the old save is replaced, because it reads the distance reached by the run
        // being discarded.
        SetFtueScenarioSeenIfAdvanced();

        ActiveSaveRunTypeData.saveData = ScriptableObject.CreateInstance<SaveData>();
        ActiveSaveData.SetRunType( runType );

        // A fresh Class run is marked as the first-time run until the first-time scenario has been
        // seen.
        if( activeRunType == RunType.Class && !GetHasSeenFtueScenario() )
        {
            ActiveSaveData.SetIsFtueRun( true );
        }

        if( storyManager != null )
        {
            storyManager.ResetRun();
        }

        // New rules object, so nothing registered by the previous run's relics or mutators carries
        // over.
        mutableRules = new MutableRules();

        // Insert player identity into SaveData
        if (platformServices != null)
        {
            ActiveSaveData.SetPlayerIdentity(
                platformServices.GetPlayerUniquePlatformID(),
                platformServices.GetPlayerDisplayName());
        }

        // The int overload of Random.Range excludes Int32.MaxValue, so seeds run from 0 to
        // Int32.MaxValue - 1.
        int randomSeed = UnityEngine.Random.Range(0, Int32.MaxValue);
        if (forceSeed != 0)
        {
            Log.Verbose(LogGroups.Save, $"Using forced seed {forceSeed}");
            randomSeed = forceSeed;
        }
        else
        {
            Log.Verbose(LogGroups.Save, $"Starting new save file with seed {randomSeed}");
        }

        ActiveSaveData.InitializeSsId();
        ActiveSaveData.SetSeed( randomSeed );
        // Must follow SetSeed, because the random state is built from the stored seed.
        ResetRandomState();
        ActiveSaveData.SetVersion( SaveVersion );
        // The maximum is stored first because SetTowerHP clamps to GetMaxTowerHP.
        ActiveSaveData.SetMaxTowerHP( allGameData.GetBalanceData().GetStartingTowerHP() );
        SetTowerHP( allGameData.GetBalanceData().GetStartingTowerHP() );
        SetGold( allGameData.GetBalanceData().GetStartingGold(), isTotalReset: true );
        if( IsDlcEnabledForCurrentRun( DLC.Hellforged ) )
        {
            pactCrystalsChangedSignal?.Dispatch(0);
        }
        ResetCombatScore();
        ResetRunTimeAccumulator();
        Save();

        // Listeners see the new save only after it has been fully built and queued for writing.
        saveGameResetSignal.Dispatch();
        saveGameChangedSignal.Dispatch();
    }


    /// <summary>
    /// Rebuilds the random state from the stored seed and points RandomManager at it, so later
    /// draws restart from the beginning of the seed's sequence.
    /// </summary>
    public void ResetRandomState()
    {
        ActiveSaveData.SetRandomState(new RandomState(ActiveSaveData.GetSeed()));
        RandomManager.Init(ActiveSaveData.GetRandomState(), this);
    }

    public void SetIsFtueRun( bool isFtue )
    {
        ActiveSaveData.SetIsFtueRun( isFtue );
    }

    /// <summary>
    /// Switches the active slot to the challenge's run type and code first, so the setters below
    /// write to that slot, which must already hold a SaveData. Returns whether the starting
    /// conditions produced a playable run.
    /// </summary>
    public bool SetChallenge(ChallengeData challenge, RunType runType)
    {
        activeRunType = runType;
        activeSharecode = challenge.GetSharecodeOrID();
        ActiveSaveData.SetRunType(activeRunType);
        ActiveSaveData.SetChallengeId(activeSharecode);
        ActiveSaveData.SetPubSubChannel(challenge.GetPubSubChannel());
        ActiveSaveData.SetPubSubPresenceTimeout(challenge.GetPubSubPresenceTimeout());
        ActiveSaveData.SetPubSubPresenceInterval(challenge.GetPubSubPresenceInterval());
        ActiveSaveData.SetInitiatorData(challenge.GetInitiatorData());

        return LoadMultiplayerStartingConditions(challenge.GetStartingConditions());
    }

    public string GetChallengeOrShareId()
    {
        return ActiveSaveData?.GetChallengeOrShareId() ?? null;
    }

    public bool IsChallengeOrShare()
    {
        return GetChallengeOrShareId() != null;
    }

    /// Gets the SpChallenge ID of the current run, or null if one is not active or the SaveManager has not been initialized.
    public string GetSpChallengeId()
    {
        return ActiveSaveData?.GetSpChallengeId();
    }

    public string GetRunId()
    {
        return ActiveSaveData.GetID();
    }

    public StartingConditions GetStartingConditions()
    {
        // Without a save, default StartingConditions is returned, so its fields read as their
        // defaults.
        return ActiveSaveData?.GetStartingConditions() ?? default( StartingConditions );
    }

    public RunType GetRunType()
    {
        return ActiveSaveData?.GetRunTypeEnum() ?? RunType.None;
    }

    public bool IsMultiplayerRun()
    {
        return RunTypeUtil.IsMultiplayer( GetRunType() );
    }

    public bool IsBattleMode()
    {
        return ActiveSaveData?.GetStartingConditions().IsBattleMode == true;
    }

    // Battle mode runs remove the starting card the first time you enter
    public bool BattleModeRunHasStarted()
    {
        // Needs battleModeManager whenever the run is in battle mode.
        return IsBattleMode() && battleModeManager.BattleModeLevelIndex > 0;
    }

    /// Checks if the current run is an exclusive multiplayer run (battle challenge or share):
    /// If so:
    /// 1) Initiates a background task to fetch the results of the challenge and invokes onSuccess on the result;
    /// 2) Returns true.
    /// If not, returns false and does nothing.
    public bool CheckChallengeResults(Action<ChallengeResultsData> onSuccess, Action<NetworkErrorInformation> onFailure = null)
    {
        if (!IsChallengeOrShare())
        {
            return false;
        }

        HadesNetworkCaller.GetChallengeResults(ActiveSaveData.GetRunTypeEnum(), GetChallengeOrShareId(), onSuccess, onFailure);
        return true;
    }

    public string GetPubSubChannel()
    {
        return ActiveSaveData.GetPubSubChannel();
    }

    public void SetPubSubChannel(string channelName)
    {
        ActiveSaveData.SetPubSubChannel(channelName);
    }

    public int GetPubSubPresenceTimeout()
    {
        return ActiveSaveData.GetPubSubPresenceTimeout();
    }

    public int GetPubSubPresenceInterval()
    {
        return ActiveSaveData.GetPubSubPresenceInterval();
    }

    public SpChallengeData GetSpChallengeData()
    {
        return allGameData.FindSpChallengeData( GetSpChallengeId() );
    }

    /// <summary>
    /// True when the stored SP challenge ID names known data; an unknown ID counts as no challenge.
    /// </summary>
    public bool HasSpChallenge()
    {
        return GetSpChallengeData() != null;
    }

    /// <summary>
    /// Stores the conditions, then requires both class IDs to resolve; otherwise it logs, returns
    /// false and leaves the conditions stored without a run. On success the random state is reset
    /// from the seed before classes, levels, covenants and mutators are loaded, the run is set up,
    /// the sequence jumps to DestinationReached and the save is written.
    /// </summary>
    private bool LoadMultiplayerStartingConditions(StartingConditions startingConditions)
    {
        ActiveSaveData.SetStartingConditions(startingConditions);
        var mainClass = allGameData.FindClassData(ActiveSaveData.GetMainClassID());
        var subClass = allGameData.FindClassData(ActiveSaveData.GetSubClassID());

        if (mainClass != null && subClass != null)
        {
            ResetRandomState();

            // Set up the main/sub classes and their starter cards.
            LoadClassesFromStartingConditions(startingConditions);

            ActiveSaveData.SetStartingConditionLevels(startingConditions.ClassLevel, startingConditions.SubclassLevel);

            LoadCovenantsFromFile();
            LoadMutatorsFromFile();
            SetupRun();
            SetGameSequence(SaveData.GameSequence.DestinationReached);
            Save();
            return true;
        }

        Log.Error(LogGroups.AssetLoading, "Could not load classes specified in challenge: " + ActiveSaveData.GetMainClassID() + " " + ActiveSaveData.GetSubClassID());
        return false;
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    /// <summary>
    /// Only CardManager is unmapped; the other manager references stay as they were.
    /// </summary>
    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider<CardManager>(removeProvider, ref cardManager);
    }

    /// <summary>
    /// True when the card is a starter card of either class; such cards receive the class starter
    /// upgrade in LoadClassesFromStartingConditions.
    /// </summary>
    public static bool CheckIfCardShouldBeUpgradedByClassStarterUpgrade( CardData cardData, ClassData mainClass, ClassData subClass )
    {
        return mainClass.GetAllStarterCards().Contains( cardData ) ||
               subClass.GetAllStarterCards().Contains( cardData );
    }

    /// <summary>
    /// A class is picked at random when requested or when its ID is unknown. The main class is
    /// picked first, avoiding the subclass, which may still be null, then the subclass avoids the
    /// main class, so a random pick never equals the other class. Random picks use the
    /// non-deterministic stream and leave the run seed's sequences untouched.
    /// </summary>
    public void LoadClassesFromStartingConditions( StartingConditions startingConditions )
    {
        var main            = allGameData.FindClassData(startingConditions.Class);
        var sub             = allGameData.FindClassData(startingConditions.Subclass);
        int mainChampIndex  = startingConditions.MainChampionIndex;
        int subChampIndex   = startingConditions.SubChampionIndex;
        
        bool rngMain = startingConditions.RandomMainClass || main == null;
        if (rngMain)
        {
            main = GetRandomUnlockedClass(sub);
            mainChampIndex = GetRandomUnlockedChampionIndex(main);
        }

        bool rngSub = startingConditions.RandomSubClass || sub == null;
        if (rngSub)
        {
            sub = GetRandomUnlockedClass(main);
            subChampIndex = GetRandomUnlockedChampionIndex(sub);
        }

        SetMainClass(main, mainChampIndex, rngMain);
        SetSubClass(sub, subChampIndex, rngSub);

        // Setup a cardDataList with all the starter cards
        List<CardData> cardDataList = new List<CardData>();

        // Grab all the blight and basic cards
        GetBalanceData().GetInitialStarterDeck().CollectCards(cardDataList, this);

        // Add them to the save data 
        foreach(CardData cardData in cardDataList)
        {
            CardStateModifiers startingModifiers = null;

            // The main class's starter upgrade wins; the subclass's is used only when the main
            // class has none.
            if ( CheckIfCardShouldBeUpgradedByClassStarterUpgrade( cardData, main, sub ) )
            {
                CardUpgradeData cardUpgradeData = main.GetStarterCardUpgrade() != null ? main.GetStarterCardUpgrade() : sub.GetStarterCardUpgrade();

                if( cardUpgradeData != null )
                {
                    CardUpgradeState cardStarterUpdate = (CardUpgradeState)Activator.CreateInstance( typeof( CardUpgradeState ) );
                    cardStarterUpdate.Setup( cardUpgradeData, false );
                    startingModifiers = new CardStateModifiers();
                    startingModifiers.AddUpgrade( cardStarterUpdate );
                }
            }

            // No animation, so each card's deck notification goes out immediately.
            AddCardToDeck(
                cardData,
                startingModifiers,
                applyExistingRelicModifiers: false,
                showAnimation: false );
        }

        // Add the main champion card
        AddCardToDeck(main.GetChampionCard( mainChampIndex ), null, applyExistingRelicModifiers: false);

        //Add the main class and sub class relics
        var relicsToAdd = main.GetStarterRelics();

        // Going twice so that relics can upgrade one another.
        for (int iter = 0; iter < 2; ++iter)
        {
            // The first pass adds the main class relics; relicsToAdd then switches, so the second
            // pass adds the subclass relics, and each list is added once.
            foreach (var relicData in relicsToAdd)
            {
                AddRelic(relicData);
            }

            relicsToAdd = sub.GetStarterRelics();
        }
    }

    /// <summary>
    /// Records the class with its current metagame level, champion index and random flag, then
    /// resets gold and HP to the starting values. HP goes straight into the save, bypassing
    /// SetTowerHP, so no HP signal or healing stat results.
    /// </summary>
    private void SetMainClass(ClassData setMainClass, int championIndex, bool random)
    {
        ActiveSaveData.SetMainClass( setMainClass.GetID(), GetClassLevel( setMainClass.GetID() ), championIndex, random );
        SetGold( GetStartingGoldForClass(setMainClass), isTotalReset: true );

        int setMaxHP = GetStartingHealthForClass( setMainClass );
        ActiveSaveData.SetMaxTowerHP( setMaxHP );
        ActiveSaveData.SetTowerHP(setMaxHP);
    }

    public ClassData GetMainClass()
    {
        if ( ActiveSaveData == null )
        {
            return null;
        }
        return allGameData.FindClassData( ActiveSaveData.GetMainClassID() );
    }

    public int GetMainChampionIndex()
    {
        return ActiveSaveData?.GetMainChampionIndex() ?? 0;
    }

    public int GetSubChampionIndex()
    {
        return ActiveSaveData?.GetSubChampionIndex() ?? 0;
    }

    public ChampionData GetMainChampionData()
    {
        return GetMainClass()?.GetChampionData( GetMainChampionIndex() );
    }

    /// <summary>
    /// Only the subclass record changes; gold and HP come from the main class.
    /// </summary>
    private void SetSubClass(ClassData setSubClass, int championIndex, bool random)
    {
        ActiveSaveData.SetSubClass( setSubClass.GetID(),  GetClassLevel( setSubClass.GetID() ) , championIndex, random );
    }

    public ClassData GetSubClass()
    {
        if ( ActiveSaveData == null )
        {
            return null;
        }
        return allGameData.FindClassData( ActiveSaveData.GetSubClassID() );
    }

    public ChampionData GetSubChampionData()
    {
        return GetSubClass()?.GetChampionData( GetSubChampionIndex() );
    }

    /// <summary>
    /// True once a main class ID is stored; false with no active save.
    /// </summary>
    public bool HasMainClass()
    {
        return string.IsNullOrEmpty(ActiveSaveData?.GetMainClassID()) == false;
    }

    /// <summary>
    /// Picks among classes that are unlocked and whose required DLC is toggled on in the metagame,
    /// excluding avoidClass.
    /// </summary>
    private ClassData GetRandomUnlockedClass(ClassData avoidClass)
    {
        return GetBalanceData().GetClassDatas().Where(cd => IsUnlockedAndAvailableWhenStartingRun(cd) && cd != avoidClass).RandomElement(RngId.NonDeterministic);
    }

    /// <summary>
    /// Index 0 unless the alternate champion is unlocked, in which case Range(0, 2) picks 0 or 1.
    /// </summary>
    private int GetRandomUnlockedChampionIndex(ClassData classData)
    {
        if ( IsUnlocked( classData, 1 ) == false )
        {
            return 0;
        }

        return RandomManager.Range( 0, 2, RngId.NonDeterministic );
    }

    /// <summary>
    /// The live list inside the save, so changes made by callers land in the run directly; null
    /// without a save.
    /// </summary>
    public List<CardState> GetDeckState()
    {
        return ActiveSaveData?.GetDeckState();        
    }

    public List<CardState> GetCachedDeckState()
    {
        return ActiveSaveData?.GetCachedDeckState();
    }

    // Get the next id for a merged card and add it
    public int AddMergedCardState(CardState cardState)
    { 
        // Without an active save GetGameSequence reports Initial, so IsInActiveGameplay is false
        // and the card always goes to tempMergedCardStates, while the caller still gets -1. With a
        // save the id comes from SaveData.
        if( ActiveSaveData == null )
        {
            if( IsInActiveGameplay() == false )
            {
                // Add to temp list so that the data is retained when save data is re/set before the map starts on start up
                // we don't want to consider this merged in that case as an optimization when creating the map
                tempMergedCardStates.Add( cardState );
            }

            return -1;
        }

        return ActiveSaveData.AddMergedCardState(cardState);
    }
    
    /// <summary>
    /// With no save and no active gameplay, the id indexes tempMergedCardStates directly, so the
    /// first stashed card is id 0 and out-of-range ids give null; otherwise the active save
    /// resolves it.
    /// </summary>
    public CardState GetMergedCardState(int id)
    {
        if( ActiveSaveData == null && IsInActiveGameplay() == false)
        {
            if( id >= 0 && id < tempMergedCardStates.Count )
            {
                return tempMergedCardStates[id];
            }
            else
            {
                return null;
            }         
        }

        return ActiveSaveData?.GetMergedCardState(id);
    }

    /// <summary>
    /// Deck size minus showcase cards minus cards still animating in: 12 cards, 2 showcase and 1
    /// pending give 9. The ?? applies to the whole subtraction, so a missing deck yields 0.
    /// </summary>
    public int GetVisibleDeckCount()
    {
        return GetDeckState()?.Count - StartOfRunShowcaseCards?.Count - pendingAddedCards?.Count ?? 0 ;
    }

    public bool IsPresentInDeck( CardState card )
    {
        return ActiveSaveData.GetDeckState().Contains(card);
    }

    /// <summary>
    /// Counts by asset name, not by card data ID.
    /// </summary>
    public int GetCardCount(string cardName)
    {
        int count = 0;
        foreach(CardState state in GetDeckState())
        {
            if( state.GetAssetName().Equals(cardName) )
            {
                count++;
            }
        }

        return count;
    }

    public int GetCardCount(CardType cardType)
    {
        int count = 0;
        foreach(CardState state in GetDeckState())
        {
            if( state.GetCardType() == cardType )
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Every added card is marked discovered in the metagame. With showAnimation, the immediate
    /// deck notification is suppressed; the card is held as pending and the notification is sent
    /// when the animation completes.
    /// </summary>
    public CardState AddCardToDeck( CardData cardData, CardStateModifiers startingModifiers = null,
        bool applyExistingRelicModifiers = false, bool applyExtraCopiesMutator = false, bool showAnimation = false,
        bool setupStartingUpgrades = true, bool notifyDeckCount = true )
    {
        metagameSaveData.MarkCardDiscovered(cardData);
        CardState card = AddCardStateFromData( cardData, startingModifiers, applyExistingRelicModifiers, applyExtraCopiesMutator,
            notifyDeckCount && !showAnimation, setupStartingUpgrades );

        if( showAnimation )
        {
            ShowCardAddedAnimation( card );
        }

        return card;
    }

    /// <summary>
    /// Until the animation callback runs, the card is counted as pending and so left out of the
    /// visible deck count.
    /// </summary>
    public void ShowCardAddedAnimation( CardState cardState )
    {
        pendingAddedCards.Add( cardState );

        CardAnimator.CardAnimationParameters cardAnimParams = CardAnimator.CardAnimationParameters.FromCardState( cardState,
            null, Vector3.zero, Vector3.zero, HandUI.DiscardEffect.Default );

        cardAnimParams.rewardReceiver = RewardType.Card;
        cardAnimParams.animCompleteCallback = () =>
        {
            pendingAddedCards.Remove( cardState );
            deckNotifications.ForEach( rn =>
            {
                rn.DeckChangedNotification( GetDeckState(), GetVisibleDeckCount() );
            } );
        };

        CardAnimator.DoCardMovementAnimation.Dispatch( cardAnimParams );
    }

    public void DrawSpecificCard( CardState card )
    {
        cardManager?.DrawSpecificCard(card, 0, HandUI.DrawSource.Deck);
    }

    /// <summary>
    /// List.Remove drops the first occurrence of this exact state object; a state not in the deck
    /// is ignored, though listeners are still notified.
    /// </summary>
    public void RemoveCardFromDeck(CardState cardState)
    {
        List<CardState> deck = ActiveSaveData.GetDeckState();
        deck.Remove(cardState);

        deckNotifications.ForEach( rn =>
        {
            rn.DeckChangedNotification( deck, GetVisibleDeckCount() );
        } );
    }

    /// <summary>
    /// Removes every card with this data ID without sending a deck notification.
    /// </summary>
    public void RemoveMatchingCardsFromDeck( string cardDataId )
    {
        ActiveSaveData.GetDeckState().RemoveAll( card => card.GetCardDataID() == cardDataId );
    }

    /// <summary>
    /// Champion cards are excluded by default. The count is capped at the candidates available, and
    /// each pick is drawn from cards not yet chosen, so no card is removed twice: count 5 with 3
    /// candidates removes all 3. Each removal notifies deck listeners.
    /// </summary>
    public void RemoveRandomCardsFromDeck(int count, RngId rngId, bool excludeChampion = true)
    {
        if (count <= 0)
        {
            return;
        }

        List<CardState> sourceDeck = ActiveSaveData.GetDeckState();
        List<CardState> candidateCards = new List<CardState>(sourceDeck.Count);
        
        foreach (CardState card in sourceDeck)
        {
            if (!excludeChampion || card.IsChampionCard() == false)
            {
                candidateCards.Add(card);
            }
        }

        if (candidateCards.Count > 0)
        {
            count = Mathf.Min(count, candidateCards.Count);

            for (int i = 0; i < count; i++)
            {
                int cardIndex = RandomManager.Range(0, candidateCards.Count, rngId);
                CardState card = candidateCards[cardIndex];
                Log.Verbose(LogGroups.Gameplay, "Removing random card " + card.GetAssetName() + " from deck");
                RemoveCardFromDeck(card);
                candidateCards.Remove(card);
            }
        }
    }

    /// <summary>
    /// Builds one upgrade state and applies that same object to each picked card. Candidates are
    /// non-champion cards that pass the upgrade's merged filters and match cardType, where
    /// CardType.Invalid means any type; picks are drawn without repetition from the given stream,
    /// up to count.
    /// </summary>
    public void AddUpgradeToRandomCards(int count, CardUpgradeData upgradeData, CardType cardType, RngId rngId)
    {
        if (count <= 0)
        {
            return;
        }

        CardUpgradeState upgrade = (CardUpgradeState)Activator.CreateInstance(typeof(CardUpgradeState));
        upgrade.Setup(upgradeData, false);

        var upgradeFilterData = CardUpgradeMaskData.MergeFilters(upgrade.GetFilters());

        List<CardState> deck = ActiveSaveData.GetDeckState();
        List<CardState> candidates = new List<CardState>(deck.Count);
        foreach (CardState card in deck)
        {
            if (card.IsChampionCard() == false && (cardType == CardType.Invalid || card.GetCardType() == cardType)
                && upgradeFilterData.FilterCard(card, relicManager))
            {
                candidates.Add(card);
            }
        }

        if (candidates.Count > 0)
        {
            count = Mathf.Min(count, candidates.Count);
            
            for (int i = 0; i < count; i++)
            {
                int cardIndex = RandomManager.Range(0, candidates.Count, rngId);
                CardState card = candidates[cardIndex];
                card.Upgrade( upgrade , this );
                candidates.Remove(card);
            }
        }
    }

    /// <summary>
    /// Upgrades every non-champion card that passes the filters and whose data ID is in cardPool,
    /// with no random choice; the first upgraded card is told it is not a repeat, each later one
    /// that it is.
    /// </summary>
    public void AddUpgradeToMatchingCards(CardUpgradeData upgradeData, CardPool cardPool)
    {
        CardUpgradeState upgrade = (CardUpgradeState)Activator.CreateInstance(typeof(CardUpgradeState));
        upgrade.Setup(upgradeData, false);

        var upgradeFilterData = CardUpgradeMaskData.MergeFilters(upgrade.GetFilters());

        List<CardState> deck = ActiveSaveData.GetDeckState();

        int upgradeCount = 0;
        for ( int i = 0; i < deck.Count; ++i )
        {
            CardState card = deck[i];
            if (card.IsChampionCard() == false && upgradeFilterData.FilterCard(card, relicManager) && cardPool.Contains(card.GetCardDataID()))
            {
                var isRepeatUpgrade = upgradeCount != 0;
                card.Upgrade( upgrade , this , isRepeatUpgrade );

                ++upgradeCount;
            }
        }
    }

    /// <summary>
    /// First deck card whose data ID matches, or null.
    /// </summary>
    public CardState GetCardStateFromDeck( CardData cardData )
    {
        foreach( CardState cs in GetDeckState() )
        {
            if( cs.GetCardDataID() == cardData.GetID() ) 
            {
                return cs;
            }
        }

        return null;
    }

    public RelicState GetRelicStateFromCollection(RelicData relicData)
    {
        foreach (RelicState rs in GetCollectedRelics())
        {
            if (rs.GetRelicDataID() == relicData.GetID())
            {
                return rs;
            }
        }

        return null;
    }

    public void RemoveCardsFromDeck()
    {
        ActiveSaveData.GetDeckState().Clear();
        deckNotifications.ForEach( rn =>
        {
            rn.DeckChangedNotification( ActiveSaveData.GetDeckState(), GetVisibleDeckCount() );
        } );
    }

    public void AddDeckNotifications(IDeckNotifications notifications)
    {
        deckNotifications.Add(notifications);
    }

    public void RemoveDeckNotifications(IDeckNotifications notifications)
    {
        deckNotifications.Remove(notifications);     
    }

    /// <summary>
    /// Sets the new relic up against the current rules before storing it, marks it discovered,
    /// announces it with the full collected list, and resends the pyre attack because relic effects
    /// feed GetBasePyreAttack.
    /// </summary>
    public void AddRelic(RelicData relicData)
    {
        RelicState relicState = new RelicState();
        relicState.Setup(relicData, mutableRules);
        ActiveSaveData.AddBlessing(relicState);
        metagameSaveData.MarkRelicDiscovered(relicData);
        RelicManager.RelicAdded.Dispatch( GetCollectedRelics(), relicState, Team.Type.Monsters );
        
        pyreAttackChangedSignal.Dispatch(GetDisplayedPyreAttack(), GetDisplayedPyreNumAttacks());
    }

    /// <summary>
    /// Enhancers are not stored in the save; only the acquired-relic effect is applied.
    /// </summary>
    public void AddEnhancer(RelicData enhancerData)
    {
        RelicState enhancerState = new RelicState();
        enhancerState.Setup(enhancerData, mutableRules);
        relicManager.ApplyRelicAcquiredRelicEffect(enhancerState);
    }

    /// <summary>
    /// Dispatches with a null relic and the reduced collected list.
    /// </summary>
    public void RemoveRelic(RelicState relicState)
    {
        ActiveSaveData.RemoveBlessing(relicState);
        RelicManager.RelicAdded.Dispatch( GetCollectedRelics(), null, Team.Type.Monsters );
    }

    /// <summary>
    /// Each relic's balance edits are withdrawn from the rules before the list is cleared, so
    /// rule-driven values stop counting them.
    /// </summary>
    public void RemoveAllRelics()
    {
        foreach ( RelicState relic in GetCollectedRelics() )
        {
            RemoveMutator( relic );
        }
        ActiveSaveData.ClearBlessings();
        RelicManager.RelicAdded.Dispatch( GetCollectedRelics(), null, Team.Type.Monsters );
    }

    /// <summary>
    /// A new empty list without a save, otherwise the live list; GetCovenants and GetMutators
    /// follow the same rule.
    /// </summary>
    public List<RelicState> GetCollectedRelics()
    {
        if ( ActiveSaveData == null )
        {
            return new List<RelicState>();
        }
        return ActiveSaveData.GetBlessings();
    }

    public bool GetHasRelic(RelicData relicData)
    {
        foreach(RelicState rState in GetCollectedRelics())
        {
            if(rState.GetRelicDataID() == relicData.GetID())
            {
                return true;
            }
        }

        return false;
    }

    public bool IsRelicReserved(string relicID)
    {
        return ActiveSaveData.IsRelicReserved(relicID);
    }

    /// <summary>
    /// Counts by asset name.
    /// </summary>
    public int GetRelicCount(string relicID)
    {
        int count = 0;
        foreach(RelicState state in GetCollectedRelics())
        {
            if(state.GetAssetName().Equals(relicID))
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Adds a state for every covenant the game data returns for this level, then dispatches
    /// RelicAdded once per new covenant, each time with the list of only the covenants just added.
    /// </summary>
    public void SetAscensionLevel( int ascensionLevel )
    {
        List<CovenantState> newCovenants = new List<CovenantState>();
        foreach ( var cd in allGameData.GetAllCovenantsForLevel( ascensionLevel ) )
        {
            newCovenants.Add( new CovenantState( cd, mutableRules ) );
        }
        ActiveSaveData.AddCovenants( newCovenants );
        ActiveSaveData.SetAscensionLevel( ascensionLevel );

        List<RelicState> relicStates = newCovenants.Cast<RelicState>().ToList();
        foreach ( CovenantState covenant in newCovenants )
        {
            RelicManager.RelicAdded.Dispatch( relicStates, covenant, Team.Type.Monsters );
        }
    }

    public void SetSpChallenge( string challengeId )
    {
        SetSpChallenge( allGameData.FindSpChallengeData( challengeId ) );
    }

    /// <summary>
    /// An unknown ID arrives here as null and changes nothing; otherwise the challenge ID is stored
    /// and its mutators added.
    /// </summary>
    public void SetSpChallenge( SpChallengeData spChallengeData )
    {
        if ( spChallengeData != null )
        {
            ActiveSaveData.SetSpChallengeId( spChallengeData.GetID() );
            var mutators = new List<MutatorState>(spChallengeData.GetMutators().Count);
            foreach ( var mutatorData in spChallengeData.GetMutators() )
            {
                mutators.Add( new MutatorState( mutatorData, mutableRules ) );
            }
            AddMutators( mutators );
        }
    }

    public List<CovenantState> GetCovenants()
    {
        if ( ActiveSaveData == null )
        {
            return new List<CovenantState>();
        }
        return ActiveSaveData.GetCovenants();
    }

    /// <summary>
    /// 0 without a save.
    /// </summary>
    public int GetAscensionLevel()
    {
        return ActiveSaveData?.GetAscensionLevel() ?? 0;
    }

    public bool HasUnlockedFirstCovenant()
    {
        return metagameSaveData.GetMaxAscensionLevel( false ) > 0;
    }

    /// <summary>
    /// TreasureAndTraitorCharacters is always enabled; other types need a covenant with a matching
    /// RelicEffectEnableSpecialCharacters effect.
    /// </summary>
    public bool GetSpecialCharacterEnabled( SpecialCharacterType specialCharacterType )
    {
        if ( specialCharacterType == SpecialCharacterType.TreasureAndTraitorCharacters )
        {
            //for now all types are clumped into this one bucket
            return true;
        }

        var covenants = GetCovenants();
        foreach ( var covenant in covenants )
        {
            var enableCharacters = covenant.GetEffectsOfType<RelicEffectEnableSpecialCharacters>();
            foreach ( var enableCharacter in enableCharacters )
            {
                if ( enableCharacter.SpecialCharacterType == specialCharacterType )
                {
                    return true;
                }
            }
        }
        return false;
    }

    public int GetCovenantCount()
    {
        return GetCovenants().Count;
    }

    public void AddMutator( MutatorData mutatorData )
    {
        MutatorState mutatorState = new MutatorState( mutatorData, mutableRules );
        List<MutatorState> mutators = new List<MutatorState>();
        mutators.Add( mutatorState );
        AddMutators( mutators );
    }

    /// <summary>
    /// Each new mutator is announced with the list of all mutators in the save, not only the new
    /// ones.
    /// </summary>
    public void AddMutators( List<MutatorState> mutatorStates )
    {
        ActiveSaveData.AddMutators( mutatorStates );
        List<RelicState> relicStates = ActiveSaveData.GetMutators().Cast<RelicState>().ToList();
        foreach( MutatorState mutatorState in mutatorStates )
        {
            RelicManager.RelicAdded.Dispatch( relicStates, mutatorState, Team.Type.Monsters );
        }
    }

    /// <summary>
    /// A null or empty list does nothing.
    /// </summary>
    public void AddMutatorsById( List<string> mutatorIds )
    {
        if( mutatorIds.IsNullOrEmpty() == false )
        {
            List<MutatorState> mutators = new List<MutatorState>();
            foreach( var mutatorId in mutatorIds )
            {
                mutators.Add( new MutatorState( allGameData.FindMutatorData( mutatorId ), mutableRules ) );
            }

            AddMutators( mutators );
        }
    }

    /// <summary>
    /// Withdraws only the balance-editing effects from the rules; the state stays in whatever list
    /// holds it.
    /// </summary>
    public void RemoveMutator( RelicState mutator )
    {
        var effects = mutator.GetEffectsOfType<IBalanceEditingRelicEffect>();
        foreach ( var effect in effects )
        {
            mutableRules.RemoveMutation( effect );
        }
    }

    public List<MutatorState> GetMutators()
    {
        if ( ActiveSaveData == null )
        {
            return new List<MutatorState>();
        }
        return ActiveSaveData.GetMutators();
    }

    /// <summary>
    /// Any mutator with RelicEffectEnableGooglyEyes forces the eyes on; otherwise the preference
    /// decides, and without a preferences manager the answer is false.
    /// </summary>
    public bool ShowGooglyEyes()
    {
        var mutators = GetMutators();
        foreach ( var mutator in mutators )
        {
            var effects = mutator.GetEffectsOfType<RelicEffectEnableGooglyEyes>();
            if ( effects.Count > 0 )
            {
                return true;
            }
        }
        return GameObjectUtil.OrNull( GetPreferencesManager() )?.GooglyEyesEnabled ?? false;
    }

    public int GetMutatorCount()
    {
        return GetMutators().Count;
    }

    public int GetMaxMutatorCount()
    {
        return GetBalanceData().GetMaxMutatorCount();
    }

    public void SetRunDLCs( List<DLC> dlcList )
    {
        ActiveSaveData.SetEnabledDlcs( dlcList );
    }

    public RelicModifiedRules GetRelicModifiedRules()
    {
        return ActiveSaveData.GetRelicModifiedRules();
    }

    /// <summary>
    /// The stored value passes if it is the literal random or names a class that is unlocked with
    /// its DLC toggled on; anything else returns null.
    /// </summary>
    public string GetLastSelectedClass()
    {
        var lastSelectedClass = metagameSaveData.lastSelectedClassID;
        return lastSelectedClass == "random" || IsUnlockedAndAvailableWhenStartingRun( allGameData.FindClassData( lastSelectedClass ) ) ? lastSelectedClass : null;
    }

    public string GetLastSelectedSubClass()
    {
        var lastSelectedSubClass = metagameSaveData.lastSelectedSubClassID;
        return lastSelectedSubClass == "random" || IsUnlockedAndAvailableWhenStartingRun( allGameData.FindClassData( lastSelectedSubClass ) ) ? lastSelectedSubClass : null;
    }

    public int GetLastSelectedMainChampionIndex()
    {
        return metagameSaveData.lastSelectedMainChampionIndex;
    }

    public int GetLastSelectedSubChampionIndex()
    {
        return metagameSaveData.lastSelectedSubChampionIndex;
    }

    public void SetClassSelectState(StartingConditions startingConditions)
    {
        metagameSaveData.SetClassSelectState(startingConditions);
    }

    /// <summary>
    /// A new list in the order collected relics, covenants, mutators; edits to it do not reach the
    /// save.
    /// </summary>
    public List<RelicState> GetAllRelics()
    {
        List<RelicState> allRelics = new List<RelicState>();
        allRelics.AddRange ( GetCollectedRelics() );
        allRelics.AddRange ( GetCovenants() );
        allRelics.AddRange ( GetMutators() );
        return allRelics;
    }

    public int GetCurrentBranch()
    {
        return ActiveSaveData.GetCurrentBranch();
    }

    /// <summary>
    /// The choice is also recorded on the run state for the current distance.
    /// </summary>
    public void SetCurrentBranch( int branch )
    {
        ActiveSaveData.SetCurrentBranch( branch );
        GetRunState()?.SetChosenBranchAtCurrentDistance( branch );
    }

    public RoomData GetDefaultRoom()
    {
        return defaultRoom;
    }

    public RoomData GetDefaultTreasureRoom()
    {
        return defaultTreasureRoom;
    }

    public RunState GetRunState()
    {
        return ActiveSaveData?.GetRunState();
    }

    /// <summary>
    /// -1 without a run state.
    /// </summary>
    public int GetRunLength()
    {
        return GetRunState()?.GetRunLength() ?? -1;
    }

    /// <summary>
    /// When the final node requires the Hellforged DLC it is left out: a 9-node run ending in such
    /// a node reports 8.
    /// </summary>
    public int GetRunLengthWithoutHellforgedBoss()
    {
        RunState rs = GetRunState();
        if (rs == null) 
        {
            return -1;
        }

        int runLength = rs.GetRunLength();

        NodeState lastNodeState = rs.GetNodeStateAtDistance(runLength - 1);

        if (lastNodeState?.RequiresHellforgedDlc == true) 
        {
            runLength--;
        }

        return runLength;
    }

    /// <summary>
    /// Read from the starting conditions, so false without a save.
    /// </summary>
    public bool IsFtueRun => GetStartingConditions().IsFtueRun;

    /// <summary>
    /// First-time runs take their RunData from a separate balance entry.
    /// </summary>
    public RunData GetRunData()
    {
        return GetBalanceData().GetRunData(IsFtueRun);
    }

    /// <summary>
    /// -1 without a run state, which GetScenarioData treats as no scenario.
    /// </summary>
    public int GetCurrentDistance()
    {
        return GetRunState()?.GetCurrentDistance() ?? -1;
    }

    public int GetDisplayDistance()
    {
        return GetDisplayDistance(GetCurrentDistance(), GetGameSequence());
    }

    /// <summary>
    /// Example: at distance 2 during BattlePostCombatRewards the display shows 2; in any other
    /// sequence it shows 3.
    /// </summary>
    public static int GetDisplayDistance(int currentDistance, SaveData.GameSequence sequence)
    {
        if(sequence == SaveData.GameSequence.BattlePostCombatRewards)
        {
            // SaveData's current distance is already updated to post-battle rewards
            currentDistance -= 1;
        }

        // Displayed distances are 1-based
        return currentDistance + 1;
    }

    public bool HasCurrentScenario()
    {
        return GetCurrentScenarioData() != null;
    }

    /// <summary>
    /// The test scenario overrides everything. Distance -1 and distances past the run data return
    /// null. A stored scenario index of -1 resets the active save on the spot, discarding the run,
    /// and also returns null.
    /// </summary>
    public ScenarioData GetScenarioData( int distance )
    {
        if (InTestScenario)
        {
            return testScenario;
        }

        if ( distance == -1 )
        {
            return null;
        }

        RunState runState = GetRunState();
        RunData runData = GetRunData();

        if (distance >= runData.GetNumDistances())
        {
            return null;
        }

        NodeDistanceData distanceData = runData.GetDistanceData(distance);
        int scenarioIndex = runState.GetScenarioIndex(distance);

        if (scenarioIndex == -1)
        {
            ResetSave();
            return null;
        }

        return distanceData.GetScenarioData(scenarioIndex);
    }

    public ScenarioData GetCurrentScenarioData()
    {
        if (InTestScenario)
        {
            return testScenario;
        }

        return GetScenarioData(GetCurrentDistance());
    }

    /// <summary>
    /// Clamped to 0 through GetMaxTowerHP, so a stored value above a maximum that has since fallen
    /// reads as the new maximum.
    /// </summary>
    public int GetTowerHP()
    {
        if ( ActiveSaveData == null )
        {
            return 0;
        }
        return Mathf.Clamp( ActiveSaveData.GetTowerHP(), 0, GetMaxTowerHP() );
    }

    /// <summary>
    /// Clamps, stores and signals. Healing is counted only when HP rises from above 0: 20 to 25
    /// adds 5 to PyreHealingDone, while 0 to 5 adds nothing.
    /// </summary>
    private void SetTowerHP(int setHP)
    {
        setHP = Mathf.Clamp(setHP, 0, GetMaxTowerHP());
        int prevHp = GetTowerHP();

        ActiveSaveData.SetTowerHP(setHP);

        pyreHPChangedSignal?.Dispatch( new PyreHPChangedSignalData { newHP = setHP, totalHP = GetMaxTowerHP(), prevHP = prevHp } );

        if( setHP > prevHp && prevHp > 0)
        {
            IncrementRunStat( RunStat.StatType.PyreHealingDone, setHP - prevHp );
        }
    }

    /// <summary>
    /// The sum is clamped before SetTowerHP, so -10 at 4 HP lands on 0.
    /// </summary>
    public void AdjustTowerHP(int amount)
    {
        int updatedHp = Mathf.Clamp(GetTowerHP() + amount, 0, GetMaxTowerHP());

        Log.Verbose(LogGroups.Gameplay, $"Adjusting health by {updatedHp}");
        SetTowerHP(updatedHp);
    }

    /// <summary>
    /// Stored maximum plus relic max-health bonuses, recomputed on every call; 0 without a save.
    /// </summary>
    public int GetMaxTowerHP()
    {
        if ( ActiveSaveData == null )
        {
            return 0;
        }
        int additionalHp = GetAdditionalMaxHpFromRelics();

        return ActiveSaveData.GetMaxTowerHP() + additionalHp;
    }

    /// <summary>
    /// Sends the current HP as both previous and new value, so only the reported maximum can differ
    /// from before.
    /// </summary>
    public void RefreshMaxHP()
    {
        var prevHp = GetTowerHP();
        pyreHPChangedSignal.Dispatch( new PyreHPChangedSignalData { newHP = prevHp, totalHP = GetMaxTowerHP(), prevHP = prevHp } );
    }

    /// <summary>
    /// The combat manager's value wins when it reports one; otherwise the base attack is shown.
    /// </summary>
    public int GetDisplayedPyreAttack()
    {
        if (combatManager != null && combatManager.TryGetPyreAttack(out int combatManagerAttack))
        {
            return combatManagerAttack;
        }
        
        return GetBasePyreAttack();
    }

    /// <summary>
    /// Without a relic manager the raw balance value is returned; otherwise relic modifiers apply,
    /// with notifyRelicTriggers passed on.
    /// </summary>
    public int GetBasePyreAttack(bool notifyRelicTriggers = false)
    {
        int bareAttackDamage = allGameData.GetBalanceData().GetTowerAttackDamage();
        
        return relicManager == null ? bareAttackDamage : relicManager.ApplyTowerDamageDealtModifiedRelicEffects(bareAttackDamage, notifyRelicTriggers, null );
    }

    /// <summary>
    /// One attack plus one per stack of the multistrike status on the pyre: 2 stacks give 3
    /// attacks.
    /// </summary>
    public int GetDisplayedPyreNumAttacks()
    {
        int bonusPyreStrikes = relicManager != null ? relicManager.GetPyreStatusEffectCount("multistrike") : 0;
        return 1 + bonusPyreStrikes;
    }

    /// <summary>
    /// Items without a linked class, and every item in a multiplayer run, count as unlocked.
    /// Otherwise the class must be unlocked, unless skipClassUnlockedCheck is set, and its level
    /// must reach the item's unlock level.
    /// </summary>
    public bool IsUnlocked(IUnlockableData item, bool skipClassUnlockedCheck = false)
    {
        ClassData linkedClass = item?.GetLinkedClass();
        if (linkedClass == null)
        {
            return true;
        }

        if (IsMultiplayerRun())
        {
            return true;
        }

        return IsUnlocked(linkedClass, skipClassUnlockedCheck) && 
            GetClassLevel( linkedClass.GetID() ) >= item.GetUnlockLevel();
    }

    /// <summary>
    /// Same rule for cards, but without the multiplayer exception; a card with no linked class ID
    /// counts as unlocked.
    /// </summary>
    public bool IsUnlocked( CardState card, bool skipClassUnlockedCheck = false )
    {
        ClassData linkedClass = card.GetLinkedClassID() != null ? allGameData.FindClassData( card.GetLinkedClassID() ) : null;
        if ( linkedClass == null )
        {
            return true;
        }

        return IsUnlocked( linkedClass, skipClassUnlockedCheck ) &&
            GetClassLevel( linkedClass.GetID() ) >= card.GetUnlockLevel();
    }

    /// <summary>
    /// skipClassUnlockedCheck short-circuits everything, even for a null class.
    /// </summary>
    public bool IsUnlocked(ClassData classData, bool skipClassUnlockedCheck = false)
    {
        return skipClassUnlockedCheck || classData != null && metagameSaveData.GetClassUnlocked(classData, this);
    }

    /// <summary>
    /// Stricter than IsUnlocked: the class's required DLC must also be toggled on in the metagame.
    /// </summary>
    public bool IsUnlockedAndAvailableWhenStartingRun(ClassData classData)
    {
        return classData != null && metagameSaveData.GetClassUnlocked( classData, this ) && IsDlcAvailableWhenStartingRun( classData.GetRequiredDlc() );
    }

    /// <summary>
    /// Multiplayer runs accept any choice. Champion 0 needs only the class; any other index also
    /// needs the class level to reach the alternate champion unlock level.
    /// </summary>
    public bool IsUnlocked(ClassData classData, int championIndex)
    {
        if ( IsMultiplayerRun() )
        {
            //don't need the complicated check below, we're just trying to display all the data the player self-chose
            return true;
        }

        if ( classData == null || IsUnlocked(classData) == false )
        {
            return false;
        }

        if ( championIndex == 0 )
        {
            return true;
        }

        return GetClassLevel( classData.GetID() ) >= GetBalanceData().GetAlternateChampionUnlockLevel();
    }

    /// <summary>
    /// Only classes with no required DLC are checked.
    /// </summary>
    public bool HasUnlockedAllNonDlcClasses()
    {
        foreach ( ClassData classData in GetBalanceData().GetClassDatas() )
        {
            if ( classData.GetRequiredDlc() == DLC.None && IsUnlocked( classData ) == false )
            {
                return false;
            }
        }
        return true;
    }

    public List<ClassData> GetClassDatasWithDlcInstalled()
    {
        return GetBalanceData().GetClassDatas().Where( cd => IsDlcInstalled( cd.GetRequiredDlc() ) ).ToList();
    }

    public List<ClassData> GetClassDatasWithDlcAvailableWhenStartingRun()
    {
        return GetBalanceData().GetClassDatas().Where( cd => IsDlcAvailableWhenStartingRun( cd.GetRequiredDlc() ) ).ToList();
    }

    public int GetTrackedValue( MetagameSaveData.TrackedValue value )
    {
        return metagameSaveData.GetTrackedValue( value );
    }

    /// <summary>
    /// Temporarily selects the requested slot so ActiveSaveData can be read, then restores the
    /// previous selection. A run counts when the save exists, reports IsSetUp and has left the
    /// Initial sequence, unless allowInitialGameSequence waives that last check. In PreviewMode the
    /// preview copy is inspected whichever slot is requested.
    /// </summary>
    public bool HasRun(RunType runType = RunType.None, string sharecode = "", bool allowInitialGameSequence = false)
    {
        RunType oldRunType = activeRunType;
        string oldSharecode = activeSharecode;
        if (runType != RunType.None)
        {
            activeRunType = runType;
            activeSharecode = sharecode;
        }

        SaveData saveData = ActiveSaveData;

        activeRunType = oldRunType;
        activeSharecode = oldSharecode;

        return saveData != null && (saveData.GetGameSequence() != SaveData.GameSequence.Initial || allowInitialGameSequence) && saveData.IsSetUp();
    }

    /// <summary>
    /// A state with no save counts as alive, because the sequence then reads Initial.
    /// </summary>
    public bool IsAlive()
    {
        return GetGameSequence() != SaveData.GameSequence.GameOver;
    }

    /// <summary>
    /// Post-combat rewards still count as being in battle.
    /// </summary>
    public bool IsInBattle()
    {
        return GetGameSequence() == SaveData.GameSequence.InBattle || GetGameSequence() == SaveData.GameSequence.BattlePostCombatRewards;
    }

    public bool IsInBattleIntro()
    {
        return GetGameSequence() == SaveData.GameSequence.BattleIntro;
    }

    /// <summary>
    /// Without a save the sequence reads Initial, so this is false.
    /// </summary>
    public bool IsInActiveGameplay()
    {
        return GetGameSequence() != SaveData.GameSequence.GameOver && GetGameSequence() != SaveData.GameSequence.Initial;
    }

    public SaveData.GameSequence GetGameSequence()
    {
        return ActiveSaveData?.GetGameSequence() ?? SaveData.GameSequence.Initial;
    }

    /// <summary>
    /// Setting the current sequence again does nothing: no signal and no save. Otherwise the signal
    /// fires before Save, which updates score and run time in memory even when writeToFile is
    /// false.
    /// </summary>
    public void SetGameSequence(SaveData.GameSequence setGameSequence, bool writeToFile = true)
    {
        SaveData.GameSequence previousSequence = GetGameSequence();
        if (previousSequence != setGameSequence)
        {
            Log.Verbose(LogGroups.Gameflow, $"Changing GameSequence from {previousSequence} to {setGameSequence}.");

            ActiveSaveData.SetGameSequence(setGameSequence);
            gameSequenceChangedSignal?.Dispatch();
            Save(writeToFile);
        }
    }

    /// <summary>
    /// The sequence change is not written yet; the battle is recorded at the current distance
    /// before AdvanceToNextNode moves past it, end-of-battle relic effects apply, and one write
    /// then covers it all. In a test scenario only the sequence changes.
    /// </summary>
    public void BattleComplete()
    {
        SetGameSequence(SaveData.GameSequence.BattlePostCombatRewards, writeToFile: false);

        if (InTestScenario == false)
        {
            if (HasCurrentScenario())
            {
                int distance = GetCurrentDistance();
                ActiveSaveData.RecordBattleComplete(distance, GetRunState().GetScenarioIndex(distance), turnsLasted, totalWaves, GetCurrentScenarioData().GetDifficulty(), GetAllGameData());

            }
            AdvanceToNextNode();
            relicManager.ApplyEndOfBattleRelicEffects();
            Save();
        }
    }

    /// <summary>
    /// endPercent is the boss's remaining HP fraction: 30 of 120 gives 0.25. A reported maximum of
    /// 0 is treated as 1 of 1, giving 1.0 instead of a division by zero.
    /// </summary>
    public void BattleLost()
    {
        if( HasCurrentScenario() )
        {
            int curHp = 0;
            int maxHp = 0;

            combatManager.GetBossHPAtGameLoss( out curHp, out maxHp );

            if( maxHp == 0 )
            {
                curHp = 1;
                maxHp = 1;
            }

            float endPercent = ( float )curHp / ( float )maxHp;

            int distance = GetCurrentDistance();

            ActiveSaveData.RecordBattleLost(distance, GetRunState().GetScenarioIndex(distance), turnsLasted, totalWaves, endPercent, GetCurrentScenarioData().GetDifficulty(), GetAllGameData());
        } 
    }

    public int GetGold()
    {
        return ActiveSaveData?.GetGold() ?? 0;
    }

    /// <summary>
    /// The stored value never drops below 0. In PreviewMode nothing else happens; otherwise a rise
    /// not caused by a reset adds to GoldEarned, and the gold and pyre attack signals fire.
    /// </summary>
    public void SetGold(int setGold, bool isTotalReset = false)
    {
        int prevGold = ActiveSaveData.GetGold();

        ActiveSaveData.SetGold(Mathf.Max(0, setGold));
        if (!PreviewMode)
        {
            if (!isTotalReset && setGold > prevGold)
            {
                IncrementRunStat(RunStat.StatType.GoldEarned, setGold - prevGold);
            }

            Log.Verbose(LogGroups.Gameplay, $"Adjusting gold by {prevGold} => {setGold}");
            goldChangedSignal.Dispatch( new GoldChangedSignalData { prevGold = prevGold, newGold = setGold, IsTotalReset = isTotalReset } );
            pyreAttackChangedSignal.Dispatch(GetDisplayedPyreAttack(), GetDisplayedPyreNumAttacks());
        }
    }

    /// <summary>
    /// Only positive rewards change: multiplied by the GoldRewardMultiplier rule, floored, rounded
    /// to the nearest 5 and raised to at least 5. Example: 37 at 1.5 gives 55.5, floored to 55,
    /// which stays 55; 12 gives 2.4 fives, rounded to 10; 2 rounds to 0 and becomes 5. An integer
    /// divided by 5.0 never ends in .5, so Math.Round never meets a tie.
    /// </summary>
    public int GetAdjustedGoldAmount(int amount, bool isReward = false)
    {
        if (isReward && amount > 0)
        {
            float goldRewardMultiplier = mutableRules.GetRule(MutableRules.Condition.GoldRewardMultiplier, 1f, 0f, float.MaxValue);
            amount = Mathf.FloorToInt(amount * goldRewardMultiplier);
            amount = ((int)Math.Round(amount / 5.0)) * 5;

            if (amount < 5)
            {
                amount = 5;
            }
        }
        return amount;
    }

    /// <summary>
    /// Returns the amount actually applied after any reward adjustment; zero changes nothing and
    /// fires no signal.
    /// </summary>
    public int AdjustGold( int amount, bool isReward = false )
    {
        amount = GetAdjustedGoldAmount(amount, isReward);

        if( amount != 0 )
        {
            int curGold = GetGold();
            int updatedGold = curGold + amount;

            SetGold( updatedGold );
        }

        return amount;
    }

    public bool CanAfford(int cost)
    {
        return GetGold() >= cost;
    }

    /// <summary>
    /// Multiplayer runs and test scenarios report every message as already seen.
    /// </summary>
    public bool HasSeenOneTimeMessage(OneTimeMessage message)
    {
        if ( IsMultiplayerRun() )
        {
            return true;
        }

        if( InTestScenario )
        {
            return true;
        }
        return metagameSaveData.HasSeenOneTimeMessage(message);
    }

    /// <summary>
    /// Saves only when MarkOneTimeMessageComplete returns true.
    /// </summary>
    public void MarkOneTimeMessageComplete( OneTimeMessage message )
    {
        if( metagameSaveData.MarkOneTimeMessageComplete( message ) )
        {
            StartSavingMetagame(MetagameSaveFileName);
        }
    }

    public int GetNumBattlesWon()
    {
        return ActiveSaveData.GetNumBattlesWon();
    }

    public int GetScore()
    {
        return ActiveSaveData.GetScore( allGameData.GetBalanceData() );
    }

    public List<CompletedBattleRecord> GetBattleRecords()
    {
        return ActiveSaveData.GetBattleRecords();
    }

    public CompletedBattleRecord GetBattleRecord( int battleIndex )
    {
        return ActiveSaveData.GetBattleRecord( battleIndex );
    }

    public bool IsVictorious()
    {
        return ActiveSaveData.IsVictorious( this );
    }

    public VictoryType GetVictoryType()
    {
        return ActiveSaveData.GetVictoryType( this );
    }

    public int GetCombatScore()
    {
        return ActiveSaveData.GetCombatScore();
    }

    public void AdjustCombatScore( int score )
    {
        int curScore = ActiveSaveData.GetCombatScore();
        ActiveSaveData.SetCombatScore( curScore + score );
    }

    public void ResetCombatScore()
    {
        ActiveSaveData.SetCombatScore(0);
    }

    // The latest setting.  May not be in effect yet
    public void SetActiveTimingLudacrisMode(bool setActiveTimingLudacrisMode)
    {
        // SetupRun switches ludacris mode off at the start of each run.
        activeTimingLudacrisMode = setActiveTimingLudacrisMode;
        gameSpeedChangedSignal?.Dispatch();
    }

    public void SetActiveTimingBattleModeAutoplay(bool setActiveTimingBattleModeAutoplay)
    {
        activeTimingBattleModeAutoplay = setActiveTimingBattleModeAutoplay;
        gameSpeedChangedSignal?.Dispatch();
    }

    public bool IsAutoplayMode => activeTimingBattleModeAutoplay;

    private bool activeTimingLudacrisMode = false;
    private bool activeTimingBattleModeAutoplay = false;

    /// <summary>
    /// Entering takes the snapshot before _previewMode is set, so CreatePreviewCopy runs on the
    /// live save, and logging drops to errors only until the mode is left. Leaving restores the
    /// level but keeps the copy, which ActiveSaveData ignores once the flag is false. Setting the
    /// current value again changes nothing.
    /// </summary>
    public bool PreviewMode
    {
        get { return _previewMode; }
        set
        {
            if ( _previewMode != value )
            {
                if ( value )
                {
                    _logLevel = Log.LogLevel;
                    Log.LogLevel = LogLevel.ErrorsOnly;
                    previewSaveData = ActiveSaveData.CreatePreviewCopy();
                }
                else
                {
                    Log.LogLevel = _logLevel;
                }
            }
            _previewMode = value;
        }
    }

    public void ToggleGameSpeed()
    {
        preferencesManager.ToggleGameSpeed( GetActiveGameSpeed(), IsBattleMode() );
        gameSpeedChangedSignal?.Dispatch();
    }

    /// <summary>
    /// PreviewMode always runs Instant. In battle mode, autoplay or ludacris mode means SuperUltra,
    /// and otherwise the preference is raised to at least Ultra, so Fast becomes Ultra. Ludacris
    /// mode otherwise moves one step up: Normal to Fast, Fast to Ultra, Ultra to SuperUltra, while
    /// SuperUltra and Instant stay.
    /// </summary>
    public GameSpeed GetActiveGameSpeed()
    {
        if( PreviewMode )
        {
            return GameSpeed.Instant;
        }
        else
        {
            GameSpeed easyPreferenceGameSpeed = GameSpeed.Normal;
            if( preferencesManager )
            {
                easyPreferenceGameSpeed = preferencesManager.GameSpeedMode;
            }

            if( IsBattleMode() )
            {
                if( IsAutoplayMode || activeTimingLudacrisMode )
                {
                    return GameSpeed.SuperUltra;
                }

                // Larger value is faster
                easyPreferenceGameSpeed = (GameSpeed)Mathf.Max( (int)easyPreferenceGameSpeed, (int)GameSpeed.Ultra );
            }

            if( activeTimingLudacrisMode )
            {
                switch( easyPreferenceGameSpeed )
                {
                    case GameSpeed.Normal:
                        return GameSpeed.Fast;

                    case GameSpeed.Fast:
                        return GameSpeed.Ultra;

                    case GameSpeed.Ultra:
                        return GameSpeed.SuperUltra;
                }
            }

            return easyPreferenceGameSpeed;
        }
    }

    /// <summary>
    /// Battle-mode autoplay uses SuperUltra timing directly; every other case maps the active
    /// speed, with unlisted values getting normal timing.
    /// </summary>
    public BalanceData.TimingData GetActiveTiming()
    {
        if( IsBattleMode() && IsAutoplayMode )
        {
            return allGameData.GetBalanceData().GetSuperUltraTimingData();
        }
        else
        {
            switch( GetActiveGameSpeed() )
            {
                case GameSpeed.Fast:
                    return allGameData.GetBalanceData().GetFastTimingData();

                case GameSpeed.Ultra:
                    return allGameData.GetBalanceData().GetUltraTimingData();

                case GameSpeed.SuperUltra:
                    return allGameData.GetBalanceData().GetSuperUltraTimingData();

                case GameSpeed.Instant:
                    return allGameData.GetBalanceData().GetInstantTimingData();

                case GameSpeed.Normal:
                default:
                    return allGameData.GetBalanceData().GetNormalTimingData();
            }
        }
    }

    /// <summary>
    /// Needs the platform services provider to have arrived; the display-name getter below does
    /// too.
    /// </summary>
    public string GetAnalyticsUserId()
    {
        return platformServices.GetPlayerUniquePlatformID();
    }

    public string GetAnalyticsUserFriendlyName()
    {
        return platformServices.GetPlayerDisplayName();
    }

    public List<string> GetRecentSharecodes()
    {
        return metagameSaveData.GetRecentSharecodes();
    }

    /// <summary>
    /// Recorded in the metagame and saved; LoadMetagameAsync builds share slots from this list.
    /// </summary>
    public void AddRecentSharecode(string sharecode)
    {
        metagameSaveData.AddRecentSharecode(sharecode, this);
        StartSavingMetagame(MetagameSaveFileName);
    }

    public string GetStoryState()
    {
        return ActiveSaveData?.GetStoryState() ?? string.Empty;
    }

    public void SetStoryState(string state)
    {
        ActiveSaveData.SetStoryState(state);
    }

    public void SetEventCachedCardState( CardState cardState )
    {
        ActiveSaveData.SetEventCachedCardState( cardState );
    }

    public CardState GetEventCachedCardState()
    {
        return ActiveSaveData?.GetEventCachedCardState();
    }

    public int GetRelicBattleCount(RelicState relicState)
    {
        if (ActiveSaveData == null)
        {
            return 0;
        }

        return ActiveSaveData.GetRelicBattleCount(relicState);
    }

    public StoryRecord GetStoryRecord()
    {
        return ActiveSaveData.GetStoryRecord();
    }

    /// <summary>
    /// Post-battle rewards are filed at branch -2, the location GeneratePostBattleRewards activates
    /// them at.
    /// </summary>
    public List<RewardState> GetPostBattleRewardsAtDistance(int distance)
    {
        return ActiveSaveData.GetRewardStates(new RewardState.Location(distance, -2));
    }

    public List<RewardState> GetRewardsAtDistance(RewardState.Location location, bool unclaimedOnly = false)
    {
        return ActiveSaveData.GetRewardStates(location, unclaimedOnly);
    }

    public List<MerchantGoodState> GetMerchantGoodsAtDistance(RewardState.Location location, bool activeOnly = false)
    {
        return ActiveSaveData.GetMerchantGoodStates(location, activeOnly);
    }

    public StoryEventState GetStoryEventAtDistance(int distance, int index)
    {
        return ActiveSaveData.GetStoryEventAtIndex(distance, index);
    }

    public bool HasStoryEventAtDistance(int distance, int index)
    {
        return ActiveSaveData.HasStoryEventAtIndex(distance, index);
    }

    /// <summary>
    /// A collectable relic whose required DLC is not enabled for this run is dropped; relics of
    /// other types are always stored, and DLC.None counts as enabled.
    /// </summary>
    public void AddPregeneratedRelicReward( IRewardGiver giver, RewardState.Location location, RelicRewardData relicReward, bool fromReroll = false )
    {
        RelicData relicData = relicReward.GetRelicData();
        bool relicRequiredDLCIsNotActive = false;

        if( relicData is CollectableRelicData collectableRelic )
        {
            DLC relicRequiredDLC = collectableRelic.GetRequiredDLC();
            if ( IsDlcEnabledForCurrentRun(relicRequiredDLC) == false )
            {
                relicRequiredDLCIsNotActive = true;
            }
        }

        if( relicRequiredDLCIsNotActive == false )
        {
            ActiveSaveData.AddPregeneratedRelicReward( giver, location, relicReward, fromReroll );
        }
    }

    /// <summary>
    /// Same DLC gate as the overload above, for a bare relic.
    /// </summary>
    public void AddPregeneratedRelicReward( IRewardGiver giver, RewardState.Location location, RelicData relicData, bool fromReroll = false )
    {
        bool relicRequiredDLCIsNotActive = false;

        if ( relicData is CollectableRelicData collectableRelic )
        {
            DLC relicRequiredDLC = collectableRelic.GetRequiredDLC();
            if ( IsDlcEnabledForCurrentRun( relicRequiredDLC ) == false )
            {
                relicRequiredDLCIsNotActive = true;
            }
        }

        if ( relicRequiredDLCIsNotActive == false )
        {
            ActiveSaveData.AddPregeneratedRelicReward( giver, location, relicData, fromReroll );
        }
    }

    public List<SaveData.PregeneratedRelicReward> GetPregeneratedRelicRewards()
    {
        return ActiveSaveData.GetPregeneratedRelicRewards();
    }

    public List<SaveData.PregeneratedRelicReward> GetRerolledPregeneratedRelicRewards()
    {
        return ActiveSaveData.GetRerolledPregeneratedRelicRewards();
    }

    /// <summary>
    /// Only while the merchant screen exists: true when at least 3 rerolled rewards were
    /// pregenerated for the current distance and branch, so 2 gives false. Elsewhere rerolling is
    /// allowed.
    /// </summary>
    public bool CanRerollItems()
    {
        if( screenManager?.GetScreen( ScreenName.Merchant ) != null )
        {
            int rerollCount = 0;
            foreach ( var reward in GetRerolledPregeneratedRelicRewards() )
            {
                var rewardLoc = reward.id.location;
                if ( rewardLoc.Distance == GetCurrentDistance() && rewardLoc.Branch == GetCurrentBranch() )
                {
                    ++rerollCount;
                }
            }

            return rerollCount >= 3;
        }

        return true;
    }

    /// <summary>
    /// Clears active goods at the location, then removes common enhancers from excludedItems,
    /// changing the caller's list, so they may be offered again; services are not regenerated and
    /// the reroll pools are used.
    /// </summary>
    public void RerollMerchantGoodsAtCurrentDistance( RewardState.Location location, List<MerchantGoodState> excludedItems )
    {
        ActiveSaveData.ClearMerchantGoodStates( location, true );

        // Common enhancers may be offered again after a reroll
        for ( int i = excludedItems.Count - 1; i >= 0; --i )
        {
            var item = excludedItems[i];
            if ( item.RewardData is EnhancerRewardData enhancer && enhancer.GetRarity() == CollectableRarity.Common )
            {
                excludedItems.RemoveAt( i );
            }
        }

        Log.Verbose( LogGroups.Gameflow, $"Reroll merchant items at {location}" );
        GenerateMerchantGoodsAtDistance( location.Distance, location.Branch, location.Index, generateServices: false,
            excludedStates: excludedItems, fromReroll: true );
    }

    /// <summary>
    /// Marks rewards and merchant goods recorded at branch -1 of the current distance as unclaimed.
    /// </summary>
    public void ResetNode()
    {
        GetRewardsAtDistance(new RewardState.Location(GetCurrentDistance(), -1)).ForEach(r => r.UnclaimReward ());
        GetMerchantGoodsAtDistance(new RewardState.Location(GetCurrentDistance(), -1)).ForEach(r => r.UnclaimReward ());
    }

    /// <summary>
    /// Moves one distance on and advances RandomManager to the next node; rewards and goods are
    /// generated only while the new distance is inside the run, so stepping past the last node
    /// generates nothing.
    /// </summary>
    public void AdvanceToNextNode()
    {
        RunState runState = GetRunState();
        runState.IncrementDistance();
        RandomManager.AdvanceToNextNode();

        if (runState.GetCurrentDistance() < GetRunLength())
        {
            GenerateRewardsForCurrentDistance();
            GetMerchantGoodsAtDistance(new RewardState.Location(GetCurrentDistance(), -1)).ForEach(r => r.UnclaimReward ());
        }
    }

    /// <summary>
    /// Trials and bosses come first for every distance; then, per distance and branch, random nodes
    /// resolve, story events are drawn and relic rewards pregenerated. Only after that first pass
    /// do reroll rewards follow, then the rewards for the starting distance.
    /// </summary>
    public void SetupNodes()
    {
        int runLength = GetRunState().GetRunLength();
        GenerateTrials();
        GenerateBosses();

        for (int i = 0; i < runLength; i++)
        {
            int numBranches = GetRunState().GetNumBranchesAtDistance(i);
            for (int j = 0; j < numBranches; j++)
            {
                ResolveRandomMapNodesAtDistance(i, j, out List<MapNodeData> resolvedNodes);

                GetRunState().AddRandomizedMapNodesToDistance(i, j, resolvedNodes);
                GenerateStoryEventsAtDistance(i, j);
                GenerateRelicRewardsAtDistance(i, j, numBranches);
            }
        }

        // Reroll rewards need the normal rewards to be generated so we can avoid exact copies of what is already generated if possible
        for (int i = 0; i < runLength; i++)
        {
            int numBranches = GetRunState().GetNumBranchesAtDistance(i);
            for (int j = 0; j < numBranches; j++)
            {
                GenerateRerollRelicRewardsAtDistance(i, j);
            }
        }

        // Simulate having played the intro distance so that the first node at 0 is generated too.
        GenerateRewardsForCurrentDistance();
    }

    /// <summary>
    /// Covers every branch at the current distance, node rewards before merchant goods.
    /// </summary>
    public void GenerateRewardsForCurrentDistance()
    {
        RunState runState = GetRunState();
        int distance = runState.GetCurrentDistance();
        for (int branch = 0; branch < runState.GetNumBranchesAtDistance(distance); branch++)
        {
            GenerateNodeRewardsAtDistance(distance, branch);
            GenerateMerchantGoodsAtDistance(distance, branch);
        }
    }

    /// <summary>
    /// Per-container record of nodes already rolled; cleared when branch 0 of a distance starts, so
    /// duplicate checks span all branches of one distance.
    /// </summary>
    private Dictionary<RandomMapDataContainer, List<MapNodeData>> toProcessRandomNodes = new Dictionary<RandomMapDataContainer, List<MapNodeData>>();
    /// <summary>
    /// Containers that require the Hellforged DLC roll only on branch 0. Each container gets up to
    /// 20 rolls: a null roll ends without adding a node, a roll is rejected only if the container
    /// disallows duplicates and already produced it, and 20 rejections log an error and add
    /// nothing.
    /// </summary>
    private void ResolveRandomMapNodesAtDistance( int distance, int branch, out List<MapNodeData> outNodes )
    {
        outNodes = new List<MapNodeData>();

        if( branch == 0 )
        {
            toProcessRandomNodes.Clear();
        }

        List<RandomMapDataContainer> randomNodesAtDistance = GetRunState().RandomMapNodesAtDistance(distance, branch);

        NodeState nodeStateAtDistance = GetRunState().GetNodeStateAtDistance( distance );

        foreach( var node in randomNodesAtDistance )
        {
            if( node.GetRequiredDlc() == DLC.Hellforged && branch != 0 )
            {
                continue;
            }

            if( toProcessRandomNodes.TryGetValue( node, out var existingRolledNodes ) == false )
            {
                existingRolledNodes = new List<MapNodeData>();
                toProcessRandomNodes.Add( node, existingRolledNodes );
            }

            bool rolledNewNode = false;
            const int maxTries = 20;
            for( int i = 0; i < maxTries; i++ )
            {
                MapNodeData mapNode = node.GetMapNodeData(this, relicManager, outNodes);
                if (mapNode == null)
                {
                    rolledNewNode = true;
                    break;
                }

                if (!node.DisallowDuplicatesOnSameSection || !existingRolledNodes.Contains( mapNode ))
                {
                    existingRolledNodes.Add( mapNode );
                    outNodes.Add( mapNode );
                    rolledNewNode = true;
                    break;
                }
            }

            if( !rolledNewNode )
            {
                Log.Error( LogGroups.Gameplay, $"Failed to generate unique randomized nodes for '{branch}' at distance '{distance}'." );
            }
        }
    }

    /// <summary>
    /// Pregenerates relic rewards in five sections: map node rewards and merchant rewards for this
    /// branch, the trial reward on branch 0 when it is a RelicPoolRewardData, story events with
    /// their followups on the last branch, and mutator post-battle rewards on branch 0.
    /// </summary>
    private void GenerateRelicRewardsAtDistance(int distance, int branch, int numBranches)
    {
        { // map nodes
            List<RewardNodeData> rewardList = GetRunState().RewardsAtDistance(distance, branch);

            foreach (RewardNodeData nodeData in rewardList)
            {
                if (nodeData != null)
                {
                    // The index counts each reward's position within its node's reward list.
                    int i = 0;
                    foreach( RewardData reward in nodeData.GetRewards() )
                    {
                        reward.PregenerateRelicRewards(nodeData, new RewardState.Location(distance, branch, i), this);
                        ++i;
                    }
                }
            }
        }

        { // merchants
            List<MerchantData> merchantList = GetRunState().MerchantsAtDistance(distance, branch);
            foreach ( var merchant in merchantList )
            {
                for ( int i = 0; i < merchant.GetNumRewards(); ++i )
                {
                    merchant.GetReward( i ).RewardData.PregenerateRelicRewards( merchant, new RewardState.Location( distance, branch, i ), this );
                }
            }
        }

        { // trials - only from the 'last' node (that is, above the split)
            NodeState nodeState = GetRunState().GetNodeStateAtDistance(distance);
            if (nodeState.trialInfo != null && branch == 0)
            {
                TrialData trialData = allGameData.FindTrialData(nodeState.trialInfo.trialDataId);
                if (trialData != null && trialData.Reward is RelicPoolRewardData)
                {
                    trialData.Reward.PregenerateRelicRewards(trialData, new RewardState.Location(distance, branch, 0), this );
                }
            }
        }

        { // post battle story events - only from the 'last' node (that is, above the split)
            if ( branch == numBranches - 1 )
            {
                List<StoryEventState> storyEventStates = ActiveSaveData.GetActiveStoryEventStates( distance );
                foreach ( var storyEventState in storyEventStates )
                {
                    List<StoryEventData> storyEventsAndFollowups = new List<StoryEventData>();
                    storyEventsAndFollowups.Add( storyEventState.StoryEventData );
                    foreach ( var followupEventData in storyEventState.StoryEventData.FollowupEvents )
                    {
                        storyEventsAndFollowups.Add( followupEventData.StoryEventData );
                    }

                    foreach ( var storyEvent in storyEventsAndFollowups )
                    {
                        int i = 0;
                        foreach ( RewardData reward in storyEvent.GetPossibleRewards() )
                        {
                            // Story event rewards use location 0, 0, i whatever the distance.
                            reward.PregenerateRelicRewards( storyEvent, new RewardState.Location( 0, 0, i ), this );
                            ++i;
                        }
                    }
                }
            }
        }

        { // mutators
            List<MutatorState> mutators = GetMutators();

            foreach (MutatorState mutatorState in mutators)
            {
                MutatorData mutatorData = allGameData.FindMutatorData(mutatorState.GetRelicDataID());
                List<RelicEffectData> relicEffectData = mutatorData.GetEffects();

                foreach (RelicEffectData relicEffect in relicEffectData)
                {
                    RewardData relicRewardData = relicEffect.GetParamReward();
                    if (relicRewardData != null)
                    {
                        // Only RelicEffectAddPostBattleReward is handled; any other mutator effect
                        // with a reward parameter is logged and skipped.
                        if (relicEffect.GetEffectClassName() == "RelicEffectAddPostBattleReward")
                        {
                            if ( branch == 0 )
                            {
                                relicRewardData.PregenerateRelicRewards(mutatorData, new RewardState.Location(distance, branch, 0), this );
                            }
                        }
                        else
                        {
                            Log.Warning(LogGroups.Save, $"GenerateRelicRewardsAtDistance: Unknown mutator effect {mutatorData.name} {relicEffect.GetEffectClassName()}");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same merchant pass as in GenerateRelicRewardsAtDistance but with fromReroll set; SetupNodes
    /// runs it only after every first-pass reward exists.
    /// </summary>
    private void GenerateRerollRelicRewardsAtDistance(int distance, int branch)
    {
        { // merchant rerolls
            List<MerchantData> merchantList = GetRunState().MerchantsAtDistance(distance, branch);
            foreach ( var merchant in merchantList )
            {
                for ( int i = 0; i < merchant.GetNumRewards(); ++i )
                {
                    merchant.GetReward( i ).RewardData.PregenerateRelicRewards( merchant, new RewardState.Location( distance, branch, i ), this, fromReroll: true );
                }
            }
        }
    }

    /// <summary>
    /// A reward's position in the node list becomes its index; ActivateRewardForIndex reuses a
    /// matching stored reward instead of adding a copy.
    /// </summary>
    private void GenerateNodeRewardsAtDistance(int distance, int branch)
    {
        List<RewardNodeData> rewardList = GetRunState().RewardsAtDistance(distance, branch);

        for (int rewardIndex = 0; rewardIndex < rewardList.Count; rewardIndex++)
        {
            RewardNodeData nodeData = rewardList[rewardIndex];
            if (nodeData != null)
            {
                List<GrantableRewardData> grantables = nodeData.GetGrantableRewards(this);
                foreach ( GrantableRewardData reward in grantables )
                {
                    ActivateRewardForIndex( reward, distance, rewardIndex, branch );
                }
            }
        }
    }

    /// <summary>
    /// Nothing is generated at the last distance: with a run length of 8, distance 7 fails distance
    /// + 1 &lt; 8. Relics may edit the battle rewards list before each entry is activated at branch
    /// and index -2, and the trial reward follows, tagged with the trial's ID.
    /// </summary>
    public void GeneratePostBattleRewards()
    {
        int distance = GetCurrentDistance();

        // We don't want post-battle rewards to be generated on the last boss
        if (distance + 1 < GetRunState().GetRunLength())
        {
            List<GrantableRewardData> battleRewards = GetRunData().GetDistanceData(distance)?.GetBattleRewards(this) ?? new List<GrantableRewardData>();

            relicManager.ApplyPostBattleRelicRewards(battleRewards);

            foreach (GrantableRewardData reward in battleRewards)
            {
                ActivateRewardForIndex(reward, distance, -2, -2);
            }
            //A little confusing, there is a separate trial reward unrelated to the trialDataId in GrantableRewardData
            GrantableRewardData trialRewardData = GetTrialReward(battleRewards);
            if (trialRewardData != null)
            {
                ActivateRewardForIndex(trialRewardData, distance, -2, -2).SetTrialID((GetTrialData())?.GetID());
            }
        }
    }

    /// <summary>
    /// A reward already in the save is moved to the new location and returned; otherwise the new
    /// state is placed and stored.
    /// </summary>
    private RewardState ActivateRewardForIndex(GrantableRewardData reward, int distance, int index, int branch)
    {
        RewardState newState = new RewardState(reward, this);
        if (ActiveSaveData.HasReward(newState, out RewardState existingState))
        {
            existingState.SetActive(distance, branch, index);
            return existingState;

        }
        else
        {
            newState.SetActive(distance, branch, index);
            ActiveSaveData.AddReward(newState);
            return newState;
        }
    }

    /// <summary>
    /// Required events pass when a roll of Range(0, 100), which yields 0 to 99, is at most their
    /// ticket count: 0 tickets pass only on a roll of 0, 99 or more always pass. For each passing
    /// valid event only its followups are queued. The general pool is shuffled and walked the same
    /// way until the run data's maximum starting count has been accepted.
    /// </summary>
    private void GenerateStartingStoryEvents()
    {
        StoryEventPoolData requiredStartingEvents = GetRunData().GetRequiredStartingEventPool();
        if (requiredStartingEvents != null)
        {
            List<StoryEventData> eventList = requiredStartingEvents.SetUnclaimedStoryEvents(this);

            foreach (StoryEventData eventData in eventList)
            {
                bool tickets = RandomManager.Range(0, 100, RngId.StoryEvents) <= eventData.PriorityTicketCount;

                if ( IsStoryEventValid(eventData, runsStartedModifier: 0) && tickets )
                {
                    // Queue up any followup events
                    QueueFollowupEvents(eventData);
                }
            }
        }

        int numToActivate = GetRunData().GetMaxStartingEventCount();
        StoryEventPoolData eventPoolData = GetRunData().GetStartingEventPoolData();
        if (eventPoolData != null)
        {
            List<StoryEventData> storyEventDatas = eventPoolData.SetUnclaimedStoryEvents(this);
            storyEventDatas.Shuffle(RngId.StoryEvents);
            foreach (StoryEventData storyEventData in storyEventDatas)
            {
                if (numToActivate <= 0)
                {
                    return;
                }

                bool tickets = RandomManager.Range(0, 100, RngId.StoryEvents) <= storyEventData.PriorityTicketCount;

                if ( IsStoryEventValid(storyEventData, runsStartedModifier: 0) && tickets )
                {
                    QueueFollowupEvents(storyEventData);
                    numToActivate--;
                }
            }
        }
    }

    /// <summary>
    /// Each pool at this distance and branch contributes at most one event, drawn by ticket weight.
    /// An invalid draw loses its tickets; once the lottery empties, tickets are refilled and the
    /// runs-started requirement relaxes by the try count. Example: an event needing 3 started runs
    /// with 1 started fails until tries reaches 2. After 20 tries, or at once for an empty pool, an
    /// error is logged.
    /// </summary>
    private void GenerateStoryEventsAtDistance(int distance, int branch)
    {
        List<StoryEventPoolData> eventsList = GetRunState().EventsAtDistance(distance, branch);
        for (int i = 0; i < eventsList.Count; i++)
        {
            List<StoryEventData> storyEventDatas = eventsList[i].SetUnclaimedStoryEvents(this);
            LotteryBucket<StoryEventData> lottery = new LotteryBucket<StoryEventData>(RngId.StoryEvents);
            bool foundValidStoryEvent = false;
            int tries = 0, trylimit = 20;

            while ( !foundValidStoryEvent && tries < trylimit )
            {
                foreach( StoryEventData ed in storyEventDatas )
                {
                    lottery.AddTickets( ed, ed.PriorityTicketCount );
                }

                if( storyEventDatas.Count > 0 )
                {
                    while( !lottery.IsEmpty() )
                    {
                        StoryEventData eventData = lottery.GetNext();
                        //Remove if the data is null or the event isn't valid
                        if (eventData == null || IsStoryEventValid(eventData, runsStartedModifier: tries, distance: distance) == false)
                        {
                            lottery.RemoveTickets( eventData );
                            continue;
                        }

                        StoryEventState eventState = new StoryEventState(eventData);
                        eventState.SetActiveIndex(distance, branch, i);
                        ActiveSaveData.AddStoryEvent(eventState);
                        foundValidStoryEvent = true;
                        // Stops after the first accepted event, then moves on to the next pool at
                        // this distance and branch.
                        break;
                    }
                }
                else
                {
                    // An empty pool is logged below, and the next pool is still filled.
                    break;
                }
                tries++;
            }

            if (!foundValidStoryEvent)
            {
                Log.Error(LogGroups.Save, $"Failed to find viable story event for distance {distance} branch {branch}");
            }
        }
    }

    /// <summary>
    /// Checks in order: not already queued; for single-player runs enough started runs, unlocked
    /// classes and covenant level; then distance when given, mutators, excluding events and DLC.
    /// </summary>
    private bool IsStoryEventValid( StoryEventData storyEventData, int runsStartedModifier = 0, int distance = -1 )
    {
        if( IsEventQueued(storyEventData) )
        {
            return false;
        }

        if ( IsMultiplayerRun() == false )
        {
            // Example: NumRunsCompletedToSee 3 needs StartedRuns plus the modifier to reach at
            // least 3.
            if ( GetTrackedValue( MetagameSaveData.TrackedValue.StartedRuns ) + runsStartedModifier <= storyEventData.NumRunsCompletedToSee - 1 )
            {
                return false;
            }

            if ( storyEventData.NumClassesUnlockedValid( this ) == false )
            {
                return false;
            }

            if ( storyEventData.CovenantLevelValid ( this ) == false )
            {
                return false;
            }
        }

        if( distance != -1 && storyEventData.IsDistanceValid( distance ) == false )
        {
            return false;
        }

        if ( storyEventData.IsValidGivenMutators( GetMutators() ) == false )
        {
            return false;
        }

        foreach (StoryEventData excludingStoryEventData in storyEventData.ExcludingStoryEventData)
        {
            if (IsEventQueued(excludingStoryEventData))
            {
                return false;
            }
        }

        // For any DLC-tied event the DLC must be installed, and enabled for the run when
        // RequireDLCModeActive is set; the Hellforged save data must also exist with at least
        // NumCrystalsRequired crystals, whichever DLC is named.
        if ( storyEventData.DLC != DLC.None )
        {
            if ( IsDlcInstalled( storyEventData.DLC ) == false )
            {
                return false;
            }

            if ( storyEventData.RequireDLCModeActive && IsDlcEnabledForCurrentRun( storyEventData.DLC ) == false )
            {
                return false;
            }

            HellforgedSaveData dlcSaveData = GetDlcSaveData<HellforgedSaveData>( DLC.Hellforged );
            //we expect this save data to exist when the dlc is enabled for the current run and the Data object exists

            if ( dlcSaveData == null || dlcSaveData.GetCrystals() < storyEventData.NumCrystalsRequired )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Counts both placed story events and queued followups.
    /// </summary>
    private bool IsEventQueued(StoryEventData eventData)
    {
        if ( ActiveSaveData != null )
        {
            if ( ActiveSaveData.HasStoryEvent(eventData) || ActiveSaveData.HasFollowupEvent(eventData) )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each followup records the distance at which it was queued.
    /// </summary>
    public void QueueFollowupEvents(StoryEventData queueingEvent)
    {
        if (queueingEvent != null && queueingEvent.FollowupEvents != null )
        {
            foreach (FollowupEventData followUpData in queueingEvent.FollowupEvents)
            {
                FollowupEventState followupEvent = new FollowupEventState(followUpData, GetCurrentDistance());
                ActiveSaveData.AddFollowupEvent(followupEvent);
            }
        }
    }

    /// <summary>
    /// Returns the first followup in list order that can show; after final victory, followups not
    /// allowed after victory are skipped.
    /// </summary>
    public bool TryGetNextQueuedEvent(out FollowupEventState followupEventState)
    {
        var followupEvents = ActiveSaveData.GetActiveFollowupEvents();

        VictorySectionState victoryState = GetVictorySectionState();

        followupEventState = null;
        foreach (FollowupEventState fes in followupEvents)
        {
            if (victoryState == VictorySectionState.Victory)
            {
                if (fes.CanShowAfterVictory == false)
                {
                    continue;
                }
            }

            if (fes.CanShow(this))
            {
                followupEventState = fes;
                break;
            }
        }

        return followupEventState != null;
    }

    public bool HasStoryEvent( StoryEventState eventState, out StoryEventState savedEventState )
    {
        return ActiveSaveData.HasStoryEvent( eventState, out savedEventState );
    }

    public enum VictorySectionState
    {
        NotReached,
        PreHellforgedBoss,
        Victory,
    }

    /// <summary>
    /// Distance equal to the run length is Victory. At the last node, one not requiring Hellforged
    /// gives NotReached; if it does, a run without the DLC or its save data counts as Victory,
    /// battle mode waits for GameOver, and otherwise enough crystals give PreHellforgedBoss while
    /// too few give Victory.
    /// </summary>
    public VictorySectionState GetVictorySectionState()
    {
        int runLength = GetRunLength();
        RunState runState = GetRunState();

        if( GetCurrentDistance() == runLength - 1 )
        {
            NodeState state = runState.GetNodeStateAtDistance( GetCurrentDistance() );

            if( state.RequiresHellforgedDlc )
            {
                if( IsDlcEnabledForCurrentRun( DLC.Hellforged ) == false )
                {
                    return VictorySectionState.Victory;
                }
                HellforgedSaveData hellforgedData = GetDlcSaveData<HellforgedSaveData>( DLC.Hellforged );
                if( hellforgedData == null )
                {
                    return VictorySectionState.Victory;
                }

                if( IsBattleMode() )
                {
                    if( GetGameSequence() == SaveData.GameSequence.GameOver )
                    {
                        return VictorySectionState.Victory;
                    }
                    else
                    {
                        return VictorySectionState.NotReached;
                    }
                }
                else
                {
                    if( hellforgedData.GetCrystals() >= state.requiredCrystals )
                    {
                        return VictorySectionState.PreHellforgedBoss;
                    }
                    else
                    {
                        return VictorySectionState.Victory;
                    }
                }
            }
            else
            {
                return VictorySectionState.NotReached;
            }
        }
        else if( GetCurrentDistance() == runLength )
        {
            return VictorySectionState.Victory;
        }

        return VictorySectionState.NotReached;
    }

    /// <summary>
    /// Excluded states seed a list of rewards to avoid, and each good added here joins it so later
    /// gathers avoid it too. Rewards requiring a mutator the run lacks are skipped. With index -1
    /// each merchant's position becomes the goods' index. Goods already stored are reactivated
    /// rather than duplicated, and service rewards are left out when generateServices is false.
    /// </summary>
    private void GenerateMerchantGoodsAtDistance( int distance, int branch, int index = -1, bool generateServices = true,
        List<MerchantGoodState> excludedStates = null, bool fromReroll = false )
    {
        List<GrantableRewardData> excludedGrantables = new List<GrantableRewardData>( excludedStates?.Count ?? 0 );

        if( excludedStates != null )
        {
            for( int i = 0; i < excludedStates.Count; ++i )
            {
                var excludedState = excludedStates[i];
                var excludedGrantable = excludedState.RewardData;
                if( excludedGrantable != null )
                {
                    excludedGrantables.Add( excludedGrantable );
                }
            }
        }

        List<MerchantData> merchantList = GetRunState().MerchantsAtDistance( distance, branch, index );
        for( int i = 0; i < merchantList.Count; ++i )
        {
            MerchantData merchantData = merchantList[i];
            List<GrantableRewardData> grantableRewards = new List<GrantableRewardData>();

            for( int j = 0; j < merchantData.GetNumRewards(); ++j )
            {
                MerchantRewardData merchantRewardData = merchantData.GetReward( j );

                if( merchantRewardData.RequiredMutator != null )
                {
                    bool foundMutator = false;
                    foreach( var mutator in GetMutators() )
                    {
                        if( mutator.GetRelicDataID() == merchantRewardData.RequiredMutator.GetID() )
                        {
                            foundMutator = true;
                            break;
                        }
                    }

                    if( !foundMutator )
                    {
                        continue;
                    }
                }

                merchantRewardData.RewardData.GatherGrantableRewards( grantableRewards, this,
                    new PregeneratedRewardID( merchantData, distance, branch, j ), excludedGrantables, fromReroll );

                foreach( GrantableRewardData reward in grantableRewards )
                {
                    if ( reward.CanBeGranted( this ) )
                    {
                        if ( generateServices || !reward.IsSerivceMerchantReward )
                        {
                            MerchantGoodState newState = new MerchantGoodState( reward, this, merchantRewardData.OncePerVisit );
                            excludedGrantables.Add( reward );

                            int mgIndex = index == -1 ? i : index;

                            if ( ActiveSaveData.HasMerchantGood( newState, out MerchantGoodState existingState ) )
                            {
                                existingState.SetActive( distance, branch, mgIndex );
                            }
                            else
                            {
                                newState.SetActive( distance, branch, mgIndex );
                                ActiveSaveData.AddMerchantGood( newState );
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gold goes through AdjustGold as a non-reward, so the price is taken unadjusted; crystals go
    /// to the Hellforged save data and the new total is signaled, or an error is logged when that
    /// data is missing.
    /// </summary>
    public void PurchaseReward(GrantableRewardData reward, int value, MerchantData.Currency currency)
    {
        switch (currency)
        {
            case MerchantData.Currency.Gold:
                AdjustGold(-value);
                break;
            case MerchantData.Currency.Crystals:
                HellforgedSaveData saveData = GetDlcSaveData<HellforgedSaveData>( DLC.Hellforged );
                if( saveData != null )
                {
                    int oldCrystals = saveData.GetCrystals();
                    saveData.AddCrystals( value );
                    pactCrystalsChangedSignal?.Dispatch( saveData.GetCrystals() );
                }
                else
                {
                    Log.Error(LogGroups.Save, "Trying to adjust crystal counts in a run without Hellforged DLC.");
                }
                break;
        }
    }

    /// <summary>
    /// Builds a run on an active save that already has its classes: logs the determinism header,
    /// hands RunState the run data, covenants, mutators and enabled DLCs, fills the showcase,
    /// builds nodes and starting events, upgrades the starting champion, advances RandomManager and
    /// clears ludacris mode and card statistics.
    /// </summary>
    public void SetupRun()
    {
        DeterminismLogRunStart();

        RunState runState = GetRunState();
        // The battle-mode starting relic is added before the guard below, so it is added even when
        // setup then stops.
        if ( IsBattleMode() && battleModeManager.StartingRelicData != null )
        {
            AddRelic( battleModeManager.StartingRelicData );
        }

        if (storyManager == null || !HasMainClass())
        {
            Log.Error(LogGroups.Save, "Can't set up RunState because StoryManager is null or no Main Class has been chosen!");
            return;
        }

        Log.Verbose(LogGroups.Save, "SetupRun");

        RunData runData = GetRunData();

        var covenantsAndMutators = new List<RelicState>();
        covenantsAndMutators.AddRange( GetCovenants() );
        covenantsAndMutators.AddRange( GetMutators() );

        // Multiplayer runs get no metagame, so their setup does not depend on local progress.
        var setupData = new RunState.SetupData()
        {
            runData = runData,
            covenantsAndMutators = covenantsAndMutators,
            enabledDlcs = GetStartingConditions().EnabledDlcs,
            metagameSaveData = IsMultiplayerRun() ? null : metagameSaveData,
            isBattleMode = IsBattleMode()
        };

        runState.Setup( setupData);

        runState.AddCardDraftRarityDataToRun( runData.GetCardDraftRarityData() );
        startOfRunShowcaseCards.Clear();
        relicManager.ApplyStartOfRunRelicEffects( ref startOfRunShowcaseCards );
        deckNotifications.ForEach( rn =>
        {
            rn.DeckChangedNotification( GetDeckState(), GetVisibleDeckCount() );
        } );

        NeedToShowRunOpeningInfo = true;
        NeedToShowOffMutators = GetMutatorCount() > 0;

        Log.Verbose(LogGroups.Save, ActiveSaveData.GetStartingConditions());

        // StartedRuns counts this run only when the first-time scenario was seen or no run was
        // ever counted: the very first run counts, later first-time runs do not.
        if ( metagameSaveData.GetHasSeenFtueScenario() || GetTrackedValue( MetagameSaveData.TrackedValue.StartedRuns ) == 0 )
        {
            metagameSaveData.IncrementTrackedValue(GetRunType(), MetagameSaveData.TrackedValue.StartedRuns);
        }

        SetupNodes();

        GenerateStartingStoryEvents();

        var startingChampionRewardData = runData.GetStartingChampionUpgradeRewardData();
        if ( startingChampionRewardData != null )
        {
            startingChampionRewardData.ApplyStartingUpgradesFromPoolToChampion( this );
        }

        // Moves RandomManager past the setup draws before play begins.
        RandomManager.AdvanceToNextNode();
        activeTimingLudacrisMode = false;
        if( cardStatistics != null )
        {
            cardStatistics.ResetAllStats();
        }
    }

    public void RefetchAssets()
    {
        foreach(CardState cardState in ActiveSaveData.GetDeckState())
        {  
            CardData cardData = allGameData.FindCardData(cardState.GetCardDataID());
            cardState.RefetchAssets( cardData );
        }
    }

    // Returns list of cards actually in the deck - Duplicates Included
    public List<CardData> CollectCardsInDeck()
    {
        // Cards whose data ID is unknown are skipped.
        List<CardData> cardDataList = new List<CardData>( ActiveSaveData.GetDeckState().Count );

        foreach( CardState cardState in ActiveSaveData.GetDeckState() )
        {
            CardData cardData = allGameData.FindCardData( cardState.GetCardDataID() );
            if( cardData != null )
            {
                cardDataList.Add( cardData );
            }
        }

        return cardDataList;
    }

    // Returns list of cards given by relics - Duplicates Included
    public List<CardData> CollectCardsGivenByRelics()
    {
        // Only collected relics are scanned, not covenants or mutators.
        List<CardData> cardDataList = new List<CardData>();

        List<RelicState> relics = ActiveSaveData.GetBlessings();

        foreach( RelicState relicState in relics )
        {
            var getCardEffects = relicState.GetEffectsOfType<IRelicGiveCardsEffect>();

            foreach( IRelicGiveCardsEffect getCardEffect in getCardEffects )
            {
                cardDataList.AddRange( getCardEffect.GetAllPossibleCardsGivenByRelic() );
            }
        }

        return cardDataList;
    }

    /// <summary>
    /// The declaration order is used by the &gt;= comparisons in TrackRunResults.
    /// </summary>
    public enum VictoryType
    {
        None,
        Standard,
        Hellforged,
    }

    /// <summary>
    /// Creates the signals listeners subscribe to, plus the empty rules and metagame objects used
    /// until a user loads.
    /// </summary>
    private void Initialize()
    {
        SubtypeManager.Initialize(allGameData);

        saveGameResetSignal = new Signal();
        saveGameChangedSignal = new Signal();
        gameSequenceChangedSignal = new Signal();
        gameSpeedChangedSignal = new Signal();
        battlePreviewChangedSignal = new Signal();
        manualRichPresenceUpdateSignal = new Signal();
        unlockClassSignal = new Signal<ClassData>();
        mutableRules = new MutableRules();
        metagameSaveData = new MetagameSaveData();
        activeTimingLudacrisMode = false;
    }

    private void HandleUserIdChanged()
    {
        if (AppManager.PlatformServices.HasPlayerID())
        {
            InitUser();
        }
        else
        {
            ClearUser();
        }
    }

    /// <summary>
    /// Queues the metagame load, then a load-or-reset for each fixed slot, then an instant task
    /// that marks the user loaded, clears the active run type those loads left behind and announces
    /// enabled DLCs.
    /// </summary>
    public void InitUser()
    {
        UserState = SaveManagerUserState.UserLoading;
        hasLoadedMetagame = false;

        StartLoadingMetagame(MetagameSaveFileName);
        StartLoadOrReset(RunType.Class, string.Empty);
        StartLoadOrReset(RunType.Daily, string.Empty);
        StartLoadOrReset(RunType.Matchmaker, string.Empty);

        LoadingScreen.AddTask(new LoadInstantly(
            LoadingScreen.DisplayStyle.Spinner,
            () =>
            {
                UserState = SaveManagerUserState.UserLoaded;
                activeRunType = RunType.None;
                enabledDlcChangedSignal.Dispatch();
            },
            false));
    }

    /// <summary>
    /// Drops all run data and progress of the departed user; share slots keep their filenames with
    /// no data.
    /// </summary>
    private void ClearUser()
    {
        UserState = SaveManagerUserState.NoUser;
        hasLoadedMetagame = false;
        metagameSaveData = new MetagameSaveData();
        singlePlayerSave.saveData = null;
        dailyChallengeSave.saveData = null;
        hellRoyaleSave.saveData = null;
        foreach (var save in sharecodeSaves)
        {
            save.saveData = null;
        }
        activeRunType = RunType.None;
        activeSharecode = string.Empty;
        mutableRules = new MutableRules();       
    }

    private async Task CreateGameSaveDirectoryAsync()
    {
        try
        {
            await SaveDataIO.DirectoryCreate(SaveDir.GetGameSaveDirectory());
        }
        catch (Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey);
        }
    }

    /// <summary>
    /// Returns null when the file is missing, its version is neither current nor upgradable, or
    /// reading fails; failures are reported as file IO errors. allowUpgrading accepts any version
    /// HasUpgradeTo approves.
    /// </summary>
    private async Task<SaveData> LoadSaveFileAsync(string saveFilePath, bool allowUpgrading=false)
    {
        try
        {
            if (await SaveDataIO.FileExists(saveFilePath))
            {
                Log.Verbose(LogGroups.Save, "Loading save game from " + saveFilePath);

                string saveJson = await SaveDataIO.ReadAllText(saveFilePath);
                SaveData saveData = ScriptableObject.CreateInstance<SaveData>();
                JsonUtility.FromJsonOverwrite(saveJson, saveData);

                if (saveData.GetVersion() == SaveVersion ||
                    allowUpgrading && saveData.HasUpgradeTo( SaveVersion ))
                {
                    return saveData;
                }
                else
                {
                    Log.Error(LogGroups.Save, $"Cannot load older save file at version {saveData.GetVersion()}.");
                }
            }
        }
        catch (Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey);
        }

        return null;
    }

    /// <summary>
    /// Changes only the selection; nothing is loaded.
    /// </summary>
    public void SetActiveRunType(RunType runType)
    {
        activeRunType = runType;
    }

    public void SetActiveSharecode( string sharecode )
    {
        activeSharecode = sharecode;
    }

    public void SetDailyChallengeStartDate(DateTime startDate)
    {
        ActiveSaveData.SetDailyChallengeStartDate(startDate);
    }

    private void StartLoadOrReset( RunType runType, string sharecode )
    {
        LansaLix.Logging.Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartLoadOrReset: No player is signed in");

        var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Game, null, SaveDataFileTaskBase.FileOp.Other);
        LoadingScreen.AddTask(new SaveDataFileTask(
            loadingTask =>
            {
                return LoadOrResetAsync(loadingTask, runType, sharecode);
            },
            LoadingScreen.DisplayStyle.Spinner,
            $"LoadOrReset-{runType}-{sharecode}",
            AppManager.PlatformServices.GetPlayerUniquePlatformID(),
            restrictId,
            false, null, null));
    }

    /// <summary>
    /// A failed load is replaced by a fresh save for the slot.
    /// </summary>
    private async Task LoadOrResetAsync(SaveDataFileTaskBase loadingTask, RunType runType, string sharecode)
    {
        if (!await LoadAsync(loadingTask, runType, sharecode))
        {
            ResetSave(runType, sharecode);
        }
    }

    /// <summary>
    /// Full-screen load whose result reaches doneCallback as a bool.
    /// </summary>
    public void StartLoad(RunType runType, string sharecode = "", Action<bool> doneCallback = null)
    {
        LansaLix.Logging.Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartLoad: No player is signed in");

        var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Game, null, SaveDataFileTaskBase.FileOp.Load);
        LoadingScreen.AddTask(new SaveDataFileReturnValueTask<bool>(
            loadingTask =>
            {
                return LoadAsync( loadingTask, runType, sharecode );
            },
            LoadingScreen.DisplayStyle.FullScreen,
            $"Load-{runType}-{sharecode}",
            AppManager.PlatformServices.GetPlayerUniquePlatformID(),
            restrictId,
            false, null, doneCallback));
    }

    private async Task<bool> LoadAsync(SaveDataFileTaskBase loadingTask, RunType runType, string sharecode)
    {
        if (!loadingTask.IsValidUser(logWarning: true))
        {
            return false;
        }

        // The requested slot stays active afterwards, even on failure.
        activeRunType = runType;
        activeSharecode = sharecode;
        SaveRunTypeData saveRunTypeData = ActiveSaveRunTypeData;
        // No slot: an error for fixed kinds, a warning for an unknown share code, and any share
        // file for the code is deleted.
        if ( saveRunTypeData == null )
        {
            if ( runType != RunType.Share )
            {
                Log.Error( LogGroups.Save, $"Cannot load save file of run type {runType}." );
            }
            else
            {
                Log.Warning( LogGroups.Save, $"Cannot find save file for Share run of code {activeSharecode}" );
            }

            await DeleteShareFileAsync(runType, sharecode);
            return false;
        }
        // Upgrade path: an older accepted version is raised to SaveVersion and then sanitized.
        SaveData loadedSaveData = await LoadSaveFileAsync(ActiveSavePath, allowUpgrading: true);
        saveRunTypeData.saveData = loadedSaveData;

        // Bump from old version if possible
        saveRunTypeData.saveData?.UpgradeToVersion( SaveVersion );

        if ( saveRunTypeData.saveData != null )
        {
            saveRunTypeData.saveData.Sanitize();
        }

        // Fresh rules before any state is set up below.
        mutableRules = new MutableRules();

        // A missing or rejected file deletes the share file, for Share runs only, and reports
        // failure.
        if (ActiveSaveData == null)
        {
            await DeleteShareFileAsync(runType, sharecode);
            return false;
        }

        Log.Verbose(LogGroups.Determinism, $"Load IsChallenge [{IsChallengeOrShare()}] RunId [{ActiveSaveData.GetID()}] Version [{ActiveSaveData.GetBuildVersion().number}]");
        // A run saved mid-transition resumes at DestinationReached, which also writes the save.
        if (GetGameSequence() == SaveData.GameSequence.TransitioningIntoSection)
        {
            SetGameSequence(SaveData.GameSequence.DestinationReached);
        }

        // Resumes from the saved random state instead of reseeding.
        RandomManager.Init(ActiveSaveData.GetRandomState(), this);

        LoadRelicStatesFromFile();
        LoadCovenantsFromFile();
        LoadMutatorsFromFile();
        LoadDeckFromFile(ActiveSaveData.GetDeckState());

        if ( ActiveSaveData.GetCachedDeckState().IsNullOrEmpty() == false )
        {
            LoadDeckFromFile( ActiveSaveData.GetCachedDeckState() );
        }

        LoadMapNodesFromFile();
        LoadStoryEventsFromFile();
        LoadGeneratedGrantableRewards();
        LoadEventCachedCardState();
        LoadMerchantGoodsFromFile();

        // Relic counters restart and every relic, covenant and mutator is announced again with the
        // full list.
        if ( relicManager != null )
        {
            relicManager.ResetRelicCounters();

            var relics = GetAllRelics();
            foreach ( var relic in relics )
            {
                RelicManager.RelicAdded.Dispatch( relics, relic, Team.Type.Monsters );
            }
        }

        gameSequenceChangedSignal?.Dispatch();
        return true;
    }

    /// <summary>
    /// Only Share runs have a file removed.
    /// </summary>
    private async Task DeleteShareFileAsync(RunType runType, string sharecode)
    {
        if (runType == RunType.Share)
        {
            string saveFilePath = GetGameSavePath(GetShareRunFilename(sharecode));
            try
            {
                if (await SaveDataIO.FileExists(saveFilePath))
                {
                    await SaveDataIO.FileDelete(saveFilePath);
                }
            }
            catch (Exception ex)
            {
                LogFileIOError(ex, saveErrorTextKey);
            }
        }
    }

    /// <summary>
    /// All relics are marked as already acquire-triggered. Relics with unknown IDs are removed,
    /// walking backwards so RemoveAt does not skip entries; the rest are set up against the current
    /// rules.
    /// </summary>
    private void LoadRelicStatesFromFile()
    {
        List<RelicState> blessings = ActiveSaveData.GetBlessings();

        // Reset Triggers
        foreach (RelicState state in blessings)
        {
            state.SetAcquireTriggered(true);
        }

        // Refresh descriptions
        for (int i = blessings.Count - 1; i >= 0; i--)
        {
            RelicState relicState = blessings[i];
            string relicStateId = relicState.GetRelicDataID();

            RelicData relicData = allGameData.FindCollectableRelicData(relicStateId);
            if (relicData == null)
            {
                Log.Error(LogGroups.Save, "Failed to find relic with ID " + relicStateId + " while loading save file. Removing from save file.");
                blessings.RemoveAt(i);
                continue;
            }

            relicState.Setup(relicData, mutableRules);
        }
    }

    /// <summary>
    /// IDs are walked backwards so unknown ones can be removed in place, and states are appended in
    /// that reversed order before the final Reverse restores it: IDs A, B, C append C, B, A and end
    /// as A, B, C.
    /// </summary>
    private void LoadCovenantsFromFile()
    {
        List<CovenantState> covenants = ActiveSaveData.GetCovenants();
        List<string> covenantIds = ActiveSaveData.GetCovenantIDs();

        // Refresh descriptions
        for (int i = covenantIds.Count - 1; i >= 0; --i)
        {
            string covenantStateId = covenantIds[i];

            CovenantData relicData = allGameData.FindCovenantData(covenantStateId);
            if (relicData == null)
            {
                Log.Error(LogGroups.Save, "Failed to find covenant with ID " + covenantStateId + " while loading save file. Removing from save file.");
                covenantIds.RemoveAt(i);
                continue;
            }

            covenants.Add( new CovenantState( relicData, mutableRules ) );
        }

        // Covenants are read bottom up, so reverse to get the list intact
        covenants.Reverse();
    }

    /// <summary>
    /// Same backward walk and final reverse as for covenants.
    /// </summary>
    private void LoadMutatorsFromFile()
    {
        List<MutatorState> mutators = ActiveSaveData.GetMutators();
        List<string> mutatorIds = ActiveSaveData.GetMutatorIDs();

        for ( int i = mutatorIds.Count - 1; i >= 0; i-- )
        {
            string mutatorId = mutatorIds[i];
            MutatorData mutatorData = allGameData.FindMutatorData( mutatorId );
            if ( mutatorData == null )
            {
                Log.Error( LogGroups.Save, $"Failed to find mutator with ID {mutatorId} while loading save file. Removing from save file." );
                mutatorIds.RemoveAt( i );
                continue;
            }

            mutators.Add( new MutatorState( mutatorData, mutableRules ) );
        }

        // Mutators are read bottom up, so reverse to get the list intact
        mutators.Reverse();
    }

    /// <summary>
    /// Cards with unknown data or a failed LoadFromFile are dropped; the rest are set up again with
    /// the current relic manager.
    /// </summary>
    private void LoadDeckFromFile(List<CardState> deckState)
    {
        // Refresh counters and descriptions
        for (int i = deckState.Count - 1; i >= 0; i--)
        {
            CardState card = deckState[i];
            string cardDataId = card.GetCardDataID();
            CardData cardData = allGameData.FindCardData(cardDataId);
            if (cardData == null)
            {
                Log.Error(LogGroups.Save, "Failed to find card with ID " + cardDataId + " while loading save file.");
                deckState.RemoveAt(i);
                continue;
            }

            if (card.LoadFromFile(allGameData, this) == false)
            {
                deckState.RemoveAt(i);
                continue;
            }

            card.Setup(cardData, relicManager, this, false);
        }
    }

    /// <summary>
    /// Any failure leaves the cached card in the save without setup.
    /// </summary>
    private void LoadEventCachedCardState()
    {
        var card = ActiveSaveData.GetEventCachedCardState();

        if ( card == null )
        {
            return;
        }

        string cardDataId = card.GetCardDataID();

        CardData cardData = allGameData.FindCardData( cardDataId );
        if ( cardData == null )
        {
            return;
        }

        if ( card.LoadFromFile( allGameData, this ) == false )
        {
            return;
        }

        card.Setup( cardData, relicManager, this, false );

    }

    private void LoadMapNodesFromFile()
    {
        GetRunState()?.LoadMapNodesFromFile(allGameData, this);
    }

    private void LoadStoryEventsFromFile()
    {
        ActiveSaveData?.LoadStoryEventsFromFile(allGameData, this);
    }

    private void LoadMerchantGoodsFromFile()
    {
        ActiveSaveData?.LoadMerchantGoodsFromFile(this);     
    }

    /// <summary>
    /// Serializes now, on the calling frame, so later changes are not in this write. The task is
    /// tagged with the run ID and a Save op; an exception while queueing goes to errorHandler
    /// instead of escaping.
    /// </summary>
    private static void StartWriteSaveFile(string filename, SaveData saveData, Action<Exception> errorHandler)
    {  
        try
        {
            LansaLix.Logging.Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartWriteSaveFile: No player is signed in");

            string saveFilePath = filename;
            string dataAsJson = JsonUtility.ToJson(saveData);

            var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Game, saveData.GetID(), SaveDataFileTaskBase.FileOp.Save);

            LoadingScreen.AddTask(new SaveDataFileTask(
                loadingTask =>
                {
                    return WriteSaveFileAsync(loadingTask, saveFilePath, dataAsJson);
                },
                LoadingScreen.DisplayStyle.Background,
                "WriteSaveFile-" + Path.GetFileName(filename),
                AppManager.PlatformServices.GetPlayerUniquePlatformID(),
                restrictId,
                true, errorHandler, null));
        }
        catch (Exception ex)
        {
            errorHandler?.Invoke(ex);
        }
    }

    /// <summary>
    /// Writes through WriteAllTextWithBackup after the user check and the save-frequency check.
    /// </summary>
    private static async Task WriteSaveFileAsync(SaveDataFileTaskBase loadingTask, string saveFilePath, string dataAsJson)
    {
        if (!loadingTask.IsValidUser(logWarning: true))
            return;

        if (await loadingTask.RestrictFrequencyOfSaves())
        {
            // This task's save might've been pushed back by a newer save; it'll probably be cancelled when it gets double-executed, but to make sure:
            return;
        }

        await SaveDataIO.WriteAllTextWithBackup(saveFilePath, dataAsJson);
    }

    /// <summary>
    /// Without an active save nothing happens. Even without a file write, elapsed run time is added
    /// and the score stored in memory.
    /// </summary>
    public void Save(bool writeToFile = true)
    {
        if (ActiveSaveData != null)
        {
            Log.Verbose(LogGroups.Save, "Saving game");

            if (AppManager.ShouldSetSsId)
            {
                ActiveSaveData?.SetSsId();
            }

            UpdateRunTimeAccumulator(ActiveSaveData);
            ActiveSaveData.SetScore( ActiveSaveData.GetScore( this.GetBalanceData() ) );

            if (writeToFile)
            {
                StartWriteSaveFile(ActiveSavePath, ActiveSaveData, ex => LogFileIOError(ex, saveErrorTextKey));
            }
        }
    }

    /// <summary>
    /// The stopwatch is flushed without a target, so the elapsed span goes only to the file: the
    /// task reloads it from disk, adds the span and writes it back. ActiveSavePath is read when the
    /// task runs, not when it is queued.
    /// </summary>
    public void StartSaveRunTimeOnly()
    {
        LansaLix.Logging.Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartSaveRunTimeOnly: No player is signed in");

        TimeSpan runTimeElapsed = UpdateRunTimeAccumulator(null); // update the running total and reset the stopwatch;

        var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Other, null, SaveDataFileTaskBase.FileOp.Other);
        LoadingScreen.AddTask(new SaveDataFileTask(
            loadingTask =>
            {
                return SaveRunTimeOnlyAsync(loadingTask, ActiveSavePath, runTimeElapsed);
            },
            LoadingScreen.DisplayStyle.Background,
            "SaveRunTimeOnly",
            AppManager.PlatformServices.GetPlayerUniquePlatformID(),
            restrictId,
            true, null, null));
    }

    /// <summary>
    /// Loads without upgrading, so a file at another version is left untouched.
    /// </summary>
    private async Task SaveRunTimeOnlyAsync(SaveDataFileTaskBase loadingTask, string saveFilePath, TimeSpan runTimeElapsed)
    {
        if (!loadingTask.IsValidUser(logWarning: true))
            return;

        SaveData saveData = await LoadSaveFileAsync(saveFilePath);
        if (saveData != null)
        {
            Log.Verbose( LogGroups.Save, "Saving run time only" );
            saveData.UpdateRunTime(runTimeElapsed);
            Log.Verbose(LogGroups.Save, $"Current run time: {saveData.GetRunTime()}");

            try
            {
                string dataAsJson = JsonUtility.ToJson( saveData );
                await WriteSaveFileAsync(loadingTask, saveFilePath, dataAsJson);
            }
            catch (Exception ex)
            {
                LogFileIOError(ex, saveErrorTextKey);
            }
        }
    }

    /// <summary>
    /// Flushes the stopwatch first so the returned total is current; needs an active save.
    /// </summary>
    public System.TimeSpan GetLatestRunTime()
    {
        UpdateRunTimeAccumulator(ActiveSaveData);
        return ActiveSaveData.GetRunTime();
    }

    public void StartLoadingMetagame(string fileName = MetagameSaveFileName)
    {
        LansaLix.Logging.Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartLoadingMetagame: No player is signed in");

        var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Metagame, null, SaveDataFileTaskBase.FileOp.Load);
        LoadingScreen.AddTask(new SaveDataFileTask(
            loadingTask =>
            {
                return LoadMetagameAsync(loadingTask, fileName);
            },
            LoadingScreen.DisplayStyle.Spinner,
            "LoadMetagame",
            AppManager.PlatformServices.GetPlayerUniquePlatformID(),
            restrictId,
            false, ex => LogFileIOError(ex, saveErrorTextKey), null));
    }

    /// <summary>
    /// Ensures the game save directory exists, seeds the metagame file from production when absent,
    /// then loads. On platforms with backup files a success rotates the archives and a failure
    /// tries the .backup file. Share slots are rebuilt from the recent codes, and the loaded flag
    /// is set whether or not a file loaded, which permits later saves.
    /// </summary>
    private async Task LoadMetagameAsync(SaveDataFileTaskBase loadingTask, string fileName)
    {
        if (!loadingTask.IsValidUser(logWarning: true))
            return;

        await CreateGameSaveDirectoryAsync();
        await SaveManager.CopyDataFileFromProduction(GetMetagameSavePath(fileName), GetMetagameSaveProductionPath(fileName));

        string loadPath = GetMetagameSavePath(fileName);
        bool loadSuccess = await LoadMetagameFromPath( loadPath );

        if ( platformServices.SupportsFeature( PlatformFeature.BackupFiles ) )
        {
            if ( loadSuccess )
            {
                try // delete the oldest one
                {
                    // Rotation with 10 archives: .10 is deleted, .9 moves to .10 and so on down to
                    // .1 moving to .2, then the loaded file is copied to .1. Missing files make
                    // single steps fail quietly.
                    await SaveDataIO.FileDelete( loadPath + $".{MetagameArchiveCount}" );
                }
                catch { }
                // rotate out the old ones
                for ( int i = MetagameArchiveCount; i > 1; --i )
                {
                    try
                    {
                        await SaveDataIO.FileMove( loadPath + $".{i - 1}", loadPath + $".{i}" );
                    }
                    catch { }
                }

                // Archive the last save file
                await SaveDataIO.FileCopy( loadPath, loadPath + ".1", true );
            }
            else
            {
                Log.Warning( LogGroups.Save, $"Failed to load metagame: {fileName}.  Attempting to load backup." );

                // Only the backup is tried; the numbered archives are not read here.
                loadPath += ".backup";
                loadSuccess = await LoadMetagameFromPath( loadPath );

                if ( loadSuccess )
                {
                    Log.Verbose( LogGroups.Save, "Succeeded in loading backup metagame." );
                }
                else
                {
                    Log.Warning( LogGroups.Save, "Failed to load backup metagame." );
                }
            }
        }

        sharecodeSaves.Clear();
        foreach( var sharecode in metagameSaveData.GetRecentSharecodes() )
        {
            sharecodeSaves.Add( new SaveRunTypeData( GetShareRunFilename( sharecode ) ) );
        }

        hasLoadedMetagame = true;
    }

    /// <summary>
    /// A missing file gives false with no error. An empty file, or one whose saveVersion parses as
    /// 0, is rejected before the current metagame is replaced. A version mismatch clears the recent
    /// share codes, and run stats are de-duplicated. On an exception the file is copied to
    /// .corrupted and sent as feedback, its path in the screenshot slot.
    /// </summary>
    private async Task<bool> LoadMetagameFromPath( string saveFilePath )
    {
        try
        {
            if (await SaveDataIO.FileExists(saveFilePath))
            {
                string saveJson = await SaveDataIO.ReadAllText(saveFilePath);
                if ( string.IsNullOrWhiteSpace( saveJson ) )
                {
                    Log.Error(LogGroups.Save, "LoadMetagameFromPath: Failed to load " + saveFilePath + " because the file is empty");
                    return false;
                }

                MetagameSaveData metagameSaveDataCandidate = new MetagameSaveData();
                JsonUtility.FromJsonOverwrite( saveJson, metagameSaveDataCandidate );

                // Don't overwrite with bad data
                if ( metagameSaveDataCandidate.saveVersion == default )
                {
                    Log.Error( LogGroups.Save, $"LoadMetagameFromPath: Failed to load metagameSave from {saveFilePath} - JSON was empty or invalid." );
                    return false;
                }

                metagameSaveData = metagameSaveDataCandidate;

                if( metagameSaveData.saveVersion != SaveVersion )
                {
                    metagameSaveData.GetRecentSharecodes().Clear();
                }
                metagameSaveData.DedupeRunStats();
                return true;
            }
        }
        catch(Exception ex)
        {
            try
            {
                if (await SaveDataIO.FileExists(saveFilePath))
                {
                    await SaveDataIO.FileCopy(saveFilePath, saveFilePath + ".corrupted", overwrite: true);
                    Log.Error(LogGroups.Save, $"LoadMetagameFromPath: Failed to load {saveFilePath} due to file system exception. Creating .corrupted file for devs.");
                    SendFeedback($"FAILED METAGAME - the attached metagame failed to load.",saveFilePath);
                }
            }
            catch(Exception innerEx)
            {
                // If even this fails there's not much more to do; the failed load message is all the info we have to go on
                LogFileIOError(innerEx, saveErrorTextKey);
            }

            LogFileIOError(ex, saveErrorTextKey);
        }

        return false;
    }

    /// <summary>
    /// Skipped without a metagame or before it has loaded. The JSON is taken now and HandleSaved
    /// runs at once, before the queued write finishes.
    /// </summary>
    public void StartSavingMetagame(string fileName = MetagameSaveFileName)
    {
        if (metagameSaveData == null)
        {
            return;
        }

        if ( !hasLoadedMetagame )
        {
            Log.Warning(LogGroups.Save, "StartSavingMetagame: Skipping save because metagame hasn't been loaded yet");
            return;
        }

        LansaLix.Logging.Log.Assert(AppManager.PlatformServices.HasPlayerID(), LogGroups.Save, "StartSavingMetagame: No player is signed in");

        metagameSaveData.saveVersion = SaveVersion;
        string dataAsJson = JsonUtility.ToJson( metagameSaveData );

        metagameSaveData.HandleSaved();

        var restrictId = new SaveDataFileTaskBase.RestrictId(SaveDataFileTaskBase.FileType.Metagame, null, SaveDataFileTaskBase.FileOp.Save);
        LoadingScreen.AddTask(new SaveDataFileTask(
            loadingTask =>
            {
                return SaveMetagameAsync(loadingTask, dataAsJson, fileName);
            },
            LoadingScreen.DisplayStyle.Background,
            "SaveMetagame",
            AppManager.PlatformServices.GetPlayerUniquePlatformID(),
            restrictId,
            true, null, null));
    }

    /// <summary>
    /// Writes the JSON captured when queued, not the live object; the null check only confirms that
    /// a metagame still exists.
    /// </summary>
    public async Task SaveMetagameAsync(SaveDataFileTaskBase loadingTask, string dataAsJson, string fileName)
    {
        if (!loadingTask.IsValidUser(logWarning: true))
            return;

        if (await loadingTask?.RestrictFrequencyOfSaves() == true)
        {
            // This task's save might've been pushed back by a newer save; it'll probably be cancelled when it gets double-executed, but to make sure:
            return;
        }

        //sanity check the metagame wasn't nulled while waiting on save restrictions
        if (metagameSaveData != null)
        {
            string saveFilePath = GetMetagameSavePath(fileName);

            try
            {
                await SaveDataIO.WriteAllTextWithBackup(saveFilePath, dataAsJson);
            }
            catch(Exception ex)
            {
                LogFileIOError(ex, saveErrorTextKey);
            }
        }
    }

    /// <summary>
    /// Does nothing in production. Elsewhere, when the target is missing, the production file is
    /// copied without overwriting; MetagameCopiedToEnvSignal fires before the attempt, and a failed
    /// copy only warns.
    /// </summary>
    public static async Task CopyDataFileFromProduction(string filePath, string productionFilePath)
    {
        // The file might be empty, so we check existence not size
        bool fileExists = false;

        // No copying for the production environment
        if( AppManager.EnvironmentConfig.Environment == EnvironmentConfig.NetworkEnvironment.Production )
        {
            return;
        }

        fileExists = await SaveDataIO.FileExists(filePath);

        if (!fileExists)
        {
            try
            {
                Log.Verbose( LogGroups.Save, $"File not found {filePath}.  Copying {productionFilePath} to start off with." );

                CoreSignals.MetagameCopiedToEnvSignal.Dispatch();

                await SaveDataIO.FileCopy(productionFilePath, filePath, overwrite: false);
            }
            catch (Exception e)
            {
                Log.Warning( LogGroups.Save, $"Failed to copy {productionFilePath} to {filePath}.  " + e.Message );
            }
        }
    }

    public bool IsRunTimeAccumulating()
    {
        return runTimeAccumulator.IsRunning;
    }

    /// <summary>
    /// If the stopwatch runs, its elapsed span goes into saveData when given, the stopwatch
    /// restarts and the span is returned: at 90 seconds the save gains 90 seconds and timing
    /// restarts from 0. A stopped stopwatch returns zero, and after ResetSave it stays stopped
    /// until RestartRunTimeAccumulator.
    /// </summary>
    private System.TimeSpan UpdateRunTimeAccumulator(SaveData saveData)
    {
        TimeSpan runTimeElapsed = TimeSpan.Zero;

        if (IsRunTimeAccumulating())
        {
            runTimeElapsed = runTimeAccumulator.Elapsed;
            saveData?.UpdateRunTime( runTimeElapsed );
            RestartRunTimeAccumulator();

            if (saveData != null)
            {
                Log.Verbose(LogGroups.Save, $"Current run time: {saveData.GetRunTime()}"); 
            }
        }

        return runTimeElapsed;
    }

    public void RestartRunTimeAccumulator()
    {
        runTimeAccumulator.Restart();
    }

    public void ResetRunTimeAccumulator()
    {
        runTimeAccumulator.Reset();
    }

    public System.TimeSpan GetRunTime()
    {
        return ActiveSaveData?.GetRunTime() ?? new TimeSpan ( 0 );
    }

    /// <summary>
    /// Rewards generated during the run are stored as JSON per kind; each is rebuilt, linked to
    /// game data and registered so later lookups find it.
    /// </summary>
    private void LoadGeneratedGrantableRewards()
    {
        var generatedCards = ActiveSaveData.GetGrantableCardRewards();
        var generatedRelics = ActiveSaveData.GetGrantableRelicRewards();
        var generatedEnhancers = ActiveSaveData.GetGrantableEnhancerRewards();

        foreach ( var card in generatedCards )
        {
            InnerLoadGeneratedGrantableReward<CardRewardData>( card );
        }

        foreach ( var relic in generatedRelics )
        {
            InnerLoadGeneratedGrantableReward<RelicRewardData>( relic );
        }

        foreach ( var enhancer in generatedEnhancers )
        {
            InnerLoadGeneratedGrantableReward<EnhancerRewardData>( enhancer );
        }
    }

    private void InnerLoadGeneratedGrantableReward<T>( string reward ) where T : GrantableRewardData, IGrantableDataFromFileLoadable
    {
        T generatedReward = ScriptableObject.CreateInstance<T>();
        JsonUtility.FromJsonOverwrite( reward, generatedReward );
        generatedReward.LoadFromFile( allGameData, this );
        allGameData.AddGeneratedGrantableReward( generatedReward );
    }

    /// <summary>
    /// Stores into the save and registers in game data, the same two places a load fills.
    /// </summary>
    public void SaveGeneratedGrantableReward<T>( T data ) where T : GrantableRewardData, IGrantableDataFromFileLoadable
    {
        ActiveSaveData.SaveGeneratedGrantableReward<T>( data );
        allGameData.AddGeneratedGrantableReward( data );
    }

    public MapNodeBucket GetMapNodeBucket( string id )
    {
        return GetRunState().GetMapNodeBucket( id );
    }

    public void AddMapNodeBucket( string id, MapNodeBucket bucket )
    {
        GetRunState().AddMapNodeBucket( id, bucket );
    }

    public TrialData GetTrialData(bool onlyIfEnabled = true)
    {
        return ActiveSaveData.GetTrialData(GetAllGameData(), onlyIfEnabled);
    }

    public bool GetTrialEnabled()
    {
        return ActiveSaveData.GetTrialEnabled();
    }

    public RelicData GetTrialSin()
    {
        return ActiveSaveData.GetTrialData(GetAllGameData())?.Sin;
    }

    public GrantableRewardData GetTrialReward( List<GrantableRewardData> previousRewards )
    {
        return ActiveSaveData.GetTrialData(GetAllGameData())?.GetReward(previousRewards, this);
    }

    public void SetTrialEnabled(bool enabled)
    {
        ActiveSaveData.SetTrialEnabled(enabled);
    }

    private TrialData GetRandomTrialDataFromList(TrialDataList trialDataList, AllGameData allGameData)
    {
        return ActiveSaveData.GetRandomTrialDataFromList(trialDataList, allGameData);
    }

    /// <summary>
    /// A new aggregate per call, built from the active save and metagame; null without a save.
    /// </summary>
    public RunAggregateData GetRunAggregateData()
    {
        if (ActiveSaveData != null)
        {
            RunAggregateData runAggregateData = ScriptableObject.CreateInstance<RunAggregateData>();
            runAggregateData.Reset(this, ActiveSaveData, metagameSaveData, allGameData.GetBalanceData());
            return runAggregateData;
        }

        return null;
    }

    public PreferencesManager GetPreferencesManager()
    {
        return preferencesManager;
    }

    public bool GetCameraShakeEnabled()
    {
        return preferencesManager.CameraShakeEnabled;
    }

    public void ToggleBattlePreviewEnabled()
    {
        preferencesManager.ToggleBattlePreviewEnabled();
        battlePreviewChangedSignal?.Dispatch();
    }

    /// <summary>
    /// A mutator with RelicEffectDisableRoomPreview turns the preview off whatever else is set;
    /// then the temporary override, then the preference decides.
    /// </summary>
    public bool GetBattlePreviewEnabled()
    {
        foreach ( var mutator in GetMutators() )
        {
            var effects = mutator.GetEffectsOfType<RelicEffectDisableRoomPreview>();
            if ( effects?.Count > 0 )
            {
                return false;
            }
        }

        if ( temporaryBattlePreviewEnabled )
        {
            return true;
        }

        return preferencesManager.BattlePreviewEnabled;
    }

    public void SetTemporaryBattlePreviewEnabled( bool enabled )
    {
        temporaryBattlePreviewEnabled = enabled;
        battlePreviewChangedSignal?.Dispatch();
    }

    public void SetWavesCleared( int turns, int total )
    {
        turnsLasted = turns;
        totalWaves = total;
    }

    /// <summary>
    /// One trial per distance, stored as an empty ID where the list yields none.
    /// </summary>
    private void GenerateTrials()
    {
        for (int i = 0; i < GetRunState().GetRunLength(); ++i)
        {
            TrialDataList trials = GetScenarioData(i).GetTrialDataList();
            TrialData trial = GetRandomTrialDataFromList(trials, GetAllGameData());
            if (trial == null)
            {
                ActiveSaveData.AddTrialId(string.Empty, i);
            }
            else
            {
                ActiveSaveData.AddTrialId(trial.GetID(), i);
            }
        }
    }

    /// <summary>
    /// Class runs pick a fixed boss variant during the first-time run or while started runs do not
    /// exceed NumRunsNonRandomBoss; other runs draw a random boss. Example: with 2 started runs the
    /// variant index is 1, while the first-time run uses index 0.
    /// </summary>
    private void GenerateBosses()
    {
        int started = GetTrackedValue( MetagameSaveData.TrackedValue.StartedRuns );
        bool useVariant = started <= GetBalanceData().NumRunsNonRandomBoss();
        bool forceVariant = GetRunType() == RunType.Class && ( IsFtueRun || useVariant );

        for ( int i = 0; i < GetRunState().GetRunLength(); ++i )
        {
            ScenarioData data = GetScenarioData( i );
            if ( forceVariant )
            {
                int index = IsFtueRun ? 0 : started - 1; // the ftue run counts as no runs yet
                CharacterData boss = data.GetBossAtIndex( index );
                ActiveSaveData.AddGeneratedBoss( boss?.GetID(), i );
            }
            else
            {
                CharacterData randomBoss = data.GenerateRandomBoss();
                ActiveSaveData.AddGeneratedBoss( randomBoss?.GetID(), i );
            }
        }
    }

    /// <summary>
    /// Linear search over all character data; null when no boss ID is stored for the current
    /// distance.
    /// </summary>
    public CharacterData GetGeneratedBoss()
    {
        string id = ActiveSaveData.GetGeneratedBossId( GetCurrentDistance() );
        if ( string.IsNullOrEmpty( id ) )
        {
            return null;
        }
        foreach( CharacterData charData in allGameData.GetAllCharacterData() )
        {
            if( charData.GetID() == id )
            {
                return charData;
            }
        }
        return null;
    }

    public CardUI.MasteryType GetMastery(CardState card)
    {
        return metagameSaveData.GetMastery(card);
    }

    public CardUI.MasteryType GetMastery(CardData card)
    {
        return metagameSaveData.GetMastery(card);
    }

    public bool HasUnlockedMasteryFrameType(MasteryFrameType masteryType)
    {
        return metagameSaveData.HasUnlockedMasteryFrameType(masteryType);
    }

    public void UnlockMasteryFrameType(MasteryFrameType masteryType)
    {
        metagameSaveData.UnlockMasteryFrameType(masteryType);
    }

    public MasteryFrameType GetActiveMasteryFrameType()
    {
        return metagameSaveData.GetActiveMasteryFrameType();
    }

    public void SetActiveMasteryFrameType(MasteryFrameType masteryType)
    {
        metagameSaveData.SetActiveMasteryFrameType(masteryType);
    }

    public float GetClassCardWinPercentage(ClassData classData)
    {
        return GetClassCardWinPercentage(classData.GetID());
    }

    public float GetClassCardWinPercentage(string classId)
    {
        return metagameSaveData.GetClassCardWinPercentage(classId, GetAllGameData().GetAllCardData());
    }

    public MetagameSaveData.CardCollectionData GetClassCardCollectionData(string classId, DLC? dlcFilter = null)
    {
        return metagameSaveData.GetClassCardCollectionData(classId, GetAllGameData().GetAllCardData(), dlcFilter);
    }

    // Bust some dependencies
    private void CheckPlayedCard( CardState cardState, int roomIndex, SpawnPoint dropLocation, bool fromPlayedCard = false,
        CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx = null, CombatManager.ApplyEffectsAction onEffectsFired = null )
    {
        // Spawner cards count as unit plays, plus one imp count if any subtype is an imp; every
        // other card counts as a spell. Class unlocks are checked after each play.
        if (cardState.IsSpawnerCard())
        {
            metagameSaveData.IncrementTrackedValue(GetRunType(), MetagameSaveData.TrackedValue.PlayUnits);

            IncrementRunStat( RunStat.StatType.UnitsPlayed, 1 );
            if ( cardState.GetSpawnCharacterData() != null )
            {
                foreach ( var subtype in cardState.GetSpawnCharacterData().GetSubtypes() )
                {
                    if ( subtype.IsImp )
                    {
                        IncrementRunStat( RunStat.StatType.ImpsPlayed, 1 );
                        break;
                    }
                }
            }
        }
        else
        {
            metagameSaveData.IncrementTrackedValue(GetRunType(), MetagameSaveData.TrackedValue.PlaySpells);
        }

        CheckForNewlyUnlockedClasses();
    }

    // Bust some dependencies
    private void CheckRemovedCharacter(CharacterState characterState)
    {
        // Ignored in PreviewMode. A dead character on the Heroes team counts toward KillEnemies.
        if (PreviewMode)
        {
            return;
        }

        if (characterState.IsDead && characterState.GetTeamType() == Team.Type.Heroes)
        {
            metagameSaveData.IncrementTrackedValue(GetRunType(), MetagameSaveData.TrackedValue.KillEnemies);
            CheckForNewlyUnlockedClasses();
        }
    }

    /// <summary>
    /// Classes with no unlock condition or an uninstalled DLC are skipped. The CovenantLevel
    /// condition compares the highest ascension level; any other condition compares that tracked
    /// value. Analytics, the pending unlock and the signal follow only when UnlockClass reports
    /// true.
    /// </summary>
    public void CheckForNewlyUnlockedClasses()
    {
        foreach ( ClassData classData in GetBalanceData().GetClassDatas() )
        {
            var unlockCond = classData.GetClassUnlockCondition();
            var unlockParam = classData.GetClassUnlockParam();

            if ( unlockCond == MetagameSaveData.TrackedValue.None || IsDlcInstalled( classData.GetRequiredDlc() ) == false )
            {
                continue;
            }

            bool shouldUnlock = false;
            if ( unlockCond == MetagameSaveData.TrackedValue.CovenantLevel )
            {
                if ( metagameSaveData.GetMaxAscensionLevel( false ) >= unlockParam )
                {
                    shouldUnlock = true;
                }
            }
            else if ( metagameSaveData.GetTrackedValue( unlockCond ) >= unlockParam )
            {
                shouldUnlock = true;
            }
            
            if ( shouldUnlock && metagameSaveData.UnlockClass( classData ) )
            {
                AnalyticsTrackClassUnlock( classData.name );
                AddPendingUnlock( MetagameSaveData.UnlockedFeature.Class, classData.GetID() );
                unlockClassSignal?.Dispatch( classData );
            }
        }
    }

    /// <summary>
    /// Needs a maximum ascension level above 25 and UnlockFeature reporting true.
    /// </summary>
    public void CheckIfSpChallengesUnlocked()
    {
        if ( metagameSaveData.GetMaxAscensionLevel ( true ) > 25 && 
            metagameSaveData.UnlockFeature( MetagameSaveData.UnlockedFeature.SpChallenges ) )
        {
            AddPendingUnlock( MetagameSaveData.UnlockedFeature.SpChallenges );
        }
    }

    /// <summary>
    /// Every pending unlock is saved straight away.
    /// </summary>
    public void AddPendingUnlock( MetagameSaveData.UnlockedFeature feature, string id = null, int index = 0 )
    {
        metagameSaveData.AddPendingUnlock( feature, id, index );
        StartSavingMetagame( MetagameSaveFileName );
    }

    public bool HasPendingUnlocks()
    {
        return metagameSaveData.HasPendingUnlocks();
    }
        
    public List<MetagameSaveData.UnlockedFeatureData> GetAndClearPendingUnlocks()
    {
        var unlocks = metagameSaveData.GetAndClearPendingUnlocks();
        StartSavingMetagame( MetagameSaveFileName );
        return unlocks;
    }

    public void MarkChampionUpgradeDiscovered(CardUpgradeData cardUpgradeData)
    {
        metagameSaveData.MarkChampionUpgradeDiscovered(cardUpgradeData);
        StartSavingMetagame(MetagameSaveFileName);
    }

    public void MarkCardDiscovered(CardData cardData)
    {
        metagameSaveData.MarkCardDiscovered(cardData);
        StartSavingMetagame(MetagameSaveFileName);
    }

    public void MarkRelicDiscovered(RelicData relicData)
    {
        metagameSaveData.MarkRelicDiscovered(relicData);
        StartSavingMetagame(MetagameSaveFileName);
    }

    public bool SelectedRoomFromUserInput { get; set; }

    /// <summary>
    /// DLC.None is always installed; any real DLC reads false until platform services arrive.
    /// </summary>
    public bool IsDlcInstalled( DLC dlc )
    {
        // Default Content is always Installed
        if( dlc == DLC.None )
        {
            return true;
        }
        else
        {
            return platformServices?.IsDlcInstalled( dlc ) == true;
        }
    }

    /// <summary>
    /// Reads only the metagame toggle; installation is not checked.
    /// </summary>
    public bool IsDlcAvailableWhenStartingRun( DLC dlc )
    {
        return metagameSaveData.IsDlcToggledOn( dlc );
    }

    /// <summary>
    /// DLC.None always counts. A real DLC must be installed and listed in the run's starting
    /// conditions; false with no active save.
    /// </summary>
    public bool IsDlcEnabledForCurrentRun( DLC dlc )
    {
        // Default Content is always Enabled
        if( dlc == DLC.None )
        {
            return true;
        }
        else
        {
            return IsDlcInstalled( dlc ) && ActiveSaveData?.GetStartingConditions().EnabledDlcs?.Contains( dlc ) == true;
        }
    }

    public List<DLC> GetInstalledAndMetagameEnabledDLCs()
    {
        return metagameSaveData.enabledDLCs.Where( dlc => IsDlcInstalled( dlc ) ).ToList();
    }

    /// <summary>
    /// Changes the metagame toggle and signals; no metagame save is queued here.
    /// </summary>
    public void SetDLCEnabled( DLC dlc, bool enable )
    {
        metagameSaveData.SetDLCEnabled( dlc, enable );
        enabledDlcChangedSignal.Dispatch();
    }

    /// <summary>
    /// Shown only when Hellforged is enabled for the run, the ascension level is above 0 and no
    /// mutator carries IDisableShardsRelicEffect.
    /// </summary>
    public bool ShowPactCrystals()
    {
        bool dlcnowHere = IsDlcEnabledForCurrentRun( DLC.Hellforged );
        bool covenantCheck = GetAscensionLevel() > 0;

        bool disableByMetagame = false;
        var mutators = GetMutators();
        foreach ( var mutator in mutators )
        {
            var relicEffects = mutator.GetEffects();
            foreach ( IRelicEffect effect in relicEffects )
            {
                if ( effect is IDisableShardsRelicEffect )
                {
                    disableByMetagame = true;
                }
            }
        }
        return dlcnowHere && covenantCheck && !disableByMetagame;
    }

    /// <summary>
    /// Switches to the Class slot, flags the test scenario so scenario lookups return it, and
    /// re-announces every relic after resetting counters.
    /// </summary>
    public void EnableTestScenario(ScenarioData testScenario, bool infiniteScenario)
    {
        // enable the cheat scenario mode

        activeRunType = RunType.Class;
        activeSharecode = string.Empty;

        InTestScenario = true;
        IsInfiniteScenario = infiniteScenario;
        this.testScenario = testScenario;
        relicManager.ResetRelicCounters();

        var relics = GetAllRelics();
        foreach ( var relic in relics )
        {
            RelicManager.RelicAdded.Dispatch( GetAllRelics(), relic, Team.Type.Monsters );
        }
    }

    public bool InTestScenario { get; private set; }
    public bool IsInfiniteScenario { get; private set; }

    // Game startup calls in here before everything is ready, so failsafe first
    private bool Cheat_IsInBattle()
    {
        return combatManager != null && IsInBattle();
    }


    public bool Cheat_ToggleUnitInfo()
    {
        combatManager.Cheat_ToggleUnitInfo();
        return combatManager.CheatUnitInfoEnabled;
    }

    /// <summary>
    /// Reports Pass at once when the unit exists; the kill effect is queued only once combat
    /// reaches the monster turn.
    /// </summary>
    public void Cheat_KillUnit( string unitId, Action doneCallback, out CheatManager.CheatTestResult result )
    {
        CharacterState character = combatManager.Cheat_GetCharacterById( unitId );
        if( character == null )
        {
            result = CheatManager.CheatTestResult.UnitNotFound;
        }
        else
        {
            StartCoroutine( Cheat_StartCombatEffectCoroutine( () =>
            {
                // Create an instant kill effect and queue it up
                CardEffectData cardEffectData = new CardEffectData( "CardEffectSacrifice", character.GetSourceCharacterData(), character.GetTeamType() );
                cardEffectData.Cheat_SetTargetMode( TargetMode.DropTargetCharacter );
                CardEffectState cardEffectState = new CardEffectState();
                cardEffectState.Setup( cardEffectData, character.GetTeamType(), this );

                combatManager.Cheat_QueueEffectOnCharacter( cardEffectState, character, doneCallback );
            } ) );
            result = CheatManager.CheatTestResult.Pass;
        }
    }

    /// <summary>
    /// For the pyre heart the maximum goes into the save and HP through SetTowerHP, which clamps
    /// against the maximum plus relic bonuses.
    /// </summary>
    public void Cheat_UnitSetHp( string unitId, int hp, int maxHp, out CheatManager.CheatTestResult result )
    {
        CharacterState character = combatManager.Cheat_GetCharacterById( unitId );
        if( character == null )
        {
            result = CheatManager.CheatTestResult.UnitNotFound;
        }
        else
        {
            if( character.IsPyreHeart() )
            {
                ActiveSaveData.SetMaxTowerHP( maxHp );
                SetTowerHP( hp );
            }
            else
            {
                character.SetHealth( hp, maxHp );
                character.UpdateCharacterStateUI();
            }

            combatManager.ToggleCombatPreviewFromExternalSource();
            result = CheatManager.CheatTestResult.Pass;
        }
    }

    public void Cheat_UnitValidateAttack( string unitId, int attack, out CheatManager.CheatTestResult result )
    {
        CharacterState character = combatManager.Cheat_GetCharacterById( unitId );
        if( character == null )
        {
            result = CheatManager.CheatTestResult.UnitNotFound;
        }
        else
        {
            if( character.GetAttackDamage() == attack )
            {
                result = CheatManager.CheatTestResult.Pass;
            }
            else
            {
                result = CheatManager.CheatTestResult.Fail;
            }
        }
    }

    public void Cheat_UnitValidateHp( string unitId, int hp, out CheatManager.CheatTestResult result )
    {
        CharacterState character = combatManager.Cheat_GetCharacterById( unitId );
        if( character == null )
        {
            result = CheatManager.CheatTestResult.UnitNotFound;
        }
        else
        {
            if( character.GetHP() == hp )
            {
                result = CheatManager.CheatTestResult.Pass;
            }
            else
            {
                result = CheatManager.CheatTestResult.Fail;
            }
        }
    }

    public void Cheat_RoomValidateEmpty( Team.Type teamType, int roomIndex, out CheatManager.CheatTestResult result )
    {
        combatManager.Cheat_RoomValidateEmpty( teamType, roomIndex, out result );
    }

    public void Cheat_ValidatePosition( string unitId, int roomIndex, int position, out CheatManager.CheatTestResult result )
    {
        CharacterState character = combatManager.Cheat_GetCharacterById( unitId );
        if( character == null )
        {
            result = CheatManager.CheatTestResult.UnitNotFound;
        }
        else
        {
            if( roomIndex == character.GetCurrentRoomIndex() && position == character.GetSpawnPoint( allowLastKnownSpawnPoint: false ).GetIndexInRoom() )
            {
                result = CheatManager.CheatTestResult.Pass;
            }
            else
            {
                result = CheatManager.CheatTestResult.Fail;
            }
        }
    }

    public void Cheat_UnitSetAttack( string unitId, int attack, out CheatManager.CheatTestResult result )
    {
        CharacterState character = combatManager.Cheat_GetCharacterById( unitId );
        if( character == null )
        {
            result = CheatManager.CheatTestResult.UnitNotFound;
        }
        else
        {
            character.SetAttackDamage( attack );
            character.UpdateCharacterStateUI();
            combatManager.ToggleCombatPreviewFromExternalSource();
            result = CheatManager.CheatTestResult.Pass;
        }
    }

    /// <summary>
    /// Unknown status IDs fail first. The sign of stacks chooses add or remove and its magnitude
    /// the count: -3 removes 3 stacks.
    /// </summary>
    public void Cheat_UnitSetStatus( string unitId, string statusId, int stacks, Action doneCallback, out CheatManager.CheatTestResult result )
    {
        if( StatusEffectManager.Instance.GetStatusEffectDataById( statusId ) == null )
        {
            result = CheatManager.CheatTestResult.StatusEffectNotFound;
        }
        else
        {
            CharacterState character = combatManager.Cheat_GetCharacterById( unitId );
            if( character == null )
            {
                result = CheatManager.CheatTestResult.UnitNotFound;
            }
            else
            {
                StartCoroutine( Cheat_StartCombatEffectCoroutine( () =>
                {
                    // Add or Remove Status based on stacks being positive or negative
                    StatusEffectStackData stackData = new StatusEffectStackData() { statusId = statusId, count = Mathf.Abs( stacks ) };
                    CardEffectData cardEffectData = new CardEffectData( stacks >= 0 ? "CardEffectAddStatusEffect" : "CardEffectRemoveStatusEffect", null, character.GetTeamType(), stackData );
                    cardEffectData.Cheat_SetTargetMode( TargetMode.DropTargetCharacter );
                    CardEffectState cardEffectState = new CardEffectState();
                    cardEffectState.Setup( cardEffectData, character.GetTeamType(), this );

                    combatManager.Cheat_QueueEffectOnCharacter( cardEffectState, character, callback: doneCallback );
                } ) );
                result = CheatManager.CheatTestResult.Pass;
            }
        }
    }

    /// <summary>
    /// Loads the character assets first, then waits for the monster turn before queuing the spawn;
    /// Cheat_SpawnHero below does the same for heroes.
    /// </summary>
    public void Cheat_SpawnMonster( CharacterData characterData, int room, Action doneCallback )
    {
        LoadingScreen.AddTask( new LoadAdditionalCharacters( characterData, LansaLix.Loading.LoadingScreen.DisplayStyle.Spinner, () =>
        {
            StartCoroutine( Cheat_StartCombatEffectCoroutine( () =>
            {
                // Create a spawn effect for the monster
                CardEffectState cardEffectState = new CardEffectState();
                cardEffectState.Setup( new CardEffectData( "CardEffectSpawnMonster", characterData, Team.Type.Monsters ), Team.Type.Monsters, this );

                combatManager.Cheat_QueueEffectInRoom( cardEffectState, room, doneCallback );
            } ) );
        } ) );
    }

    public void Cheat_SpawnHero( CharacterData characterData, int room, Action doneCallback )
    {
        LoadingScreen.AddTask( new LoadAdditionalCharacters( characterData, LansaLix.Loading.LoadingScreen.DisplayStyle.Spinner, () =>
        {
            StartCoroutine( Cheat_StartCombatEffectCoroutine( () =>
            {
                // Create a spawn effect for the hero
                CardEffectState cardEffectState = new CardEffectState();
                cardEffectState.Setup( new CardEffectData( "CardEffectSpawnHero", characterData, Team.Type.Heroes), Team.Type.Heroes, this );

                combatManager.Cheat_QueueEffectInRoom( cardEffectState, room, doneCallback );
            } ) );
        } ) );
    }

    public void Cheat_AddSin( SinsData sinData )
    {
        combatManager.GetHeroManager().AddHeroBlessing( sinData );
    }

    /// <summary>
    /// Waits for a saved run, the main menu and an idle loading screen before continuing the Class
    /// run.
    /// </summary>
    public IEnumerator Cheat_ContinueRun( Action onRunLoaded )
    {
        yield return new WaitUntil( () => HasRun() && screenManager.GetScreenActive( ScreenName.MainMenu ) && LoadingScreen.IsWorking() == false );
        gameStateManager.ContinueRun( RunType.Class, string.Empty, onRunLoaded );
    }

    public void Cheat_NewRun( Action onRunLoaded )
    {
        gameStateManager.StartNewRun( RunType.Class, string.Empty, onRunLoaded, true );
    }

    public void Cheat_SetGameSpeed( GameSpeed gameSpeed )
    {
        if( preferencesManager != null )
        {
            preferencesManager.GameSpeedMode = gameSpeed;
        }
    }

    public void Cheat_SetScrollSensitivity( int sensitivity )
    {
        if( preferencesManager != null )
        {
            preferencesManager.ScrollSensitivity = sensitivity;
        }
    }

    /// <summary>
    /// Ends the monster turn and waits until the phase returns to MonsterTurn.
    /// </summary>
    public IEnumerator Cheat_EndTurn( Action doneCallback )
    {
        combatManager.EndMonsterTurn();
        yield return new WaitUntil( () => combatManager != null && combatManager.GetCombatPhase() == CombatManager.Phase.MonsterTurn );

        doneCallback?.Invoke();
    }

    public IEnumerator Cheat_SetCorruption( int? corruption, int? corruptionMax, int roomIndex, Action doneCallback )
    {
        yield return combatManager.Cheat_SetCorruption( corruption, corruptionMax, roomIndex );
        doneCallback?.Invoke();
    }

    public IEnumerator Cheat_Discard( int cardIndex )
    {
        // Indexes beyond the hand are ignored.
        if( cardIndex < cardManager.GetHand( false ).Count )
        {
            CardState cardState = cardManager.GetHandCard( cardIndex );
            yield return cardManager.DiscardCard( new CardManager.DiscardCardParams() { discardCard = cardState }, false );
        }
    }

    public IEnumerator Cheat_DiscardAll()
    {
        yield return cardManager.DiscardHand();
    }

    public void Cheat_ForceSeed( int seed )
    {
        forceSeed = seed;
    }

    public void Cheat_ReturnToMainMenu()
    {
        gameStateManager.LeaveGame();
        screenManager.ReturnToMainMenu();
    }

    /// <summary>
    /// Holds the effect until a combat manager exists and is in the monster turn.
    /// </summary>
    private IEnumerator Cheat_StartCombatEffectCoroutine( Action effect )
    {
        yield return new WaitUntil( () => combatManager != null && combatManager.GetCombatPhase() == CombatManager.Phase.MonsterTurn );
        effect?.Invoke();
    }

    public Vector3 Cheat_GetCameraPosition()
    {
        if( combatManager != null )
        {
            return combatManager.Cheat_GetCameraPosition();
        }
        return Vector3.zero;
    }

    public void Cheat_ShakeCamera()
    {
        combatManager?.Cheat_ShakeCamera();
    }

    public bool Cheat_DirtyBattleState()
    {
        combatManager?.ToggleCombatPreviewFromExternalSource();

        return combatManager != null;
    }

    /// <summary>
    /// Records each distance's first scenario as won, leaving out Hellforged boss scenarios unless
    /// the run has Hellforged data and at least 100 crystals. The distance goes to the last index,
    /// or one earlier below 100 crystals: a 9-node run with 40 crystals ends at 7. The deck is
    /// cached before EndGame so TrackCardWins has a snapshot.
    /// </summary>
    public void Cheat_WinRun()
    {
        if( GetRunState() != null )
        {
            HellforgedSaveData hdData = GetDlcSaveData<HellforgedSaveData>( DLC.Hellforged );
            bool skipBossBattle = hdData != null && IsDlcEnabledForCurrentRun( DLC.Hellforged );
            int crystalCount = skipBossBattle ? hdData.GetCrystals() : 0;

            List<ScenarioData> scenarioBuffer = new List<ScenarioData>();
            for( int i = 0; i < GetRunLength(); i++ )
            {
                scenarioBuffer.Clear();
                GetRunData().GetDistanceData( i ).GetAllScenarioDatas( scenarioBuffer );
                ScenarioData sd = scenarioBuffer[0];
                if( sd.GetSpawnPattern().GetBossType() != SpawnPatternData.BossType.HellforgedBoss || (skipBossBattle && crystalCount >= 100) )
                {
                    ActiveSaveData.RecordBattleComplete( i, 0, 0, 0, sd.GetDifficulty(), allGameData );
                }
            }
            int setDistance = GetRunLength() - 1;

            if( crystalCount < 100 )
            {
                setDistance--;
            }
            GetRunState().SetDistance( setDistance );

            CacheDeckState();

            gameStateManager.EndGame( GameStateManager.EndGameReason.None );
        }
    }

    /**
     * Records this run in the local run history and sends the savefile to the network's savefile service.
     */
    public void SendToNetwork(Action<string> onSuccess = null, Action<NetworkErrorInformation, RunHistory.ErrorCode> onFailure = null)
    {
        // Early exits here report success with an empty string, not failure.
        if (ActiveSaveData == null)
        {
            Log.Error(LogGroups.Network, "ActiveSaveData is null. Cannot send save.");
            onSuccess?.Invoke(string.Empty);
            return;
        }
        ActiveSaveData.SetScore( ActiveSaveData.GetScore( this.GetBalanceData() ) );

        if ( !isActiveAndEnabled )
        {
            Log.Error( LogGroups.Network, "Trying to send save file asynchronously, but the SaveManager's MonoBehaviour is inactive. Cannot send save." );
            onSuccess?.Invoke( string.Empty );
            return;
        }

        // Attempt to add the run to the local database.
        RunAggregateData runAggregateData = GetRunAggregateData();
        // A failed local record stops the upload and reports FailedToSaveRun.
        if (runAggregateData == null || runHistoryManager == null || !runHistoryManager.AddRun(runAggregateData, forceAdd: false))
        {
            Log.Error(LogGroups.Engine, "Failed to save run to local database");
            onFailure?.Invoke(default(NetworkErrorInformation), RunHistory.ErrorCode.FailedToSaveRun);
            return;
        }

        // Class and Share runs without a pub/sub channel finish here as a success without
        // uploading.
        if ( runAggregateData.GetRunTypeEnum() == RunType.Class || runAggregateData.GetRunTypeEnum() == RunType.Share )
        {
            if ( string.IsNullOrWhiteSpace( GetPubSubChannel() ) )
            {
                onSuccess?.Invoke( string.Empty );
                return;
            }
        }

        // Held until either callback clears it, so HandleApplicationQuit can cache it.
        runAggregateDataSaveInProgress = runAggregateData;
        HadesNetworkCaller.UploadPlayerSaveFile(runAggregateData, runAggregateData.IsPublic() ? HadesNetworkCaller.SaveMode.Normal : HadesNetworkCaller.SaveMode.UserPrivacySetting,
            json =>
            {
                runAggregateDataSaveInProgress = null;
                onSuccess?.Invoke(json);
            },
            error =>
            {
                runAggregateDataSaveInProgress = null;
                if (fileCacheManager == null)
                {
                    Log.Warning(LogGroups.Engine, "Save upload failed - file cannot be cached because fileCacheManager is null");
                } 
                else if ( error.AllowSaveRetry() )
                {
                    fileCacheManager.AddSaveDataToCache(runAggregateData);                    
                }

                onFailure?.Invoke(error, RunHistory.ErrorCode.FailedToUploadRun);
            },
            true,
            AppManager.PlatformServices.SupportsFeature( PlatformFeature.CrossNetworkPlayToggle ));
    }

    public void ProcessSaveFileCache()
    {
        fileCacheManager.ProcessSaveFiles();
    }

    /// <summary>
    /// Both read through fileCacheManager, which must already have arrived.
    /// </summary>
    public bool ProcessingSaveFileCache => fileCacheManager.ProcessingSaveFileCache;
    public bool HasCachedSaveFilesToUpload => fileCacheManager.HasSaveFilesToUpload;

    /// <summary>
    /// Byte ceiling for the feedback payload, compared with the sum of text length and the three
    /// attachments.
    /// </summary>
    private const int MaxFeedbackPayloadByteCount = 9961472;

    /* Generates a feedback payload with the current active save data, falling back to the single player
     * save when no run type is active.  The log file and screenshot are attached as well for triage.
     */
    public void SendFeedback( string feedbackText, string screenshotFilePath )
    {
        // With no runs yet, activeRunType can still be none; fall back to the single player save
        if( activeRunType == RunType.None )
        {
            // Class stays selected after the feedback is sent.
            activeRunType = RunType.Class;
        }
        var activeSaveData = ActiveSaveData;
        var activePath = ActiveSavePath;

        FeedbackData data = ScriptableObject.CreateInstance<FeedbackData>();
        data.Initialize(
            this.platformServices.GetPlayerUniquePlatformID() ?? "UNKNOWN",
            this.platformServices.GetPlayerDisplayName() ?? "UNKNOWN",
            activeSaveData?.GetID() ?? "UNKNOWN",
            feedbackText
            );

        var formDataFilesToUpload = new List<FormDataFile>();

        var formData = new FormData();

        // Attach the logfile first!
        var logFile = formData.GetLogFile();
        var screenshotFile = formData.GetScreenshotFile( screenshotFilePath );
        var saveFile = formData.GetSaveFile( activePath );

        // The payload needs to fit under the gateway limit
        int payloadByteCount = ( feedbackText?.Length ?? 0 ) + ( logFile?.Bytes?.Length ?? 0 ) +
                               ( screenshotFile?.Bytes?.Length ?? 0 ) + ( saveFile?.Bytes?.Length ?? 0 );
        // The text counts by character length. Over the limit, the log is cut to its last bytes:
        // with screenshot and save at the limit minus 1000, the log keeps its final 1000 bytes. If
        // those two alone exceed the limit, nothing is sent.
        if( payloadByteCount > MaxFeedbackPayloadByteCount )
        {
            // Clamp the debug log to its end if possible
            if( logFile?.Bytes != null )
            {
                int remainingForLogByteCount = MaxFeedbackPayloadByteCount -
                                               ( ( screenshotFile?.Bytes?.Length ?? 0 ) + ( saveFile?.Bytes?.Length ?? 0 ) );

                if( remainingForLogByteCount < 0 )
                {
                    Log.Error( LogGroups.Network, "Cannot send feedback. Payload exceeded gateway limit even excluding log file entirely." );
                    return;
                }

                byte[] tempLogFileBytes = new byte[remainingForLogByteCount];
                Array.Copy( logFile.Bytes, logFile.Bytes.Length - remainingForLogByteCount, tempLogFileBytes, 0, remainingForLogByteCount );
                logFile.Bytes = tempLogFileBytes;
            }
        }

        // Attachments go in the order log, screenshot, save, skipping any that are missing.
        if( logFile != null )
        {
            formDataFilesToUpload.Add( logFile );
        }

        if( screenshotFile != null )
        {
            formDataFilesToUpload.Add( screenshotFile );
        }

        if( saveFile != null )
        {
            formDataFilesToUpload.Add( saveFile );
        }


        HadesNetworkCaller.SaveFeedback( data, formDataFilesToUpload );
    }

    /// <summary>
    /// Without a save an empty property set is returned after a warning; class levels come from the
    /// starting conditions, not the current metagame.
    /// </summary>
    public LansaLix.Analytics.AnalyticsProps CreateCommonAnalyticsProps()
    {
        if ( ActiveSaveData == null )
        {
            Log.Warning( LogGroups.Analytics, "CreateCommonAnalyticsProps called when ActiveSaveData is null" );
            return new AnalyticsProps();
        }

        List<AnalyticsValueString> enabledDLCs = new List<AnalyticsValueString>( ActiveSaveData.GetStartingConditions().EnabledDlcs.Count );

        foreach( DLC dlc in ActiveSaveData.GetStartingConditions().EnabledDlcs )
        {
            enabledDLCs.Add( new AnalyticsValueString( dlc.ToString() ) );
        }

        return new AnalyticsProps()
        {
            {"RunID", new AnalyticsValueString( ActiveSaveData.GetID() ) },
            {"RunType", new AnalyticsValueString( ActiveSaveData.GetRunType() ) },
            {"Class", new AnalyticsValueString( GetMainClass()?.name ) },
            {"SubClass", new AnalyticsValueString( GetSubClass()?.name ) },
            {"ClassLevel", new AnalyticsValueInt( GetStartingConditionsMainClassLevel() ) },
            {"SubClassLevel", new AnalyticsValueInt( GetStartingConditionsSubClassLevel() ) },
            {"ClassChampionId", new AnalyticsValueInt( ActiveSaveData.GetMainChampionIndex() ) },
            {"SubClassChampionId", new AnalyticsValueInt( ActiveSaveData.GetSubChampionIndex() ) },
            {"BattleIndex", new AnalyticsValueInt( GetNumBattlesWon() ) },
            {"AscensionLevel", new AnalyticsValueInt( GetAscensionLevel() ) },
            {"EnabledDlcs", new AnalyticsValueList( enabledDLCs ) },
        };
    }

    /// <summary>
    /// CrystalCount is 0 unless Hellforged is enabled for the run.
    /// </summary>
    public void AnalyticsTrackBattleStart()
    {
        // Add flexible values
        AnalyticsProps analyticsProps = CreateCommonAnalyticsProps();
        analyticsProps["HP"] = new AnalyticsValueInt( GetTowerHP() );

        // Scenario name
        var scenarioData = GetCurrentScenarioData();
        analyticsProps["BattleName"] = new AnalyticsValueString( scenarioData != null ? scenarioData.name : "None" );

        // Boss variant name
        var boss = GetGeneratedBoss();
        analyticsProps["BattleBossVariant"] = new AnalyticsValueString( boss != null ? boss.name : "None" );

        TrialData trial = GetTrialData( onlyIfEnabled: false );// we want to track whether the trial was turned on/off (on/off tracked next)
        analyticsProps["TrialName"] = new AnalyticsValueString( trial != null ? trial.name : "None" );
        analyticsProps["TrialEnabled"] = new AnalyticsValueBool( GetTrialEnabled() );

        var crystalCount = IsDlcEnabledForCurrentRun( DLC.Hellforged ) ? GetDlcSaveData<HellforgedSaveData>( DLC.Hellforged ).GetCrystals() : 0;
        analyticsProps["CrystalCount"] = new AnalyticsValueInt( crystalCount );

        // Track the battle
        LansaLix.Analytics.Analytics.Track( "BattleStart", analyticsProps );
    }

    // Recorded during OnCombatBegin()
    private float battleStartTimeSeconds = 0;
    public void AnalyticsSetBattleStartTime()
    {
        battleStartTimeSeconds = Time.time;
    }


    /// <summary>
    /// BattleTime is Time.time minus the value stored by AnalyticsSetBattleStartTime, both in
    /// seconds.
    /// </summary>
    public void AnalyticsTrackBattleEnd( bool victory )
    {
        // Add flexible values
        AnalyticsProps analyticsProps = CreateCommonAnalyticsProps();
        analyticsProps["HP"] = new AnalyticsValueInt( GetTowerHP() );
        analyticsProps["ReasonEnded"] = new AnalyticsValueString( victory ? "Won" : "Lost" );

        // Scenario name
        var scenarioData = GetCurrentScenarioData();
        analyticsProps["BattleName"] = new AnalyticsValueString( scenarioData != null ? scenarioData.name : "None" );

        // Boss variant name
        var boss = GetGeneratedBoss();
        analyticsProps["BattleBossVariant"] = new AnalyticsValueString( boss != null ? boss.name : "None" );

        TrialData trial = GetTrialData( onlyIfEnabled: false );// we want to track whether the trial was turned on/off (on/off tracked next)
        analyticsProps["TrialName"] = new AnalyticsValueString( trial != null ? trial.name : "None" );
        analyticsProps["TrialEnabled"] = new AnalyticsValueBool( GetTrialEnabled() );

        // Battle time
        float battleTimeSeconds = Time.time - battleStartTimeSeconds;
        analyticsProps["BattleTime"] = new AnalyticsValueDouble( battleTimeSeconds );

        // Track the battle
        LansaLix.Analytics.Analytics.Track("BattleEnd", analyticsProps);
    }

    /// <summary>
    /// ReasonEnded is Won on victory, Lost at 0 HP or less and Abandoned otherwise; the battle name
    /// is sent only for losses.
    /// </summary>
    public void AnalyticsTrackRunEnd( bool victory, bool inBattle )
    {
        // Add flexible values
        AnalyticsProps analyticsProps = CreateCommonAnalyticsProps();
        analyticsProps["HP"] = new AnalyticsValueInt( GetTowerHP() );
        analyticsProps["Score"] = new AnalyticsValueInt( GetScore() );

        // Reason the run ended
        string reasonEnded = victory ? "Won" : GetTowerHP() <= 0 ? "Lost" : "Abandoned";
        analyticsProps["ReasonEnded"] = new AnalyticsValueString( reasonEnded );

        // Scenario name
        var scenarioData = GetCurrentScenarioData();
        analyticsProps["BattleName"] = new AnalyticsValueString( !victory && scenarioData != null ? scenarioData.name : "None" );

        // Run time
        analyticsProps["RunTime"] = new AnalyticsValueDouble( ActiveSaveData.GetRunTime().TotalSeconds );

        // Was in the battle or map
        analyticsProps["InBattle"] = new AnalyticsValueBool( inBattle );

        var crystalCount = IsDlcEnabledForCurrentRun( DLC.Hellforged ) ? GetDlcSaveData<HellforgedSaveData>( DLC.Hellforged ).GetCrystals() : 0;

        analyticsProps["CrystalCount"] = new AnalyticsValueInt( crystalCount );

        // Capture the Deck
        if ( ActiveSaveData.GetDeckState() != null )
        {
            List<AnalyticsValueString> cardList = new List<AnalyticsValueString>( ActiveSaveData.GetDeckState().Count );

            foreach ( var card in ActiveSaveData.GetDeckState() )
            {
                cardList.Add( new AnalyticsValueString( card.GetAssetName () ) );
            }

            analyticsProps["Deck"] = new AnalyticsValueList( cardList );
        }

        // Capture the Blessings
        if ( ActiveSaveData.GetBlessings() != null )
        {
            List<AnalyticsValueString> entries = new List<AnalyticsValueString>( ActiveSaveData.GetBlessings().Count );

            foreach ( var entry in ActiveSaveData.GetBlessings() )
            {
                entries.Add( new AnalyticsValueString( entry.GetAssetName () ) );
            }

            analyticsProps["Blessings"] = new AnalyticsValueList( entries );
        }

        // Track the end
        LansaLix.Analytics.Analytics.Track("RunEnd", analyticsProps);
    }

    public void AnalyticsTrackCovenantUnlock( int newLevel )
    {
        // Add flexible values
        var analyticsProps = CreateCommonAnalyticsProps();

        analyticsProps["CovenantUnlocked"] = new AnalyticsValueInt( newLevel );

        // Track the unlock
        LansaLix.Analytics.Analytics.Track( "CovenantUnlock", analyticsProps );
    }

    public void AnalyticsTrackClassUnlock( string classUnlocked )
    {
        var analyticsProps = CreateCommonAnalyticsProps();

        analyticsProps["ClassUnlocked"] = new AnalyticsValueString( classUnlocked );

        LansaLix.Analytics.Analytics.Track( "ClassUnlock", analyticsProps );
    }

    /// <summary>
    /// Empty class names are not tracked.
    /// </summary>
    public void AnalyticsTrackClassLevelUp( string classLeveled, int newLevel )
    {
        if ( string.IsNullOrEmpty( classLeveled ) )
        {
            return;
        }

        var analyticsProps = CreateCommonAnalyticsProps();
        analyticsProps["ClassLeveled"] = new AnalyticsValueString( classLeveled );
        analyticsProps["NewClassLevel"] = new AnalyticsValueInt( newLevel );

        LansaLix.Analytics.Analytics.Track( "ClassLevelUp", analyticsProps );
    }

    /// <summary>
    /// One builder shared across determinism log calls; DeterminismLogSetupCards clears it before
    /// each use.
    /// </summary>
    public static class DeterminsimLog
    {
        public static StringBuilder stringBuilder = new StringBuilder( 64 );
    }

    public void DeterminismLogRunStart()
    {
        string challengeId = GetChallengeOrShareId() ?? "None";
        string analyticsPlayerFriendlyName = ActiveSaveData.GetAnalyticsPlayerFriendlyName();
        string runId = ActiveSaveData.GetID();
        string version = ActiveSaveData.GetBuildVersion()?.number ?? String.Empty;
        int seed = ActiveSaveData.GetSeed();
        Log.Verbose( LogGroups.Determinism, $"Start ChallengeId [{challengeId}] UserId [{analyticsPlayerFriendlyName}] RunId [{runId}] Version [{version}] seed [{seed}]" );
    }

    public void DeterminismLogSetupCards()
    {
        StringBuilder stringBuilder = DeterminismLogSetupCards_GetCardsDesc( DeterminsimLog.stringBuilder, clearSb: true, GetDeckState() );
        Log.Verbose( LogGroups.Determinism, $"SetupCards Deck [{stringBuilder}] Gold [{GetGold()}] TowerHP [{GetTowerHP()}]" );
    }

    /// <summary>
    /// Appends each card's asset name followed by a space, so cards A and B give A B with a
    /// trailing space.
    /// </summary>
    public static StringBuilder DeterminismLogSetupCards_GetCardsDesc( StringBuilder sb, bool clearSb, List<CardState> cards )
    {
        if( clearSb )
        {
            sb.Clear();
        }

        foreach( CardState card in cards )
        {
            sb.Append( card.GetAssetName() );
            sb.Append( " " );
        }

        return sb;
    }



    public void CopyDeterminismLogToLuigi()
    {
        if( IsChallengeOrShare() )
        {
        }
    }

    /// <summary>
    /// These run stat calls need an active save.
    /// </summary>
    public void IncrementRunStat( RunStat.StatType statType, int value, string subType = null )
    {
        ActiveSaveData.IncrementRunStat( statType, value, subType );
    }

    public void SetRunStat( RunStat.StatType statType, int value, string subType = null )
    {
        ActiveSaveData.SetRunStat( statType, value, subType );
    }

    public int GetRunStat( RunStat.StatType statType, string subType = null )
    {
        return ActiveSaveData.GetRunStat( statType, subType );
    }

    /// <summary>
    /// Compares the run's stats with lifetime stats; UpdateLifetimeRunStats merges exactly this
    /// list.
    /// </summary>
    public List<RunStat> GetRunStatsChanging()
    {
        return metagameSaveData.GetRunStatsThatAreNewOrChanging( ActiveSaveData?.GetRunStats() );
    }

    public void UpdateLifetimeRunStats()
    {
        metagameSaveData.UpdateRunStats( GetRunStatsChanging() );
    }

    public List<IStatComparisonResult> GetStatsForComparison()
    {
        return metagameSaveData.GetStatsForComparison( ActiveSaveData?.GetRunStats() );
    }

    public MetagameSaveData.LastStatHighlight GetLastStatHighlight()
    {
        return metagameSaveData.GetLastStatHighlight();
    }

    public void SetLastStatHighlight( MetagameSaveData.LastStatHighlight statHighlight )
    {
        metagameSaveData.SetLastStatHighlight( statHighlight );
    }

    public void SetBattleModeRank( int rank )
    {
        ActiveSaveData?.SetBattleModeRank( rank );
    }

    public void SetDailyChallengeLastSeen()
    {
        metagameSaveData.SetDailyChallengeLastSeen();
        StartSavingMetagame( MetagameSaveFileName );
    }

    public void SetCustomChallengesLastSeen()
    {
        metagameSaveData.SetCustomChallengesLastSeen();
        StartSavingMetagame( MetagameSaveFileName );
    }

    /// <summary>
    /// Feeds a freshly built aggregate of the run and the daily challenge start date to the
    /// criteria, then checks the frames.
    /// </summary>
    public void UpdateUnlockedMasteryCriteria()
    {
        metagameSaveData.UpdateUnlockedMasteryCriteria( GetRunAggregateData(), ActiveSaveData.GetDailyChallengeStartDate() );
        CheckForNewlyUnlockedMasteryFrames();
    }

    /// <summary>
    /// A frame with no criteria unlocks silently; one whose criteria are met unlocks and is queued
    /// as a pending unlock with the frame type as its index.
    /// </summary>
    public void CheckForNewlyUnlockedMasteryFrames()
    {
        foreach ( MasteryFrameType frameType in Enum.GetValues( typeof( MasteryFrameType ) ) )
        {
            if ( !metagameSaveData.HasUnlockedMasteryFrameType( frameType ) )
            {
                IUnlockedMasteryCriteria criteria = metagameSaveData.GetCriteriaForMasteryFrameType( frameType );
                if ( criteria == null || criteria.IsUnlocked() )
                {
                    metagameSaveData.UnlockMasteryFrameType( frameType );
                    if ( criteria != null )
                    {
                        AddPendingUnlock( MetagameSaveData.UnlockedFeature.MasteryCardFrame, null, ( int )frameType );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Needs an active save; the result can be null, which several callers check.
    /// </summary>
    public T GetDlcSaveData<T>( DLC dlc ) where T : class, IDlcSaveData
    {
        return ActiveSaveData.GetDlcSaveData<T>( dlc );
    }
}
