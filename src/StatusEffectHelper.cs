/*
 * Merges lists of status stack data, such as a card's base effects plus its upgrades, into one
 * list with a single entry per status id. MergeStatusEffectDatas builds a new list, adds the
 * original effects, then adds each upgrade's effects in turn. Counts for matching ids are summed,
 * and entries whose count is zero or less are dropped at the end. GetDisplayOrder gives an id's
 * position in a list of status data.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using static StatusEffectState;

public static class StatusEffectHelper
{
    /// <summary>
    /// Copies only the id and count, so entries in the merged list are new objects and later sums
    /// leave the source lists unchanged.
    /// </summary>
    private static StatusEffectStackData CopyStackData(StatusEffectStackData original)
    {
        return new StatusEffectStackData
        {
            statusId = original.statusId,
            count = original.count,
        };
    }

    private static bool TryGetStatusEffect(this List<StatusEffectStackData> list, in StatusEffectStackData inEffect, out StatusEffectStackData outData)
    {
        foreach (StatusEffectStackData value in list)
        {
            if (value.statusId == inEffect.statusId)
            {
                outData = value;
                return true;
            }
        }

        outData = null;
        return false;
    }

    private static void AddStatusEffectDatas(this List<StatusEffectStackData> list,
        List<StatusEffectStackData> sourceEffects)
    {
        if (list != null)
        {
            foreach (StatusEffectStackData effect in sourceEffects)
            {
                if (list.TryGetStatusEffect(effect, out StatusEffectStackData targetEffect))
                {
                    // Clamping after each addition makes order matter. For example, base 2, then
                    // an upgrade of -5, then +3 gives max(2 - 5, 0) = 0 and then 3, not 0.
                    targetEffect.count += effect.count;
                    targetEffect.count = Mathf.Max(targetEffect.count, 0);
                }
                else
                {
                    StatusEffectStackData newEffect = CopyStackData(effect);
                    newEffect.count = Mathf.Max(newEffect.count, 0);
                    list.Add(newEffect);
                }
            }
        }
    }

    public static List<StatusEffectStackData> MergeStatusEffectDatas(
        List<StatusEffectStackData> originalEffects = null,
        List<CardUpgradeState> upgradeEffects = null)
    {
        List<StatusEffectStackData> mergedEffects = new List<StatusEffectStackData>();

        if (originalEffects != null)
        {
            mergedEffects.AddStatusEffectDatas(originalEffects);
        }
        if (upgradeEffects != null)
        {
            foreach (var upgradeEffect in upgradeEffects)
            {
                mergedEffects.AddStatusEffectDatas(new List<StatusEffectStackData>(upgradeEffect.GetStatusEffectUpgrades()));
            }
        }

        for (int i = mergedEffects.Count - 1; i >= 0; --i)
        {
            if (mergedEffects[i].count <= 0)
            {
                mergedEffects.RemoveAt(i);
            }
        }

        return mergedEffects;
    }

    public static int GetDisplayOrder(this List<StatusEffectData> data, string id)
    {
        // Returns -1 when no entry has that id, as List.FindIndex does.
        return data.FindIndex(status => status.GetStatusId() == id);
    }
}
