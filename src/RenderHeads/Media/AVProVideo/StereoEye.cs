/*
 * Which eye a stereo view targets: both, left, or right.
 */
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum StereoEye
    {
        Both,
        Left,
        Right,
    };
}
