using System;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

namespace LansaLix.Core
{
    /// <summary>
    /// A finite state machine over the values of an enum, driving methods of a MonoBehaviour by
    /// name (see StateMapping). A StateMachineRunner added to the component's GameObject calls the
    /// current state's Update and LateUpdate every frame.
    /// Transitions can be restricted: once AddTransitionsToState has listed where a state may go,
    /// a Safe ChangeState from it to anywhere else is refused; states with no list may go anywhere.
    /// </summary>
    public class StateMachine<T> : IStateMachine, IStateMachineRunnable where T : struct, Enum
    {
        private readonly MonoBehaviour _component;
        private readonly Dictionary<T, StateMapping> _stateMaps = new Dictionary<T, StateMapping>();
        private readonly Dictionary<T, HashSet<T>> _allowedTransitions = new Dictionary<T, HashSet<T>>();

        private StateMapping _currentStateMap;
        private T _state;
        private bool _isInTransition;

        public MonoBehaviour Component => _component;
        public StateMapping CurrentStateMap => _currentStateMap;
        public bool IsInTransition => _isInTransition;

        private StateMachine(MonoBehaviour component)
        {
            _component = component;
            foreach (T value in Enum.GetValues(typeof(T))) {
                _stateMaps[value] = new StateMapping(value, component);
            }
        }

        /// <summary>
        /// Builds the machine for the component and enters startState. A machine built earlier for
        /// the same component and enum is replaced.
        /// </summary>
        public static StateMachine<T> Initialize(MonoBehaviour component, T startState)
        {
            var machine = new StateMachine<T>(component);

            StateMachineRunner runner = component.GetComponent<StateMachineRunner>();
            if (runner == null) {
                runner = component.gameObject.AddComponent<StateMachineRunner>();
            }
            runner.Register(machine);

            machine.ChangeState(startState, StateTransition.Initialize);
            return machine;
        }

        /// <summary>
        /// Allows fromState to go to each of toStates; calls add up.
        /// </summary>
        public void AddTransitionsToState(T fromState, params T[] toStates)
        {
            if (!_allowedTransitions.TryGetValue(fromState, out HashSet<T> allowed)) {
                allowed = new HashSet<T>();
                _allowedTransitions.Add(fromState, allowed);
            }
            if (toStates != null) {
                allowed.UnionWith(toStates);
            }
        }

        /// <summary>
        /// Exits the current state and enters newState. Safe refuses a change made from inside
        /// another change's Exit or Enter, a change to the current state, and a change the
        /// transition lists do not allow; Overwrite and Initialize always change.
        /// </summary>
        public void ChangeState(T newState, StateTransition transition = StateTransition.Safe)
        {
            if (transition == StateTransition.Safe && _currentStateMap != null) {
                if (_isInTransition) {
                    Log.Warning(LogGroups.Engine, $"StateMachine<{typeof(T).Name}> on {_component}: ignored change to {newState} during the change to {_state}");
                    return;
                }
                if (EqualityComparer<T>.Default.Equals(_state, newState)) {
                    return;
                }
                if (_allowedTransitions.TryGetValue(_state, out HashSet<T> allowed) && !allowed.Contains(newState)) {
                    Log.Warning(LogGroups.Engine, $"StateMachine<{typeof(T).Name}> on {_component}: no transition from {_state} to {newState}");
                    return;
                }
            }

            _isInTransition = true;
            try {
                _currentStateMap?.Exit?.Invoke();
                _state = newState;
                _currentStateMap = _stateMaps[newState];
                _currentStateMap.Enter?.Invoke();
            }
            finally {
                _isInTransition = false;
            }
        }

        /// <summary>
        /// Called by the runner every frame; false once the machine is over.
        /// </summary>
        bool IStateMachineRunnable.RunUpdate(bool late)
        {
            // A destroyed component ends its machine.
            if (_component == null) {
                return false;
            }
            if (!_isInTransition && _currentStateMap != null) {
                (late ? _currentStateMap.LateUpdate : _currentStateMap.Update)?.Invoke();
            }
            return true;
        }

        bool IStateMachineRunnable.IsFor(MonoBehaviour component, Type enumType)
        {
            return ReferenceEquals(_component, component) && enumType == typeof(T);
        }
    }

    internal interface IStateMachineRunnable
    {
        bool RunUpdate(bool late);
        bool IsFor(MonoBehaviour component, Type enumType);
    }

    /// <summary>
    /// Per-GameObject driver that gives the state machines of its components their Update and
    /// LateUpdate.
    /// </summary>
    public class StateMachineRunner : MonoBehaviour
    {
        private readonly List<IStateMachineRunnable> _machines = new List<IStateMachineRunnable>();
        private readonly List<IStateMachineRunnable> _iterating = new List<IStateMachineRunnable>();

        internal void Register<T>(StateMachine<T> machine) where T : struct, Enum
        {
            _machines.RemoveAll(m => m.IsFor(machine.Component, typeof(T)));
            _machines.Add(machine);
        }

        private void Update()
        {
            Run(false);
        }

        private void LateUpdate()
        {
            Run(true);
        }

        private void Run(bool late)
        {
            // A copy, so states may build or replace machines while they run.
            _iterating.Clear();
            _iterating.AddRange(_machines);
            foreach (IStateMachineRunnable machine in _iterating) {
                if (!machine.RunUpdate(late)) {
                    _machines.Remove(machine);
                }
            }
        }
    }
}
