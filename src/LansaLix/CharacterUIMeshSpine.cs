/*
 * Shows a character built from Spine skeletons that are child objects: each animation type is
 * matched to the child skeleton that holds it, and only that skeleton's object is active at a
 * time. Setup must run first. It fills the animation table, hides every skeleton, starts a looping
 * Idle at a random phase and fills one MaterialPropertyBlock with color, tint, grayscale,
 * gradient, dissolve, variant and rim-light values. The block is pushed to the active renderer
 * after each change and to a newly activated renderer in PlayAnim, so a skeleton switch keeps the
 * look. Bone followers and spawned VFX are retargeted on each switch, and a destroyed-state check
 * guards most calls.
 */
#define LANSALIX_LOGGING_ENABLED
using UnityEngine;
using DG.Tweening;
using UnityEngine.Profiling;
using System.Collections.Generic;
using System;
using LansaLix.Logging;
using Spine.Unity;
using Spine;

namespace LansaLix {

public class CharacterUIMeshSpine : CharacterUIMeshBase {

    #region Fields

    #region Inspector
    
    /// <summary>
    /// When set, Setup does not warn about a missing Attack animation; the flag is read nowhere
    /// else.
    /// </summary>
    [SerializeField] private bool _doesNotHaveAnAttackAnim;
    /// <summary>
    /// When set, Setup warns if Idle_Relentless or Attack_Spell is missing; when clear, their
    /// absence is silent.
    /// </summary>
    [SerializeField] private bool _hasOuterBossAnimations;

    /// <summary>
    /// Both percents are fractions of the active mesh's local height, measured up from its bottom.
    /// UpdateGradientEffect turns them into world Y values, and the colors are pushed once in
    /// Setup.
    /// </summary>
    [Header ("Gradient Effect")]
    [SerializeField] private float _gradientTopPercent;
    [SerializeField] private Color _gradientTopColor;
    [SerializeField] private float _gradientBottomPercent = 0f;
    [SerializeField] private Color _gradientBottomColor;
            
    /// <summary>
    /// Setup copies these into the property block once. Afterwards only the dissolve amount
    /// (DoDissolve) and the character world position (UpdateDissolveEffect) change.
    /// </summary>
    [Header ("Dissolve Effect")]
    [SerializeField] private Texture _dissolveShapeTexture;
    [SerializeField] private float   _dissolveShapeWorldWidth;
    [SerializeField] private float   _dissolveBorderAlphaWidth;
    [SerializeField] private float   _dissolveBorderWidth;
    [SerializeField] private Color   _dissolveBorderColor;

    /// <summary>
    /// ApplyShaderVariant adds this asset's properties to the block only for the Hellforged
    /// variant.
    /// </summary>
    [Header("Variants")]
    [SerializeField] private CharacterShaderVariantData _crystalVariant;

    /// <summary>
    /// When assigned, Setup makes one copy per distinct default material, gives it that material's
    /// main texture and registers it in the skeleton's CustomMaterialOverride map.
    /// </summary>
    [SerializeField]
    private Material _testMaterial = null;

    #endregion // Inspector

    #region Private/Protected

    /// <summary>
    /// Set by Setup. ApplyShaderVariant does nothing until then, so a variant set earlier is only
    /// stored and is applied when Setup runs.
    /// </summary>
    private bool _initialized = false;
    private Signal _rimLightingChangedSignal;
    private int _sortingOrder;
    private SortingLayers _sortingLayer;
    /// <summary>
    /// Becomes true on the first SetSortingOrder or SetSortingLayer call, even when the value is
    /// unchanged. Until then PlayAnim leaves a newly activated renderer with its own sorting
    /// values.
    /// </summary>
    private bool _sortingSet = false;
    private string _debugName = string.Empty;
    /// <summary>
    /// Passed to VfxAtLoc to pick a prefab and to CharacterUI.GetVfxRotation to orient it.
    /// </summary>
    private float _facingDir = 1f;
    /// <summary>
    /// Stays 0 until Setup computes it, and while it is 0 UpdateMaterialRimLightCharId does
    /// nothing.
    /// </summary>
    private int _maxNumSortingOrders;
    private float _rimLightCharIdMax;
    /// <summary>
    /// Indexed by the integer value of CharacterUI.Anim. Slots stay null for None and for
    /// animations that were not found, and HasAnim, SkeletonAnimation, MeshRenderer and Mesh all
    /// read through this table.
    /// </summary>
    private AnimInfo[] _animInfos;
    /// <summary>
    /// Selects which entry's skeleton, renderer and mesh the properties return. None maps to an
    /// empty slot, so they return null until Setup plays Idle.
    /// </summary>
    private CharacterUI.Anim _animCur = CharacterUI.Anim.None;
    /// <summary>
    /// Receives notes from the Spine Complete and Event handlers. Every PlayAnim call replaces it,
    /// so later notes from the skeleton go to the newest callback.
    /// </summary>
    private Action<CharacterUI.AnimNote> _animCurCallback = null;
    /// <summary>
    /// Holds the followers found under the parent plus those created for VFX. PlayAnim points all
    /// of them at the skeleton it activates, so attached objects follow whichever skeleton is
    /// visible.
    /// </summary>
    private List<BoneFollower> _boneFollowers;
    /// <summary>
    /// Holds every per-character shader value. It is pushed to the current renderer after changes
    /// and to each renderer PlayAnim activates.
    /// </summary>
    private MaterialPropertyBlock _matProps;
    /// <summary>
    /// Built once in Setup from the idle mesh bounds and released in CleanUp.
    /// </summary>
    private CharacterClipAgainstRoom _clipAgainstRoom;
    private static readonly int _matPropIdMainTex                = Shader.PropertyToID("_MainTex");
    private static readonly int _matPropIdColor                  = Shader.PropertyToID("_Color");
    private static readonly int _matPropIdTintColor              = Shader.PropertyToID("_TintColor");
    private static readonly int _matPropIdGrayscale              = Shader.PropertyToID("_GrayScale_Factor");
    private static readonly int _matPropIdVariant                = Shader.PropertyToID("_Variant");
    private static readonly int _matPropIdRimLightCharId         = Shader.PropertyToID("_RimLightCharId");
    private static readonly int _matPropIdRimLightCharIdMax      = Shader.PropertyToID("_RimLightCharIdMax");
    private static readonly int _matPropIdAlphaCutoff            = Shader.PropertyToID("_RimLightAlphaCutoff");
    private static readonly int _matPropIdGradientTopWorldY      = Shader.PropertyToID("_GradientTopWorldY");
    private static readonly int _matPropIdGradientBottomWorldY   = Shader.PropertyToID("_GradientBottomWorldY");
    private static readonly int _matPropIdGradientTopColor       = Shader.PropertyToID("_GradientTopColor");
    private static readonly int _matPropIdGradientBottomColor    = Shader.PropertyToID("_GradientBottomColor");
    private static readonly int _matPropIdDissolveAmount         = Shader.PropertyToID("_DissolveAmount");
    private static readonly int _matPropIdDissolveShapeTexture   = Shader.PropertyToID("_DissolveShapeTexture");
    private static readonly int _matPropIdDissolveShapeWorldWidth = Shader.PropertyToID("_DissolveShapeWorldWidth");
    private static readonly int _matPropIdDissolveBorderAlphaWidth = Shader.PropertyToID("_DissolveBorderAlphaWidth");
    private static readonly int _matPropIdDissolveBorderWidth    = Shader.PropertyToID("_DissolveBorderWidth");
    private static readonly int _matPropIdDissolveBorderColor    = Shader.PropertyToID("_DissolveBorderBorderColor");
    private static readonly int _matPropIdDissolveCharWorldPos   = Shader.PropertyToID ("_DissolveCharWorldPos");
    private Tween _grayscaleTweener;
    private Tween _colorTweener;
    private Tween _dissolveTweener;
    private CharacterState.Variant _variant;
    /// <summary>
    /// Static, so every instance shares it: each ChooseRandomAnimStart call avoids the region
    /// around the previous call's result, even when that call came from another character.
    /// </summary>
    static float _lastAnimTimeStart = 0f;
    /// <summary>
    /// Maps each anim type to the Spine animation name searched for in the child skeleton data. A
    /// type missing here makes CreateAnimInfo log an error and return null.
    /// </summary>
    private static Dictionary<CharacterUI.Anim, string> ANIM_NAMES = new Dictionary<CharacterUI.Anim, string>() {
        { CharacterUI.Anim.Idle,             "Idle" },
        { CharacterUI.Anim.Attack,           "Attack" },
        { CharacterUI.Anim.HitReact,         "HitReact" },
        { CharacterUI.Anim.Idle_Relentless,  "Idle_Relentless" },
        { CharacterUI.Anim.Attack_Spell,     "Spell" },
        { CharacterUI.Anim.Death,            "Death" },
    };
    /// <summary>
    /// Maps Spine event names to notes. HandleAnimEvent reads it forward and GetNoteName searches
    /// it in reverse.
    /// </summary>
    private static Dictionary<string, CharacterUI.AnimNote> ANIM_NOTES = new Dictionary<string, CharacterUI.AnimNote>() {
        { "hit", CharacterUI.AnimNote.AttackHits },
    };

