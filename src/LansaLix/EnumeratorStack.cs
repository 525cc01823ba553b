using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Runs coroutines to their end synchronously, within one call to Run, e.g. to compute a
    /// preview of what they would do. Yielded IEnumerators run in place; every other yielded value
    /// (null, waits, BreakZeroFrame, CustomYieldInstructions) is passed over, since nothing waits
    /// here.
    /// </summary>
    public sealed class EnumeratorStack
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private bool _running;
        private bool _stopRequested;

        public void Push(IEnumerator routine)
        {
            if (routine != null)
            {
                _stack.Push(routine);
            }
        }

        public void Run()
        {
            if (_running)
            {
                // Called from inside its own coroutines: the outer Run carries on with what was
                // pushed.
                return;
            }

            _running = true;
            _stopRequested = false;
            try
            {
                while (_stack.Count > 0 && !_stopRequested)
                {
                    IEnumerator top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        if (!_stopRequested)
                        {
                            _stack.Pop();
                        }
                        continue;
                    }

                    object yielded = top.Current;
                    if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                    {
                        _stack.Push(nested);
                    }
                }
            }
            catch
            {
                // Nothing half-run is left behind for the next Run.
                _stack.Clear();
                throw;
            }
            finally
            {
                _running = false;
            }

            if (_stopRequested)
            {
                _stack.Clear();
                _stopRequested = false;
            }
        }

        /// <summary>
        /// Drops everything pushed; a Run in progress returns after the current step.
        /// </summary>
        public void Stop()
        {
            if (_running)
            {
                _stopRequested = true;
            }
            else
            {
                _stack.Clear();
            }
        }
    }
}
