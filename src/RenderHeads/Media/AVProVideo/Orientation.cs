/*
 * Video orientation: landscape or portrait, each normal or flipped.
 */
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum Orientation
    {
        Landscape,
        LandscapeFlipped,
        Portrait,
        PortraitFlipped,
    };
}
