/*
 * Read-only view of a state machine: owning component, current state mapping, transition flag.
 */
using UnityEngine;

namespace LansaLix.Core
{
    public interface IStateMachine
    {
        MonoBehaviour Component { get; }
        StateMapping CurrentStateMap { get; }
        bool IsInTransition { get; }
    }
}
