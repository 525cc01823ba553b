/*
 * A serializable score modifier that adds to, multiplies or raises by a percentage a float value.
 */
using System;
using UnityEngine;

[Serializable]
public class ScoreModifierData
{
    public float scoreValue;

    public enum Function
    {
        Add,
        Multiply,
        AddPercent,
    }
    public Function function;
    
    /// <summary>
    /// A zero scoreValue always returns the value unchanged, even for Multiply. AddPercent takes a
    /// fraction, so 0.25 applied to 100 gives 125.
    /// </summary>
    public float ApplyTo(float value)
    {
        if (scoreValue == 0)
        {
            return value;
        }
        else if (function == Function.Add)
        {
            return value + scoreValue;
        }
        else if (function == Function.Multiply)
        {
            return value * scoreValue;
        }
        else // AddPercent
        {
            return value * (1f + scoreValue);
        }
    }
}
