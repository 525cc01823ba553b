/*
 * Runtime state for a covenant relic. Both constructors run the base Setup, with or without
 * mutable rules, and then copy the covenant's unlock and ascension levels into read-only
 * properties.
 */
using System;
using LansaLix;
using UnityEngine;

[Serializable]
public sealed class CovenantState : RelicState {
    public CovenantState(CovenantData covenantData) {
        Initialize(covenantData, mutableRules: null);
    }

    public CovenantState(CovenantData covenantData, MutableRules mutableRules) {
        Initialize(covenantData, mutableRules);
    }

    private void Initialize(CovenantData covenantData, MutableRules mutableRules) {
        Setup(covenantData, mutableRules);

        this.UnlockLevel    = covenantData.GetUnlockLevel();
        this.AscensionLevel = covenantData.AscensionLevel;
    }

    public int UnlockLevel    { get; private set; }
    public int AscensionLevel { get; private set; }
    /// <summary>
    /// Same rule as CovenantData.IsAscension, applied to the copied level.
    /// </summary>
    public bool IsAscension   => AscensionLevel > 0;
}
