namespace LansaLix
{
    public enum GamepadAxis
    {
        /// <summary>
        /// None is -1, so LeftStickX is 0 and the values index the per-pad axis caches; keep None
        /// first and add new axes last.
        /// </summary>
        None = -1,
        LeftStickX = 0,
        LeftStickY,
        RightStickX,
        RightStickY,
        LeftTrigger,
        RightTrigger,
    }
}
