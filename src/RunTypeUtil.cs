/*
 * Extension methods on RunType deciding which runs are multiplayer, which grant XP and which allow
 * advanced progression.
 */
using LansaLix;

public static class RunTypeUtil
{
    public static bool IsMultiplayer(this RunType runType)
    {
        switch (runType)
        {
            case RunType.Daily:
            case RunType.Matchmaker:
            case RunType.Share:
                return true;
            default:
                return false;
        }
    }

    public static bool AllowXPGain(this RunType runType) => runType == RunType.Class || runType == RunType.Custom;

    public static bool AllowAdvancedProgression(this RunType runType)
    {
        // Class runs only, and only while platform services report no non-cosmetic mods.
        return runType == RunType.Class &&
               !AppManager.PlatformServices.AreAnyModsNonCosmetic();
    }
}
