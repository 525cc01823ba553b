/*
 * Combines rule changes from balance-editing relic effects. Each effect is registered once in a
 * flat list and also filed under its Condition. GetRule then folds the effects for one condition
 * over a starting value in the order they were added, and clamps the result.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Logging;

public sealed class MutableRules
{
  /// <summary>
  /// Additive adds the effect's value, Immediate replaces the running value, and Multiplicative
  /// multiplies it.
  /// </summary>
  public enum Type
  {
    Additive = 0,
    Immediate = 1,
    Multiplicative = 2,
  }
  
  public enum Condition
  {
    AdditionalCharactersPerFloor = 0,
    GoldRewardMultiplier = 1,
    AdditionalCardsWhenAddedToDeck = 3,
    ChangeStartingHandSize = 4,
    TreasureUnitMultiplier = 5,
    CorruptionAddedOnTraitCorrupt = 6,
    NumCardsToApplyRandomDraftEnhancerTo = 7
  }

  /// <summary>
  /// Groups effects by condition for lookup, while mutators is the flat list used to detect
  /// duplicates.
  /// </summary>
  private readonly Dictionary<MutableRules.Condition, List<IBalanceEditingRelicEffect>> ruleMap = new Dictionary<MutableRules.Condition, List<IBalanceEditingRelicEffect>>();
  private List<IBalanceEditingRelicEffect> mutators = new List<IBalanceEditingRelicEffect>();

  /// <summary>
  /// Adding an effect that is already present does nothing, so it is never applied twice.
  /// </summary>
  public void AddMutation(IBalanceEditingRelicEffect mutation)
  {
    if (mutators.Contains(mutation))
    {
      return;
    }
    Log.Debug(LogGroups.Gameplay, "Adding mutation: " + mutation.Condition);
    mutators.Add(mutation);
    if (this.ruleMap.TryGetValue(mutation.Condition, out List<IBalanceEditingRelicEffect> list))
    {
      list.Add(mutation);
      return;
    }
    this.ruleMap[mutation.Condition] = new List<IBalanceEditingRelicEffect> { mutation };
  }

  /// <summary>
  /// Effects that were never added are ignored, and both collections are updated together.
  /// </summary>
  public void RemoveMutation(IBalanceEditingRelicEffect mutation)
  {
    if (mutators.Contains(mutation))
    {
      Log.Debug(LogGroups.Gameplay, "Removing mutation: " + mutation.Condition);
      if (this.ruleMap.TryGetValue(mutation.Condition, out List<IBalanceEditingRelicEffect> list))
      {
        list.Remove(mutation);
      }
      mutators.Remove(mutation);
    }
  }

  /// <summary>
  /// Effects apply in insertion order, so an Immediate effect discards everything before it.
  /// Example: start 2, then Additive 1, then Multiplicative 3 gives (2+1)*3 = 9, while Immediate 4
  /// placed last gives 4.
  /// </summary>
  public float GetRule(Condition key, float start = 0, float min = 0, float max = float.MaxValue)
  {
    float value = start;
    if (this.ruleMap.TryGetValue(key, out List<IBalanceEditingRelicEffect> list) && list.Count > 0)
    {
      foreach (var component in list)
      {
        switch (component.Type)
        {
          case Type.Additive: value += component.Value; break;
          case Type.Immediate: value = component.Value; break;
          case Type.Multiplicative: value *= component.Value; break;
        }
      }
    }
    // With the default min of 0, a negative result is clamped up to 0.
    return Mathf.Clamp(value, min, max);
  }

  /// <summary>
  /// Integer overload: every effect value is rounded to an int before use, so a Multiplicative 1.4
  /// acts as 1. Callers passing int arguments get this overload rather than the float one.
  /// </summary>
  public int GetRule(Condition key, int start = 0, int min = 0, int max = int.MaxValue)
  {
    int value = start;
    if (this.ruleMap.TryGetValue(key, out List<IBalanceEditingRelicEffect> list) && list.Count > 0)
    {
      foreach (IBalanceEditingRelicEffect component in list)
      {
        switch (component.Type)
        {
          case Type.Additive: value += Mathf.RoundToInt(component.Value); break;
          case Type.Immediate: value = Mathf.RoundToInt(component.Value); break;
          case Type.Multiplicative: value *= Mathf.RoundToInt(component.Value); break;
        }
      }
    }
    return Mathf.Clamp(value, min, max);
  }
}
