using UnityEngine;

namespace LansaLix
{
    // Gamepad Analog Sticks - left and right
    public enum GamepadAnalogStick
    {
        /// <summary>
        /// None is -1, so Left and Right map to 0 and 1.
        /// </summary>
        None = -1,
        Left = 0,
        Right = 1
    }
}
