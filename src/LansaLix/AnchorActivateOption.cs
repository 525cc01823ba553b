using UnityEngine;
using System;

namespace LansaLix
{
    /// <summary>
    /// Values are powers of two so they combine; None must stay 0.
    /// </summary>
    [Flags]
    public enum AnchorActivateOption
    {
        None = 0,

        SnapToAnchor = 1 << 0, // otherwise current anchor location
        InterpToAnchor = 1 << 1, //otherwise immediate or specified time
    }
}
