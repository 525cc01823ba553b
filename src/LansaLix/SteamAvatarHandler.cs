/*
 * Lists three avatar sizes with fixed integer values from 0 to 2.
 */
using UnityEngine;

namespace LansaLix
{
public class SteamAvatarHandler
{
    public enum SteamAvatarSize
    {
        Small  = 0,
        Medium = 1,
        Large  = 2
    };
}
}
