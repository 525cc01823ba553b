/*
 * Gesture types an input mapping reacts to, from press and release to multi-touch moves; COUNT is
 * 15, the number of members before it.
 */
using UnityEngine;

namespace LansaLix
{
    // Input Gesture Type
    public enum InputGesture
    {
        None = 0,
        Pressed,
        Released,
        Held,
        Tap,
        DoubleTap,
        Moved,
        Drag,
        Swipe,
        Pinch,
        Expand,
        Twist,
        Tilt,
        Shake,
        Complex,
        COUNT,
    }
}
