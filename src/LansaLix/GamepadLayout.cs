using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Where a pad model puts its controls in Unity's joystick input: which joystick button, or
    /// which side of which joystick axis, is each GamepadButton, and which joystick axis is each
    /// GamepadAxis. Axes are read through Unity input axes named by axisNameFormat, with {0} the
    /// joystick number (1-based) and {1} the axis number (1-based).
    /// </summary>
    [CreateAssetMenu(menuName = "LansaLix/GamepadLayout")]
    public class GamepadLayout : ScriptableObject
    {
        [Serializable]
        public class ButtonBinding
        {
            public GamepadButton button = GamepadButton.None;
            /// <summary>
            /// Joystick button number (0-based), or -1 when the button is read from an axis.
            /// </summary>
            public int joystickButton = -1;
            /// <summary>
            /// Joystick axis number (1-based) for buttons that are axes, such as a d-pad; 0 for none.
            /// </summary>
            public int joystickAxis = 0;
            /// <summary>
            /// Which side of the axis presses the button: +1 or -1.
            /// </summary>
            public int axisDirection = 1;
        }

        [Serializable]
        public class AxisBinding
        {
            public GamepadAxis axis = GamepadAxis.None;
            /// <summary>
            /// Joystick axis number (1-based).
            /// </summary>
            public int joystickAxis = 1;
            public bool invert;
        }

        [SerializeField] private string _axisNameFormat = "Joystick{0}Axis{1}";
        [SerializeField] private List<ButtonBinding> _buttons = new List<ButtonBinding>();
        [SerializeField] private List<AxisBinding> _axes = new List<AxisBinding>();

        /// <summary>
        /// Axis value needed for an axis-bound button to count as pressed.
        /// </summary>
        [SerializeField] private float _axisButtonThreshold = 0.5f;

        public float axisButtonThreshold => _axisButtonThreshold;

        public string GetAxisName(int joystickNumber, int joystickAxis)
        {
            return string.Format(_axisNameFormat, joystickNumber, joystickAxis);
        }

        public ButtonBinding GetButtonBinding(GamepadButton button)
        {
            for (int i = 0; i < _buttons.Count; ++i) {
                if (_buttons[i].button == button) {
                    return _buttons[i];
                }
            }
            return null;
        }

        public AxisBinding GetAxisBinding(GamepadAxis axis)
        {
            for (int i = 0; i < _axes.Count; ++i) {
                if (_axes[i].axis == axis) {
                    return _axes[i];
                }
            }
            return null;
        }
    }
}
