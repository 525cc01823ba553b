/// <summary>
/// Localization keys used from code, as constants so that nameof and the compiler check them.
/// Each constant's value is its own name, which is the term in the language source.
/// </summary>
public static class Loc
{
    public static class Key
    {
        public const string Message_ChallengeLoadFailed = nameof(Message_ChallengeLoadFailed);
        public const string Message_ModWarning_Leaderboard = nameof(Message_ModWarning_Leaderboard);
        public const string Message_DailyChallenge_InProgress_Warning = nameof(Message_DailyChallenge_InProgress_Warning);
    }
}
