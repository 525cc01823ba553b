/// <summary>
/// Sorts RngId values into groups. Default, NonDeterministic and SetupRun are not advance nodes,
/// and only Master is reserved. Rewards, Spawning and StoryEvents are resetable. NonDeterministic
/// and BattleTest are non-deterministic, and those two plus Chatter skip debug logging.
/// </summary>
public static class RngIdExtensions
{
    public static bool IsAdvanceNode(this RngId rngId)
    {
        return rngId != default(RngId) && rngId != RngId.NonDeterministic && rngId != RngId.SetupRun;
    }

    public static bool IsReserved(this RngId rngId)
    {
        return rngId == RngId.Master;
    }

    public static bool IsResetable(this RngId rngId)
    {
        return rngId == RngId.Rewards || rngId == RngId.Spawning || rngId == RngId.StoryEvents;
    }

    public static bool IsDebugLog(this RngId rngId)
    {
        switch (rngId)
        {
            case RngId.NonDeterministic:
            case RngId.Chatter:
                return false;
        }

        return rngId != RngId.BattleTest;
    }

    public static bool IsDeterministic(this RngId rngId)
    {
        return rngId != RngId.NonDeterministic && rngId != RngId.BattleTest;
    }
}