    #endregion // Private/Protected

    #region Destroyed Interface Fields

    /// <summary>
    /// States are compared by order. AssertNotDestroyed treats any state at or after its threshold
    /// as destroyed, and SetDestroyedState expects only increases.
    /// </summary>
    private CharacterState.DestroyedState destroyedState;
    /// <summary>
    /// Lets guarded calls through only while the state is exactly InRemoveList; at later states it
    /// has no effect.
    /// </summary>
    private bool allowDestroyedAccess = false;

    #endregion

    #endregion // Fields

    #region MonoBehavior interface
    void Awake () {
        // Created in Awake so the block exists before Setup or any tween writes to it.
        _matProps = new MaterialPropertyBlock ();
    }

    /// <summary>
    /// Releases the room clipper, tweens and rim-light listener whether or not SetDestroyedState
    /// already ran.
    /// </summary>
    void OnDestroy () {
        CleanUp ();
    }

    #endregion

    #region CharacterUIMeshBase interface

    /// <summary>
    /// Must run before any animation, sorting or effect call. The bounds it returns come from the
    /// idle renderer's mesh, or are an empty Bounds when no Idle animation was found.
    /// </summary>
    public override void Setup (Sprite charSprite, bool isUsingPrefabVariant, float facingDir, string debugName, out Bounds meshBounds) {

        AssertNotDestroyed();

        _initialized = true;
        _debugName = debugName;
        _facingDir = facingDir;

        // Prepare anim info array
        _animInfos = new AnimInfo[Enum.GetNames (typeof (CharacterUI.Anim)).Length];
        // Each enum value except None is looked up once, and a found result is stored at its
        // integer index.
        foreach (var anim in Enum.GetValues (typeof (CharacterUI.Anim))) {
            if (((CharacterUI.Anim)anim) != CharacterUI.Anim.None) {
                var animInfo = CreateAnimInfo((CharacterUI.Anim)anim);
                // A null info, a null skeleton or a null AnimationState all count as missing.
                if (animInfo?.skeleton?.AnimationState == null) {
                    // Warning filter: Attack is skipped when _doesNotHaveAnAttackAnim is set,
                    // Idle_Relentless and Attack_Spell are skipped unless _hasOuterBossAnimations
                    // is set, and Death is never reported.
                    if (((CharacterUI.Anim)anim) != CharacterUI.Anim.Attack || !_doesNotHaveAnAttackAnim) {
                        if (((CharacterUI.Anim)anim) != CharacterUI.Anim.Idle_Relentless && ((CharacterUI.Anim)anim) != CharacterUI.Anim.Attack_Spell || _hasOuterBossAnimations) {
                            if (((CharacterUI.Anim)anim) != CharacterUI.Anim.Death) {
                                Log.Warning (LogGroups.Animation, string.Format ("Animation [{0}] not found for [{1}]", ((CharacterUI.Anim)anim), debugName));
                            }
                        }
                    }
                } else {
                    _animInfos[(int)anim] = animInfo;
                    // Handlers are added once per found animation. Two animations found in the
                    // same skeleton share one AnimationState, so they are removed first to keep one of each.
                    animInfo.skeleton.AnimationState.Complete -= HandleAnimComplete;
                    animInfo.skeleton.AnimationState.Event -= HandleAnimEvent;
                    animInfo.skeleton.AnimationState.Complete += HandleAnimComplete;
                    animInfo.skeleton.AnimationState.Event += HandleAnimEvent;

                    // If there is a test material then copy it and add it to the skeleton.
                    // The original animation default material will be replaced by the test
                    // material at render time using the skeletons CustomMaterialOverride mechanism.
                    if (_testMaterial != null) {
                        var defaultMaterial = animInfo.meshRenderer.sharedMaterial;
                        // The ContainsKey check stops a second animation on the same skeleton from
                        // adding the same default material again, which Dictionary.Add would
                        // reject with an exception.
                        if (defaultMaterial != null && !animInfo.skeleton.CustomMaterialOverride.ContainsKey(defaultMaterial)) {
                            Texture defaultMaterialMainTex = defaultMaterial.GetTexture(_matPropIdMainTex);
                            // The copy takes the default material's main texture so it still
                            // samples the skeleton's texture.
                            var testMaterial = new Material(_testMaterial);
                            testMaterial.SetTexture(_matPropIdMainTex, defaultMaterialMainTex);
                            animInfo.skeleton.CustomMaterialOverride.Add(defaultMaterial, testMaterial);
                        }
                    }
                }
            }
        }

        // Skeleton animations are created by the Spine importer as children prefabs.  They are disabeld by default
        foreach (var skeletonAnimation in GetComponentsInChildren<SkeletonAnimation> ()) {
            // Every skeleton starts inactive; PlayAnim activates only the one that holds the
            // requested animation.
            skeletonAnimation.gameObject.SetActive(false);
        }
        // Searched from the parent with inactive objects included, so followers beside this
        // component are retargeted too.
        var boneFollowers = gameObject.transform.parent.GetComponentsInChildren<BoneFollower> (true);
        _boneFollowers = new List<BoneFollower>(boneFollowers.Length + 10);  // Extra bone followers will be created dynamically
        _boneFollowers.AddRange(boneFollowers);

        // Start with idle
        PlayAnimLoop(CharacterUI.Anim.Idle, GetAnimDuration(CharacterUI.Anim.Idle) * ChooseRandomAnimStart());

        // MeshRenderer resolves through _animCur, which PlayAnimLoop has just set to Idle; it is
        // null when Idle is missing.
        meshBounds = MeshRenderer != null ? MeshRenderer.GetComponent<MeshFilter>().mesh.bounds : new Bounds();
        if (_clipAgainstRoom == null) {
            // Pepare clipping it's bottom against the room
            _clipAgainstRoom = new CharacterClipAgainstRoom (transform, meshBounds);
        }

        // Prepare the material properties block
        _matProps.SetFloat (_matPropIdAlphaCutoff, _rimLightAlphaCutoff);
        // Example: with MinSortingOrder 0 and MaxSortingOrder 9 there are 10 orders. With three
        // character sorting layers the max is 3*10+1 = 31, and every layer/order pair gets its own
        // id from 1 to 30.
        _maxNumSortingOrders = CharacterUI.MaxSortingOrder - CharacterUI.MinSortingOrder + 1;
        _rimLightCharIdMax = CharacterUI.CharacterSortingLayers.Length * _maxNumSortingOrders + 1;
        _matProps.SetFloat(_matPropIdRimLightCharIdMax, _rimLightCharIdMax);
        UpdateMaterialRimLightCharId();

        _matProps.SetColor(_matPropIdGradientTopColor, _gradientTopColor);
        _matProps.SetColor(_matPropIdGradientBottomColor, _gradientBottomColor);
        // UpdateGradientEffect overwrites both heights with world positions each time it runs.
        _matProps.SetFloat(_matPropIdGradientTopWorldY, -1f);
        _matProps.SetFloat(_matPropIdGradientBottomWorldY, 1f);
        
        _matProps.SetTexture(_matPropIdDissolveShapeTexture, _dissolveShapeTexture);
        _matProps.SetFloat(_matPropIdDissolveShapeWorldWidth, _dissolveShapeWorldWidth);
        _matProps.SetFloat(_matPropIdDissolveBorderAlphaWidth, _dissolveBorderAlphaWidth);
        _matProps.SetFloat(_matPropIdDissolveBorderWidth, _dissolveBorderWidth);
        _matProps.SetColor(_matPropIdDissolveBorderColor, _dissolveBorderColor);

        // Runs after the other values, so the variant and any Hellforged extras land in the same
        // block before it is pushed below.
        ApplyShaderVariant ();

        // Apply Material Property block
        MeshRenderer?.SetPropertyBlock(_matProps);
    }

