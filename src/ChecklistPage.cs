using LansaLix;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

/// <summary>
/// Base page for checklist screens. The defaults have no changes and no animation.
/// </summary>
public class ChecklistPage : CompendiumPage
{
    public bool HasChanges { get; protected set; }

    /// <summary>
    /// Displays initial data for this page
    /// </summary>
    public virtual void Initialize(SaveManager saveManager) { }

    /// <summary>
    /// Toggles this page's changes
    /// </summary>
    public virtual bool ApplyChanges(List<ChecklistChangeData> changeDatas)
    {
        return false;
    }

    /// <summary>
    /// Plays any animations for page changes, revealing them to the user for the first time.
    /// </summary>
    public virtual IEnumerator AnimateChangesCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
    {
        yield break;
    }
}
