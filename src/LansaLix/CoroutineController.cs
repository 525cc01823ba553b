using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Yield this from a coroutine run by a CoroutineController or an EnumeratorStack to go on in
    /// the same frame instead of waiting for the next one.
    /// </summary>
    public sealed class BreakZeroFrame
    {
    }

    /// <summary>
    /// Runs a coroutine and the coroutines it yields on its own stack, on top of one Unity
    /// coroutine of its host MonoBehaviour. A yielded IEnumerator runs at once, inside the same
    /// frame; a yielded BreakZeroFrame goes on at once; a yielded CoroutineController is waited
    /// for; anything else (null, WaitForSeconds, Coroutine ...) is handed to Unity to wait on.
    /// The controller knows which of them is executing, can print its stack, and can be stopped
    /// and asked whether it still runs. It ends when its host is destroyed or deactivated.
    /// </summary>
    public sealed class CoroutineController
    {
        // Controllers whose code is executing right now, innermost last. One controller can start
        // another from inside its step.
        private static readonly List<CoroutineController> _executing = new List<CoroutineController>();

        private readonly MonoBehaviour _host;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private Coroutine _unityCoroutine;
        private bool _finished;
        private bool _stopped;
        private int _executionDepth;

        /// <summary>
        /// The controller whose coroutine code is running at this moment, or null.
        /// </summary>
        public static CoroutineController CurrentExecuting => _executing.Count > 0 ? _executing[_executing.Count - 1] : null;

        internal CoroutineController(MonoBehaviour host, IEnumerator routine)
        {
            _host = host;
            if (routine != null)
            {
                _stack.Push(routine);
            }
        }

        internal void Start()
        {
            if (_stack.Count == 0)
            {
                _finished = true;
                return;
            }

            // The first step runs inside StartCoroutine; a routine that finishes at once leaves
            // the controller finished before StartCoroutine returns.
            _unityCoroutine = _host.StartCoroutine(Run());
            if (_unityCoroutine == null)
            {
                // The host is inactive, so Unity did not start the coroutine.
                _finished = true;
                _stack.Clear();
            }
        }

        /// <summary>
        /// True until the coroutine has ended, been stopped, or lost its host.
        /// </summary>
        public bool IsRunning()
        {
            return !_finished && !_stopped && HostAlive();
        }

        /// <summary>
        /// True while this controller's coroutine code is on the call stack, i.e. when asked from
        /// inside the coroutine or from something it called.
        /// </summary>
        public bool IsExecuting()
        {
            return _executionDepth > 0;
        }

        /// <summary>
        /// Ends the coroutine; it does not go on past its current yield. Stopping from inside the
        /// coroutine ends it when its current step returns.
        /// </summary>
        public void Stop()
        {
            if (_stopped || _finished)
            {
                return;
            }

            _stopped = true;
            if (!IsExecuting())
            {
                _stack.Clear();
                if (_unityCoroutine != null && _host != null)
                {
                    _host.StopCoroutine(_unityCoroutine);
                }
            }
        }

        /// <summary>
        /// The coroutines on the stack, outermost first, joined by the separator.
        /// </summary>
        public string PrintStack(string separator)
        {
            var routines = _stack.ToArray();
            var text = new StringBuilder();
            for (int i = routines.Length - 1; i >= 0; --i)
            {
                text.Append(DescribeRoutine(routines[i]));
                if (i > 0)
                {
                    text.Append(separator);
                }
            }
            return text.ToString();
        }

        public override string ToString()
        {
            string state = _finished ? "finished" : _stopped ? "stopped" : "running";
            string host = _host != null ? _host.name : "destroyed host";
            return $"CoroutineController ({host}, {state}):{Environment.NewLine}{PrintStack(Environment.NewLine)}";
        }

        private IEnumerator Run()
        {
            while (_stack.Count > 0)
            {
                if (_stopped || !HostAlive())
                {
                    break;
                }

                IEnumerator top = _stack.Peek();
                bool moved;
                object yielded;

                _executing.Add(this);
                ++_executionDepth;
                try
                {
                    moved = top.MoveNext();
                    yielded = moved ? top.Current : null;
                }
                catch
                {
                    _finished = true;
                    _stack.Clear();
                    throw;
                }
                finally
                {
                    --_executionDepth;
                    _executing.RemoveAt(_executing.LastIndexOf(this));
                }

                if (_stopped)
                {
                    break;
                }

                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }

                if (yielded is BreakZeroFrame)
                {
                    continue;
                }

                if (yielded is CoroutineController other)
                {
                    while (other != this && other.IsRunning() && !_stopped)
                    {
                        yield return null;
                    }
                    continue;
                }

                if (yielded is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }

                yield return yielded;
            }

            _finished = true;
            _stack.Clear();
        }

        private bool HostAlive()
        {
            return _host != null && _host.gameObject.activeInHierarchy;
        }

        private static string DescribeRoutine(IEnumerator routine)
        {
            // Compiler-built iterators are named like "<RunCombat>d__12" inside their class.
            Type type = routine.GetType();
            string name = type.Name;
            int open = name.IndexOf('<');
            int close = name.IndexOf('>');
            if (open == 0 && close > 1)
            {
                string owner = type.DeclaringType != null ? type.DeclaringType.Name + "." : string.Empty;
                return owner + name.Substring(1, close - 1);
            }
            return type.FullName;
        }
    }

    public static class CoroutineControllerExtensions
    {
        /// <summary>
        /// Starts the routine under a new CoroutineController on this MonoBehaviour. The routine
        /// runs up to its first wait before this returns.
        /// </summary>
        public static CoroutineController StartCoroutineController(this MonoBehaviour host, IEnumerator routine)
        {
            var controller = new CoroutineController(host, routine);
            controller.Start();
            return controller;
        }
    }
}