    /// <summary>
    /// The clipper and the signal are set to null after release, so OnDestroy after
    /// SetDestroyedState does not release them a second time.
    /// </summary>
    private void CleanUp () {
        if (_clipAgainstRoom != null) {
            _clipAgainstRoom.OnDestroy ();
            _clipAgainstRoom = null;
        }

        KillTween (ref _colorTweener);
        KillTween (ref _grayscaleTweener);
        KillTween (ref _dissolveTweener);
        UnRegisterRimLightChangedHandler();
    }

    /// <summary>
    /// Returns a phase in [0,1] outside a CHUNK_SIZE band on each side of the previous result. With
    /// previous 0.5 the band is [0.3,0.7], totalLength is 0.6 and chance is 0.18. A random 0.09
    /// gives 0.09/0.18*0.3 = 0.15, and a random 0.59 gives 0.7 + (0.41/0.82)*0.3 = 0.85.
    /// </summary>
    static float ChooseRandomAnimStart() {
        const float CHUNK_SIZE = 0.2f;
        float animStart01;

        // Chose based on chunk size above. We remove 2 chucks from the random points, one for
        // the segment we last can from and one of the leftwards or rightwards.
        float lastStart     = Mathf.Max (0.0f, _lastAnimTimeStart - CHUNK_SIZE);
        float lastEnd       = Mathf.Min (1.0f, _lastAnimTimeStart + CHUNK_SIZE);
        float totalLength   = 1.0f - (lastEnd - lastStart);
        // When lastStart is 0, as after a previous phase of 0.1, chance is 0 and any nonzero
        // random value lands above lastEnd.
        float chance        = lastStart * totalLength;

        float randValue = RandomManager.Range (0f, 1f, RngId.NonDeterministic);

        if (randValue < chance) {
            animStart01     = (randValue / chance) * lastStart;
        } else if (randValue > chance) {
            animStart01     = lastEnd + ((randValue - chance) / (1.0f - chance)) * (1.0f - lastEnd);
        } else {
            animStart01     = lastStart;
        }

        Log.Assert (animStart01 >= 0 && animStart01 <= 1, LogGroups.Animation, $"animStart {animStart01}");
        // The clamp keeps the stored phase in range even though the assert above only logs.
        animStart01 = Mathf.Clamp (animStart01, 0, 1);

        _lastAnimTimeStart = animStart01;
        return animStart01;
    }

    /// <summary>
    /// Reapplies only on a real change. Before Setup the value is only stored.
    /// </summary>
    public override void SetVariant (CharacterState.Variant variant) {
        if (variant != _variant) {
            _variant = variant;
            ApplyShaderVariant ();
        }
    }

