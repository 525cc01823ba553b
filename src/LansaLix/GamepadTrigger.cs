/*
 * Selects the left or right gamepad trigger; -1 marks no trigger.
 */
using UnityEngine;

namespace LansaLix
{
    public enum GamepadTrigger
    {
        None = -1,
        Left = 0,
        Right = 1
    }
}
