using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Filtered state of one button (a key, a mouse button, a pad button). The owning driver calls
    /// UpdateButtonParams once a frame with the raw state; the gestures of that frame are worked
    /// out there, so IsGestureSignaled can be asked any number of times in the frame.
    /// Times are unscaled, so pausing or speeding up the game does not change gesture timing.
    /// </summary>
    public class CoreInputDataButton
    {
        protected bool _isActive;
        protected bool _wasActive;

        /// <summary>
        /// Screen position the input had this frame and the previous frame (zero for keys and pad
        /// buttons).
        /// </summary>
        protected Vector2 _pos;
        protected Vector2 _posPrev;

        /// <summary>
        /// Where and when the current (or last) press began.
        /// </summary>
        protected Vector2 _posPressed;
        protected float _timePressed;
        protected float _timeReleased;

        /// <summary>
        /// Set on the frames a held press repeats (see CoreInput.repeatRate).
        /// </summary>
        protected bool _repeatFired;
        protected float _nextRepeatTime;

        protected bool _tapThisFrame;
        protected bool _doubleTapThisFrame;
        private float _lastTapTime = float.NegativeInfinity;
        private Vector2 _lastTapPos;

        public bool isActive => _isActive;

        protected static float Now => Time.unscaledTime;

        /// <summary>
        /// Feeds this frame's raw state; the position stays where it was.
        /// </summary>
        public void UpdateButtonParams(bool isActive)
        {
            UpdateButtonParams(isActive, _pos);
        }

        /// <summary>
        /// Feeds this frame's raw state and screen position.
        /// </summary>
        public virtual void UpdateButtonParams(bool isActive, Vector2 pos)
        {
            float now = Now;

            _wasActive = _isActive;
            _isActive = isActive;
            _posPrev = _pos;
            _pos = pos;

            _repeatFired = false;
            _tapThisFrame = false;
            _doubleTapThisFrame = false;

            if (_isActive && !_wasActive) {
                // Press begins.
                _timePressed = now;
                _posPressed = pos;
                _nextRepeatTime = now + CoreInput.repeatRate.initialDelaySecs;
            }
            else if (_isActive && _wasActive) {
                // Held: repeat after the initial delay, then at the repeat rate.
                if (now >= _nextRepeatTime) {
                    _repeatFired = true;
                    _nextRepeatTime = now + CoreInput.repeatRate.delaySecs;
                }
            }
            else if (!_isActive && _wasActive) {
                // Release: a short press that did not travel is a tap; a second tap soon after and
                // close to the first is a double tap.
                _timeReleased = now;

                GestureSensitivity tap = CoreInput.GetGestureSensitivity(InputGesture.Tap);
                if (now - _timePressed <= tap.secEventWindow && GetNormalizedDistance(_posPressed, pos) <= tap.distEventDeadzone) {
                    _tapThisFrame = true;

                    GestureSensitivity doubleTap = CoreInput.GetGestureSensitivity(InputGesture.DoubleTap);
                    if (now - _lastTapTime <= doubleTap.secEventWindow && GetNormalizedDistance(_lastTapPos, pos) <= doubleTap.distEventDeadzone) {
                        _doubleTapThisFrame = true;
                        // A third tap starts a new pair.
                        _lastTapTime = float.NegativeInfinity;
                    }
                    else {
                        _lastTapTime = now;
                        _lastTapPos = pos;
                    }
                }
            }
        }

        /// <summary>
        /// Whether the gesture happened this frame. Buttons have no direction, so the filter only
        /// matters to axes; doesRepeat makes a held Pressed signal again at the repeat rate.
        /// </summary>
        public virtual bool IsGestureSignaled(InputGesture gesture, InputFilter filter, bool doesRepeat)
        {
            switch (gesture) {
                case InputGesture.Pressed:
                    return (_isActive && !_wasActive) || (doesRepeat && _repeatFired);

                case InputGesture.Released:
                    return !_isActive && _wasActive;

                case InputGesture.Held:
                    return _isActive && (Now - _timePressed) >= CoreInput.GetGestureSensitivity(InputGesture.Held).secEventWindow;

                case InputGesture.Tap:
                    return _tapThisFrame;

                case InputGesture.DoubleTap:
                    return _doubleTapThisFrame;

                case InputGesture.Moved:
                    return _pos != _posPrev;

                case InputGesture.Drag:
                    return _isActive && GetNormalizedDistance(_posPressed, _pos) > CoreInput.GetGestureSensitivity(InputGesture.Drag).distEventDeadzone;

                case InputGesture.Swipe:
                    return !_isActive && _wasActive
                        && GetNormalizedDistance(_posPressed, _pos) > CoreInput.GetGestureSensitivity(InputGesture.Swipe).distEventDeadzone;

                default:
                    // Pinch, twist, tilt, shake and the like need more than one button.
                    return false;
            }
        }

        /// <summary>
        /// Screen position in pixels.
        /// </summary>
        public virtual Vector2 GetPos()
        {
            return _pos;
        }

        /// <summary>
        /// Screen position as a fraction of the screen, (0,0) bottom left to (1,1) top right.
        /// </summary>
        public Vector2 GetPosNormalized()
        {
            return Normalize(GetPos());
        }

        protected static Vector2 Normalize(Vector2 screenPos)
        {
            float w = Screen.width;
            float h = Screen.height;
            return new Vector2(w > 0 ? screenPos.x / w : 0f, h > 0 ? screenPos.y / h : 0f);
        }

        protected static float GetNormalizedDistance(Vector2 a, Vector2 b)
        {
            return (Normalize(b) - Normalize(a)).magnitude;
        }
    }
}
