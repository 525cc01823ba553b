/*
 * Mouse buttons numbered from 0, None at -1; Last equals Middle, value 2.
 */
using UnityEngine;

namespace LansaLix
{
    public enum MouseButton
    {
        None = -1,
        Left = 0,
        Right,
        Middle,
        Last = Middle,
    }
}
