/*
 * Serializable boss action group data: the ordered action entries and a repeat count that defaults
 * to one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ActionGroupData
{
    public int GetNumRepeats() { return _numRepeats; }

    public List<BossActionData> GetActions() { return _actions; }

    [SerializeField]
    private int _numRepeats = 1;

    [SerializeField]
    private List<BossActionData> _actions;
}
