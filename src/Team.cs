/*
 * Defines team membership as byte flags, where Heroes and Monsters can combine. It maps the popup
 * labels to those flags and offers helpers to test for several flags or find the opposite team.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

public static class Team {
    public static readonly Dictionary<string, Team.Type> TargetTeamPopupTextToFlags = new Dictionary<string, Team.Type>()
    {
        { "None", Type.None },
        { "Hero Team", Type.Heroes },
        { "Monster Team", Type.Monsters },
        { "Both", Type.Heroes | Type.Monsters }
    };

    [System.Flags]
    public enum Type : byte
    {
        None = 0,
        Heroes = 1 << 0,
        Monsters = 1 << 1
    }
    
    /// <summary>
    /// True only when every tested flag is set; with no tests it returns true.
    /// </summary>
    public static bool HasFlags(this Type type, params Type[] tests)
    {
        foreach(Type test in tests)
        {
            if (!type.HasFlag(test))
                return false;
        }
        return true;
    }

    public static Team.Type GetOppositeTeam(this Team.Type teamType)
    {
        // Only a single team can be swapped. None or both teams, value 3, log a warning and come
        // back unchanged.
        if (teamType == Team.Type.Monsters)
            return Team.Type.Heroes;
        else if (teamType == Team.Type.Heroes)
            return Team.Type.Monsters;
        
        Log.Warning(LogGroups.Gameplay, $"Can't get opposite team type because team type isn't singular: {(byte)teamType}");
        return teamType;
    }
}
