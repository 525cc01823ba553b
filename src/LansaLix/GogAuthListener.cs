/*
 * Turns Galaxy authentication events into AuthState values and passes them to a single callback
 * given at construction. Success becomes SignedIn, failure becomes Failed, and lost authentication
 * becomes Lost; the failure reason is dropped.
 */
using System;

using Galaxy.Api;

namespace LansaLix
{
    public class GogAuthListener : GlobalAuthListener
    {
        public GogAuthListener(Action<AuthState> onAuthStateChangedCallback)
        {
            _onAuthStateChangedCallback = onAuthStateChangedCallback;
        }

        public override void OnAuthSuccess()
        {
            _onAuthStateChangedCallback(AuthState.SignedIn);
        }

        public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
        {
            _onAuthStateChangedCallback(AuthState.Failed);
        }

        public override void OnAuthLost()
        {
            _onAuthStateChangedCallback(AuthState.Lost);
        }

        private Action<AuthState> _onAuthStateChangedCallback;

        /// <summary>
        /// Waiting is not raised by this listener.
        /// </summary>
        public enum AuthState
        {
            Waiting,
            SignedIn,
            Failed,
            Lost
        }
    }
}
