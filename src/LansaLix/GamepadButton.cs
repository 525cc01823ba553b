namespace LansaLix
{
    public enum GamepadButton
    {
        /// <summary>
        /// None is -1, so Action1 is 0 and CheatCombo is 15; new buttons go last to keep values.
        /// </summary>
        None = -1, //None, for the filter

        // PS, PC 360 controller buttons
        Action1, // A on xbox    X on PS
        Action2, // B on xbox    O on PS
        Action3, // X on xbox    sqr  on PS
        Action4, // Y on xbox    tri on PS
        Menu, // Xbox button   PS button
        Start, // Actual start
        Back, // Back / View button
        DpadLeft,
        DpadUp,
        DpadRight,
        DpadDown,
        LeftBumper,
        RightBumper,
        LeftStickButton,
        RightStickButton,
        CheatCombo, //Combine start and back to enable cheats.
    }
}
