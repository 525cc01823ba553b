/*
 * Abstract contract shared by every way of drawing one character, whether skeletal or a quad, so
 * callers can drive fades, grayscale, dissolve, sorting, clipping and animation without knowing
 * the concrete renderer. It also holds the shared reference colours, the serialized dissolve
 * texture and a tween-killing helper that subclasses use.
 */
using DG.Tweening;
using LansaLix;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Defines an interface for a single character mesh, spine or quad 
    /// </summary>
    public abstract class CharacterUIMeshBase : MonoBehaviour
    {
        /// <summary>
        /// Opaque white, the untinted fully visible state that fade methods tween to or from.
        /// </summary>
        public static readonly Color FadeinColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Same colour as FadeinColor but with zero alpha, so fades change only transparency and
        /// never the hue.
        /// </summary>
        public static readonly Color FadeoutColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        public static readonly Color NoTintColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);

        /// <summary>
        /// Assigned in the inspector; subclasses use it as the motion texture that shapes a
        /// dissolve.
        /// </summary>
        [SerializeField]
        protected Texture dissolveShape;
        

        public abstract void Setup(Sprite charSprite, bool isUsingPrefabVariant, float facingDir, string debugName, out Bounds meshBounds);
        public abstract void SetVariant(CharacterState.Variant variant);
        public abstract void SetHighlightVisible(bool setVisible, SelectionStyle highlightColor);
        public abstract void DoSpriteFadeout(float duration, bool fadeToBlack, float setDelay = 0.0f);
        public abstract void DoSpriteFade(float duration, float alpha);
        public abstract void DoColorFlash(float duration, Color toColor, Action callback = null);
        public abstract void DoGrayscale(float transitionTime, float grayscaleValue, Action callback = null);
        public abstract void DoDissolve(float duration, float dissolveAmount);
        public abstract int GetSortingOrder();
        public abstract SortingLayers GetSortingLayer();

        /// <summary>
        /// Implementations return true only when the sorting order really changed.
        /// </summary>
        public abstract bool SetSortingOrder(int sortingOrder);
        public abstract bool SetSortingLayer(SortingLayers sortingLayer);

        public abstract void UpdateClipBottom(CharacterState characterState, CameraControls gameCamera, RoomManager roomManager);

        public abstract void UpdateGradientEffect();

        public abstract void UpdateDissolveEffect();

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public abstract void ResetMaterial(Material materialNew, Sprite charSpriteNew);
        
        //
        // CharacterUI Impl
        //

        public abstract bool HasAnim(CharacterUI.Anim animType);
        public abstract void PlayAnim(CharacterUI.Anim animType, float duration, float startTime = 0f, Action<CharacterUI.AnimNote> animCallback = null);
        public abstract void PlayAnimLoop(CharacterUI.Anim animType, float startTime = 0f, Action<CharacterUI.AnimNote> animCallback = null);
        public abstract void GetVfxPositions(List<Vector3> positionsFound, VfxAtLoc.Location location);
        public abstract void SpawnPersistentVFX(List<GameObject> vfxSpawned, VfxAtLoc vfxAtLoc);
        public abstract void SetRimLight(RimLight rimLight);
        public abstract void SetDestroyedState(CharacterState.DestroyedState destroyedState);
        public abstract void SetAllowDestroyedAccess(bool allow);
        public abstract void AssertNotDestroyed(CharacterState.DestroyedState destroyedStateNotAllowed = CharacterState.DestroyedState.InRemoveList);

        /// <summary>
        /// Kills the tween and clears the caller's field through ref, so the next call sees null
        /// and does nothing.
        /// </summary>
        protected static void KillTween(ref DG.Tweening.Tween tweener)
        {
            if (tweener != null)
            {
                tweener.Kill();
                tweener = null;
            }
        }
    }
}
