namespace LansaLix.Logging
{
    /// <summary>
    /// Members run from most to least verbose; All is 0, ErrorsOnly is 3.
    /// </summary>
    public enum LogLevel
    {
        // Lowest level of logging enables maximum noise usually used for game-state unrelated debugging.
        All,

        // Very high level where we expect close to ship to be occurring, but also want notifications in the console.
        DebugWarningsAndErrors,
        WarningsAndErrors,

        // Essentially Release mode for logging. We only expect to see actual error signals in this mode which implies shipping state.
        ErrorsOnly,
    }
}
