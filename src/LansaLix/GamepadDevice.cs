/*
 * Keeps one pad's raw input for the current frame. Poll looks up each control's binding in the
 * layout, reads it from Unity's Input and stores the result in fixed arrays. GetButton and GetAxis
 * only read those arrays, so they give the values from the most recent Poll. With a null layout
 * every button reads false and every axis reads zero.
 */
using System;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// One connected pad. Its manager calls Poll once a frame; GetButton and GetAxis then return
    /// that frame's raw values, read from Unity's joystick input through the pad's layout.
    /// </summary>
    public class GamepadDevice
    {
        // Unity numbers joystick button key codes from Joystick1Button0 (350), 20 per joystick, for
        // joysticks 1 to 8.
        private const int _joystick1Button0 = 350;
        private const int _buttonsPerJoystick = 20;
        private const int _maxJoystickNumber = 8;

        /// <summary>
        /// There is one slot for each enum value except one. For GamepadAxis the value left out is
        /// None (-1), so slots 0 to 5 line up with LeftStickX to RightTrigger.
        /// </summary>
        private static readonly int _buttonCount = Enum.GetValues(typeof(GamepadButton)).Length - 1;
        private static readonly int _axisCount = Enum.GetValues(typeof(GamepadAxis)).Length - 1;

        private readonly GamepadLayout _layout;
        private readonly bool[] _buttons = new bool[_buttonCount];
        private readonly float[] _axes = new float[_axisCount];

        /// <summary>
        /// Unity's joystick number, 1-based.
        /// </summary>
        public int joystickNumber { get; private set; }

        public string name { get; private set; }

        /// <summary>
        /// Time.time of the last frame a button was down or an axis left its dead zone; 0 before
        /// any input.
        /// </summary>
        public float lastInputTime { get; private set; }

        public GamepadDevice(int joystickNumber, string name, GamepadLayout layout)
        {
            this.joystickNumber = joystickNumber;
            this.name = name;
            _layout = layout;
        }

        public bool GetButton(GamepadButton button)
        {
            // CheatCombo is worked out from the cached Start and Back slots, not from a slot of
            // its own.
            if (button == GamepadButton.CheatCombo) {
                // Start and Back held together.
                return _buttons[(int)GamepadButton.Start] && _buttons[(int)GamepadButton.Back];
            }
            int index = (int)button;
            // An out-of-range value, such as a negative one, returns false rather than throwing.
            return index >= 0 && index < _buttonCount && _buttons[index];
        }

        public float GetAxis(GamepadAxis axis)
        {
            int index = (int)axis;
            return index >= 0 && index < _axisCount ? _axes[index] : 0f;
        }

        public void Poll()
        {
            bool anyInput = false;
            // The dead zone only decides whether an axis counts as input for lastInputTime; the
            // stored axis value is not set to zero.
            float deadZone = CoreInput.GetGestureSensitivity(InputGesture.Held).distEventDeadzone;

            for (int i = 0; i < _buttonCount; ++i) {
                _buttons[i] = ReadButton((GamepadButton)i);
                anyInput |= _buttons[i];
            }

            for (int i = 0; i < _axisCount; ++i) {
                _axes[i] = ReadAxis((GamepadAxis)i);
                anyInput |= Mathf.Abs(_axes[i]) > deadZone;
            }

            if (anyInput) {
                lastInputTime = Time.time;
            }
        }

        private bool ReadButton(GamepadButton button)
        {
            GamepadLayout.ButtonBinding binding = _layout != null ? _layout.GetButtonBinding(button) : null;
            if (binding == null) {
                return false;
            }

            if (binding.joystickButton >= 0) {
                // The checks keep the key code inside the blocks for joysticks 1 to 8; anything
                // outside them reads as not pressed.
                if (joystickNumber < 1 || joystickNumber > _maxJoystickNumber || binding.joystickButton >= _buttonsPerJoystick) {
                    return false;
                }
                // For example, joystick 2 with button 3 gives 350 + 1 × 20 + 3 = 373.
                return Input.GetKey((KeyCode)(_joystick1Button0 + (joystickNumber - 1) * _buttonsPerJoystick + binding.joystickButton));
            }

            if (binding.joystickAxis > 0) {
                float value = Input.GetAxisRaw(_layout.GetAxisName(joystickNumber, binding.joystickAxis));
                // Multiplying by the direction's sign lets the negative side press the button.
                // With axisDirection -1, a raw value of -0.8 becomes 0.8, which reaches a
                // threshold of 0.5.
                return value * Mathf.Sign(binding.axisDirection) >= _layout.axisButtonThreshold;
            }

            return false;
        }

        private float ReadAxis(GamepadAxis axis)
        {
            GamepadLayout.AxisBinding binding = _layout != null ? _layout.GetAxisBinding(axis) : null;
            // An axis number of zero or less means the axis is not bound, and it reads 0.
            if (binding == null || binding.joystickAxis <= 0) {
                return 0f;
            }

            // The raw value is clamped to -1 to 1 before any inversion.
            float value = Mathf.Clamp(Input.GetAxisRaw(_layout.GetAxisName(joystickNumber, binding.joystickAxis)), -1f, 1f);
            return binding.invert ? -value : value;
        }
    }
}