    private void ApplyShaderVariant () {
        if (!_initialized) {
            return;
        }

        // The block is not pushed here. After Setup, the change reaches the renderer with the next
        // property write or skeleton switch.
        _matProps.SetFloat(_matPropIdVariant, (float)_variant);

        // Apply additional shader properties
        if (_variant == CharacterState.Variant.Hellforged) {
            _crystalVariant.SetCharacterProperties (_matProps);
        }
    }

    /// <summary>
    /// Showing the highlight uses the outline color at alpha 0.3; hiding it restores NoTintColor.
    /// </summary>
    public override void SetHighlightVisible (bool setVisible, SelectionStyle highlightColor) {
        AssertNotDestroyed ();
        Color tintColor = NoTintColor;
        if (setVisible) {
            tintColor = highlightColor.OutlineColor;
            tintColor.a = 0.3f;
        }
        MaterialTintColor = tintColor;
    }

    /// <summary>
    /// fadeToBlack runs FadeinColor to FadeoutColor, otherwise the reverse. The color snaps to the
    /// start value first so the tween begins from a known value. Flashes and fades share
    /// _colorTweener, so a new call stops the previous one.
    /// </summary>
    public override void DoSpriteFadeout (float duration, bool fadeToBlack, float setDelay = 0f) {
        AssertNotDestroyed();
        KillTween (ref _colorTweener);
        Color startColor = fadeToBlack ? FadeinColor : FadeoutColor;
        Color endColor = fadeToBlack ? FadeoutColor : FadeinColor;
        MaterialColor = startColor;
        _colorTweener = DOTween.To (() => MaterialColor, x => MaterialColor = x, endColor, duration).SetDelay (setDelay);
    }

    public override void DoSpriteFade (float duration, float alpha) {
        AssertNotDestroyed();
        KillTween (ref _colorTweener);
        alpha = Mathf.Clamp (alpha, 0f, 1f);
        var endColor = new UnityEngine.Color (1f, 1f, 1f, alpha);
        var startColor = MaterialColor;
        // The duration is scaled by the alpha distance so the speed stays constant: 1 s from alpha
        // 1 to 0.25 takes 0.75 s, and no change gives a 0 s tween.
        duration *= Mathf.Abs (alpha - startColor.a);
        _colorTweener = DOTween.To (() => MaterialColor, x => MaterialColor = x, endColor, duration);
    }

    /// <summary>
    /// Runs two half-length tweens, to toColor and then back to FadeinColor; a duration of 0.4
    /// gives 0.2 s each. The callback fires when the second tween starts, not when it ends.
    /// </summary>
    public override void DoColorFlash (float duration, Color toColor, Action callback = null) {
        AssertNotDestroyed();
        KillTween (ref _colorTweener);

        MaterialColor = FadeinColor;
        _colorTweener = DOTween.To (() => MaterialColor, x => MaterialColor = x, toColor, duration * 0.5f).OnComplete (() => {
            // Checked again here because this runs later, from the tween's completion.
            AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            KillTween (ref _colorTweener);
            _colorTweener = DOTween.To (() => MaterialColor, x => MaterialColor = x, FadeinColor, duration * 0.5f);
            callback?.Invoke ();
        });
    }

    public override void DoGrayscale (float transitionTime, float grayscaleValue, Action callback = null) {
        AssertNotDestroyed();
        KillTween (ref _grayscaleTweener);
        grayscaleValue = Mathf.Clamp (grayscaleValue, 0f, 1f);
        // Scaled by the distance like DoSpriteFade but never below 0.05 s. With a transition time
        // of 0.5, 0.9 to 1.0 gives 0.05 s and 0 to 1 gives 0.5 s.
        float clampedTransitionTime = Mathf.Max (0.05f, transitionTime * Mathf.Abs (grayscaleValue - MaterialGrayscale));
        _grayscaleTweener = DOTween.To (() => MaterialGrayscale, x => MaterialGrayscale = x, grayscaleValue, clampedTransitionTime).OnComplete (() => {
            callback?.Invoke ();
        });
    }

    public override int GetSortingOrder () {
        AssertNotDestroyed();
        return _sortingOrder;
    }

    public override SortingLayers GetSortingLayer () {
        AssertNotDestroyed();
        return _sortingLayer;
    }

