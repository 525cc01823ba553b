using UnityEngine;
using System.Collections.Generic;
using System;
using LansaLix;

/// <summary>
/// Fills outStatusIdList with status ids for the tooltips of a card effect.
/// </summary>
public delegate void TooltipsGetter(CardEffectData cardEffectData, ref List<string> outStatusIdList);

/// <summary>
/// Bit flags: All is 0, meaning no bits set, so a HasFlag(All) test always passes.
/// </summary>
[Flags]
public enum UnGamepadPlatform
{
    All = 0,
    Windows = 1 << 0, // 1
    Mac = 1 << 1, // 2
    Linux = 1 << 2, // 4
    Touch = 1 << 3, // 8
    XboxOne = 1 << 4, // 16
    Switch = 1 << 5, // 32
    /// <summary>
    /// Flags combine with OR, so Windows | Mac is 3.
    /// </summary>
    GameCoreScarlett = 1 << 6 // 64
}

public enum TooltipSide
{
    HorizontalAuto, // Will default to true on PC, generally, and then attempt left or right if there isn't room. 
    Top,
    Bottom,
    Left,
    Right,
    VerticalAuto // Will default to true on mobile. Will attempt to drop down, pop up, or otherwise reorient if there isn't room.
}
