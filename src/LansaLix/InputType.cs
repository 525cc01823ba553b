using UnityEngine;

namespace LansaLix
{
    // Base Input types
    public enum InputType
    {
        /// <summary>
        /// None is 0, so an unset input type defaults to None.
        /// </summary>
        None = 0,
        Button, //button
        Axis, //axis
        Touch, //multitouch
    }
}
