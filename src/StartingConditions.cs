/*
 * Describes the settings a run begins with: seed, battle-mode timing, class and subclass choices,
 * ascension level, challenge id, covenant and mutator relic ids, and enabled DLC. It is a
 * Unity-serializable struct that ToString turns into JSON. Because it is a struct, assignment
 * copies it, and setters or lazily created lists affect only the copy they run on. Once created,
 * the lists are references and are shared between copies. ClassInfo stores one class choice, and
 * the class getters fall back to null, 0 or false when no ClassInfo was set.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

[Serializable]
public struct StartingConditions
{
    public enum RelicListType
    {
        Covenants,
        Mutators
    }

    [Serializable]
    public sealed class ClassInfo
    {
        [SerializeField]
        private string className;

        [SerializeField]
        private int classLevel;

        [SerializeField]
        private int championIndex;

        [SerializeField]
        private bool random;

        public string Name => className;

        public int Level => classLevel;

        public int ChampionIndex => championIndex;

        public bool Random => random;

        public ClassInfo(string name, int level, int championIndex, bool random) {
            className = name;
            classLevel = level;
            this.championIndex = championIndex;
            this.random = random;
        }

        public void SetLevel(int level) {
            classLevel = level;
        }
    }

    /// <summary>
    /// Equals the 0 the level getters return when no class info has been set.
    /// </summary>
    public const int LevelUnset = 0;

    [SerializeField]
    private int seed;

    [SerializeField]
    private bool isBattleMode;

    [SerializeField]
    private bool isFtueRun;
    [SerializeField]
    private string battleModeStartTime;

    [SerializeField]
    private double battleModeTimerScalar;

    [SerializeField]
    private int battleWarmup;

    [SerializeField]
    private string version;

    [SerializeField]
    private ClassInfo mainClassInfo;

    [SerializeField]
    private ClassInfo subclassInfo;

    [SerializeField]
    private int ascensionLevel;

    [SerializeField]
    private string spChallengeId;

    [SerializeField]
    private List<string> covenants;

    [SerializeField]
    private List<string> mutators;

    [SerializeField]
    private List<LansaLix.DLC> enabledDlcs;

    /// <summary>
    /// Not serialized. It caches the parsed start time, and a default value means not yet parsed.
    /// </summary>
    private DateTime battleModeStartDateTime;

    public int Seed => seed;

    public bool IsBattleMode => isBattleMode;

    /// <summary>
    /// Values of zero or below read as 1.0. For example, an unset 0.0 gives 1.0, while 1.5 stays
    /// 1.5.
    /// </summary>
    public double BattleModeTimerScalar => (battleModeTimerScalar > 0.0) ? battleModeTimerScalar : 1.0;

    public bool IsFtueRun => isFtueRun;

    public string Version => version;

    public string Class => mainClassInfo?.Name;

    public string Subclass => subclassInfo?.Name;

    public int ClassLevel => mainClassInfo?.Level ?? 0;

    public int SubclassLevel => subclassInfo?.Level ?? 0;

    public int MainChampionIndex => mainClassInfo?.ChampionIndex ?? 0;

    public int SubChampionIndex => subclassInfo?.ChampionIndex ?? 0;

    public bool RandomMainClass => mainClassInfo?.Random ?? false;

    public bool RandomSubClass => subclassInfo?.Random ?? false;

    public int AscensionLevel => ascensionLevel;

    public string SpChallengeId => spChallengeId;

    /// <summary>
    /// Creates the list on first read, so callers get an empty list instead of null.
    /// </summary>
    public List<string> Covenants => covenants ?? (covenants = new List<string>());

    public List<string> Mutators => mutators ?? (mutators = new List<string>());

    public List<LansaLix.DLC> EnabledDlcs => enabledDlcs ?? (enabledDlcs = new List<LansaLix.DLC>());

    public DateTime BattleModeStartTime {
        get {
            // Parses only in battle mode and only while the cache is default. A failed parse
            // leaves it default, so the next read tries again.
            if (IsBattleMode && battleModeStartDateTime == default(DateTime)) {
                DateTime.TryParse(battleModeStartTime, out battleModeStartDateTime);
            }

            return battleModeStartDateTime;
        }
    }

    public override string ToString() {
        return JsonUtility.ToJson(this);
    }

    public void SetSeed(int seed) {
        this.seed = seed;
    }

    public void SetIsBattleMode(bool isBattleMode) {
        this.isBattleMode = isBattleMode;
    }

    public void SetBattleModeStartTime(DateTime startTime) {
        // Stored as DateTime.ToString text in the current culture's format, without fractional
        // seconds. BattleModeStartTime parses it back with the current culture.
        battleModeStartTime = startTime.ToString();
    }

    public void SetBattleModeTimerScaler(double timerScalar) {
        battleModeTimerScalar = timerScalar;
    }

    public void SetBattleWarmup(int warmupDuration) {
        battleWarmup = warmupDuration;
    }

    public void SetFtue(bool isFtue) {
        isFtueRun = isFtue;
    }

    public void SetVersion(string version) {
        this.version = version;
    }

    public void SetMainClass(string @class, int level, int championIndex = 0, bool random = false) {
        mainClassInfo = new ClassInfo(@class, level, championIndex, random);
    }

    public void SetSubclass(string subclass, int level, int championIndex = 0, bool random = false) {
        subclassInfo = new ClassInfo(subclass, level, championIndex, random);
    }

    /// <summary>
    /// SetMainClass and SetSubclass must both have run first, because both ClassInfo objects are
    /// dereferenced without a null check.
    /// </summary>
    public void SetClassLevels(int mainClassLevel, int subClassLevel) {
        mainClassInfo.SetLevel(mainClassLevel);
        subclassInfo.SetLevel(subClassLevel);
    }

    public void SetAscensionLevel(int ascensionLevel) {
        this.ascensionLevel = ascensionLevel;
    }

    public void SetSpChallengeId(string id) {
        spChallengeId = id;
    }

    /// <summary>
    /// Appends relic ids to the chosen list, creating the list sized to the input if needed.
    /// Existing ids are kept, so adding the same relics twice stores each id twice.
    /// </summary>
    public void AddRelicData<T>(RelicListType type, List<T> relics) where T : RelicState {
        List<string> relicIds;
        switch (type) {
            case RelicListType.Covenants:
                relicIds = covenants = covenants ?? new List<string>(relics.Count);
                break;
            case RelicListType.Mutators:
                relicIds = mutators = mutators ?? new List<string>(relics.Count);
                break;
            default:
                return;
        }

        if (relicIds != null) {
            foreach (T relicState in relics) {
                relicIds.Add(relicState.GetRelicDataID());
            }
        }
    }

    /// <summary>
    /// Keeps the caller's list object itself, so later changes to it show up here.
    /// </summary>
    public void SetMutatorIds(List<string> mutatorIds) {
        mutators = mutatorIds;
    }

    public bool IsHellforgedRun => EnabledDlcs?.Contains(LansaLix.DLC.Hellforged) ?? false;

    /// <summary>
    /// True when no DLC is enabled. Otherwise it is false as soon as any enabled DLC is not
    /// installed.
    /// </summary>
    public bool IsAllRequiredDlcInstalled(SaveManager saveManager) {
        if (!EnabledDlcs.IsNullOrEmpty()) {
            foreach (LansaLix.DLC dlc in EnabledDlcs) {
                if (!saveManager.IsDlcInstalled(dlc)) {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Does not check for duplicates, so enabling a DLC twice lists it twice.
    /// </summary>
    public void EnableDlc(LansaLix.DLC dlc) {
        enabledDlcs = enabledDlcs ?? new List<LansaLix.DLC>();
        enabledDlcs.Add(dlc);
    }

    /// <summary>
    /// A null or empty list changes nothing. Other lists are appended to the current entries rather
    /// than replacing them.
    /// </summary>
    public void SetEnabledDlcs(List<LansaLix.DLC> dlcList) {
        if (dlcList.IsNullOrEmpty()) {
            return;
        }

        foreach (LansaLix.DLC dlc in dlcList) {
            EnableDlc(dlc);
        }
    }

    /// <summary>
    /// Checks every DLC enum value and appends each installed one, on top of any already enabled.
    /// </summary>
    public void EnableAllInstalledDlc(SaveManager saveManager) {
        foreach (LansaLix.DLC dlc in Enum.GetValues(typeof(LansaLix.DLC))) {
            if (saveManager.IsDlcInstalled(dlc)) {
                EnableDlc(dlc);
            }
        }
    }
}
