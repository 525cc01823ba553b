/*
 * Serializable holder for rule changes made by relics, currently only whether tower healing is
 * disabled.
 */
using UnityEngine;

[System.Serializable]
public sealed class RelicModifiedRules
{
  [SerializeField]
  private bool towerHealingDisabled = false;

  public bool GetTowerHealingDisabled ()
  { return towerHealingDisabled; }

  public void SetTowerHealingDisabled (bool disabled)
  { towerHealingDisabled = disabled; }
}
