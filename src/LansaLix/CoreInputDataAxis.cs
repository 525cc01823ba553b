using UnityEngine;
using UnityEngine.EventSystems;

namespace LansaLix
{
    /// <summary>
    /// Filtered state of an analog input: a stick or trigger of a pad, the mouse wheel, or a UI
    /// pointer drag. position holds the value (stick deflection, wheel delta or pointer position)
    /// and the direction (-1, 0, +1) lets PositiveAxis and NegativeAxis mappings treat each side
    /// of the axis as its own button.
    /// </summary>
    public class CoreInputDataAxis : CoreInputDataButton
    {
        /// <summary>
        /// The axis value; drivers write its components directly.
        /// </summary>
        public Vector2 position;

        private int _direction;
        private int _prevDirection;

        /// <summary>
        /// Feeds this frame's state. multiplier is the direction of the value: -1, 0 (inside the
        /// dead zone) or +1.
        /// </summary>
        public void UpdateButtonParams(bool isActive, Vector2 position, int multiplier)
        {
            this.position = position;
            _prevDirection = _direction;
            _direction = multiplier;

            base.UpdateButtonParams(isActive, position);

            // Flipping from one side to the other without passing the dead zone is a new press of
            // that side, so its repeat timing starts over.
            if (_isActive && _direction != _prevDirection) {
                _repeatFired = false;
                _nextRepeatTime = Now + CoreInput.repeatRate.initialDelaySecs;
            }
        }

        public override bool IsGestureSignaled(InputGesture gesture, InputFilter filter, bool doesRepeat)
        {
            if (filter == InputFilter.None) {
                // An axis "moves" on every frame it has a value (a wheel turning, a stick held).
                return gesture == InputGesture.Moved ? _isActive : base.IsGestureSignaled(gesture, filter, doesRepeat);
            }

            bool positive = filter == InputFilter.PositiveAxis;
            bool active = positive ? _direction > 0 : _direction < 0;
            bool wasActive = positive ? _prevDirection > 0 : _prevDirection < 0;

            switch (gesture) {
                case InputGesture.Pressed:
                    return (active && !wasActive) || (doesRepeat && active && _repeatFired);
                case InputGesture.Released:
                    return !active && wasActive;
                case InputGesture.Held:
                case InputGesture.Moved:
                    return active;
                default:
                    return active && base.IsGestureSignaled(gesture, filter, doesRepeat);
            }
        }

        public override Vector2 GetPos()
        {
            return position;
        }

        /// <summary>
        /// Size of the value, used to pick the most deflected stick among several pads.
        /// </summary>
        public float GetDistance()
        {
            return position.magnitude;
        }

        /// <summary>
        /// Starts a pointer gesture from a UI event: pressed at the event's position this frame.
        /// </summary>
        public void BeginWith(PointerEventData eventData)
        {
            Vector2 pos = eventData != null ? eventData.position : position;
            _isActive = false;
            _direction = 0;
            UpdateButtonParams(true, pos, 0);
        }

        /// <summary>
        /// Moves the pointer gesture started by BeginWith; it stays pressed.
        /// </summary>
        public void UpdateWith(PointerEventData eventData)
        {
            Vector2 pos = eventData != null ? eventData.position : position;
            UpdateButtonParams(true, pos, 0);
        }

        /// <summary>
        /// Ends the pointer gesture at the event's position: released this frame.
        /// </summary>
        public void EndWith(PointerEventData eventData)
        {
            Vector2 pos = eventData != null ? eventData.position : position;
            UpdateButtonParams(false, pos, 0);
        }
    }
}
