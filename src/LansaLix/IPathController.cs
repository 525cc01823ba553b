/*
 * Contract for activating and deactivating a path, with combinable flag options such as resetting
 * it.
 */
using UnityEngine;
using DG.Tweening;
using System;

namespace LansaLix {
    [Flags]
    public enum PathActivateOption
    {
        None = 0,
        PathReset = 1 << 0,
    }

    public interface IPathController
    {
        void ActivatePath();
        void ActivatePath(PathActivateOption option);
        void DeactivatePath();
    }
}
