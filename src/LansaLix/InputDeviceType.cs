/*
 * Kinds of input device; COUNT is 7, the number of members before it, None included.
 */
using UnityEngine;

namespace LansaLix
{
    public enum InputDeviceType
    {
        None = 0,
        Keyboard,
        Mouse,
        Joystick,
        Gamepad,
        MultiTouch,
        Virtual,
        COUNT,
    }
}
