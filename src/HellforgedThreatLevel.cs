/*
 * A serializable set of three integer thresholds named low, warning and danger, set in the
 * inspector and read-only to code.
 */
using System;
using UnityEngine;

#pragma warning disable 649

[Serializable]
public sealed class HellforgedThreatLevel
{
    [SerializeField]
    private int lowAmount;
    [SerializeField]
    private int warningAmount;
    [SerializeField]
    private int dangerAmount;
    
    public int LowAmount => lowAmount;

    public int WarningAmount => warningAmount;

    public int DangerAmount => dangerAmount;
}
