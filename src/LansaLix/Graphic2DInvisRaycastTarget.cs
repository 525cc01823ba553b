/*
 * An invisible Graphic: UpdateGeometry builds no mesh, yet it can still receive raycasts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace LansaLix
{
    public class Graphic2DInvisRaycastTarget : Graphic
    {
        protected override void UpdateGeometry()
        {
        }
    }
}
