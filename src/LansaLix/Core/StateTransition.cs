/*
 * Kinds of state transition: initialize, safe, or overwrite.
 */
using UnityEngine;

namespace LansaLix.Core
{
    public enum StateTransition
    {
        Initialize,
        Safe,
        Overwrite,
    }
}
