/*
 * Renders a character as a textured quad rather than a skeletal animation, driving all visual
 * effects through one per-instance material copy. Setup must run before any effect method, since
 * it creates that copy, sizes the quad to the sprite and builds the room-bottom clipper. Colour,
 * grayscale and dissolve effects each keep their own DOTween handle, and each method kills the
 * previous handle before starting a new one so two tweens never fight over one property. OnDestroy
 * kills those tweens and destroys the material copy. Animation, VFX and destroyed-state members do
 * nothing or return empty results for this representation.
 */
#define LANSALIX_LOGGING_ENABLED
using DG.Tweening;
using LansaLix;
using LansaLix.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// A specialized version of CharacterUIMeshBase that renders as a quad mesh instead of a spine animation.
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class CharacterUIMesh : CharacterUIMeshBase
    {
        /// <summary>
        /// Lazily caches the required MeshRenderer on first access, so it is safe to use from Setup
        /// even before other callbacks run.
        /// </summary>
        public MeshRenderer meshRenderer
        {
            get
            {
                if (_meshRenderer == null)
                {
                    _meshRenderer = GetComponent<MeshRenderer>();
                }
                return _meshRenderer;
            }
        }

        private CharacterUIOutlineMesh _outlineQuad;

        /// <summary>
        /// Per-instance material obtained from meshRenderer.material; this object owns it and must
        /// destroy it in OnDestroy or ResetMaterial.
        /// </summary>
        private Material _clonedMaterial;
        private MeshRenderer _meshRenderer;
        private CharacterClipAgainstRoom _clipAgainstRoom;

        private DG.Tweening.Tween _grayscaleTween = null;
        private DG.Tweening.Tween _colorTween = null;
        private DG.Tweening.Tween _dissolveTween = null;

        // --------------------------
        //  MonoBehaviour  
        // --------------------------
        private void Awake()
        {
            // Passing true also finds the outline on an inactive child; if none exists the field
            // stays null and every outline call is skipped through ?.
            _outlineQuad = gameObject.GetComponentInChildren<CharacterUIOutlineMesh>(true);
        }

        void OnDestroy()
        {
            CharacterUIMeshBase.KillTween(ref _grayscaleTween);
            CharacterUIMeshBase.KillTween(ref _colorTween);
            CharacterUIMeshBase.KillTween(ref _dissolveTween);
            // Renderer.material creates a copy that Unity does not free on its own, so it is
            // destroyed here.
            if (_clonedMaterial != null)
            {
                Destroy(_clonedMaterial);
            }
            if (_clipAgainstRoom != null)
            {
                _clipAgainstRoom.OnDestroy();
                _clipAgainstRoom = null;
            }
        }


        // --------------------------
        //  CharacterUIMeshBase  
        // --------------------------

        public override void Setup(Sprite charSprite, bool isUsingPrefabVariant, float facingDir, string debugName, out Bounds meshBounds)
        {
            // Dereferences charSprite before any other work, so a null sprite throws here.
            Log.Verbose(LogGroups.Gameplay, $"Running CharacterUIMesh.Setup for {charSprite.name}");

            // create quad of proper size 
            meshBounds = GetComponent<MeshFilter>().mesh.bounds;

            // assign material 
            if (_clonedMaterial == null)
            {
                // Only the first Setup clones the material; later calls reuse the copy and just
                // swap its texture.
                _clonedMaterial = meshRenderer.material;
            }
            _clonedMaterial.mainTexture = charSprite.texture;

            // assign sprite, scale quad 
            Vector3 scaleNew = new Vector3(charSprite.bounds.size.x, charSprite.bounds.size.y, 1.0f);
            // Scales the quad to the sprite's world size, e.g. a sprite 2 units wide and 3 tall
            // gives scale (2, 3, 1).
            meshRenderer.transform.localScale = scaleNew;

            // logic to clip sprite at room bottom 
            if (_clipAgainstRoom == null)
            {
                // Created once with the first call's bounds and then kept for the life of the
                // component.
                _clipAgainstRoom = new CharacterClipAgainstRoom(transform, meshBounds);
            }

            _outlineQuad?.Setup();
        }

        public override void SetVariant(CharacterState.Variant variant)
        {
            // not currently supported with mesh quads 
        }

        public override void SetHighlightVisible(bool setVisible, SelectionStyle highlightColor)
        {
            _outlineQuad?.SetHighlightVisible(setVisible, highlightColor);
        }

        public override void DoSpriteFadeout(float duration, bool fadeToBlack, float setDelay = 0f)
        {
            KillTween(ref _colorTween);
            
            // When fadeToBlack is true this snaps to opaque white and tweens to alpha 0; when
            // false it snaps to alpha 0 and tweens to opaque.
            _clonedMaterial.SetColor("_Color", fadeToBlack ? FadeinColor : FadeoutColor);
            Color toColor = fadeToBlack ? FadeoutColor : FadeinColor;
            _colorTween = _clonedMaterial.DOColor(toColor, "_Color", duration).SetDelay(setDelay);
        }

        public override void DoSpriteFade(float duration, float alpha)
        {
            KillTween(ref _colorTween);

            alpha = Mathf.Clamp(alpha, 0.0f, 1.0f);
            Color toColor = new Color(1.0f, 1.0f, 1.0f, alpha);
            Color fromColor = _clonedMaterial.GetColor("_Color");
            // Scales the time by how far alpha must move, so a partial fade keeps the same rate:
            // duration 2 from alpha 1 to 0.25 runs 1.5 seconds. Equal alphas give a zero-length
            // tween.
            duration *= Mathf.Abs(alpha - fromColor.a);        
            _colorTween = _clonedMaterial.DOColor(toColor, "_Color", duration);
        }

        public override void DoColorFlash(float duration, Color toColor, System.Action callback = null)
        {
            KillTween(ref _colorTween);
            // Always starts from opaque white, so any earlier tint or fade is discarded.
            _clonedMaterial.SetColor("_Color", FadeinColor);
            // Each half takes duration / 2; the callback fires at the midpoint, right after the
            // tween back to opaque white has been started.
            _colorTween = _clonedMaterial.DOColor(toColor, "_Color", duration / 2).OnComplete(() =>
            {
                KillTween(ref _colorTween);
                _colorTween = _clonedMaterial.DOColor(FadeinColor, "_Color", duration / 2);
                callback?.Invoke();
            });
        }

        public override void DoGrayscale(float transitionTime, float grayscaleValue, System.Action callback = null)
        {
            KillTween(ref _grayscaleTween);

            grayscaleValue = Mathf.Clamp(grayscaleValue, 0f, 1f);
            float grayscaleFactorPrior = _clonedMaterial.GetFloat("_GrayScale_Factor");
            // Time scales with the change in factor but never drops below 0.05 seconds:
            // transitionTime 1 from 0.2 to 1 gives 0.8, while 1 to 1 gives 0.05 so the callback
            // still fires.
            float durationAdjusted = Mathf.Max(0.05f, transitionTime * Mathf.Abs(grayscaleValue - grayscaleFactorPrior));

            _grayscaleTween = _clonedMaterial.DOFloat(grayscaleValue, "_GrayScale_Factor", durationAdjusted).OnComplete(() =>
            {
                callback?.Invoke();
            });
        }

        public override void DoDissolve(float duration, float dissolveAmountDesired)
        {
            int layer2Type = 5;
            // Switches the material's second layer on and gives it the sprite's own texture plus
            // the serialized dissolveShape as its motion map.
            _clonedMaterial.SetFloat("_Layer2Type", layer2Type);
            _clonedMaterial.SetFloat("_Layer2Enabled", 1.0f);

            // move over our albedo texture to the 2nd layer, we can use the same one
            Texture layer2Tex = _clonedMaterial.GetTexture("_MainTex");
            _clonedMaterial.SetTexture("_Layer2Tex", layer2Tex);

            _clonedMaterial.SetTexture("_Layer2Motion", dissolveShape);

            // stop any tweens running on the material 
            DOTween.Kill(_clonedMaterial);

            Color fadeinColor = new Color(0, 0, 0, 0);
            _clonedMaterial.SetColor("_Color", fadeinColor);

            float dissolveAmount = 0.0f;
            KillTween(ref _dissolveTween);

            // Tweens a local value from 0 to 1 over duration; the desired amount argument does not
            // change the end value.
            _dissolveTween = DOTween.To(() =>
            {
                return dissolveAmount;
            }, (float x) =>
            {
                dissolveAmount = x;
            }, 1.0f, duration).OnUpdate(() =>
            {
                // drive the 2nd layer offset by the dissolve progress 
                if (_clonedMaterial != null)
                {
                    _clonedMaterial.SetVector("_Layer2LinearOffset", new Vector4(dissolveAmount, 0.0f, 0.0f, 0.0f));
                }
            });
        }

        public override int GetSortingOrder()
        {
            return meshRenderer.sortingOrder;
        }

        public override SortingLayers GetSortingLayer()
        {
            return SortingLayers.Default;
        }

        /// <summary>
        /// Returns true only when the value actually changed, letting callers skip further work
        /// when it did not.
        /// </summary>
        public override bool SetSortingOrder(int sortingOrder)
        {
            if (meshRenderer.sortingOrder != sortingOrder)
            {
                meshRenderer.sortingOrder = sortingOrder;
                return true;
            }

            return false;
        }

        public override bool SetSortingLayer(SortingLayers sortingLayer)
        {
            if (meshRenderer.sortingLayerID != sortingLayer.LayerID())
            {
                meshRenderer.sortingLayerID = sortingLayer.LayerID();
                return true;
            }

            return false;
        }

        public override void UpdateClipBottom(CharacterState characterState, CameraControls gameCamera, RoomManager roomManager)
        {
            // Does nothing until Setup has created the clipper; it writes its clipping into the
            // material copy.
            _clipAgainstRoom?.UpdateClipBottom(characterState, gameCamera, roomManager, _clonedMaterial, null);
        }

        public override void UpdateGradientEffect()
        {
        }

        public override void UpdateDissolveEffect()
        {
        }

        public override void ResetMaterial(Material materialNew, Sprite charSpriteNew)
        {
            if (_clonedMaterial != null)
            {
                Destroy(_clonedMaterial);
            }
            // Cleared so that Setup below takes a fresh copy from materialNew through
            // meshRenderer.material.
            _clonedMaterial = null;

            meshRenderer.material = materialNew;
            // Fixed placeholder arguments are passed because the caller supplies only a material
            // and a sprite.
            Setup(charSpriteNew, true, 1.0f, "UnknownCharacterDebugName", out _);
        }

        //
        // CharacterUI Impl - NOT SUPPORTED WITH THIS CHARACTER REPRESENTATION
        //

        public override bool HasAnim(CharacterUI.Anim animType)
        {
            return false;
        }

        public override void PlayAnim(CharacterUI.Anim animType, float duration, float startTime = 0f, Action<CharacterUI.AnimNote> animCallback = null)
        {

        }

        public override void PlayAnimLoop(CharacterUI.Anim animType, float startTime = 0f, Action<CharacterUI.AnimNote> animCallback = null)
        {

        }

        public override void GetVfxPositions(List<Vector3> positionsFound, VfxAtLoc.Location location)
        {
            // Clears the caller's list, so callers always get an empty result rather than stale
            // entries.
            positionsFound.Clear();
        }

        public override void SpawnPersistentVFX(List<GameObject> vfxSpawned, VfxAtLoc vfxAtLoc)
        {
            vfxSpawned.Clear();
        }

        public override void SetRimLight(RimLight rimLight)
        {

        }

        public override void SetDestroyedState(CharacterState.DestroyedState destroyedState)
        {

        }

        public override void SetAllowDestroyedAccess(bool allow)
        {

        }

        public override void AssertNotDestroyed(CharacterState.DestroyedState destroyedStateNotAllowed = CharacterState.DestroyedState.InRemoveList)
        {

        }
    }
}
