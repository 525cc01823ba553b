/*
 * Decides whether a relic effect may fire by comparing a tracked card statistic, or its own
 * trigger count, against paramInt. The expected order is IsTrue, then RecordEffectTrigger when the
 * effect fires, then HandleDurationEnd when a turn or battle ends; only the matching duration
 * resets the recorded state. Statistic values are measured relative to the value at the last
 * trigger, so each new trigger needs a fresh increase. Copy duplicates both the settings and the
 * runtime state.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public sealed class RelicEffectCondition {
    [SerializeField] private CardStatistics.TrackedValueType paramTrackedValue;
    [SerializeField] private CardStatistics.CardTypeTarget   paramCardType;
    [SerializeField, Tooltip("Determines if we should use the total trigger count as the tracked value instead of using a value from CardStatistics. Use this to limit triggers to X per turn or per battle.")]
    private                  bool                            paramTrackTriggerCount;
    [SerializeField] private CardStatistics.EntryDuration    paramEntryDuration;
    /// <summary>
    /// Flags combine, and the default Equal | GreaterThan means "at least paramInt".
    /// </summary>
    [SerializeField, EnumFlag] private Comparator            paramComparator = Comparator.Equal | Comparator.GreaterThan;
    [SerializeField] private int                             paramInt;
    [SerializeField, Tooltip("Allow multiple triggers per duration that is defined as Entry Duration. This can be used to limit a relic from trigger more than X times per turn or per battle")]
    private                  bool                            allowMultipleTriggersPerDuration = true;
    [SerializeField, FormerlySerializedAs("paramSubtypeKey")]
    private                  string                          paramSubtype;

    private SubtypeData paramSubtypeData {
        get {
            // Looked up by its key each time it is read.
            return SubtypeManager.GetSubtypeData(paramSubtype);
        }
    }

    [Flags]
    public enum Comparator : byte {
        LessThan    = 1 << 0,
        Equal       = 1 << 1,
        GreaterThan = 1 << 2,
    }

    //---- State
    private bool triggered;
    /// <summary>
    /// Stat value at the last trigger. IsTrue subtracts it so only the increase since then counts.
    /// </summary>
    private int  valueAtLastTrigger;
    private int  durationTriggerCount;

    //----
    public RelicEffectCondition Copy() {
        return new RelicEffectCondition() {
            paramTrackedValue     = this.paramTrackedValue,
            paramCardType         = this.paramCardType,
            paramTrackTriggerCount = this.paramTrackTriggerCount,
            paramEntryDuration    = this.paramEntryDuration,
            paramComparator       = this.paramComparator,
            paramInt              = this.paramInt,
            allowMultipleTriggersPerDuration = this.allowMultipleTriggersPerDuration,
            paramSubtype             = this.paramSubtype,
            triggered             = this.triggered,
            valueAtLastTrigger    = this.valueAtLastTrigger,
            durationTriggerCount  = this.durationTriggerCount
        };
    }

    public void Reset() {
        triggered    = false;
        valueAtLastTrigger = 0;
        durationTriggerCount = 0;
    }

    private int GetScalingStatValue(CardStatistics cardStatistics) {
        // Count the total number of trigger for this condition, instead of using the CardStatistics
        if (paramTrackTriggerCount) {
            return durationTriggerCount;
        }

        var statValueData = new CardStatistics.StatValueData {
            cardState      = null,
            trackedValue   = this.paramTrackedValue,
            entryDuration  = this.paramEntryDuration,
            cardTypeTarget = this.paramCardType,
            paramSubtype   = this.paramSubtypeData,
        };
        return cardStatistics.GetStatValue(statValueData);
    }

    public bool IsTrue(CardStatistics cardStats) {
        // With multiple triggers disallowed, one trigger blocks the condition until
        // HandleDurationEnd or Reset.
        if (!allowMultipleTriggersPerDuration && triggered) {
            return false;
        }

        int statValue = GetScalingStatValue(cardStats);

        // Only let it trigger up to X time per turn or per battle
        if (paramTrackTriggerCount) {
            // In trigger-count mode, paramInt 2 passes at counts 0 and 1, allowing two triggers
            // per duration.
            return statValue < paramInt;
        }

        // Example: stat 5, last trigger at 3, paramInt 2 and the default comparator give 5 - 3 =
        // 2, which passes on Equal.
        statValue -= valueAtLastTrigger;

        return Compare(statValue, paramInt);
    }

    public void RecordEffectTrigger(CardStatistics cardStats) {
        this.triggered       = true;
        // In count mode this stores the count before the increment, and IsTrue never reads it
        // there.
        this.valueAtLastTrigger = GetScalingStatValue(cardStats);
        this.durationTriggerCount++;
    }

    public void HandleDurationEnd(CardStatistics.EntryDuration duration) {
        // Ends of other durations leave the state untouched.
        if (duration == this.paramEntryDuration) {
            this.triggered       = false;
            this.valueAtLastTrigger = 0;
            this.durationTriggerCount = 0;
        }
    }

    public string GetCountDisplayString(CardStatistics cardStats) {
        // Also keeps the modulo below from dividing by zero.
        if (paramInt <= 0) {
            return string.Empty;
        }

        int current = GetScalingStatValue(cardStats);
        // With paramInt 3 and a value of 7, a repeating condition shows 1/3 (7 mod 3), and a
        // single-trigger one shows 3/3 (capped).
        if (allowMultipleTriggersPerDuration)
            current %= paramInt;
        else
            current = Mathf.Min(current, paramInt);

        return string.Format("TextFormat_Divide".Localize(), current, paramInt);
    }

    //---- Debug
    public override string ToString() {
        return $"RelicEffectCondition[cardType:{paramCardType}, stat:{paramTrackedValue}, duration:{paramEntryDuration}]";
    }

    private bool Compare(int statValue, int paramValue) {
        // The result is true if any enabled comparison holds. With no flags set, it is always
        // false.
        bool result = false;

        if (paramComparator.HasFlag(Comparator.Equal)) {
            result |= statValue == paramValue;
        }

        if (paramComparator.HasFlag(Comparator.GreaterThan)) {
            result |= statValue > paramValue;
        }

        if (paramComparator.HasFlag(Comparator.LessThan)) {
            result |=  statValue < paramValue;
        }

        return result;
    }
}
