using System;

namespace LansaLix
{
    /// <summary>
    /// Gamepad setup entry of the gamepad driver. The driver only creates its pad manager when at
    /// least one entry is configured, so an empty list turns pad support off.
    /// </summary>
    [Serializable]
    public class UnGamepadConfig
    {
    }
}