    /// <summary>
    /// Returns true only when the order changed. Only the current renderer is updated; other
    /// skeletons get the value when PlayAnim activates them. The rim-light id is recomputed because
    /// it encodes the order.
    /// </summary>
    public override bool SetSortingOrder (int sortingOrder) {
        AssertNotDestroyed();
        _sortingSet = true;
        if (sortingOrder != _sortingOrder) {
            _sortingOrder = sortingOrder;
            MeshRenderer.sortingOrder = _sortingOrder;
            UpdateMaterialRimLightCharId ();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same rules as SetSortingOrder, with the layer converted to its ID for the renderer.
    /// </summary>
    public override bool SetSortingLayer (SortingLayers sortingLayer) {
        AssertNotDestroyed();
        _sortingSet = true;
        if (sortingLayer != _sortingLayer) {
            _sortingLayer = sortingLayer;
            MeshRenderer.sortingLayerID = _sortingLayer.LayerID ();
            UpdateMaterialRimLightCharId ();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Packs layer and order into one fraction. With 10 orders per layer and a max of 31, order
    /// Min+4 on layer index 1 gives 1*10+4+1 = 15, and 15/31 ≈ 0.484. The +1 makes the smallest id
    /// 1/max rather than 0.
    /// </summary>
    private void UpdateMaterialRimLightCharId () {
        AssertNotDestroyed();
        if (_maxNumSortingOrders == 0) {
            return;
        }

        Log.Assert(_sortingOrder >= CharacterUI.MinSortingOrder && _sortingOrder <= CharacterUI.MaxSortingOrder,
                    LogGroups.Engine, $"_sortingOrder {_sortingOrder} out of bounds");
        var x = _sortingOrder - CharacterUI.MinSortingOrder;
        // IndexOf returns -1 for a layer outside CharacterSortingLayers. The assert only logs, and
        // the id is then computed from -1.
        var sortingLayerIndex = Array.IndexOf (CharacterUI.CharacterSortingLayers, _sortingLayer);
        Log.Assert (sortingLayerIndex >= 0, LogGroups.Engine, $"_sortingOrder {_sortingOrder} not found in CharacterUI.CharacterSortingLayers");
        var charIdInt = sortingLayerIndex * _maxNumSortingOrders + x + 1;
        Log.Assert (charIdInt <= _rimLightCharIdMax, LogGroups.Engine, $"charIdInt {charIdInt} greater than _rimLightCharIdMax {_rimLightCharIdMax}");
        var charId = (float)charIdInt / _rimLightCharIdMax;
        SetMaterialPropFloat(_matPropIdRimLightCharId, charId);
    }

    /// <summary>
    /// Linear tween with the same distance scaling and 0.05 s floor as DoGrayscale: 2 s from 0 to
    /// 0.5 takes 1 s.
    /// </summary>
    public override void DoDissolve(float duration, float dissolveAmount)
    {
        KillTween (ref _dissolveTweener);
        dissolveAmount = Mathf.Clamp (dissolveAmount, 0f, 1f);
        var clampedDuration = Mathf.Max (0.05f, duration * Mathf.Abs (dissolveAmount - MaterialDissolveAmount));
        _dissolveTweener = DOTween.To(() => MaterialDissolveAmount, x => MaterialDissolveAmount = x, dissolveAmount, clampedDuration).SetEase (Ease.Linear);
    }

	/// <summary>
	/// Delegates to the clipper built in Setup and does nothing before Setup.
	/// </summary>
	public override void UpdateClipBottom (CharacterState characterState, CameraControls gameCamera, RoomManager roomManager) {
        AssertNotDestroyed();
        _clipAgainstRoom?.UpdateClipBottom (characterState, gameCamera, roomManager, null, this);
    }

    /// <summary>
    /// Example: bounds Y from -1 to 1, top percent 0.75 and bottom percent 0 give local Y values
    /// 0.5 and -1. These are converted through the renderer's transform, so the heights must be
    /// recomputed after the character moves or scales.
    /// </summary>
    public override void UpdateGradientEffect() {
        AssertNotDestroyed();
        if (MeshRenderer == null) {
            return;
        }

        // Determine where to gradiant top and bottom are in world positions
        var bounds = Mesh.bounds;
        float height = (bounds.max.y - bounds.min.y);
        float gradientTopLocalY = bounds.min.y + height * _gradientTopPercent;
        float gradientBottomLocalY = bounds.min.y + height * _gradientBottomPercent;
        float gradientTopWorldY = MeshRenderer.transform.TransformPoint (0, gradientTopLocalY, 0).y;
        float gradientBottomWorldY = MeshRenderer.transform.TransformPoint (0, gradientBottomLocalY, 0).y;

        _matProps.SetFloat(_matPropIdGradientTopWorldY, gradientTopWorldY);
        _matProps.SetFloat(_matPropIdGradientBottomWorldY, gradientBottomWorldY);
        MeshRenderer.SetPropertyBlock(_matProps);
    }

    /// <summary>
    /// Gives the shader the renderer's world position so the dissolve shape can be placed relative
    /// to the character; call it again after a move.
    /// </summary>
    public override void UpdateDissolveEffect() {
        AssertNotDestroyed();
        if (MeshRenderer != null) {
            _matProps.SetVector(_matPropIdDissolveCharWorldPos, MeshRenderer.transform.position);
            MeshRenderer.SetPropertyBlock(_matProps);
        }
    }

    public override void ResetMaterial(Material materialNew, Sprite charSpriteNew) {
        // DO NOTHING BECAUSE SPINE CHARACTERS DON'T HAVE PER INSTANCE MATERIALS
    }
	#endregion

    #region CharacterUIMeshSprite interface

    /// <summary>
    /// Reads the shared block, not the renderer.
    /// </summary>
    public float GetMaterialPropFloat (int propId) {
        AssertNotDestroyed();
        return _matProps.GetFloat(propId);

    }

    /// <summary>
    /// Unlike the Material* setters, this pushes to MeshRenderer without a null check, so a current
    /// animation with a renderer must exist.
    /// </summary>
    public void SetMaterialPropFloat (int propId, float value) {
        AssertNotDestroyed();
        _matProps.SetFloat(propId, value);
        MeshRenderer.SetPropertyBlock (_matProps);
    }

    #endregion CharacterUIMeshSprite interface

    #region Privates

    /// <summary>
    /// Runs from the rim-lighting signal and reapplies a light only when the block differs from it,
    /// so unchanged lights cost only comparisons.
    /// </summary>
    private void UpdateRimLights () {
        AssertNotDestroyed();
        foreach (var rimLightProps in _rimLights) {
            if (rimLightProps.HasChanged (_matProps)) {
                SetRimLight (rimLightProps.rimLight);
            }
        }
    }

    #endregion Privates

    #region RimLightInterface

    /// <summary>
    /// Written by Setup and by every SetProperties call, so all rim lights share one cutoff.
    /// </summary>
    [SerializeField]float _rimLightAlphaCutoff = 0.1f;
    /// <summary>
    /// Holds one entry per distinct light; entries are added by SetRimLight and never removed.
    /// </summary>
    private List<RimLightProps> _rimLights = new List<RimLightProps> (2);

    /// <summary>
    /// Null is ignored. Lights are matched with ==, so calling again with the same light refreshes
    /// its existing entry rather than adding one.
    /// </summary>
    public override void SetRimLight (RimLight rimLight) {
        AssertNotDestroyed();
        if (rimLight == null) {
            return;
        }

        var rimLightProps = _rimLights.Find(x => x.rimLight == rimLight);
        if (rimLightProps == null) {
            rimLightProps = new RimLightProps (this, rimLight);
            _rimLights.Add (rimLightProps);
        }

        rimLightProps.SetProperties (_matProps);
        MeshRenderer.SetPropertyBlock (_matProps);

        RegisterRimLightChangedHandler();
    }

    /// <summary>
    /// Subscribes once, to the signal of the first listed light's camera. If that camera or signal
    /// is missing, the field stays null and the next SetRimLight tries again.
    /// </summary>
    private void RegisterRimLightChangedHandler() {
        if (_rimLightingChangedSignal == null) {
            RimLight firstRimLight = _rimLights.Count > 0 ? _rimLights[0].rimLight : null;
            _rimLightingChangedSignal = firstRimLight?.GetRimLightCamera()?.RimLightingChangedSignal;
            _rimLightingChangedSignal?.AddListener(UpdateRimLights);
        }
    }

    private void UnRegisterRimLightChangedHandler() {
        if (_rimLightingChangedSignal != null) {
            _rimLightingChangedSignal.RemoveListener(UpdateRimLights);
            _rimLightingChangedSignal = null;
        }
    }

    /// <summary>
    /// Caches per-light shader ids. For a light whose GetId returns 2 the names are
    /// _RimLight2Enabled, _RimLight2Color, _RimLight2Thickness and _RimLight2LightDir, while the
    /// stencil texture uses one name for every light.
    /// </summary>
    private class RimLightProps {
        public readonly RimLight rimLight;
        private readonly CharacterUIMeshSpine _characterUIMeshSpine;
        private readonly int _matPropIdEnabled;
        private readonly int _matPropIdColor;
        private readonly int _matPropIdThickness;
        private readonly int _matPropIdLightDir;
        private readonly int _matPropIdStencilTexture;

        public RimLightProps (CharacterUIMeshSpine characterUIMeshSpine, RimLight rimLight) {
            this.rimLight = rimLight;
            _characterUIMeshSpine = characterUIMeshSpine;
            string rimLightString = $"_RimLight{this.rimLight.GetId ()}";
            _matPropIdEnabled = Shader.PropertyToID ($"{rimLightString}Enabled");
            _matPropIdColor = Shader.PropertyToID ($"{rimLightString}Color");
            _matPropIdThickness = Shader.PropertyToID ($"{rimLightString}Thickness");
            _matPropIdLightDir = Shader.PropertyToID ($"{rimLightString}LightDir");
            _matPropIdStencilTexture = Shader.PropertyToID ("_RimLightStencilTexture");
        }

        /// <summary>
        /// A null stencil texture leaves in place whatever texture the block held before.
        /// </summary>
        public void SetProperties (MaterialPropertyBlock matProps) {
            matProps.SetFloat (_matPropIdEnabled, rimLight.IsEnabled () ? 1 : 0);
            matProps.SetColor (_matPropIdColor, rimLight.GetColor ());
            matProps.SetFloat (_matPropIdThickness, rimLight.GetThickness ());
            matProps.SetVector (_matPropIdLightDir, CalcLightDir ());
            matProps.SetFloat (_matPropIdAlphaCutoff, _characterUIMeshSpine._rimLightAlphaCutoff);
            if (rimLight.GetStencilTexture () != null) {
                matProps.SetTexture (_matPropIdStencilTexture, rimLight.GetStencilTexture ());
            }
        }

        /// <summary>
        /// Compares the block's current values with the light and returns true at the first
        /// mismatch. The stencil slot and the cutoff are shared, so one light's write to them can
        /// make another light report a change.
        /// </summary>
        public bool HasChanged (MaterialPropertyBlock matProps) {
            if (!Mathf.Approximately(matProps.GetFloat (_matPropIdEnabled), (rimLight.IsEnabled() ? 1 : 0))) return true;
            if (!ColorUtil.Approximately(matProps.GetColor (_matPropIdColor), rimLight.GetColor())) return true;
            if (!Mathf.Approximately(matProps.GetFloat (_matPropIdThickness), rimLight.GetThickness())) return true;
            if (CoreUtil.DidChange (matProps.GetVector (_matPropIdLightDir), CalcLightDir())) return true;
            if (!Mathf.Approximately (matProps.GetFloat (_matPropIdAlphaCutoff), _characterUIMeshSpine._rimLightAlphaCutoff)) return true;
            if (matProps.GetTexture (_matPropIdStencilTexture) != rimLight.GetStencilTexture()) return true;

            return false;
        }

        /// <summary>
        /// Turns an angle in degrees into a unit direction in XY: 0 gives (1,0) and 90 gives (0,1).
        /// </summary>
        private Vector4 CalcLightDir () {
            const float degreesToRadians = 0.0174532924F;
            var angle = rimLight.GetAngle ();
            return new Vector4 (Mathf.Cos (angle * degreesToRadians), Mathf.Sin (angle * degreesToRadians), 0, 0);
        }
    }

    #endregion RimLightInterface

    #region Animation

    /// <summary>
    /// Gathers what one animation needs: the child skeleton that holds it, that skeleton's
    /// renderer, the Spine animation and the mesh read once at construction.
    /// </summary>
    private class AnimInfo {
        public readonly CharacterUI.Anim animType;
        public readonly SkeletonAnimation skeleton;
        public readonly MeshRenderer meshRenderer;
        public readonly Spine.Animation animation;
        public readonly Mesh mesh;

        public AnimInfo (CharacterUI.Anim animType, SkeletonAnimation skeleton, MeshRenderer meshRenderer, Spine.Animation animation) {
            Log.Assert (skeleton != null && meshRenderer != null && animation != null, LogGroups.Animation);
            this.animType = animType;
            this.skeleton = skeleton;
            this.meshRenderer = meshRenderer;
            this.animation = animation;
            mesh = meshRenderer.GetComponent<MeshFilter>().mesh;
        }
    }

    /// <summary>
    /// True only for animations Setup found.
    /// </summary>
    public override bool HasAnim (CharacterUI.Anim animType) {
        AssertNotDestroyed();
        return GetAnimInfo (animType) != null;
    }

    /// <summary>
    /// Returns the length in seconds, or 0 when the animation is missing.
    /// </summary>
    public float GetAnimDuration (CharacterUI.Anim animType) {
        AssertNotDestroyed();
        var animInfo = GetAnimInfo (animType);
        return animInfo == null ? 0f : animInfo.animation.Duration;
    }

    /// <summary>
    /// Returns the time of the first event, across the animation's event timelines, whose name
    /// matches the note. It returns -1 when the note has no event name, the animation is missing or
    /// no such event exists. Only AttackHits has a name ("hit").
    /// </summary>
    public float GetAnimNoteTime (CharacterUI.Anim animType, CharacterUI.AnimNote noteType) {
        AssertNotDestroyed();
        var eventName = GetNoteName (noteType);
        if (eventName == null) {
            return -1f;
        }
        var animInfo = GetAnimInfo (animType);
        if (animInfo == null) {
            return -1f;
        }
        foreach (var timeline in animInfo.animation.Timelines) {
            if (timeline is EventTimeline casted) {
                for (int i = 0; i < casted.FrameCount; i++) {
                    if (casted.Events[i].Data.Name == eventName) {
                        return casted.Frames[i];
                    }
                }
            }
        }
        return -1f;
    }

    /// <summary>
    /// Appends a one-event timeline, so playback fires the note's event at noteTime and
    /// HandleAnimEvent passes it to the callback. Every call adds another timeline. It returns
    /// false in the same cases where GetAnimNoteTime returns -1.
    /// </summary>
    public bool AddAnimNote (CharacterUI.Anim animType, CharacterUI.AnimNote noteType, float noteTime) {
        AssertNotDestroyed();
        var eventName = GetNoteName (noteType);
        if (eventName == null) {
            return false;
        }
        var animInfo = GetAnimInfo (animType);
        if (animInfo == null) {
            return false;
        }

        var timeline = new EventTimeline (1);
        timeline.SetFrame (0, new Spine.Event (noteTime, new EventData (eventName)));
        animInfo.animation.Timelines.Add (timeline);
        return true;
    }

    public override void PlayAnim (CharacterUI.Anim animType, float duration, float startTime = 0f, Action<CharacterUI.AnimNote> animCallback = null) {
        PlayAnim (animType, false, duration, startTime, animCallback);
    }

    /// <summary>
    /// Spine raises Complete at the end of every loop, so the callback receives Complete once per
    /// cycle.
    /// </summary>
    public override void PlayAnimLoop (CharacterUI.Anim animType, float startTime = 0f, Action<CharacterUI.AnimNote> animCallback = null) {
        PlayAnim (animType, true, -1f, startTime, animCallback);
    }

    /// <summary>
    /// Missing animations are ignored. _animCur must be assigned before the last line, because the
    /// SkeletonAnimation property resolves through it. SetAnimation replaces whatever track 0 was
    /// playing and starts at startTime seconds.
    /// </summary>
    private void PlayAnim (CharacterUI.Anim animType, bool loop, float duration, float startTime, Action<CharacterUI.AnimNote> animCallback) {
        AssertNotDestroyed();
        if (!HasAnim (animType)) {
            return;
        }

        // Activate the animation skeleton
        var animInfo = GetAnimInfo (animType);
        var curInfo = GetAnimInfo (_animCur);
        // An animation on the already active skeleton skips activation and only changes track 0.
        if (curInfo?.skeleton != animInfo.skeleton) {
            _animCurCallback = null;
            if (curInfo != null) {
                curInfo.skeleton.gameObject.SetActive (false);
            }
            animInfo.skeleton.gameObject.SetActive (true);
            animInfo.meshRenderer.SetPropertyBlock (_matProps);
            if (_sortingSet) {
                animInfo.meshRenderer.sortingOrder = _sortingOrder;
                animInfo.meshRenderer.sortingLayerID = _sortingLayer.LayerID ();
            }
            foreach (var boneFollower in _boneFollowers) {
                boneFollower.SkeletonRenderer = animInfo.skeleton;
            }
        }

        _animCurCallback = animCallback;
        _animCur = animType;
        SkeletonAnimation.AnimationState.SetAnimation (0, animInfo.animation, loop).TrackTime = startTime;
    }

    /// <summary>
    /// Searches every child skeleton, inactive ones included, and the first that holds the named
    /// animation wins. It returns null when none has it or when that skeleton lacks a MeshRenderer.
    /// </summary>
    private AnimInfo CreateAnimInfo (CharacterUI.Anim animType) {
        AssertNotDestroyed();
        if (!ANIM_NAMES.TryGetValue (animType, out var animName)) {
            Log.Error (LogGroups.Animation, $"CreateAnimInfo: Unknown animation name for [{animType}]");
            return null;
        }

        foreach (var skeletonAnimation in GetComponentsInChildren<SkeletonAnimation> (true)) {
            var animation = skeletonAnimation.SkeletonDataAsset.GetSkeletonData(false).FindAnimation (animName);
            if (animation != null) {
                var meshRenderer = skeletonAnimation.GetComponent<MeshRenderer>();
                if (meshRenderer == null) {
                    Log.Error (LogGroups.Animation, $"CreateAnimInfo: Characer [{_debugName}] has a SkeletonAnimation for [{animType}] but no MeshRenderer");
                    return null;
                }
                var animInfo = new AnimInfo (animType, skeletonAnimation, meshRenderer, animation);
                return animInfo;
            }
        }
        return null;
    }

    private  AnimInfo GetAnimInfo (CharacterUI.Anim animType) {
        AssertNotDestroyed();
        return _animInfos[(int)animType];
    }

    public SkeletonDataAsset GetSkeletonDataAsset(CharacterUI.Anim animType) {
        AssertNotDestroyed();
        // When HasIndex rejects the index, the info is built by searching and is not stored.
        var animInfo = _animInfos.HasIndex((int)animType) ? GetAnimInfo(animType) : CreateAnimInfo(animType);
        if(animInfo == null) {
            return null;
        }

        return animInfo.skeleton.skeletonDataAsset;
    }

    private bool IsCurAnimValid () {
        AssertNotDestroyed();
        return HasAnim (_animCur);
    }

    /// <summary>
    /// Reverse lookup by linear scan; the first matching key wins.
    /// </summary>
    private static string GetNoteName (CharacterUI.AnimNote noteType) {
        foreach (var iter in ANIM_NOTES) {
            if (iter.Value == noteType) {
                return iter.Key;
            }
        }
        return null;
    }

    /// <summary>
    /// Checks only against Destroyed, so completions during InRemoveList still reach the callback.
    /// </summary>
    private void HandleAnimComplete (TrackEntry trackEntry) {
        AssertNotDestroyed (CharacterState.DestroyedState.Destroyed);
        _animCurCallback?.Invoke (CharacterUI.AnimNote.Complete);
    }

    /// <summary>
    /// Events missing from ANIM_NOTES are logged and not forwarded.
    /// </summary>
    private void HandleAnimEvent (TrackEntry trackEntry, Spine.Event animEvent) {
        AssertNotDestroyed();
        if (!ANIM_NOTES.TryGetValue (animEvent.Data.Name, out var animNote)) {
            Log.Error (LogGroups.Animation, "HandleAnimEvent: Unknown note type for Spine animation event [" + animEvent.Data.Name + "]");
            return;
        }
        _animCurCallback?.Invoke (animNote);
    }

    #endregion Animation

    #region VisualEffects

    /// <summary>
    /// Added to the character's Z for spawned VFX positions and bone attachments.
    /// </summary>
    static float _spawnVfxOffsetZ = -0.2f;
    /// <summary>
    /// Reused by FindBones, which clears it before each search.
    /// </summary>
    List<Bone> _bonesFoundCache = new List<Bone> (6);

    /// <summary>
    /// Bone world coordinates are in the skeleton's space, so they are transformed by its
    /// transform. Z comes from the character plus the offset, not from the bone.
    /// </summary>
    public override void GetVfxPositions (List<Vector3> positionsFound, VfxAtLoc.Location location) {
        AssertNotDestroyed();
        positionsFound.Clear ();
        FindBones (_bonesFoundCache, location);
        foreach (var bone in _bonesFoundCache) {
            var pos = SkeletonAnimation.transform.TransformPoint (new Vector3 (bone.worldX, bone.worldY, 0));
            pos.z = transform.position.z + _spawnVfxOffsetZ;
            positionsFound.Add (pos);
        }
    }

	/// <summary>
	/// Each matching bone gets a new follower and a VfxParent carrying the offset and facing
	/// rotation, so the prefab keeps its own local transform. A null prefab returns an empty list.
	/// The followers join _boneFollowers and so survive skeleton switches.
	/// </summary>
	public override void SpawnPersistentVFX (List<GameObject> vfxSpawned, VfxAtLoc vfxAtLoc) {
        AssertNotDestroyed();
        vfxSpawned.Clear();
        var vfxPrefab = vfxAtLoc.GetVfxPrefab(_facingDir);
        if (vfxPrefab == null) {
            return;
        }
        FindBones(_bonesFoundCache, vfxAtLoc.GetSpawnLocation());
        foreach (var b in _bonesFoundCache) {
            var boneFollower = CreateBoneFollower();
            boneFollower.SetBone(b.Data.Name);
            var vfxParent = new GameObject("VfxParent");
            vfxParent.transform.SetParent(boneFollower.transform, false);
            var vfxInst = UnityEngine.Object.Instantiate (vfxPrefab, vfxParent.transform);
            vfxParent.transform.localPosition = new Vector3(0f, 0f, _spawnVfxOffsetZ);
            vfxParent.transform.localRotation = CharacterUI.GetVfxRotation (vfxAtLoc.GetFacing(), _facingDir);
            vfxSpawned.Add (vfxInst);
        }
    }

    /// <summary>
    /// Each matching bone gets a new follower, and the transform is reparented to each in turn, so
    /// it ends under the last match. With no match the transform is left where it is.
    /// </summary>
    public void AttachToBone (Transform transform, VfxAtLoc.Location vfxAtLocLocation) {
        AssertNotDestroyed();
        FindBones (_bonesFoundCache, vfxAtLocLocation);
        foreach (var b in _bonesFoundCache) {
            var boneFollower = CreateBoneFollower ();
            boneFollower.SetBone (b.Data.Name);
            transform.SetParent (boneFollower.transform, false);
            transform.localPosition = new Vector3 (0f, 0f, _spawnVfxOffsetZ);
        }
    }

    /// <summary>
    /// Returns empty when the location has no info or bone prefix, or when no skeleton is current.
    /// </summary>
    private void FindBones (List<Bone> bonesFound, VfxAtLoc.Location location) {
        AssertNotDestroyed();
        bonesFound.Clear ();
        var bonePrefix = VfxAtLoc.GetInfo (location)?.bonePrefix;
        if (bonePrefix != null && SkeletonAnimation != null) {
            SkeletonAnimation.skeleton.FindBonesWithPrefix (bonesFound, bonePrefix);
        }
    }

	/// <summary>
	/// Created under the parent, beside the followers Setup found, and aimed at the current
	/// skeleton.
	/// </summary>
	private BoneFollower CreateBoneFollower () {
        AssertNotDestroyed();
        var go = new GameObject ("BoneCreated");
		go.transform.parent = transform.parent;
		go.transform.localPosition = Vector3.zero;
		var boneFollower = go.AddComponent<BoneFollower>();
		boneFollower.SkeletonRenderer = SkeletonAnimation;
        _boneFollowers.Add (boneFollower);

		return boneFollower;
	}

	#endregion VisualEffects


    #region Destroyed Interface

    /// <summary>
    /// A state that is not strictly later is logged, and the cleanup and the store still happen.
    /// </summary>
    public override void SetDestroyedState(CharacterState.DestroyedState destroyedState) {
        Log.Assert(destroyedState > this.destroyedState, LogGroups.Engine,
                    $"Error: CharacterUIMeshSpine.SetDestroyedState: {_debugName}: Current destroyed state {this.destroyedState}, " +
                    $"New destroyed state {destroyedState}");

        CleanUp();
        this.destroyedState = destroyedState;
    }

    public override void SetAllowDestroyedAccess(bool allow) {
        allowDestroyedAccess = allow;
    }

    /// <summary>
    /// The default threshold is InRemoveList; HandleAnimComplete passes Destroyed to allow
    /// InRemoveList. InRemoveList is reported unless access is allowed, and Destroyed is reported
    /// regardless.
    /// </summary>
    public override void AssertNotDestroyed(CharacterState.DestroyedState destroyedStateNotAllowed = CharacterState.DestroyedState.InRemoveList) {
        if (destroyedState >= destroyedStateNotAllowed) {
            if (destroyedState != CharacterState.DestroyedState.InRemoveList || !allowDestroyedAccess) {
                CharacterState.SendNotDestoyedError($"Error: CharacterUIMeshSpine.AssertNotDestroyed: {_debugName}: destroyed state {destroyedState}"
                                                                    + $"{Environment.NewLine}{Environment.NewLine}"
                                                                    + $"{CoroutineController.CurrentExecuting}{Environment.NewLine}");
            }
        }
    }

    #endregion   Destroyed Interface

    /// <summary>
    /// Tweens read through the getter and write through the setter on every step; each write is
    /// pushed to the current renderer.
    /// </summary>
    public float MaterialDissolveAmount
    {
      get
      {
        AssertNotDestroyed (CharacterState.DestroyedState.InRemoveList);
        return _matProps.GetFloat (_matPropIdDissolveAmount);
      } 
      set
      {
        _matProps.SetFloat (_matPropIdDissolveAmount, value);
        MeshRenderer?.SetPropertyBlock (_matProps);
      }
    }

    /// <summary>
    /// Resolved through _animCur on each access, so it changes with every skeleton switch and is
    /// null before any animation plays.
    /// </summary>
    public SkeletonAnimation SkeletonAnimation {
        get {
            AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            return GetAnimInfo(_animCur)?.skeleton;
        }
    }

    public MeshRenderer MeshRenderer {
        get {
            AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            return GetAnimInfo(_animCur)?.meshRenderer;
        }
    }

    public Mesh Mesh {
        get {
            AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            return GetAnimInfo(_animCur)?.mesh;
        }
    }

    /// <summary>
    /// Like the other Material* setters, this writes the block and pushes it only to the current
    /// renderer. Other skeletons pick up the value when PlayAnim activates them.
    /// </summary>
    public Color MaterialColor {
        get {
            AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            return _matProps.GetColor(_matPropIdColor);
        }
        set {
            _matProps.SetColor(_matPropIdColor, value);
            MeshRenderer?.SetPropertyBlock (_matProps);
        }
    }

    public Color MaterialTintColor {
        get {
            AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            return _matProps.GetColor(_matPropIdTintColor);
        }
        set {
            _matProps.SetColor(_matPropIdTintColor, value);
            MeshRenderer?.SetPropertyBlock(_matProps);
        }
    }

    public float MaterialGrayscale {
        get {
            AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            return _matProps.GetFloat(_matPropIdGrayscale);
        }
        set {
            _matProps.SetFloat(_matPropIdGrayscale, value);
            MeshRenderer?.SetPropertyBlock(_matProps);
        }
    }
}
}
