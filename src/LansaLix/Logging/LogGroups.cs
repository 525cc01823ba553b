using System;

namespace LansaLix.Logging
{
    /// <summary>
    /// The subsystems a log record belongs to. A flags enum, so LogSettings can enable any set of
    /// groups at once.
    /// </summary>
    [Flags]
    public enum LogGroups
    {
        None          = 0,
        Engine        = 1 << 0,
        Gameplay      = 1 << 1,
        Gameflow      = 1 << 2,
        UI            = 1 << 3,
        Audio         = 1 << 4,
        Animation     = 1 << 5,
        AssetLoading  = 1 << 6,
        LoadingScreen = 1 << 7,
        Save          = 1 << 8,
        RunHistory    = 1 << 9,
        Network       = 1 << 10,
        Pubsub        = 1 << 11,
        Analytics     = 1 << 12,
        RichPresence  = 1 << 13,
        Localization  = 1 << 14,
        Ink           = 1 << 15,
        StoryEvents   = 1 << 16,
        Chatter       = 1 << 17,
        Compendium    = 1 << 18,
        Stats         = 1 << 19,
        Determinism   = 1 << 20,
        Console       = 1 << 21,
        Tools         = 1 << 22,
        All           = ~0,
    }
}
