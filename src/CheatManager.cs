/*
 * Implements developer console commands that inspect and change game state. Each static Command_
 * method parses its string arguments and checks preconditions such as being in battle. It then
 * calls a cheat or state method on the shared SaveManager, AllGameData or ScreenManager.
 * SetupConsoleCommands must run first, because the commands read those static references without
 * null checks. ManualEntries maps each command method's name to an alias and help text, which
 * ForceManual uses when arguments are rejected, and the four Commands lists group the methods by
 * how many string parameters they take. Asynchronous commands share the static IsBusy flag: it is
 * set before a coroutine, loading task or screen change starts and cleared in its completion
 * callback, and the soak loops wait on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;
using SickDev.DevConsole;

using Random = UnityEngine.Random;

/// <summary>
/// All state here is static, so there is one console context per process, and values persist
/// between commands until SetupConsoleCommands replaces the references.
/// </summary>
public static class CheatManager
{
    /// <summary>
    /// Outcome codes returned through out parameters by the SaveManager cheat and validation calls.
    /// The validators treat anything but Pass as failure, and the setters check UnitNotFound or
    /// StatusEffectNotFound to report a specific error.
    /// </summary>
    public enum CheatTestResult
    {
        Pass,
        UnitNotFound,
        StatusEffectNotFound,
        Fail
    }

    /// <summary>
    /// Records whether numeric text began with an explicit sign. This lets one argument mean either
    /// set (no sign) or adjust (+ or -), as in Command_AddGold, and lets callers reject an explicit
    /// minus.
    /// </summary>
    private enum InputSign
    {
        Neutral,
        Positive,
        Negative
    }

    /// <summary>
    /// Soak modes parsed by name in Command_Soak. None parses successfully but starts no loop, so
    /// selecting it just stops any running soak.
    /// </summary>
    private enum SoakType
    {
        None,
        BattleInOut,
        BattleIntroToBattle
    }
    
    /// <summary>
    /// Assigned by SetupConsoleCommands; every command dereferences these directly, so none of them
    /// may run before setup.
    /// </summary>
    static SaveManager saveManager;
    static AllGameData allGameData;
    static ScreenManager screenManager;

    /// <summary>
    /// Set once setup has stored the references; TryAutoRunscriptWhenLoaded checks it so the
    /// autorun script cannot run against null references.
    /// </summary>
    private static bool isInitialized = false;
    /// <summary>
    /// Windows created by toggle commands, found by their command name in TryGetWindow. Entries are
    /// only ever disabled, never removed, so a window keeps its definition and closure for the rest
    /// of the session.
    /// </summary>
    static List<WindowDefinition> cachedWindows = new List<WindowDefinition>();
    /// <summary>
    /// A single shared instance that UpdateLastTimingInformation overwrites and the timing window's
    /// draw closure reads on each GUI pass.
    /// </summary>
    private static LastTimingInformation lastTimingInformation = new LastTimingInformation();

    private static readonly EntryOptions EntryOptionSuccess = new EntryOptions {color = Color.green};

    /// <summary>
    /// Set before an asynchronous cheat starts and cleared by that cheat's completion callback.
    /// Most starters assert it is false first, and the soak loops wait with WaitUntil for it to
    /// clear before moving on.
    /// </summary>
    private static bool IsBusy { get; set; }

    /// <summary>
    /// Handle to the running soak loop, kept so the next soak command can stop it before starting
    /// another.
    /// </summary>
    private static CoroutineController _soakCoroutine = null;

    /// <summary>
    /// Keyed by nameof the command method, so ForceManual can go from a method name to its alias. A
    /// name missing from this table would make the dictionary lookup there throw
    /// KeyNotFoundException. Each alias is the short command typed at the console.
    /// </summary>
    private static readonly Dictionary<String, ManualEntry> ManualEntries = new Dictionary<String, ManualEntry>
    {
        { nameof(Command_IncreaseMaxAscensionLevel), new ManualEntry("ascension", "Increase max ascension level for challenge covenant. Parameter indicates how much to increase the ascension level by.") },
        { nameof(Command_StartBattle), new ManualEntry("battle", "Start an battle by name. If no name specified, start a blank battle.") },
        { nameof(Command_AddBlessing), new ManualEntry("blessing", "Add blessing. Parameter is either <b>GUID</b> or <b>Asset Name</b>.") },
        { nameof(Command_AddCard), new ManualEntry("card", "Add card to your hand or deck. Parameter is either <b>GUID</b> or <b>Asset Name</b>.\nCard will go to hand in battle, to deck out of battle.") },
        { nameof(Command_CharacterDestroyedError), new ManualEntry("charerror", "Send a character destroyed error.") },
        { nameof(Command_Chatter), new ManualEntry("chatter", "Toggle chatter on and off. Video recording use mostly.") },
        { nameof(Command_ClearUser), new ManualEntry("clearuser", "Simulate the player signing out.") },
        { nameof(Command_ContinueRun), new ManualEntry("continue", "Continue the run from your save file.")},
        { nameof(Command_SetCorruption), new ManualEntry("corrupt", "Set the amount of corruption in a room.  Usage is <b>corrupt {amount} {room}</b>") },
        { nameof(Command_SetCorruptionMax), new ManualEntry("corruptmax", "Set the max amount of corruption in a room.  Usage is <b>corruptmax {amount} {room}</b>") },
        { nameof(Command_SetCrystals), new ManualEntry("crystals", "Set the number of pact crystals. Usage is <b>crystal {amount}</b>. Not specifying an amount will return the current count.") },
        { nameof(Command_DirtyBattleState), new ManualEntry("dirtybattle", "Dirty the battle state to force-update previews.") },
        { nameof(Command_Discard), new ManualEntry("discard", "Discard card at an index. Usage is <b>discard {cardIndex}</b>") },
        { nameof(Command_DiscardAll), new ManualEntry("discardall", "Discard all cards in hand.") },
        { nameof(Command_EnableDlc), new ManualEntry("dlc", "Toggle DLC on or off") },
        { nameof(Command_EndTurn), new ManualEntry("endturn", "End the player's current turn (as if the End Turn button was pressed)") },
        { nameof(Command_StartEvent), new ManualEntry("event", "Start an event. Parameter is either <b>GUID</b> or <b>Asset Name</b>.") },
        { nameof(Command_Exception), new ManualEntry("exception", "Force an exception to happen. This is used to test our pipeline.") },
        { nameof(Command_GameSpeed), new ManualEntry("gamespeed", "Set the game's speed. Parameter may be one of the following:\n  0 - Normal\n  1 - Fast\n  2 - Ultra\n  3 - Instant") },
        { nameof(Command_GodAll), new ManualEntry("godall", "Toggle all the god mode settings: ember, train, monster") },
        { nameof(Command_GodEmber), new ManualEntry("godember", "Toggle unlimited ember") },
        { nameof(Command_GodMonsters), new ManualEntry("godmonsters", "Toggle monster god mode") },
        { nameof(Command_AdjustGold), new ManualEntry("gold", "Adjust gold. Parameter must be one of the following forms:\n  +X - to add X gold\n  -X - to subtract X gold\n   X - to set gold amount to X exactly")},
        { nameof(Command_GraphicsQuality), new ManualEntry("graphics", "Turn on/off the individual settings that are all turned on when Graphics Quality is High. Usage is <b>graphics {setting} {on/off}</b>  Where <b>setting</b> is:\n  all\n  msaa\n  motionBlur\n  bloom\n  fastBloom\n  lightsCastShadows\n  iceRefraction") },
        { nameof(Command_Hud), new ManualEntry("hud", "Set HUD mode. 0 = no HUD at all. 1 = HUD on. 2 = HUD on, beta/f8 text off.") },
        { nameof(Command_ToggleGCMode), new ManualEntry("gc", "Toggle the gc outside the loading screen on/off.") },
        { nameof(Command_KillUnit), new ManualEntry("kill", "Kill a unit of the given ID. See IDs by using the command <b>unitinfo</b>.")},
        { nameof(Command_LocWrapUntranslated), new ManualEntry("locwrap", "Toggle wrapping untranslated text. Example: French>>Single player<<")},
        { nameof(Command_Manual), new ManualEntry("man", "Look up information about other commands by typing <b>man {command}</b>") },
        { nameof(Command_AddMutator), new ManualEntry("mutator", "Add mutator. Parameter is either <b>GUID</b> or <b>Asset Name</b>.")},
        { nameof(Command_NewRun), new ManualEntry("newrun", "Start a new single player run immediately.") },
        { nameof(Command_RunScript), new ManualEntry("runscript", "Run the given script. Editor-only equivalency for drag & drop.\nDo not specify the script's extension. Scripts are located in <b>hades-client/HadesRunScripts</b>")},
        { nameof(Command_ScrollSensitivity), new ManualEntry("scrollsensitivity", "Set the scroll sensitivity. Usage is <b>scrollsensitivity {sensitivity}</b>.  Where <i>sensitivity</i> is >= 1.  100 is the default.  Or <b>scrollsensitivity log</b>, which prints the current sensitivity.") },
        { nameof(Command_UnitSetAttack), new ManualEntry("setattack", "Set the Attack for the unit of the given ID. See IDs by using the command <b>unitinfo</b>. Usage is <b>setattack {id} {atk}</b>")},
        { nameof(Command_UnitSetHp), new ManualEntry("sethp", "Set the HP for the unit of the given ID. See IDs by using the command <b>unitinfo</b>. Usage is <b>sethp {id} {hp} {maxhp}</b>")},
        { nameof(Command_SetSeed), new ManualEntry("setseed", "Set the single player RNG seed. Usage is <b>setseed {seeed}</b>.  Where <i>seed</i> is an integer.  Seed <i>0</i> means go back to generating a random seed.") },
        { nameof(Command_UnitSetStatus), new ManualEntry("setstatus", "Set a status effect stack for the unit of the given ID. See IDs by using the command <b>unitinfo</b>.\nUsage is <b>setstatus {id} {status} {stack}</b> where:\n  <b>status</b> is the shorthand string constant representation of a status effect, e.g. <i>multistrike</i>, <i>poison</i>\n    Status IDs cannot use spaces in this command, so use hyphens to represent spaces, e.g. <i>damage-shield</i> for <i>damage shield</i>\n  <b>stack</b> is an optional integer amount of stacks to add. If negative, will remove stacks. If unset, will default to 1.")},
        { nameof(Command_ShakeTest), new ManualEntry("shaketest", "Test the game camera by shaking it in battle repeatedly. Validate if position has changed at the end.")},
        { nameof(Command_AddSin), new ManualEntry("sin", "Add sin. Parameter is either <b>GUID</b> or <b>Asset Name</b>. Only usable in battle.")},
        { nameof(Command_Soak), new ManualEntry("soak", "Start a soak test.  Usage is <b>soak {soaktype}</b>.  Type <b>soak</b> to get list of soak types.") },
        { nameof(Command_TargetFramerate), new ManualEntry("targetframerate", "Sets the target framerate for the game. Usage is <b>targetframerate {fps}</b>.") },
        { nameof(Command_Timescale), new ManualEntry("timescale", "Set time scale to parameter value. Values smaller than 1 slow down time. Values larger than 1 speed up time.")},
        { nameof(Command_ToggleTimingDisplay), new ManualEntry("timing", "Toggle the timing display window on/off.") },
        { nameof(Command_SpawnUnit), new ManualEntry("unit", "Spawn a unit. Usage is <b>unit {unit} {team} {room}</b> where:\n  <b>unit</b> is the <b>GUID</b> or <b>Asset Name</b> of the <b>CharacterData</b>\n  <b>team</b> is <b>player</b> for monsters and <b>enemy</b> for heroes\n  <b>room</b> is the integer index of the room, starting from 0 for the bottom room. Optional, defaults to current room")},
        { nameof(Command_ToggleUnitInfoDisplay), new ManualEntry("unitinfo", "Toggle unit info display on/off.") },
        { nameof(Command_UnitStatsUI), new ManualEntry("unitstatsui", "Set Unit stats UI on or off for units currently in the train.") },
        { nameof(Command_ValidateAttack), new ManualEntry("validateattack", "Validate the Attack for the unit of the given ID. See IDs by using the command <b>unitinfo</b>. Usage is <b>validateattack {id} {attack}</b>")},
        { nameof(Command_ValidateHealth), new ManualEntry("validatehp", "Validate the HP for the unit of the given ID. See IDs by using the command <b>unitinfo</b>. Usage is <b>validatehp {id} {hp}</b>")},
        { nameof(Command_ValidatePosition), new ManualEntry("validateposition", "Validate the spawn position in a room for the given ID. See IDs by using the command <b>unitinfo</b>. Usage is <b>validateposition {id} {room} {position}</b>") },
        { nameof(Command_RoomValidateEmpty), new ManualEntry("validateroomempty", "Validate that a room with the given index (0 to 3) has no units of a specific team (player/enemy). Usage is <b>validateroomempty {team} {index}</b>")},
        { nameof(Command_Wait), new ManualEntry("wait", "Wait for the set amount of time in milliseconds. Parameter is an integer.")}
    };

    /// <summary>
    /// Commands that take no arguments.
    /// </summary>
    private static readonly List<Action> CommandsParameterless = new List<Action>
    {
        Command_ToggleTimingDisplay,
        Command_ToggleUnitInfoDisplay,
        Command_Chatter,
        Command_ContinueRun,
        Command_NewRun,
        Command_Exception,
        Command_ToggleGCMode,
        Command_CharacterDestroyedError,
        Command_GodAll,
        Command_GodEmber,
        Command_GodMonsters,
        Command_LocWrapUntranslated,
        Command_EndTurn,
        Command_DiscardAll,
        Command_ShakeTest,
        Command_DirtyBattleState,
        Command_ClearUser
    };
    
    /// <summary>
    /// Commands that take one string. Some declare a default parameter value, but invoking them
    /// through Action&lt;string&gt; always supplies the argument, so the default only applies to
    /// direct calls.
    /// </summary>
    private static readonly List<Action<string>> CommandsSingleParameter = new List<Action<string>>
    {
        Command_Manual,
        Command_RunScript,
        Command_AdjustGold,
        Command_AddCard,
        Command_AddBlessing,
        Command_AddMutator,
        Command_AddSin,
        Command_StartBattle,
        Command_StartEvent,
        Command_KillUnit,
        Command_Wait,
        Command_Timescale,
        Command_GameSpeed,
        Command_IncreaseMaxAscensionLevel,
        Command_Hud,
        Command_UnitStatsUI,
        Command_ScrollSensitivity,
        Command_Discard,
        Command_SetSeed,
        Command_Soak,
        Command_EnableDlc,
        Command_SetCrystals,
        Command_TargetFramerate
    };

    /// <summary>
    /// Commands that take two strings, such as a unit marker plus a value, or a setting plus
    /// on/off.
    /// </summary>
    private static readonly List<Action<string, string>> CommandsDualParamater = new List<Action<string, string>>
    {
        Command_UnitSetAttack,
        Command_ValidateAttack,
        Command_ValidateHealth,
        Command_RoomValidateEmpty,
        Command_SetCorruption,
        Command_SetCorruptionMax,
        Command_GraphicsQuality
    };
    
    /// <summary>
    /// Commands that take three strings. Their optional trailing parameters (max HP, room, stack
    /// count) keep their defaults only in direct calls, because delegate invocation must pass all
    /// three.
    /// </summary>
    private static readonly List<Action<string, string, string>> CommandsTripleParameter = new List<Action<string, string, string>>
    {
        Command_UnitSetHp,
        Command_SpawnUnit,
        Command_UnitSetStatus,
        Command_ValidatePosition
    };

    /// <summary>
    /// Help record pairing a console alias with its description text.
    /// </summary>
    sealed class ManualEntry
    {
        public string alias;
        public string description;

        public ManualEntry(string alias, string description)
        {
            this.alias = alias;
            this.description = description;
        }
    }

    /// <summary>
    /// One toggleable IMGUI window. command holds the owning command method's name and serves as
    /// the cache key, rect is its initial placement, and function draws its contents.
    /// </summary>
    sealed class WindowDefinition
    {
        public bool enabled;
        public Rect rect;
        public string title;
        public string command;
        public GUI.WindowFunction function;
    }

    /// <summary>
    /// Snapshot of the most recent matching timed wait. The strings start empty so the window can
    /// draw before any wait has been recorded.
    /// </summary>
    sealed class LastTimingInformation
    {
        public SaveManager.GameSpeed activeGameSpeed;
        public float timingValue;
        public string timingName = string.Empty;
        public string dateString = string.Empty;
    }

    /// <summary>
    /// Checks for the _autorun script in the run-scripts folder and runs it only after setup.
    /// Before SetupConsoleCommands, or when the file is absent, nothing happens.
    /// </summary>
    public static void TryAutoRunscriptWhenLoaded()
    {
        if (isInitialized && RunScriptExists("_autorun", out string _))
        {
            Command_RunScript("_autorun");
        }
    }

    /// <summary>
    /// Stores the references every command relies on, then marks the manager initialized.
    /// AllGameData is fetched once here, so later lookups all use that same instance.
    /// </summary>
    public static void SetupConsoleCommands(SaveManager _saveManager, ScreenManager _screenManager)
    {
        saveManager = _saveManager;
        allGameData = _saveManager.GetAllGameData();
        screenManager = _screenManager;

        isInitialized = true;
    }

    #region Logging

    /// <summary>
    /// Sends verbose messages to the Console log group.
    /// </summary>
    private static void LogVerbose(string msg)
    {
        Log.Verbose(LogGroups.Console, msg);
    }

    private static void LogDebug(string msg)
    {
    }

    private static void LogSuccess(string msg)
    {
    }

    private static void LogWarning(string msg)
    {
    }

    private static void LogError(string msg)
    {
    }

    #endregion

    /// <summary>
    /// Parses an integer and reports whether it carried a sign. Convert.ToInt32 accepts a leading +
    /// or -, so "+50" gives 50 Positive, "-50" gives -50 Negative and "50" gives 50 Neutral. Empty
    /// or non-numeric text throws, is caught, and returns false. Null converts to 0 and then throws
    /// on the index below, which also returns false with output 0.
    /// </summary>
    private static bool ValidatePositiveNegativeStringInput(string input, out int output, out InputSign inputSign)
    {
        output = 0;
        inputSign = InputSign.Neutral;

        try {
            output = Convert.ToInt32(input);
            // The sign is read from the first character only after conversion succeeded. That text
            // is therefore non-empty, because empty text would already have thrown.
            if (input[0] == '+') {
                inputSign = InputSign.Positive;
            } else if (input[0] == '-') {
                inputSign = InputSign.Negative;
            }
            return true;
        } catch (Exception exception) {
            LogError(exception.Message);
            return false;
        }
    }

    /// <summary>
    /// Linear search of cachedWindows by command name. Returns the first match, or false with a
    /// null window when there is none.
    /// </summary>
    private static bool TryGetWindow(string command, out WindowDefinition window)
    {
        foreach (WindowDefinition cachedWindow in cachedWindows)
        {
            if (cachedWindow.command == command)
            {
                window = cachedWindow;
                return true;
            }
        }

        window = null;
        return false;
    }

    #region Generic Commands

    public static void OnGUI()
    {
    }

    /// <summary>
    /// Only clears each window's enabled flag. The definitions stay cached, so a later toggle
    /// re-enables the same window rather than creating a new one.
    /// </summary>
    public static void CloseAllWindows()
    {
        foreach (WindowDefinition cachedWindow in cachedWindows)
        {
            cachedWindow.enabled = false;
        }
    }

    #endregion

    #region Commands
    #region DebugInspection

    /// <summary>
    /// The first call creates and caches the timing window already enabled, and subscribes
    /// UpdateLastTimingInformation to CoreUtil.WaitForSecondsListener. Later calls flip the cached
    /// window, subscribing when it becomes enabled and unsubscribing when it becomes disabled, so
    /// the listener follows the window's state.
    /// </summary>
    private static void Command_ToggleTimingDisplay()
    {
        // The method's own name is the key TryGetWindow uses to find this window again.
        const string cachedId = nameof(Command_ToggleTimingDisplay);
        bool enableCheat = true;
        
        if (TryGetWindow(cachedId, out WindowDefinition window))
        {
            window.enabled = !window.enabled;
            
            enableCheat = window.enabled;

            if (enableCheat) {
                CoreUtil.WaitForSecondsListener += UpdateLastTimingInformation;
            } else {
                CoreUtil.WaitForSecondsListener -= UpdateLastTimingInformation;
            }
        }
        else
        {
            CoreUtil.WaitForSecondsListener += UpdateLastTimingInformation;
            // Built once at window creation with zero margin and padding. The draw closure
            // captures it, so all four labels share one style and none is allocated per frame.
            GUIStyle style = new GUIStyle(GUI.skin.label) { margin = new RectOffset(), padding = new RectOffset(), };
            
            cachedWindows.Add(new WindowDefinition {
                enabled = true,
                rect = new Rect(0f, 120f, 300f, 90f),
                title = "Active Game Timing Diagnostics",
                command = cachedId,
                function = (windowId) => {
                    try {
                        GUILayout.Label("Speed: " + $"{lastTimingInformation.activeGameSpeed}", style);
                        GUILayout.Label("Name: " + lastTimingInformation.timingName, style);
                        // timingValue is stored in seconds, and multiplying by 1000 shows
                        // milliseconds: a value of 0.25 displays as 250 ms.
                        GUILayout.Label("Delay: " + $"{lastTimingInformation.timingValue * 1000} ms", style);
                        GUILayout.Label("Time: " + lastTimingInformation.dateString, style);
                    } catch {
                        // Intentionally ignore GUI exceptions in this function. Common exception: 'Getting control 4's position in a group with only 4 controls when doing repaint'
                    }
                }
            });
        }
        
        LogSuccess("Timing window now " + (enableCheat ? "enabled" : "disabled") + ".");
    }
    
    /// <summary>
    /// Called with each wait's duration. It records only waits whose length exactly equals the
    /// active timing's LastTimeUsed, so WaitForSeconds calls of other lengths leave the snapshot
    /// unchanged. The timestamp is UTC, formatted to the millisecond.
    /// </summary>
    private static void UpdateLastTimingInformation(float seconds)
    {
        if (seconds != saveManager.GetActiveTiming().LastTimeUsed) {
            return;
        }
        
        lastTimingInformation.activeGameSpeed = saveManager.GetActiveGameSpeed();
        lastTimingInformation.timingName = saveManager.GetActiveTiming().LastNameUsed;
        lastTimingInformation.timingValue = saveManager.GetActiveTiming().LastTimeUsed;
        lastTimingInformation.dateString = DateTime.UtcNow.ToString("HH:mm:ss.fff");
    }

    /// <summary>
    /// Only allowed in battle. The save manager returns the new toggle state, which the message
    /// then reports.
    /// </summary>
    private static void Command_ToggleUnitInfoDisplay()
    {
        if (!saveManager.IsInBattle())
        {
            LogError("Cannot toggle unit info when not in battle.");
            return;
        }
        
        var cheatStatus = saveManager.Cheat_ToggleUnitInfo();        
        LogSuccess("Toggling unit info <b>" + (cheatStatus ? "ON" : "OFF") + "</b>");
    }

    #endregion
    #region Gameplay

    /// <summary>
    /// Flips the global Chatter flag and reports the resulting state.
    /// </summary>
    private static void Command_Chatter()
    {
        Chatter.ChatterEnabled = !Chatter.ChatterEnabled;
        LogSuccess("Chatter triggers are <b>" + (Chatter.ChatterEnabled ? "ON" : "OFF") + "</b>");
    }

    /// <summary>
    /// Sets IsBusy before starting the continue coroutine on the save manager. The lambda passed in
    /// clears it when the cheat signals completion.
    /// </summary>
    private static void Command_ContinueRun()
    {
        Log.Assert(!IsBusy, LogGroups.Gameplay);
        IsBusy = true;

        saveManager.StartCoroutine(saveManager.Cheat_ContinueRun(
            () => { IsBusy = false; }
        ));
    }

    /// <summary>
    /// Uses the same busy pattern as continuing a run, except that Cheat_NewRun is called directly
    /// instead of being started as a coroutine here.
    /// </summary>
    private static void Command_NewRun()
    {
        Log.Assert(!IsBusy, LogGroups.Gameplay);
        IsBusy = true;

        saveManager.Cheat_NewRun(
            () => { IsBusy = false; }
        );
    }
    
    /// <summary>
    /// Throws and immediately catches, so the exception passed to error tracking has really been
    /// thrown and carries a stack trace, unlike one that is only constructed.
    /// </summary>
    private static void Command_Exception()
    {
        try {
            throw new Exception("Cheat Exception Received");
        } catch (Exception e) {
            AppManager.SendErrorTracking(e);
        }
    }

    #endregion
    #region Debugging

    /// <summary>
    /// Flips whether garbage collection is allowed outside the loading screen, through
    /// LoadingScreen's static flag.
    /// </summary>
    private static void Command_ToggleGCMode()
    {
        LoadingScreen.GcEnabledDuringGameplay = !LoadingScreen.GcEnabledDuringGameplay;
        LogSuccess("Toggling GC <b>" + (LoadingScreen.GcEnabledDuringGameplay ? "ON" : "OFF") + "</b>");
    }

    /// <summary>
    /// Sends a fixed test message through CharacterState's destroyed-state error path.
    /// </summary>
    private static void Command_CharacterDestroyedError()
    {
        CharacterState.SendNotDestoyedError("Error: CharacterState.AssertNotDestroyed: test: destroyed state test");
        LogSuccess("Character destroyed error sent");
    }

    /// <summary>
    /// Toggles each setting independently rather than forcing both on. If ember is on and monsters
    /// are off, one call leaves ember off and monsters on.
    /// </summary>
    private static void Command_GodAll()
    {
        Command_GodEmber();
        Command_GodMonsters();
    }

    /// <summary>
    /// Flips the unlimited-ember cheat flag on the save manager and reports the new state.
    /// </summary>
    private static void Command_GodEmber()
    {
        saveManager.Cheats.UnlimitedEmber = !saveManager.Cheats.UnlimitedEmber;
        LogSuccess("Unlimited ember <b>" + (saveManager.Cheats.UnlimitedEmber ? "ON" : "OFF") + "</b>");
    }

    /// <summary>
    /// Flips the monster god-mode cheat flag on the save manager and reports the new state.
    /// </summary>
    private static void Command_GodMonsters()
    {
        saveManager.Cheats.MonsterGodMode = !saveManager.Cheats.MonsterGodMode;
        LogSuccess("Monster god mode <b>" + (saveManager.Cheats.MonsterGodMode ? "ON" : "OFF") + "</b>");
    }

    /// <summary>
    /// Flips the localization manager's static WrapUntranslatedText flag and reports the new state.
    /// </summary>
    private static void Command_LocWrapUntranslated()
    {
        LocalizationManager.WrapUntranslatedText = !LocalizationManager.WrapUntranslatedText;
        LogSuccess("Wrapping untranslated text <b>" + (LocalizationManager.WrapUntranslatedText ? "ON" : "OFF") + "</b>");
    }
    
    /// <summary>
    /// Sets IsBusy without first asserting it was clear, unlike most busy commands. The end-turn
    /// coroutine's callback clears it.
    /// </summary>
    public static void Command_EndTurn()
    {
        IsBusy = true;
        saveManager.StartCoroutine(saveManager.Cheat_EndTurn(() => { IsBusy = false; }));
    }

    /// <summary>
    /// Checks for battle first. The discard coroutine runs on the save manager and neither reads
    /// nor sets IsBusy.
    /// </summary>
    public static void Command_DiscardAll()
    {
        if (!saveManager.IsInBattle())
        {
            LogError("Cannot discard cards when not in battle.");
            return;
        }
    
        saveManager.StartCoroutine(saveManager.Cheat_DiscardAll());
    }

    private static void Command_Manual(string command = "")
    {
        InnerManual(command);
    }

    /// <summary>
    /// Resolves a command method name to its alias through ManualEntries and shows that entry with
    /// the error flag set. Commands call it when they reject their arguments. The name must be a
    /// key in ManualEntries.
    /// </summary>
    private static void ForceManual(string name)
    {
        InnerManual(ManualEntries[name].alias, true);
    }

    private static void InnerManual(string command, bool error = false)
    {
    }

    /// <summary>
    /// Builds the path from Application.dataPath, up two directories, into the run-scripts folder,
    /// and appends .txt, so _autorun becomes _autorun.txt there. The path is always returned
    /// through the out parameter, whether or not the file exists.
    /// </summary>
    private static bool RunScriptExists(string script, out string path)
    {
        path = Path.Combine(Application.dataPath, "..", "..", "HadesRunScripts", script + ".txt");
        return File.Exists(path);
    }

    private static void Command_RunScript(string script)
    {
    }

    #endregion
    #region RunScripts

    /// <summary>
    /// Starts the file-processing coroutine with the save manager as its host, so this needs
    /// SetupConsoleCommands to have run.
    /// </summary>
    public static void ProcessFileCommands(string path)
    {
        saveManager.StartCoroutine(ProcessFileCommandsCoroutine(path));
    }

    public static IEnumerator ProcessFileCommandsCoroutine(string path)
    {
        yield break;
    }

    #endregion
    #region Economy

    /// <summary>
    /// Reads the starting gold first so the message can show both values. Bare numbers set gold,
    /// and signed numbers adjust it: on 100 gold, "+50" gives 150, "-30" gives 70, and "40" gives
    /// 40. Unparseable text shows the manual and leaves gold unchanged.
    /// </summary>
    public static void Command_AdjustGold(string amount)
    {
        int initialGoldValue = saveManager.GetGold();

        if (!ValidatePositiveNegativeStringInput(amount, out int input, out InputSign inputSign))
        {
            ForceManual(nameof(Command_AdjustGold));
            return;
        }

        if (inputSign == InputSign.Neutral)
        {
            saveManager.SetGold(input, false);
        }
        else
        {
            saveManager.AdjustGold(input, false);
        }

        LogSuccess($"Gold adjusted from <b>{initialGoldValue}</b> to <b>{saveManager.GetGold()}</b>.");
    }

    #endregion
    #region UI

    /// <summary>
    /// Mode 0 hides the Hud, Battle Hud and Version text objects. Mode 1 shows all three. Mode 2
    /// shows both HUDs but hides Version text. Values outside 0 to 2 change nothing.
    /// Resources.FindObjectsOfTypeAll also returns inactive objects, which is what lets a hidden
    /// HUD be shown again.
    /// </summary>
    public static void Command_Hud(string input)
    {
        ValidatePositiveNegativeStringInput(input, out int output, out InputSign _);

        if (output < 0 || output > 2) return;

        foreach (GameObject g in Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[]) {
            // Objects whose hide flags are exactly one of these values are skipped and left
            // unchanged.
            if (g.hideFlags == HideFlags.NotEditable || g.hideFlags == HideFlags.HideAndDontSave) {
                continue;
            }
            if (g.name == "Version text") {
                g.SetActive(output == 1);
            }
            else if (g.name == "Hud") {
                g.SetActive(output > 0);
            }
            else if (g.name == "Battle Hud") {
                g.SetActive(output > 0);
            }
        }
    }

    /// <summary>
    /// Activates every object named DetailsUIRoot for any nonzero value, including negative ones,
    /// and deactivates them for 0.
    /// </summary>
    public static void Command_UnitStatsUI(string input)
    {
        ValidatePositiveNegativeStringInput(input, out int output, out InputSign _);
        foreach (GameObject g in Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[])
        {
            if (g.hideFlags == HideFlags.NotEditable || g.hideFlags == HideFlags.HideAndDontSave)
            {
                continue;
            }
            if (g.name == "DetailsUIRoot")
            {
                g.SetActive(output != 0);
            }
        }
    }

    #endregion
    #region MetaProgression

    /// <summary>
    /// Calls IncreaseMaxAscensionLevel once per unit, so "3" raises the cap by three. Zero or a
    /// negative number runs no iterations, but the success message is still sent.
    /// </summary>
    public static void Command_IncreaseMaxAscensionLevel(string amount)
    {
        if (!ValidatePositiveNegativeStringInput(amount, out int input, out InputSign _))
        {
            ForceManual(nameof(Command_IncreaseMaxAscensionLevel));
            return;
        }
        for (int i = 0; i < input; i++)
        {
            saveManager.GetMetagameSave().IncreaseMaxAscensionLevel();
        }
        LogSuccess($"Max ascension level increased by <b>{input}</b>.");
    }

    #endregion
    #region SinglePlayerGlobal

    /// <summary>
    /// Tries three lookups in order: exact GUID, then asset key compared case-insensitively over
    /// all cards including archived ones, then English name over unarchived cards only. A hit in
    /// either of the first two lookups is used immediately.
    /// </summary>
    public static void Command_AddCard(string card)
    {
        // Strategy 1 - GUID Only.
        CardData cardData = allGameData.FindCardData(card);
        if (cardData)
        {
            InnerAddCardToHand(cardData);
            return;
        }
        
        // Strategy 2 - Search using same text, case insensitive, with archived state in mind.
        string query = card.ToLowerInvariant();
        foreach (var cardDataRaw in allGameData.GetAllCardData())
        {
            if (cardDataRaw.GetAssetKey().ToLowerInvariant() == query)
            {
                InnerAddCardToHand(cardDataRaw);
                return;
            }
        }
        
        // Strategy 3 - Narrow search space by common contents, show all matches if many are found.
        var possibleCards = new List<CardData>();
        // An exact English-name match clears the partial matches collected so far and ends the
        // scan, so a query "strike" picks a card named Strike even if Strike Twice was seen first.
        // An empty query is contained in every name, so it matches every unarchived card.
        foreach (var cardDataRaw in allGameData.GetAllCardData())
        {
            // Only grab unarchived cards.
            if (cardDataRaw.IsArchived) continue;
            
            // If query exactly matches, immediately spawn it, as a specific match has been found.
            if (cardDataRaw.GetNameEnglish().ToLowerInvariant().Equals(query))
            {
                possibleCards.Clear();
                possibleCards.Add(cardDataRaw);
                break;
            }

            // A partial result was found, add it to the options.
            if (cardDataRaw.GetNameEnglish().ToLowerInvariant().Contains(query))
            {
                possibleCards.Add(cardDataRaw);
            }
        }
        
        // One match is added directly. Two to four matches are listed by name. Five or more ask
        // for a narrower search. None falls through to the not-found message.
        if (possibleCards.Count == 1)
        {
            InnerAddCardToHand(possibleCards[0]);
            return;
        }
        
        if (possibleCards.Count >= 1)
        {
            if (possibleCards.Count < 5)
            {
                string output = "Found many cards with a match on " + card + " - ";
                for (var index = 0; index < possibleCards.Count; index++)
                {
                    output += possibleCards[index].GetNameEnglish();
                    if (index < possibleCards.Count - 1)
                    {
                        output += ", ";
                    }
                }
                LogError(output);
            }
            else
            {
                LogError("Found many cards with a match on " + card + ". Narrow your search.");
            }
            return;
        }

        LogError("Could not find card with identifier <b>" + card + "</b>.");
    }

    /// <summary>
    /// Asserts that IsBusy is clear, sets it, then queues a LoadAdditionalCards task on the loading
    /// screen with a spinner. The card is added to the deck and that exact card drawn only in the
    /// task's callback, which finally clears IsBusy. So the card appears after the queued task
    /// finishes, not during this call.
    /// </summary>
    private static void InnerAddCardToHand(CardData cardData)
    {
        Log.Assert(!IsBusy, LogGroups.Gameplay);

        IsBusy = true;
        
        const bool addToRun = true;
        const LoadingScreen.DisplayStyle style = LoadingScreen.DisplayStyle.Spinner;
        LoadingScreen.AddTask(new LoadAdditionalCards(cardData, addToRun, style, () =>
        {
            CardState card = saveManager.AddCardToDeck(cardData,
                null,
                true,
                false,
                true,
                true,
                true);

            saveManager.DrawSpecificCard(card);

            IsBusy = false;
            LogSuccess("Adding <b>" + cardData.GetNameEnglish() + "</b> to hand.");
        }));
    }

    /// <summary>
    /// Applies the same three-step lookup as Command_AddCard to collectable relic data, with
    /// archived relics reachable only by GUID or asset key, and ends in InnerAddBlessing.
    /// </summary>
    private static void Command_AddBlessing(string blessing)
    {
        // Strategy 1 - GUID Only.
        CollectableRelicData blessingData = allGameData.FindCollectableRelicData(blessing);
        if (blessingData)
        {
            InnerAddBlessing(blessingData);
            return;
        }

        // Strategy 2 - Search using same text, case insensitive, with archived state in mind.
        string query = blessing.ToLowerInvariant();
        foreach (var collectableRelicData in allGameData.GetAllCollectableRelicData())
        {
            if (collectableRelicData.GetAssetKey().ToLowerInvariant() == query)
            {
                InnerAddBlessing(collectableRelicData);
                return;
            }
        }
        
        // Strategy 3 - Narrow search space by common contents, show all matches if many are found.
        var possibleCards = new List<CollectableRelicData>();
        foreach (CollectableRelicData collectableRelicData in allGameData.GetAllCollectableRelicData())
        {
            // Only grab unarchived cards.
            if (collectableRelicData.IsArchived) continue;
            
            // If query exactly matches, immediately spawn it, as a specific match has been found.
            if (collectableRelicData.GetNameEnglish().ToLowerInvariant().Equals(query))
            {
                possibleCards.Clear();
                possibleCards.Add(collectableRelicData);
                break;
            }

            // A partial result was found, add it to the options.
            if (collectableRelicData.GetNameEnglish().ToLowerInvariant().Contains(query))
            {
                possibleCards.Add(collectableRelicData);
            }
        }
        
        if (possibleCards.Count == 1)
        {
            InnerAddBlessing(possibleCards[0]);
            return;
        }
        
        if (possibleCards.Count >= 1)
        {
            if (possibleCards.Count < 5)
            {
                string output = "Found many cards with a match on " + blessing + " - ";
                for (var index = 0; index < possibleCards.Count; index++)
                {
                    output += possibleCards[index].GetNameEnglish();
                    if (index < possibleCards.Count - 1)
                    {
                        output += ", ";
                    }
                }
                LogError(output);
            }
            else
            {
                LogError("Found many cards with a match on " + blessing + ". Narrow your search.");
            }
            return;
        }

        LogError("Could not find blessing with identifier <b>" + blessing + "</b>");
    }

    /// <summary>
    /// Adds the relic at once, with no busy flag and no battle check.
    /// </summary>
    private static void InnerAddBlessing(CollectableRelicData relicData)
    {
        saveManager.AddRelic(relicData);
        LogSuccess("Adding <b>" + relicData.GetNameEnglish() + "</b> to inventory.");
    }

    /// <summary>
    /// Uses only two lookups: exact GUID, then asset key compared case-insensitively. There is no
    /// partial English-name search, so the full identifier is required.
    /// </summary>
    private static void Command_AddMutator(string mutator)
    {
        // Strategy 1 - GUID Only.
        MutatorData mutatorData = allGameData.FindMutatorData(mutator);
        if (mutatorData)
        {
            InnerAddMutator(mutatorData);
            return;
        }

        // Strategy 2 - Search using same text, case insensitive, with archived state in mind.
        foreach (MutatorData mutagenRaw in allGameData.GetAllMutatorData())
        {
            if (mutagenRaw.GetAssetKey().ToLowerInvariant() == mutator.ToLowerInvariant())
            {
                InnerAddMutator(mutagenRaw);
                return;
            }
        }
        
        LogError("Could not find mutator with identifier <b>" + mutator + "</b>");
    }

    private static void InnerAddMutator(MutatorData mutatorData)
    {
        saveManager.AddMutator(mutatorData);
        LogSuccess("Adding <b>" + mutatorData.GetNameEnglish() + "</b> to inventory.");
    }

    /// <summary>
    /// The lookup mirrors Command_AddMutator. The in-battle check runs only after a match, inside
    /// InnerAddSin, so an unknown sin reports not-found even outside battle.
    /// </summary>
    private static void Command_AddSin(string sin)
    {
        // Strategy 1 - GUID Only.
        SinsData sinsData = allGameData.FindEnemySinsData(sin);
        if (sinsData)
        {
            InnerAddSin(sinsData);
            return;
        }

        // Strategy 2 - Search using same text, case insensitive, with archived state in mind.
        foreach (var sinsDataRaw in allGameData.GetAllSinsDatas()) {
            if (sinsDataRaw.GetAssetKey().ToLowerInvariant() == sin.ToLowerInvariant()) {
                InnerAddSin(sinsDataRaw);
                return;
            }
        }
        
        LogError("Could not find sin with identifier <b>" + sin + "</b>");
    }

    private static void InnerAddSin(SinsData sinData)
    {
        if (!saveManager.IsInBattle())
        {
            LogError("Cannot add enemy sin when not in battle.");
            return;
        }
        
        saveManager.Cheat_AddSin(sinData);
        LogSuccess("Adding <b>" + sinData.GetNameEnglish() + "</b> to enemy arsenal.");
    }

    /// <summary>
    /// The console entry always skips the battle intro. The intro soak calls StartBattleInternal
    /// directly to show it.
    /// </summary>
    private static void Command_StartBattle(string battleName = "")
    {
        StartBattleInternal(battleName, true);
    }

    /// <summary>
    /// Trims the name, and a blank or null name becomes Level0EmptyTest. It tries
    /// FindScenarioDataByName first, then FindScenarioData with the same text, and returns before
    /// touching IsBusy if both fail.
    /// </summary>
    private static void StartBattleInternal(string battleName, bool skipBattleIntro)
    {
        battleName = battleName?.Trim();
        battleName = string.IsNullOrEmpty(battleName) ? "Level0EmptyTest" : battleName;

        ScenarioData scenario = allGameData.FindScenarioDataByName(battleName);
        if (scenario == null)
        {
            scenario = allGameData.FindScenarioData(battleName);
            if (scenario == null)
            {
                LogError("No battle with identifier <b>" + battleName + "</b> could be found.");
                return;
            }
        }

        Log.Assert(!IsBusy, LogGroups.Gameplay);
        IsBusy = true;

        // The loading is nested. The full-screen task enables the test scenario, then queues class
        // and scenario asset loads, and the scenario load's callback picks the screen. The
        // scenario handed to LoadScenarioAssets is read back from the save manager after
        // EnableTestScenario, so it is the one just enabled.
        LoadingScreen.AddTask(new LoadInstantly(LansaLix.Loading.LoadingScreen.DisplayStyle.FullScreen, () =>
        {
            // The second argument is true only when the default empty scenario was chosen.
            saveManager.EnableTestScenario(scenario, battleName == "Level0EmptyTest");

            LoadingScreen.AddTask(new LoadClassAssets(LansaLix.Loading.LoadingScreen.DisplayStyle.Spinner));
            LoadingScreen.AddTask(new LoadScenarioAssets(saveManager.GetCurrentScenarioData(), LansaLix.Loading.LoadingScreen.DisplayStyle.Spinner, () =>
            {
                // With the intro shown, IsBusy clears when the BattleIntro screen reports
                // activation. That handler is registered before ShowScreen, so it is already in
                // place when the screen activates.
                if (!skipBattleIntro)
                {
                    screenManager.OnScreenActivated(ScreenName.BattleIntro, _ => IsBusy = false);
                    screenManager.ShowScreen(ScreenName.BattleIntro);
                    return;
                }

                // Without the intro, the game sequence is switched to InBattle before the Game
                // screen is shown, and IsBusy clears in the ShowScreen callback.
                saveManager.SetGameSequence(SaveData.GameSequence.InBattle, true);
                screenManager.ShowScreen(ScreenName.Game, _ => IsBusy = false);
                LogSuccess("Started battle scenario <b>" + scenario.name + "</b>");
            }));
        }));
    }

    /// <summary>
    /// Requires an existing class-run save, then lowercases the identifier and tries the name
    /// lookup followed by FindStoryEventData. IsBusy is set only after a story is found. It clears
    /// once the screen callback has set up the story and queued its follow-up events.
    /// </summary>
    private static void Command_StartEvent(string eventName)
    {
        if (!saveManager.HasRun(RunType.Class, "", false))
        {
            LogError("Story events require a save file present to work. Without one, we cannot save rewards from stories.");
            return;
        }

        eventName = eventName.ToLowerInvariant();
        StoryEventData storyEvent = allGameData.FindStoryEventDataByName(eventName);
        if (storyEvent == null)
        {
            storyEvent = allGameData.FindStoryEventData(eventName);
            if (storyEvent == null)
            {
                LogError($"No story event with identifier <b>{eventName}</b> could be found.");
                return;
            }
        }

        Log.Assert(!IsBusy, LogGroups.Gameplay);
        IsBusy = true;

        screenManager.ShowScreen(ScreenName.StoryEvent, screen =>
        {
            (screen as StoryEventScreen).SetupStory(storyEvent);
            saveManager.QueueFollowupEvents(storyEvent);
            IsBusy = false;
        });
    }

    /// <summary>
    /// The marker is uppercased, so "a1" targets A1. IsBusy is set before the call because
    /// completion comes through the callback. On UnitNotFound it is also cleared here, so the
    /// failure path releases the flag directly.
    /// </summary>
    private static void Command_KillUnit(string unitId)
    {
        unitId = unitId.ToUpperInvariant();

        if (!saveManager.IsInBattle())
        {
            LogError("Cannot kill a unit when not in battle.");
            return;
        }

        Log.Assert(!IsBusy, LogGroups.Gameplay);
        IsBusy = true;

        saveManager.Cheat_KillUnit(unitId, () =>
            {
                IsBusy = false;
            },
            out CheatTestResult result);

        if (result == CheatTestResult.UnitNotFound)
        {
            IsBusy = false;
            LogError("Could not find unit with marker " + unitId);
            return;
        }

        LogSuccess("Killing unit with marker " + unitId);
    }

    /// <summary>
    /// Holds IsBusy for the given number of milliseconds, so "1500" waits 1.5 seconds. Zero or
    /// negative values return at once without setting IsBusy, and non-numeric text throws from
    /// Convert.ToInt32.
    /// </summary>
    private static void Command_Wait(string time)
    {
        int milliseconds = Convert.ToInt32(time);

        if (milliseconds <= 0)
        {
            return;
        }

        Log.Assert(!IsBusy, LogGroups.Gameplay);
        IsBusy = true;

        saveManager.StartCoroutine(InnerDelay(milliseconds));
    }

    /// <summary>
    /// Clamps the value to 1 through 240, so "500" sets 240 and "0" sets 1. The logged value is
    /// read back from Application.targetFrameRate.
    /// </summary>
    private static void Command_TargetFramerate(string fps)
    {
        if (int.TryParse(fps, out int fpsInt))
        {
            Application.targetFrameRate = Mathf.Clamp(fpsInt, 1, 240);
            LogSuccess(string.Format("Set Application.targetFrameRate: <b>{0}</b>", Application.targetFrameRate));
        }
        else
        {
            LogError("Could not parse fps: <b>" + fps + "</b>");
        }
    }

    /// <summary>
    /// float.TryParse uses the current culture's decimal separator. The result is assigned to
    /// Time.timeScale unchanged: 0.5 halves game time and 2 doubles it.
    /// </summary>
    private static void Command_Timescale(string time)
    {
        if (float.TryParse(time, out float timeInt))
        {
            Time.timeScale = (timeInt);
            LogSuccess(string.Format("Set game time scale: <b>{0}</b>", timeInt));
        }
        else
        {
            LogError("Could not parse time scale: <b>" + time + "</b>");
        }
    }
    
    /// <summary>
    /// Casts the number straight to SaveManager.GameSpeed; the manual lists 0 to 3 as Normal
    /// through Instant.
    /// </summary>
    private static void Command_GameSpeed(string speedString)
    {
        int speedInt = Convert.ToInt32(speedString);
        if (speedInt >= 0 && speedInt <= 100) {
            var gameSpeed = (SaveManager.GameSpeed) speedInt;
            saveManager.Cheat_SetGameSpeed(gameSpeed);
            LogSuccess(string.Format("Setting game speed to <b>{0}</b>", gameSpeed));
            return;
        }

        LogError("Could not set game speed to value: <b>" + speedString + "</b>");
    }

    /// <summary>
    /// "log" only reports the current value. Any other numeric text is accepted unless it carries a
    /// minus sign, so "+120" and "120" both set 120. The reported value is read back from
    /// InputManager after the cheat applies it.
    /// </summary>
    public static void Command_ScrollSensitivity(string input)
    {
        if (input == "log") {
            LogSuccess($"Scroll sensitivity: {InputManager.ScrollSensitivity}");
            return;
        }
        
        if (!ValidatePositiveNegativeStringInput(input, out int sensitivity, out InputSign inputSign) || inputSign == InputSign.Negative) {
            ForceManual(nameof(Command_ScrollSensitivity));
            return;
        }
        
        saveManager.Cheat_SetScrollSensitivity(sensitivity);
        LogSuccess($"Scroll sensitivity: {InputManager.ScrollSensitivity}");
    }

    /// <summary>
    /// Accepts any integer, signed or not. According to the manual, 0 returns to generating random
    /// seeds.
    /// </summary>
    public static void Command_SetSeed(string input)
    {
        if (!ValidatePositiveNegativeStringInput(input, out int seed, out InputSign _)) {
            ForceManual(nameof(Command_SetSeed));
            return;
        }
        
        saveManager.Cheat_ForceSeed(seed);
        LogSuccess($"Seed: {seed}");
    }
    
    /// <summary>
    /// The battle check comes before parsing, and the index goes to the discard coroutine without a
    /// range check here.
    /// </summary>
    public static void Command_Discard(string cardIndexString)
    {
        if (!saveManager.IsInBattle())
        {
            LogError("Cannot discard card when not in battle.");
            return;
        }
    
        int cardIndex = Convert.ToInt32(cardIndexString);
        saveManager.StartCoroutine(saveManager.Cheat_Discard(cardIndex));
    }
    
    /// <summary>
    /// Matches the name case-insensitively. Empty or unknown text lists the available names and
    /// leaves any running soak alone. Enum.TryParse also accepts numbers, so "1" selects
    /// BattleInOut. None, or an undefined number, stops the current soak and starts nothing.
    /// </summary>
    private static void Command_Soak(string soakTypeName = "")
    {
        soakTypeName = soakTypeName.Trim();
        if (!Enum.TryParse(soakTypeName, true, out SoakType soakTypeEnum)) {
            foreach (var name in Enum.GetNames(typeof(SoakType))) {
                LogDebug("- " + name);
            }
            return;
        }

        // The previous loop is stopped and its handle cleared before a new one starts, so at most
        // one loop started here is tracked at a time.
        _soakCoroutine?.Stop();
        _soakCoroutine = null;
        if (soakTypeEnum == SoakType.BattleInOut) {
            _soakCoroutine = GlobalMonoBehavior.Inst.StartCoroutineController(SoakBattleInOut());
        } else if (soakTypeEnum == SoakType.BattleIntroToBattle) {
            _soakCoroutine = GlobalMonoBehavior.Inst.StartCoroutineController(SoakBattleIntroToBattle());
        }
        LogSuccess($"Soak: {soakTypeEnum}");
    }

    /// <summary>
    /// Repeats until stopped: start the spike battle without the intro, wait for IsBusy to clear,
    /// stay 5 seconds, return to the main menu, wait 5 seconds. If IsBusy never clears, the loop
    /// waits at that step indefinitely.
    /// </summary>
    private static IEnumerator SoakBattleInOut()
    {
        while (true) {
            Command_StartBattle("Level2BattleSpikes");
            yield return new WaitUntil(() => !IsBusy);
            yield return new WaitForSeconds(5f);
            saveManager.Cheat_ReturnToMainMenu();
            yield return new WaitForSeconds(5f);
        }
    }

    /// <summary>
    /// Like the in-out soak, but shows the battle intro and stays on it 3 seconds. It then performs
    /// the same InBattle sequence and Game screen switch that StartBattleInternal does when the
    /// intro is skipped, holding IsBusy until that screen's callback.
    /// </summary>
    private static IEnumerator SoakBattleIntroToBattle()
    {
        while (true) {
            StartBattleInternal("Level2BattleSpikes", skipBattleIntro: false);
            yield return new WaitUntil(() => !IsBusy);
            yield return new WaitForSeconds(3f);
            IsBusy = true;
            saveManager.SetGameSequence(SaveData.GameSequence.InBattle, true);
            screenManager.ShowScreen(ScreenName.Game, _ => IsBusy = false);
            yield return new WaitForSeconds(5f);
            saveManager.Cheat_ReturnToMainMenu();
            yield return new WaitForSeconds(5f);
        }
    }

    /// <summary>
    /// Divides by 1000f to keep fractional seconds; integer division would turn 1500 ms into 1
    /// second.
    /// </summary>
    private static IEnumerator InnerDelay(int milliseconds)
    {
        float seconds = (milliseconds / 1000f);
        yield return new WaitForSeconds(seconds);
        IsBusy = false;
    }

    /// <summary>
    /// IsBusy stays set while the shake test runs. The coroutine clears it at the end, whether the
    /// test passes or fails.
    /// </summary>
    private static void Command_ShakeTest()
    {
        LogDebug("Starting shake sequence. Please wait for it to fully resolve.");
        IsBusy = true;
    
        saveManager.StartCoroutine(ShakeTestCoroutine());
    }
    
    /// <summary>
    /// Records the camera position, then shakes once per frame for 100 frames. It waits 3 more
    /// seconds and compares the final position with ==, passing only when the camera is back where
    /// it started.
    /// </summary>
    private static IEnumerator ShakeTestCoroutine()
    {
        var originalCameraPosition = saveManager.Cheat_GetCameraPosition();
        for (int i = 0; i < 100; i++) {
            saveManager.Cheat_ShakeCamera();
            yield return null;
        }

        yield return new WaitForSeconds(3f);
        
        var resultCameraPosition = saveManager.Cheat_GetCameraPosition();

        if (originalCameraPosition == resultCameraPosition) {
            LogSuccess(string.Format("Camera shake test passed: {0} {1}", originalCameraPosition, resultCameraPosition));
        } else {
            LogError(string.Format("Camera shake test failed: {0} {1}", originalCameraPosition, resultCameraPosition));
        }
    
        IsBusy = false;
    }
    
    /// <summary>
    /// The save manager returns false when it finds no combat manager to dirty, which is reported
    /// as an error.
    /// </summary>
    private static void Command_DirtyBattleState()
    {
        var result = saveManager.Cheat_DirtyBattleState();
        if (result)
            LogSuccess("Dirtied battle state successfully.");
        else
            LogError("No combat manager found to dirty.");
    }

    #endregion
    #region SinglePlayerDLC

    /// <summary>
    /// Matches the argument against DLC enum names, trimmed and case-insensitive. No match, or the
    /// name None, leaves dlcEnum as None and returns silently. Otherwise it passes the opposite of
    /// the current enabled state, so repeated calls toggle. It then re-reads the metagame save to
    /// report the outcome.
    /// </summary>
    private static void Command_EnableDlc(string dlcNameParam)
    {
        string[] allDLCsName = Enum.GetNames(typeof(DLC));
        Array allDLCsValue = Enum.GetValues(typeof(DLC));
        DLC dlcEnum = DLC.None;
        for (int i = 0; i < allDLCsName.Length; ++i) {
            if (allDLCsName[i].ToLower().Trim() == dlcNameParam.ToLower().Trim()) {
                dlcEnum = (DLC) allDLCsValue.GetValue(i);
                break;
            }
        }

        if (dlcEnum == DLC.None) {
            return;
        }

        saveManager.SetDLCEnabled(dlcEnum, !saveManager.GetMetagameSave().enabledDLCs.Contains(dlcEnum));
        if (saveManager.GetMetagameSave().enabledDLCs.Contains(dlcEnum)) {
            LogSuccess(string.Format("Enabled DLC {0}", dlcEnum));
        } else {
            LogSuccess(string.Format("Disabled DLC {0}", dlcEnum));
        }
    }


    /// <summary>
    /// Needs the DLC save object returned by GetDlcSaveData, and reports an error without it. An
    /// empty argument only reports the crystal count. Otherwise int.Parse sets the count, throwing
    /// on non-numeric text, and the new amount is dispatched on pactCrystalsChangedSignal when that
    /// signal is not null.
    /// </summary>
    private static void Command_SetCrystals(string crystalCount = "")
    {
        HellforgedSaveData hellforgedSave = saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged);
        if (hellforgedSave == null) {
            LogError("No save data object for Hellforged DLC.");
            return;
        }

        if (string.IsNullOrEmpty(crystalCount)) {
            LogSuccess($"Pact Crystals: {hellforgedSave.GetCrystals()}");
        } else {
            int amount = int.Parse(crystalCount);
            hellforgedSave.SetCrystals(amount);;
            saveManager.pactCrystalsChangedSignal?.Dispatch(amount);
            LogSuccess($"Set Pact Crystals to {amount}");
        }
    }
    #endregion
    #region Clear User

    /// <summary>
    /// Delegates to the platform services' cheat that clears the player ID.
    /// </summary>
    private static void Command_ClearUser()
    {
        AppManager.PlatformServices.CheatClearPlayerID();
    }
    #endregion

    #region UnitInspection

    /// <summary>
    /// maxHp defaults to hp when omitted, so "sethp A1 5" gives 5 of 5. Negative HP, or a max below
    /// the HP, is rejected. HP 0 is handed to Command_KillUnit instead of being set, so "sethp A1
    /// 0" kills A1.
    /// </summary>
    private static void Command_UnitSetHp(string unitId, string hpString, string maxHpString = null)
    {
        unitId = unitId.ToUpperInvariant();

        if (!saveManager.IsInBattle())
        {
            LogError("Cannot set HP of a unit when not in battle.");
            return;
        }

        int hp = Convert.ToInt32(hpString);
        int maxHp = maxHpString == null ? hp : Convert.ToInt32(maxHpString);

        if (hp < 0)
        {
            LogError($"Invalid HP value: {hp}");
            return;
        }

        if (maxHp < hp)
        {
            LogError($"Invalid Max HP value: {maxHp} (HP value: {hp})");
            return;
        }

        // Zero HP goes through the kill path, which manages IsBusy itself; the HP cheat below
        // never touches the flag.
        if (hp == 0)
        {
            Command_KillUnit(unitId);
            return;
        }

        saveManager.Cheat_UnitSetHp(unitId, hp, maxHp, out CheatTestResult result);

        if (result == CheatTestResult.UnitNotFound)
        {
            LogError("Could not find unit with marker " + unitId);
            return;
        }

        LogSuccess($"Setting unit with marker {unitId} to HP {hp}");
    }

    private static void Command_UnitSetAttack(string unitId, string atkString)
    {
        unitId = unitId.ToUpperInvariant();

        if (!saveManager.IsInBattle())
        {
            LogError("Cannot set Attack of a unit when not in battle.");
            return;
        }

        // Convert.ToInt32 throws on non-numeric text. Any integer, including a negative one, is
        // passed to the cheat.
        int atk = Convert.ToInt32(atkString);

        saveManager.Cheat_UnitSetAttack(unitId, atk, out CheatTestResult result);

        if (result == CheatTestResult.UnitNotFound)
        {
            LogError("Could not find unit with marker " + unitId);
            return;
        }

        LogSuccess($"Setting unit with marker {unitId} to Attack {atk}");
    }

    /// <summary>
    /// Any result other than Pass, including UnitNotFound, prints FAIL, so this reports only
    /// whether the check held.
    /// </summary>
    private static void Command_ValidateAttack(string unitId, string attackString)
    {
        unitId = unitId.ToUpperInvariant();

        if (!saveManager.IsInBattle())
        {
            LogError("Cannot validate Attack of a unit when not in battle.");
            return;
        }

        int atk = Convert.ToInt32(attackString);

        saveManager.Cheat_UnitValidateAttack(unitId, atk, out CheatTestResult result);

        if (result == CheatTestResult.Pass)
        {
            LogSuccess("SUCCESS");
        }
        else
        {
            LogError("FAIL");
        }
    }

    /// <summary>
    /// Works like the attack validator: any result other than Pass prints FAIL.
    /// </summary>
    private static void Command_ValidateHealth(string unitId, string hpString)
    {
        unitId = unitId.ToUpperInvariant();

        if (!saveManager.IsInBattle())
        {
            LogError("Cannot validate HP of a unit when not in battle.");
            return;
        }

        int hp = Convert.ToInt32(hpString);

        saveManager.Cheat_UnitValidateHp(unitId, hp, out CheatTestResult result);

        if (result == CheatTestResult.Pass)
        {
            LogSuccess("SUCCESS");
        }
        else
        {
            LogError("FAIL");
        }
    }

    /// <summary>
    /// Accepts monster or player for the monster side, and hero or enemy for the hero side. The
    /// room index must be 0 through 3.
    /// </summary>
    private static void Command_RoomValidateEmpty(string team, string roomString)
    {
        var validateSuccess = false;

        if (!saveManager.IsInBattle()) {
            LogError("Cannot validate floor when not in battle.");
            return;
        }
        if (validateSuccess == false && team != "monster" && team != "player" && team != "hero" && team != "enemy") {
            LogError("Team (" + team + ") must be either <b>player</b> or <b>enemy</b>");
            return;
        }

        int roomIndex = Convert.ToInt32(roomString);
        if (roomIndex > 3 || roomIndex < 0) {
            LogError(string.Format("Invalid room index value: {0}", roomIndex));
            return;
        }

        // monster and player map to Team.Type.Monsters, and the two remaining accepted words map
        // to Team.Type.Heroes.
        saveManager.Cheat_RoomValidateEmpty(((team == "monster" || team == "player") ? Team.Type.Monsters : Team.Type.Heroes), roomIndex, out CheatTestResult result);

        if (result == CheatTestResult.Pass) {
            LogSuccess("SUCCESS");
        } else {
            LogError("FAIL");
        }
    }

    #endregion
    #region BattleMap

    /// <summary>
    /// Argument check shared by both corruption commands. It requires battle, then parses the
    /// amount and the room, rejecting either one written with a minus sign. On any failure it shows
    /// the manual for cmdName and returns false.
    /// </summary>
    private static bool ParseCorruptionArgs(string amount, string room, string cmdName,
        out int amountInt, out int roomIndex)
    {
        amountInt = 0;
        roomIndex = 0;
        if (!saveManager.IsInBattle()) {
            LogError("Cannot set room corruption when not in battle.");
            return false;
        }

        if (!ValidatePositiveNegativeStringInput(amount, out amountInt, out InputSign sign)
            || sign == InputSign.Negative)
        {
            ForceManual(cmdName);
            return false;
        }

        if (!ValidatePositiveNegativeStringInput(room, out roomIndex, out sign) || sign == InputSign.Negative) {
            ForceManual(cmdName);
            return false;
        }

        return true;
    }

    /// <summary>
    /// The amount goes in the first value slot with null in the second. IsBusy clears in the
    /// coroutine's callback.
    /// </summary>
    private static void Command_SetCorruption(string amount, string room)
    {
        if (!ParseCorruptionArgs(amount, room, nameof(Command_SetCorruption), out int amountInt, out int roomIndex)) 
            return;

        IsBusy = true;
        saveManager.StartCoroutine(saveManager.Cheat_SetCorruption(amountInt, null, roomIndex, () => IsBusy = false));
    }

    /// <summary>
    /// Mirrors Command_SetCorruption but puts the amount in the second slot and null in the first.
    /// </summary>
    private static void Command_SetCorruptionMax(string amount, string room)
    {
        if (!ParseCorruptionArgs(amount, room, nameof(Command_SetCorruptionMax), out int amountInt, out int roomIndex)) 
            return;

        IsBusy = true;
        saveManager.StartCoroutine(saveManager.Cheat_SetCorruption(null, amountInt, roomIndex, () => IsBusy = false));
    }

    #endregion
    #region UnityMonobehavior

    /// <summary>
    /// Reads the current settings, then changes one flag or replaces all of them with the high or
    /// low preset. Setting names and on/off are matched case-insensitively. An unknown setting
    /// shows the manual without writing anything. The final message lists every flag that is now
    /// on, or "none".
    /// </summary>
    private static void Command_GraphicsQuality(string qualitySetting, string onOffText)
    {
        PreferencesManager prefMan = saveManager.GetPreferencesManager();
        if (prefMan == null) {
            LogError("preferencesManager is null");
            return;
        }

        bool isOn = false;
        if (onOffText.Equals("on", StringComparison.OrdinalIgnoreCase)) {
            isOn = true;
        } else if (!onOffText.Equals("off", StringComparison.OrdinalIgnoreCase)) {
            LogError("Last param (" + onOffText + ") must be either <b>On</b> or <b>Off</b>");
            return;
        }

        GraphicsSettingsManager.GraphicsQuality gs = prefMan.GraphicsQuality;
        if (qualitySetting.Equals("all", StringComparison.OrdinalIgnoreCase)) {
            gs = isOn ? GraphicsSettingsManager.GraphicsQuality.CreateHighQuality() : GraphicsSettingsManager.GraphicsQuality.CreateLowQuality();
        } else if (qualitySetting.Equals("msaa", StringComparison.OrdinalIgnoreCase)) {
            gs.msaa = isOn;
        } else if (qualitySetting.Equals("motionBlur", StringComparison.OrdinalIgnoreCase)) {
            gs.motionBlur = isOn;
        } else if (qualitySetting.Equals("bloom", StringComparison.OrdinalIgnoreCase)) {
            gs.bloom = isOn;
        } else if (qualitySetting.Equals("fastBloom", StringComparison.OrdinalIgnoreCase)) {
            gs.fastBloom = isOn;
        } else if (qualitySetting.Equals("lightsCastShadows", StringComparison.OrdinalIgnoreCase)) {
            gs.LightsCastShadows = isOn;
        } else if (qualitySetting.Equals("iceRefraction", StringComparison.OrdinalIgnoreCase)) {
            gs.IceRefraction = isOn;
        } else {
            LogError("Unkown setting (" + qualitySetting + ")");
            ForceManual(nameof(Command_GraphicsQuality));
            return;
        }
        // Writing gs back through the property stores the result on the preferences manager; for
        // "all" it is the only way the preset reaches it.
        prefMan.GraphicsQuality = gs;

        List<string> list = new List<string>();
        if (gs.msaa) {
            list.Add("msaa");
        }
        if (gs.motionBlur) {
            list.Add("motionBlur");
        }
        if (gs.bloom) {
            list.Add("bloom");
        }
        if (gs.fastBloom) {
            list.Add("fastBloom");
        }
        if (gs.LightsCastShadows) {
            list.Add("lightsCastShadows");
        }
        if (gs.IceRefraction) {
            list.Add("iceRefraction");
        }
        string qualities = (list.Count == 0) ? "none" : string.Join(",", list);
        LogSuccess("Graphics settings on: " + qualities);
    }

    #endregion
    #region World

    /// <summary>
    /// A room index of -1 means the default room. The unit is matched by ID or asset key first,
    /// archived units included. It then falls back to English name among unarchived units, using
    /// the same exact-versus-partial rules as Command_AddCard.
    /// </summary>
    private static void Command_SpawnUnit(string unit, string team, string room = "")
    {
        var isSuccess = false;
        int roomIndex = -1;
        if (!string.IsNullOrEmpty(room)) {
            roomIndex = Convert.ToInt32(room);
            if (roomIndex < 0) {
                LogError("Room index (" + room + ") cannot be negative.");
                return;
            }
        }
        if (!isSuccess && team != "monster" && team != "player" && team != "hero" && team != "enemy") {
            LogError("Team (" + team + ") must be either <b>player</b> or <b>enemy</b>");
            return;
        }

        // Strategy 1 - ID or asset name.
        unit = unit.ToLowerInvariant();
        List<CharacterData> characterDatas = allGameData.GetAllCharacterData();
        CharacterData characterData = null;
        foreach (CharacterData characterDataRaw in characterDatas)
        {
            if (characterDataRaw.GetID().ToLowerInvariant() == unit || characterDataRaw.GetAssetKey().ToLowerInvariant() == unit)
            {
                characterData = characterDataRaw;
                break;
            }
        }

        // Strategy 2 - Narrow search space by common contents, show all matches if many are found.
        if (characterData == null)
        {
            var possibleCharacters = new List<CharacterData>();
            foreach (CharacterData characterDataRaw in characterDatas)
            {
                // Only grab unarchived units.
                if (characterDataRaw.IsArchived) continue;
            
                // If query exactly matches, immediately spawn it, as a specific match has been found.
                if (characterDataRaw.GetNameEnglish().ToLowerInvariant().Equals(unit)) {
                    possibleCharacters.Clear();
                    possibleCharacters.Add(characterDataRaw);
                    break;
                }

                // A partial result was found, add it to the options.
                if (characterDataRaw.GetNameEnglish().ToLowerInvariant().Contains(unit)) {
                    possibleCharacters.Add(characterDataRaw);
                }
            }
        
            if (possibleCharacters.Count == 1)
            {
                characterData = possibleCharacters[0];
            }
            else if (possibleCharacters.Count >= 1)
            {
                if (possibleCharacters.Count < 5)
                {
                    string output = "Found many units with a match on " + unit + " - ";
                    for (var index = 0; index < possibleCharacters.Count; index++)
                    {
                        output += possibleCharacters[index].GetNameEnglish();
                        if (index < possibleCharacters.Count - 1)
                        {
                            output += ", ";
                        }
                    }
                    LogError(output);
                }
                else
                {
                    LogError("Found many units with a match on " + unit + ". Narrow your search.");
                }
                return;
            }
        }

        if (characterData == null) {
            LogError("Unit query (" + unit + ") yieleded no results.");
            return;
        }

        // The team was validated above, so exactly one branch runs and holds IsBusy until its
        // spawn callback clears it.
        Log.Assert(!IsBusy, LogGroups.Gameplay);

        if (team == "monster" || team == "player") {
            IsBusy = true;
            saveManager.Cheat_SpawnMonster(characterData, roomIndex, () => { IsBusy = false; });
        } else if (team == "hero" || team == "enemy") {
            IsBusy = true;
            saveManager.Cheat_SpawnHero(characterData, roomIndex, () => { IsBusy = false; });
        }

        LogSuccess("Spawning <b>" + characterData.GetNameEnglish() + "</b> in Room " + (roomIndex == -1 ? "Default" : roomIndex.ToString()) + " for " + team + " team");
    }

    /// <summary>
    /// Hyphens become spaces so a multi-word status fits in one console token, so damage-shield
    /// becomes damage shield. The count defaults to 1 only in direct calls, and negative counts are
    /// passed through unchanged. Both failure results clear IsBusy here before returning.
    /// </summary>
    private static void Command_UnitSetStatus(string unitId, string statusId, string stackCount = "1")
    {
        unitId = unitId.ToUpperInvariant();
        statusId = statusId.Replace('-', ' ');

        if (!saveManager.IsInBattle())
        {
            LogError("Cannot set status effects of a unit when not in battle");
            return;
        }

        int statusStackCount = Convert.ToInt32(stackCount);

        Log.Assert(!IsBusy, LogGroups.Gameplay);
        IsBusy = true;

        saveManager.Cheat_UnitSetStatus(unitId, statusId, statusStackCount, () => { IsBusy = false; }, out CheatTestResult result);

        if (result == CheatTestResult.StatusEffectNotFound)
        {
            IsBusy = false;
            LogError("Cannot find status effect for given parameter: <b>" + statusId + "</b>");
            return;
        }

        if (result == CheatTestResult.UnitNotFound)
        {
            IsBusy = false;
            LogError("Could not find unit with marker " + unitId);
            return;
        }

        LogSuccess("Applying <b>" + statusId + " " + stackCount + "</b> to unit in position " + unitId);
    }

    /// <summary>
    /// Unlike the other validators, this one has no in-battle check. The room and position must be
    /// non-negative, and the marker is uppercased at the call.
    /// </summary>
    private static void Command_ValidatePosition(string unitId, string roomString, string positionString)
    {
        int roomIndex = Convert.ToInt32(roomString);
        if (roomIndex < 0) {
            LogError($"Room index ({roomIndex}) cannot be negative.");
            return;
        }

        int positionIndex = Convert.ToInt32(positionString);
        if (positionIndex < 0) {
            LogError($"Position index ({positionIndex}) cannot be negative.");
            return;
        }

        saveManager.Cheat_ValidatePosition(unitId.ToUpperInvariant(), roomIndex, positionIndex, out CheatTestResult result);

        if (result == CheatTestResult.Pass) {
            LogSuccess("SUCCESS");
        } else {
            LogError("FAIL");
        }
    }
    #endregion
    #endregion
}
