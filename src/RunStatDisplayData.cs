/*
 * Builds ordered lists of run statistics for display. The general list follows the statOrder array
 * that designers reorder in the editor. Separate lists cover status effects, ordered by the status
 * effect data, and triggers, ordered by the trigger enum.
 */
using System;
using System.Collections.Generic;
using Malee;
using UnityEngine;

[CreateAssetMenu(fileName = "RunStatDisplayData", menuName = "Hades/RunStatDisplayData", order = 2407)]
public class RunStatDisplayData : ScriptableObject
{
    [SerializeField] private StatusEffectsData statusEffectsData;

    /// <summary>
    /// Display order of the general stat types, edited as a reorderable list in the inspector.
    /// </summary>
    [Reorderable("_editorLabel"), SerializeField]
    private ReorderableEntryList statOrder;

    [Serializable]
    public sealed class ReorderableEntryList : ReorderableArray<RunStat.StatType>
    { }

    public List<RunStat> GetOrderedRunStats(RunStats currentRunStats)
    {
        List<RunStat> runStats = new List<RunStat>();

        foreach (var statType in statOrder)
        {
            // GetOrCreateRunStat returns a blank stat for types the run never recorded, without
            // adding it to currentRunStats, so every listed type appears exactly once.
            runStats.Add(currentRunStats.GetOrCreateRunStat(statType));
        }

        return runStats;
    }

    public List<RunStat> GetOrderedStatusEffectRunStats(RunStats currentRunStats)
    {
        List<RunStat> runStats = new List<RunStat>();

        foreach (StatusEffectData statusEffectData in statusEffectsData.GetStatusEffectData())
        {
            // Only status effects that already have a recorded stat appear; missing ones are
            // skipped by AddIfNotNull.
            runStats.AddIfNotNull(currentRunStats.GetRunStat(RunStat.StatType.StatusEffectApplied, statusEffectData.GetStatusId()));
        }

        return runStats;
    }

    public List<RunStat> GetOrderedTriggerRunStats(RunStats currentRunStats)
    {
        List<RunStat> runStats = new List<RunStat>();

        foreach (CharacterTriggerData.Trigger triggerType in Enum.GetValues(typeof(CharacterTriggerData.Trigger)))
        {
            // The trigger name string is the subtype key, so it must match the string used when
            // the stat was recorded.
            runStats.AddIfNotNull(currentRunStats.GetRunStat(RunStat.StatType.TriggerFired, triggerType.ToString()));
        }

        return runStats;
    }

    /// <summary>
    /// Editor context-menu action that rebuilds statOrder from the enum. It leaves out the two
    /// subtyped types, because they have their own list methods.
    /// </summary>
    [ContextMenu("Regenerate statOrder list")]
    private void GenerateList()
    {
        statOrder.Clear();

        foreach (RunStat.StatType statType in Enum.GetValues(typeof(RunStat.StatType)))
        {
            switch (statType)
            {
                case RunStat.StatType.StatusEffectApplied:
                case RunStat.StatType.TriggerFired:
                    break;
                default:
                    statOrder.Add(statType);
                    break;
            }
        }
    }
}
