/*
 * Hellforged DLC save data holding the player's crystal total, along with a per-battle count of
 * crystals already spent that is not saved. ConsumeCrystalsIfPossible checks a request against the
 * total minus that count. ResetConsumedCrystals clears the count, presumably at each battle start,
 * though the caller is not shown.
 */
using System;
using LansaLix;
using UnityEngine;

[Serializable]
public sealed class HellforgedSaveData : IDlcSaveData
{
  /// <summary>
  /// NonSerialized, so the count starts at 0 after loading and is never written to the save.
  /// </summary>
  [NonSerialized]
  private int consumedCrystalsThisBattle;

  [SerializeField, HideInInspector]
  private ObfuscatedNumber crystals = new ObfuscatedNumber(0d);

  public int GetCrystals()
  {
    return Convert.ToInt32(crystals.Value);
  }

  public void AddCrystals(int addCrystals)
  {
    crystals.Value += addCrystals;
  }

  public void RemoveCrystals(int removeCrystals)
  {
    crystals.Value -= removeCrystals;
  }

  public void SetCrystals(int setCrystals)
  {
    crystals.Value = setCrystals;
  }

  public void ResetConsumedCrystals()
  {
    consumedCrystalsThisBattle = 0;
  }

  // Attempt to consume the given amount of crystals. 
  // Fails if more crystals are required than remain available this battle
  public bool ConsumeCrystalsIfPossible(int requiredAmount)
  {
    // Consuming only raises the per-battle counter and leaves the stored total unchanged. Example:
    // with 5 crystals and 3 already consumed, a request for 3 sees 2 available and fails, while a
    // request for 2 succeeds.
    var availableAmount = GetCrystals() - consumedCrystalsThisBattle;
    if (requiredAmount > availableAmount)
    {
      return false;
    }
    consumedCrystalsThisBattle += requiredAmount;
    return true;
  }
}
