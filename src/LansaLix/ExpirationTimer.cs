using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// A timer that expires a set time after it is started, measured in unscaled time so game
    /// speed does not change it. It starts off; SetExpireDuration starts it. A timer made with
    /// turnOffWhenExpired switches itself off the first time it reports expiry.
    /// </summary>
    public sealed class ExpirationTimer
    {
        private readonly bool _turnOffWhenExpired;
        private float _expireDuration;
        private float _startTime;
        private bool _isOn;

        public ExpirationTimer(bool turnOffWhenExpired, float expireDuration)
        {
            _turnOffWhenExpired = turnOffWhenExpired;
            _expireDuration = expireDuration;
        }

        /// <summary>
        /// Starts (or restarts) the timer with the given duration in seconds.
        /// </summary>
        public void SetExpireDuration(float seconds)
        {
            _expireDuration = seconds;
            _startTime = Time.unscaledTime;
            _isOn = true;
        }

        public bool IsTimerOn()
        {
            return _isOn;
        }

        public bool IsTimerExpired()
        {
            if (!_isOn)
            {
                return false;
            }
            if (Time.unscaledTime - _startTime < _expireDuration)
            {
                return false;
            }
            if (_turnOffWhenExpired)
            {
                _isOn = false;
            }
            return true;
        }

        public void SetTimerOff()
        {
            _isOn = false;
        }
    }
}
