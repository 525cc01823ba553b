/*
 * Server API routes kept in a byte-backed enum; values run from ROOT at 0 to Start at 18.
 */
namespace LansaLix.Networking
{
    public enum ApiNetworkRoute : byte
    {
        ROOT = 0,
        Etl,
        Save,
        Auth,
        Challenge,
        Score,
        Leaderboard,
        Gameruns,
        Share,
        Results,
        Feedback,
        Patchnotes,
        Errors,
        Shares,
        Battle,
        Stats,
        PlayersWithRuns,
        Challenges,
        Start,
    }
}
