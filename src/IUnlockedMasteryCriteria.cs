/*
 * Mastery criterion that reports unlock state and text, and is updated from run data and an
 * optional start time that defaults to DateTime.MinValue.
 */
using System;

using UnityEngine;

public interface IUnlockedMasteryCriteria
{
    bool IsUnlocked();
    string GetUnlockInstructions();
    string GetProgressString();
    void UpdateStatus(RunAggregateData runAggregateData, DateTime challengeStartTime = default);
}
