/*
 * Mouse axes with None at -1; Last equals MouseWheel, the final value 1.
 */
using UnityEngine;

namespace LansaLix
{
    public enum MouseAxis
    {
        None = -1,
        MouseXY = 0,
        MouseWheel,
        Last = MouseWheel,
    }
}
