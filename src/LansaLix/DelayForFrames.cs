using System;
using System.Collections;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Calls back after a number of frames. Run gives the coroutine to start oneself; Start runs it
    /// on the given MonoBehaviour (the global one when none is given) and returns a handle that can
    /// Stop it before it calls back.
    /// With 0 frames the callback runs at once.
    /// </summary>
    public sealed class DelayForFrames
    {
        private MonoBehaviour _host;
        private Coroutine _coroutine;
        private bool _stopped;

        private DelayForFrames()
        {
        }

        public static IEnumerator Run(int numFrames, Action callback)
        {
            for (int i = 0; i < numFrames; ++i)
            {
                yield return null;
            }
            callback?.Invoke();
        }

        public static DelayForFrames Start(int numFrames, Action callback, MonoBehaviour host = null)
        {
            var delay = new DelayForFrames();
            delay._host = host != null ? host : GlobalMonoBehavior.Inst;
            delay._coroutine = delay._host.StartCoroutine(delay.Wait(numFrames, callback));
            return delay;
        }

        /// <summary>
        /// The callback is not called after this.
        /// </summary>
        public void Stop()
        {
            if (_stopped)
            {
                return;
            }
            _stopped = true;
            if (_coroutine != null && _host != null)
            {
                _host.StopCoroutine(_coroutine);
            }
        }

        private IEnumerator Wait(int numFrames, Action callback)
        {
            for (int i = 0; i < numFrames; ++i)
            {
                yield return null;
            }
            if (!_stopped)
            {
                callback?.Invoke();
            }
        }
    }
}
