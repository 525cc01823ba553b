/*
 * Restricts an axis input to its positive or negative side, or none.
 */
using UnityEngine;

namespace LansaLix
{
    // Input Filters
    public enum InputFilter
    {
        None = 0,
        PositiveAxis,
        NegativeAxis,
    }
}
