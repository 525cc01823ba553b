/*
 * Drives the on-screen presentation of one battle character, turning CharacterState changes into
 * animation, UI and VFX. Setup must run first: it stores the state and managers, sets up the child
 * mesh (which fills _meshBounds), then places the VFX anchors, fills the health bar and icons, and
 * decides whether to show googly eyes. Later calls such as ApplyStateToUI, AddStatusEffect and
 * RemoveStatusEffect rebuild the icon rows, spawn one-shot VFX through the GameVFXManager pool,
 * and keep looping persistent VFX in a dictionary keyed by status id. Each particle system placed
 * under the character is tracked in attachedParticleSystems, so UpdateVfxSortingOrder can renumber
 * it whenever the mesh's sorting order or layer changes. DetachNonLoopingVfx and
 * OnDestroyReleasePooledVfx hand these systems back before the character goes away, and many
 * methods begin with AssertNotDestroyed, which reports an error once SetDestroyedState has moved
 * past the allowed state.
 */
#define LANSALIX_LOGGING_ENABLED // Shows VERBOSE log statements

using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Passes itself as the anchor argument to PopupNotificationManager.ShowNotification, and keeps the
/// per-source last notification times and notification position that belong to that role.
/// </summary>
public sealed class CharacterUI : MonoBehaviour, PopupNotificationManager.NotificationAnchor
{
    // Animation
    public enum Anim { None, Idle, Attack, HitReact, Idle_Relentless, Attack_Spell, Death }; // Used in code
    /// <summary>
    /// Notes reach OnAnimEvent, which forwards each one with its params to every AnimEventFx found
    /// under this object; Complete also arrives through mesh PlayAnim callbacks, where it is used
    /// to return to the idle loop.
    /// </summary>
    public enum AnimNote { None, AttackHits, Complete, VfxLinesStart, VfxLinesStop, WindupStart, StatusEffectFirstAdded, StatusEffectLastRemoved, StatusEffectAdded, HellforgedVariant, TakeDamage, BossSpellCast } // Matches animation events

    // Sorting
    public static readonly SortingLayers[] CharacterSortingLayers = new[]
    {
        SortingLayers.CharacterBackground,
        SortingLayers.CharacterMovingBack,
        SortingLayers.Default,
        SortingLayers.CharacterForeground,
    };
    // Global before character
    public static int NumSortOrdersBehindChar = 2;
    // Don't show VFX on top of other characters
    public static int NumSortOrdersInFrontOfChar = 2;
    /// <summary>
    /// Each character owns a band of sorting orders made of 2 behind, the character itself and 2 in
    /// front, so 2 + 1 + 2 = 5. SetSortingOrder multiplies a room index by this width, and
    /// GetVfxLocalSortOrder wraps VFX orders back into the band.
    /// </summary>
    public static int NumSortOrdersPerChar = NumSortOrdersBehindChar + 1 + NumSortOrdersInFrontOfChar; // total size of the sorting orders in a character
    public static int MinCharAndVfxSortingOrder = -51; // to get DamageNumber below dragging card
    /// <summary>
    /// Static initializers run in textual order, so this already sees the earlier values: 2 + 5 =
    /// 7.
    /// </summary>
    public static int MaxCharAndVfxSortingOrder = NumSortOrdersInFrontOfChar + NumSortOrdersPerChar;
    // We can increase the TopAllMeshSortingOrder to -1 if we want the Attack displayer to remain over CHaracters.
    public static int TopAllMeshSortingOrder = MaxCharAndVfxSortingOrder + NumSortOrdersBehindChar + 1;
    // We can increase the TopAllInnerCharsSortingOrder to 4 (NumSortOrdersInFrontOfChar) if we want the Attack displayer to remain over CHaracters.
    public static int TopAllInnerCharsSortingOrder = 0;
    /// <summary>
    /// Global lower bound, copied from MinCharAndVfxSortingOrder, which is -51.
    /// </summary>
    public static int MinSortingOrder = MinCharAndVfxSortingOrder; // lowest global (not per character) order
    /// <summary>
    /// TopAllMeshSortingOrder works out to 7 + 2 + 1 = 10, so this global upper bound is 10 + 2 =
    /// 12.
    /// </summary>
    public static int MaxSortingOrder = TopAllMeshSortingOrder + NumSortOrdersInFrontOfChar; // One element in front of the element with the highest TopAll SortingOrder

    /// <summary>
    /// Only Monsters and Heroes have a format, so for any other team Setup leaves cheatIdText
    /// unchanged. CheatId fills the {0} slot, so CheatId 3 on the Heroes team reads P3.
    /// </summary>
    private static readonly Dictionary<Team.Type, string> TeamToCheatFormatString = new Dictionary<Team.Type, string>()
    {
        { Team.Type.Monsters, "E{0}" },
        { Team.Type.Heroes, "P{0}" }
    };

    /// <summary>
    /// Visual scale for each size step away from the character's base size, indexed by the absolute
    /// step difference. Index 0 means no change, larger differences clamp to the last entry
    /// (1.687), and UpdateCharacterSize takes the reciprocal when the character shrinks.
    /// </summary>
    static readonly float[] CharacterSizeScales = new float[] { 1, 1.325f, 1.5f, 1.55f, 1.6f, 1.625f, 1.65f, 1.67f, 1.68f, 1.685f, 1.687f };


    /// <summary>
    /// Offset handed, together with googlyEyesSortingOrderTweak, to each
    /// GooglyEyes.BringLayersForward call in Setup.
    /// </summary>
    [SerializeField]
    Vector3 googlyEyesOffset = Vector3.zero;

    /// <summary>
    /// Returned by GetTeleportSeparationDist; ShouldUseTeleportSeparationDist tells callers whether
    /// to use it.
    /// </summary>
    [SerializeField] // specified teleport separation distance
    float teleportSeparationDist = 5.0f;

    /// <summary>
    /// Persistent VFX per status id. An entry is created on the first add, deactivated rather than
    /// destroyed when the effect's VFX is removed, and reactivated on a later add; its stackSize
    /// decides when StatusEffectFirstAdded is sent.
    /// </summary>
    Dictionary<string, PersistentVfx> statusEffectPersistentVFX = new Dictionary<string, PersistentVfx>();

    /// <summary>
    /// Local position captured in Setup. Idle, the hit-react return move and MoveToForeground snap
    /// or tween back to it.
    /// </summary>
    private Vector3 displayLocalOffset = Vector3.zero;
    /// <summary>
    /// Character name, used only in log and assert messages.
    /// </summary>
    string debugName = string.Empty;
    /// <summary>
    /// Scratch list reused for spawn positions; each GetVfxPositions call clears it, so its
    /// contents are valid only until the next call.
    /// </summary>
    List<Vector3> vfxPositionsCache = new List<Vector3>(6);
    /// <summary>
    /// Every particle system with a renderer placed under this character. Entries are pruned once
    /// their renderer is gone or is no longer a descendant of this transform.
    /// </summary>
    List<AttachedParticleSystem> attachedParticleSystems = new List<AttachedParticleSystem>(16);

    /// <summary>
    /// Trigger icon views from the last RefreshIcons. Index i matches triggerDisplayTypes[i], and
    /// PlayTriggerVFX depends on that.
    /// </summary>
    List<DisplayIconUI> triggerDisplayUIs = new List<DisplayIconUI>(0);
    /// <summary>
    /// Scratch lists that every RefreshIcons call rebuilds from scratch.
    /// </summary>
    List<StatusEffectsDisplayData.IconDisplayData> iconsToDisplay = new List<StatusEffectsDisplayData.IconDisplayData>(4);
    List<StatusEffectsDisplayData.IconDisplayData> triggersToDisplay = new List<StatusEffectsDisplayData.IconDisplayData>(4);
    /// <summary>
    /// Trigger type of each trigger icon, kept in the same order as triggersToDisplay so that an
    /// index found here selects the matching view.
    /// </summary>
    List<CharacterTriggerData.Trigger> triggerDisplayTypes = new List<CharacterTriggerData.Trigger>(0);

    /// <summary>
    /// GooglyEyes components attached in Setup; UpdateVfxSortingOrder re-sorts them along with the
    /// character.
    /// </summary>
    List<GooglyEyes> _googlyEyeComps = new List<GooglyEyes>(2);

    /// <summary>
    /// Disabled in Setup when a CharacterUIMeshBase child exists, because the mesh draws the
    /// character instead. Its sprite bounds still supply the fallback notification position.
    /// </summary>
    [Header("Primary Components and Values")]
    [SerializeField] private SpriteRenderer spriteRenderer = null;
    /// <summary>
    /// Receives the state's animator controller in Setup, but only when the state provides one.
    /// </summary>
    [SerializeField] private Animator animator = null;
    /// <summary>
    /// Setup points its world camera at the game camera.
    /// </summary>
    [SerializeField] private Canvas detailsRootCanvas = null;
    /// <summary>
    /// Its alpha fades the whole details UI (SetDetailsAlpha, HideDetails, DoDissolve), and its
    /// blocksRaycasts flag gates input (SetInteractable).
    /// </summary>
    [SerializeField] private CanvasGroup detailsRootCanvasGroup = null;
    /// <summary>
    /// Scaled by SetScale, which also moves it so the bottom of the mesh keeps its height.
    /// </summary>
    [SerializeField] private Transform scaleTransform = null;
    /// <summary>
    /// Parent of the GooglyEyes components. It is attached to a bone and activated only when the
    /// checks in Setup pass.
    /// </summary>
    [SerializeField] private Transform googlyEyes = null;
    /// <summary>
    /// Prefab switch that keeps googly eyes off whatever the save setting says.
    /// </summary>
    [SerializeField] private bool disableGooglyEyes = false;
	/// <summary>
	/// Sorting tweak handed to each GooglyEyes.BringLayersForward call.
	/// </summary>
	[SerializeField] private int googlyEyesSortingOrderTweak = 0;
    /// <summary>
    /// Hidden in Setup; SetVariant shows it only for the Hellforged variant, and only when asked
    /// to.
    /// </summary>
    [SerializeField] private Transform hellforgedVariantEyes = null;

    /// <summary>
    /// Used only to clear hover state in UnhoverCharacterStats, which skips null entries.
    /// </summary>
    [Header("Stats UI")]
    [SerializeField] private List<CharacterStatUISelectable> statUIs;
    /// <summary>
    /// Switched to its alternative dimensions when the room is at capacity, except for the outer
    /// train boss, and shown or hidden along with the character in SetVisible.
    /// </summary>
    [SerializeField] private TransformResizer statsResizer = null;

    /// <summary>
    /// Filled by UpdateBasicAbility and shown or hidden with the stats display flag.
    /// </summary>
    [SerializeField] private PrimaryAbilityDisplay primaryAbilityDisplay = null;
    [SerializeField] private HealthBarUI healthBarUI = null;
    /// <summary>
    /// Row for status effect icons, room modifier icons and displayable triggers that are not
    /// classed as trigger icons.
    /// </summary>
    [SerializeField] private LayoutGroup statusEffectIconContainer = null;
    /// <summary>
    /// Row for trigger icons. Its visibility follows the status icons info flag, not the stats
    /// flag.
    /// </summary>
    [SerializeField] private LayoutGroup triggerIconContainer = null;

    /// <summary>
    /// ToggleAscendDescendPreview shows this for a positive room delta and moveDescendDisplay for a
    /// negative one, so zero hides both; either field may be left unset.
    /// </summary>
    [SerializeField] private GameObject moveAscendDisplay = null;
    [SerializeField] private GameObject moveDescendDisplay = null;

    [SerializeField] private Image keyboardViewingIndicator = null;

    /// <summary>
    /// cheatIdRoot is shown by DisplayCheatIds; cheatIdText is set in Setup from
    /// TeamToCheatFormatString.
    /// </summary>
    [Header("Cheat UI")]
    [SerializeField] Image cheatIdRoot = null;
    [SerializeField] TextMeshProUGUI cheatIdText = null;

    [Header("Anchors")]
    [SerializeField] private RectTransform tooltipsAnchor = null;
    [SerializeField] private RectTransform chatterAnchor = null;
    // Vfx position is in local space
    [SerializeField] private Transform vfxTopAnchor = null;
    /// <summary>
    /// Reference point for both side anchors, and the fallback position for VFX whose location is
    /// missing.
    /// </summary>
    [SerializeField] private Transform vfxCenterAnchor = null;
    /// <summary>
    /// Supplies the y coordinate for both bottom side anchors.
    /// </summary>
    [SerializeField] private Transform vfxBottomAnchor = null;
    // Vfx which emanate from the character in the direction they face
    [SerializeField] private Transform vfxSideFwdAnchor = null;
    /// <summary>
    /// SetupAnchors always rebuilds this from the side-forward anchor's x and z and the bottom
    /// anchor's y.
    /// </summary>
    [SerializeField] private Transform vfxSideFwdBottomAnchor = null;
    // Vfx which emanate from the character opposite to the direction they face
    [SerializeField] private Transform vfxSideBackAnchor = null;
    /// <summary>
    /// SetupAnchors always rebuilds this from the side-back anchor's x and z and the bottom
    /// anchor's y.
    /// </summary>
    [SerializeField] private Transform vfxSideBackBottomAnchor = null;

    /// <summary>
    /// When false, SetupAnchors computes the side anchor from the mesh bounds instead of keeping
    /// the prefab placement.
    /// </summary>
    [Header("Prefab Options")]
    [SerializeField] private bool usePrefabPlacementOfSideFwdAnchor = false;
    [SerializeField] private bool usePrefabPlacementOfSideBackAnchor = false;
    [SerializeField] private bool useTeleportSeparationDist = false; // whether to separate characters during movement
    /// <summary>
    /// Last notification time per source; GetLastNotificationTime inserts 0 for a source it has not
    /// seen.
    /// </summary>
    Dictionary<PopupNotificationUI.Source, float> lastNotificationTimes = new Dictionary<PopupNotificationUI.Source, float>(); // The last time a notification was used
    /// <summary>
    /// Scratch list reused by GetNotificationPosition.
    /// </summary>
    private List<Vector3> notificationPositions = new List<Vector3>();
    public float GetLastNotificationTime(PopupNotificationUI.Source source)
    {
        // For an unknown source, TryGetValue sets this to 0 and the source is recorded with 0, so
        // the first query for a source returns 0.
        float lastNotificationTime = 0f;
        if (!lastNotificationTimes.TryGetValue(source, out lastNotificationTime))
        {
            lastNotificationTimes.Add(source, 0f);
        }

        return lastNotificationTime;
    }

    public void SetLastNotificationTime(PopupNotificationUI.Source source, float time)
    {
        // Overwrites an existing entry or adds a new one.
        lastNotificationTimes[source] = time;
    }

    PopupNotificationManager popupNotificationManager; // Provided by RoomUI during setup.
    /// <summary>
    /// Supplies icon display data, tooltip inputs and the trigger-icon classification used by
    /// RefreshIcons.
    /// </summary>
    StatusEffectManager statusEffectManager;
    AnimEventFx[] _animEventFxs; //Contains components with animation event callbacks in children
    /// <summary>
    /// Filled by the mesh's Setup; SetupAnchors and SetScale read it.
    /// </summary>
    Bounds _meshBounds; //Mesh can only be accessed after MeshRenderer.Awake
    /// <summary>
    /// Sequence built by DoDissolve. CleanUp kills it, and so does each new DoDissolve, so only one
    /// runs at a time.
    /// </summary>
    Sequence _virtualTween;
    SoundManager soundManager;
    GameVFXManager vfxManager;
    SceneVFXManager sceneVfxManager;
    SaveManager saveManager;

    /// <summary>
    /// Facing read from the state in Setup. A negative value swaps the side anchors and turns
    /// Forward-facing VFX 180 degrees around y.
    /// </summary>
    float _facingDir;
    /// <summary>
    /// Set from the state in Setup or by SetPyreHeart. It hides room modifier and trigger icons,
    /// filters status effects, rescales attack VFX speed and forces the Default sorting layer.
    /// </summary>
    bool _isPyreHeart;
    /// <summary>
    /// Read by GetVfxAnchor, DetachNonLoopingVfx, UpdateVfxSortingOrder, OnAnimEvent and
    /// GetIdleAnim, so Setup or PlayIdleWithoutSetup must assign it first.
    /// </summary>
    CharacterState _characterState;
    /// <summary>
    /// Advanced only through SetDestroyedState; AssertNotDestroyed compares against it.
    /// </summary>
    CharacterState.DestroyedState destroyedState = CharacterState.DestroyedState.None;
    /// <summary>
    /// When true, being in the InRemoveList state alone does not make AssertNotDestroyed report.
    /// </summary>
    bool allowDestroyedAccess;

    LansaLix.CharacterUIMeshBase _characterMesh;
    /// <summary>
    /// Looks up the child mesh on first access and caches it. The result can be null when there is
    /// no such child, which Setup checks before use, and every access also runs the destroyed
    /// check.
    /// </summary>
    LansaLix.CharacterUIMeshBase characterMesh
    {
        get
        {
            AssertNotDestroyed();
            if (_characterMesh == null)
            {
                _characterMesh = GetComponentInChildren<LansaLix.CharacterUIMeshBase>();
            }
            return _characterMesh;
        }
    }

    void OnDestroy()
    {
        // Tweens are killed without completing before pooled VFX are released, so their OnComplete
        // callbacks do not run on this object.
        CleanUp();
        OnDestroyReleasePooledVfx(); // Especially useful when using the CharacterDetailsPopUp (do a console command to quickly see what was missed)
    }

    /// <summary>
    /// Must run before any call that reads the cached state or managers. Mesh setup comes before
    /// SetupAnchors because the anchors read _meshBounds, and statusEffectManager and saveManager
    /// are stored before RefreshIcons because it uses both.
    /// </summary>
    public void Setup(CharacterState characterState, StatusEffectManager statusEffectManager, PopupNotificationManager popupNotificationManager,
        GameVFXManager vfxManager, SceneVFXManager sceneVfxManager, RoomManager roomManager, SoundManager soundManager, SaveManager saveManager,
        Camera gameCamera)
    {
        Log.Verbose(LogGroups.Gameplay, $"Running CharacterUI.Setup for {characterState}");

        AssertNotDestroyed();
        debugName = characterState.ToString();
        _characterState = characterState;
        _facingDir = characterState.GetFacing();
        _isPyreHeart = characterState.IsPyreHeart();
        this.popupNotificationManager = popupNotificationManager;
        this.statusEffectManager = statusEffectManager;
        this.vfxManager = vfxManager;
        this.sceneVfxManager = sceneVfxManager;
        this.soundManager = soundManager;
        this.saveManager = saveManager;

        detailsRootCanvas.worldCamera = gameCamera;

        // Collected once here; OnAnimEvent returns early while this is still null.
        _animEventFxs = GetComponentsInChildren<AnimEventFx>();

        // When a child mesh exists, it takes over drawing and fills _meshBounds. Without one, the
        // bounds keep their default and the SpriteRenderer stays enabled.
        if (characterMesh != null)
        {
            characterMesh.Setup(characterState.GetSprite(), true, characterState.GetFacing(), debugName, out _meshBounds);
            spriteRenderer.enabled = false;
        }
        // Captured after the mesh setup and before any tween moves the transform, so it holds the
        // rest position.
        displayLocalOffset = transform.localPosition;

        if (characterState.GetAnimatorController() != null)
        {
            animator.runtimeAnimatorController = characterState.GetAnimatorController();
        }

        SetupAnchors();
        SetDetailsAlpha(1.0f);
        // Also applies the size scale; both steps are skipped in preview mode.
        UpdateBasicAbility(characterState);

        healthBarUI.Setup(characterState);
        RefreshIcons(characterState);
        // roomManager may be null, in which case SetRimLights receives null and does nothing.
        SetRimLights(roomManager?.GetRimLights());

        // Registers the particle systems already in the prefab as not allowed in front of
        // everything, then renumbers their sorting orders.
        AddAttachedParticleSystems(transform, false);

        string cheatString;
        if (TeamToCheatFormatString.TryGetValue(characterState.GetTeamType(), out cheatString))
        {
            cheatIdText.SetText(string.Format(cheatString, characterState.CheatId));
        }

        // add the googly eyes
        _googlyEyeComps.Clear();
        // Googly eyes need the prefab switch off, a character that is not the Pyre Heart and the
        // save setting on; even then they are shown only in battle.
        bool showGooglyEyes = !disableGooglyEyes && characterState != null && !characterState.IsPyreHeart() && saveManager != null && saveManager.ShowGooglyEyes();
        if (showGooglyEyes && saveManager.IsInBattle())
        {
            // Only a CharacterUIMeshSpine mesh can attach the eyes to a bone. For any other mesh
            // the cast yields null, no attach happens and the eyes keep their prefab placement.
            LansaLix.CharacterUIMeshSpine meshSpine = characterMesh as LansaLix.CharacterUIMeshSpine;
            meshSpine.OrNull()?.AttachToBone(googlyEyes, VfxAtLoc.Location.BoneStatusEffectSlot1);
            // Each GooglyEyes gets a gravity bias from the team and is brought forward, then is
            // kept so later sorting updates can reach it.
            foreach (GooglyEyes comp in googlyEyes.GetComponentsInChildren<GooglyEyes>())
            {
                comp.SetGravityBias(characterState.GetTeamType());
                comp.BringLayersForward(googlyEyesOffset, googlyEyesSortingOrderTweak);
                _googlyEyeComps.Add(comp);
            }
            googlyEyes.gameObject.SetActive(true);
        }
        else
        {
            googlyEyes.gameObject.SetActive(false);
        }
        // Variant eyes always start hidden; SetVariant may show them.
        hellforgedVariantEyes.gameObject.SetActive(false);
    }

    void CleanUp()
    {
        // Kills tweens on this transform and the dissolve sequence without completing them, so
        // their OnComplete callbacks do not fire. OnDestroy and SetDestroyedState both call this.
        transform.DOKill(false);
        _virtualTween?.Kill(false);
    }

    // Use this if you don't want to perform a CharacterState.Setup (not common)
    public void PlayIdleWithoutSetup(CharacterState characterState)
    {
        // Sets only the state and the mesh, then hides the details UI and loops idle; GetIdleAnim
        // reads _characterState, so that is assigned first. Any exception is caught and the
        // details are hidden again instead of the error propagating.
        AssertNotDestroyed();
        debugName = characterState.ToString();
        _characterState = characterState;
        try
        {
            if (characterMesh != null)
            {
                characterMesh.Setup(characterState.GetSprite(), true, characterState.GetFacing(), debugName, out _meshBounds);
                spriteRenderer.enabled = false;
            }

            HideDetails();
            DoIdleAnimation();
        }
        catch (System.Exception)
        {
            HideDetails();
        }
    }

    private void SetupAnchors()
    {
        // Places the side anchors at the center anchor shifted by the mesh bounds' x extremes.
        // Example: center x 2, min -0.8 and max 1.1 give forward 3.1 and back 1.2; when the facing
        // is negative the two swap, so forward becomes 1.2.
        AssertNotDestroyed();
        if (!usePrefabPlacementOfSideFwdAnchor)
        {
            Vector3 sideFwdPosition = vfxCenterAnchor.transform.position;
            sideFwdPosition.x += _meshBounds.max.x;
            vfxSideFwdAnchor.transform.position = sideFwdPosition;
        }

        if (!usePrefabPlacementOfSideBackAnchor)
        {
            Vector3 sideBackPosition = vfxCenterAnchor.transform.position;
            sideBackPosition.x += _meshBounds.min.x;
            vfxSideBackAnchor.transform.position = sideBackPosition;
        }

        // The swap also applies to anchors kept at their prefab placement.
        if (_facingDir < 0)
        {
            // swap them. The backwards facing one uses the front VFX
            Vector3 temp = vfxSideFwdAnchor.transform.position;
            vfxSideFwdAnchor.transform.position = vfxSideBackAnchor.transform.position;
            vfxSideBackAnchor.transform.position = temp;
        }

        // Computed after the swap, so the bottom anchors follow the final side positions.
        vfxSideFwdBottomAnchor.transform.position = new Vector3(vfxSideFwdAnchor.transform.position.x, vfxBottomAnchor.transform.position.y, vfxSideFwdAnchor.transform.position.z);
        vfxSideBackBottomAnchor.transform.position = new Vector3(vfxSideBackAnchor.transform.position.x, vfxBottomAnchor.transform.position.y, vfxSideBackAnchor.transform.position.z);
    }

    public SpriteRenderer GetSpriteRenderer()
    {
        AssertNotDestroyed();
        return spriteRenderer;
    }

    public RectTransform GetTooltipsAnchor()
    {
        AssertNotDestroyed();
        return tooltipsAnchor;
    }

    public RectTransform GetChatterAnchor()
    {
        AssertNotDestroyed();
        return chatterAnchor;
    }

    public Vector3 GetDisplayLocalOffset()
    {
        AssertNotDestroyed();
        return displayLocalOffset;
    }

    public Vector3 GetNotificationPosition()
    {
        // Uses the center anchor when one exists. Otherwise it falls back to a point above the
        // transform by half the sprite's vertical extent, so extents.y 2 gives a point 1 unit up.
        AssertNotDestroyed();
        GetVfxPositions(notificationPositions, VfxAtLoc.Location.CharacterCenter);
        return notificationPositions.Count > 0 ? notificationPositions[0] :
            transform.position + new Vector3(0f, spriteRenderer.sprite.bounds.extents.y / 2f, 0f);
    }

    public PrimaryAbilityDisplay GetPrimaryAbilityDisplay()
    {
        AssertNotDestroyed();
        return primaryAbilityDisplay;
    }

    public HealthBarUI GetHealthBarUI()
    {
        AssertNotDestroyed();
        return healthBarUI;
    }

    public void SetShowMaxAttack(CharacterState state, bool show)
    {
        AssertNotDestroyed();
        // The max attack display appears only when it is requested and the character has the buff
        // or debuff status; otherwise the flag is forced to false.
        show &= state.HasStatusEffect("buff") || // buff or...
                    state.HasStatusEffect("debuff"); // debuff

        this.GetPrimaryAbilityDisplay().SetShowMaxAttack(show);
    }

    public void SetPyreHeart()
    {
        // Affects later icon refreshes, attack VFX timing and sorting layer choices; nothing
        // already shown is refreshed here.
        AssertNotDestroyed();
        _isPyreHeart = true;
    }

    public void SetVariant(CharacterState.Variant variant, bool activateHellforgedEyes)
    {
        // For Hellforged, the variant eyes are attached to the status slot bone when the mesh is
        // the bone-capable type. They are shown only if activateHellforgedEyes is set, and the
        // HellforgedVariant note goes to the AnimEventFx children.
        characterMesh.OrNull()?.SetVariant(variant);

        if (variant == CharacterState.Variant.Hellforged)
        {
            (characterMesh as LansaLix.CharacterUIMeshSpine).OrNull()?.AttachToBone(hellforgedVariantEyes, VfxAtLoc.Location.BoneStatusEffectSlot1);
            hellforgedVariantEyes.gameObject.SetActive(activateHellforgedEyes);
            OnAnimEvent(AnimNote.HellforgedVariant);
        }
    }

    private Transform GetVfxAnchor(VfxAtLoc.Location location)
    {
        // Recruited units get their side locations mirrored, so a forward request returns the back
        // anchor and the reverse; top, center and bottom are unaffected. Any location not listed
        // in the switches returns null.
        AssertNotDestroyed();
        if (_characterState.IsRecruitedUnit)
        {
            switch (location)
            {
                case VfxAtLoc.Location.CharacterSideFwdCenter: // becomes characterSideBackCenter
                    return vfxSideBackAnchor.OrNull();
                case VfxAtLoc.Location.CharacterSideFwdBottom: // becomes characterSideBackBottom
                    return vfxSideBackBottomAnchor.OrNull();
                case VfxAtLoc.Location.CharacterSideBackCenter: // becomes characterSideFwdCenter
                    return vfxSideFwdAnchor.OrNull();
                case VfxAtLoc.Location.CharacterSideBackBottom: // becomes characterSideFwdBottom
                    return vfxSideFwdBottomAnchor.OrNull();
            }
        }

        switch (location)
        {
            case VfxAtLoc.Location.CharacterTop:
                return vfxTopAnchor.OrNull();
            case VfxAtLoc.Location.CharacterCenter:
                return vfxCenterAnchor.OrNull();
            case VfxAtLoc.Location.CharacterBottom:
                return vfxBottomAnchor.OrNull();
            case VfxAtLoc.Location.CharacterSideFwdCenter:
                return vfxSideFwdAnchor.OrNull();
            case VfxAtLoc.Location.CharacterSideFwdBottom:
                return vfxSideFwdBottomAnchor.OrNull();
            case VfxAtLoc.Location.CharacterSideBackCenter:
                return vfxSideBackAnchor.OrNull();
            case VfxAtLoc.Location.CharacterSideBackBottom:
                return vfxSideBackBottomAnchor.OrNull();
        }

        return null;
    }

    // Returns 0, 1 or multiple positions for VFX spawning
    public void GetVfxPositions(List<Vector3> positionsFound, VfxAtLoc.Location location)
    {
        // Clears the output first, so an unmatched location yields an empty list. Absolute
        // character locations add at most one anchor position. Bone locations go to the mesh,
        // which may add several. An absolute location without an anchor does not fall through to
        // the bone branch.
        AssertNotDestroyed();
        positionsFound.Clear();

        // Place in anchor locations on the character model
        if (location.HasAttributes(VfxAtLoc.LocAttr.Character | VfxAtLoc.LocAttr.Absolute))
        {
            Transform vfxAnchor = GetVfxAnchor(location);
            if (vfxAnchor != null)
            {
                positionsFound.Add(vfxAnchor.position);
                return;
            }
        }

        // Place on bones belonging to the filled in mesh/anim rig/version (Spine). The mesh version can place on multiple bones
        else if (location.HasAttributes(VfxAtLoc.LocAttr.Character | VfxAtLoc.LocAttr.Bone))
        {
            characterMesh?.GetVfxPositions(positionsFound, location);
            return;
        }
    }

    // Chooses the positions and the alignment for a projectile
    public Vector3 GetProjectileStartPt(VfxAtLoc.Location startLoc)
    {
        // Takes the first position found. With none, it logs and uses the forward side anchor,
        // which for recruited units resolves to the back anchor because GetVfxAnchor mirrors it.
        AssertNotDestroyed();
        GetVfxPositions(vfxPositionsCache, startLoc);
        if (vfxPositionsCache.Count > 0)
        {
            return vfxPositionsCache[0];
        }

        Log.Warning(LogGroups.Animation, $"CharacterUI.GetProjectileStartPt: {debugName} didn't find bone {startLoc}.  Using CharacterSideFwdCenter.");
        return GetVfxAnchor(VfxAtLoc.Location.CharacterSideFwdCenter).position;
    }

    // Chooses the positions and the alignment for a projectile
    public Vector3 GetProjectileHitPt()
    {
        // Always the center anchor, whatever location a projectile started from.
        AssertNotDestroyed();
        return GetVfxAnchor(VfxAtLoc.Location.CharacterCenter).position;
    }

    public Vector3 GetDefaultSpriteOffsets(Sprite sprite)
    {
        // Gives a point 70 percent of the sprite's half height above the origin: extents.y 1.5
        // gives y 1.05.
        AssertNotDestroyed();
        return new Vector3(0.0f, 0.7f * sprite.bounds.extents.y, 0.0f);
    }

    /// <summary>
    /// gets whether to use a special teleport sepration distance
    /// </summary>
    public bool ShouldUseTeleportSeparationDist()
    {
        AssertNotDestroyed();
        return useTeleportSeparationDist;
    }

    /// <summary>
    /// special teleport separation distance
    /// </summary>
    public float GetTeleportSeparationDist()
    {
        AssertNotDestroyed();
        return teleportSeparationDist;
    }

    void UpdateBasicAbility(CharacterState characterState)
    {
        // Skipped in preview mode. Otherwise it refreshes the ability display and the size scale
        // together, so a multistrike change or a state apply also rescales the character.
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        primaryAbilityDisplay.Set(characterState);
        UpdateCharacterSize(characterState);
    }

    public void RefreshIcons(CharacterState characterState)
    {
        // Rebuilds both icon lists from scratch. Room modifiers, triggers and spawner-card
        // triggers are collected only for characters that are not the Pyre Heart; status effects
        // are gathered for every character in the manager's data order, with Pyre Heart filtering
        // applied and armor skipped.
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        iconsToDisplay.Clear();
        triggersToDisplay.Clear();
        triggerDisplayTypes.Clear();

        if (!_isPyreHeart) // Don't show icons on Pyrehear in the character details popup
        {
            foreach (IRoomStateModifier roomModifier in characterState.GetRoomStateModifiers())
            {
                StatusEffectsDisplayData.IconDisplayData iconDisplay = statusEffectManager.GetIconDisplayData(roomModifier);
                iconDisplay.tooltipContent = TooltipUI.GetRoomModifierOnCharacterContent(roomModifier, characterState, statusEffectManager);
                iconsToDisplay.Add(iconDisplay);
            }

            foreach (CharacterTriggerState trigger in characterState.GetTriggers())
            {
                // Displayable triggers are split: those the manager classes as trigger icons go to
                // the trigger row with their type recorded at the same index, and the rest join
                // the status icon row.
                if (trigger.ShouldDisplayOnCharacter())
                {
                    StatusEffectsDisplayData.IconDisplayData iconDisplay = statusEffectManager.GetIconDisplayData(trigger);
                    iconDisplay.tooltipContent = TooltipUI.GetTriggerOnCharacterContent(characterState, trigger, statusEffectManager, statusEffectManager.GetRelicManager(), saveManager);

                    if (statusEffectManager.ShouldDisplayAsTriggerIcon(trigger))
                    {
                        triggersToDisplay.Add(iconDisplay);
                        triggerDisplayTypes.Add(trigger.GetTrigger());
                    }
                    else
                    {
                        iconsToDisplay.Add(iconDisplay);
                    }
                }
            }

            CardState spawnerCard = characterState.GetSpawnerCard();
            if (spawnerCard != null)
            {
                foreach (CardTriggerEffectState trigger in spawnerCard.GetTriggers())
                {
                    StatusEffectsDisplayData.IconDisplayData iconDisplay = statusEffectManager.GetIconDisplayData(trigger);
                    // Spawner-card trigger icons are flagged as not silenceable before the icon
                    // check, so the flag holds for every icon this loop adds.
                    iconDisplay.cannotBeSilenced = true;

                    if (iconDisplay.iconSprite == null) // Don't show triggers with no icon
                    {
                        continue;
                    }

                    iconDisplay.tooltipContent = TooltipUI.GetCardTriggerTooltipContent(trigger, true, null);
                    triggersToDisplay.Add(iconDisplay);
                    // Records the associated character trigger so this index matches the view
                    // added just above, which PlayTriggerVFX relies on.
                    triggerDisplayTypes.Add(trigger.GetTrigger().GetAssociatedCharacterTrigger().Value);
                }
            }
        }

        foreach (StatusEffectData statusEffectData in statusEffectManager.GetAllStatusEffectsData().GetStatusEffectData())
        {
            if (_isPyreHeart && !statusEffectData.ShowOnPyreHeart()) // Don't show status effects which do not belong in Pyrehear
            {
                continue;
            }
            
            // Don't show armor on hero's character UI; we show the armor amount on the HP icon
            if (statusEffectData.GetStatusId() == "armor")
            {
                continue;
            }


            StatusEffectState statusEffectState = characterState.GetStatusEffect(statusEffectData.GetStatusId());
            int numStacks = characterState.GetStatusEffectStacks(statusEffectData.GetStatusId());
            // An effect is shown only when the state holds it with at least one stack; the count
            // badge follows the effect's ShowStackCount.
            if (statusEffectState != null && numStacks > 0)
            {
                StatusEffectsDisplayData.IconDisplayData iconDisplay = statusEffectManager.GetIconDisplayData(statusEffectData.GetStatusId());
                iconDisplay.count = numStacks;
                iconDisplay.showCount = statusEffectState.ShowStackCount();
                iconDisplay.tooltipContent = TooltipUI.GetStatusEffectCharacterContent(statusEffectState, numStacks, statusEffectManager, characterState);

                iconsToDisplay.Add(iconDisplay);
            }
        }

        // Populate the UI containers with the data
        GameObjectUtil.PopulateViewList<StatusEffectsDisplayData.IconDisplayData, DisplayIconUI>(statusEffectIconContainer, iconsToDisplay);
        // Only the trigger views are kept, because PlayTriggerVFX and the silenced styling below
        // need them.
        triggerDisplayUIs = GameObjectUtil.PopulateViewList<StatusEffectsDisplayData.IconDisplayData, DisplayIconUI>(triggerIconContainer, triggersToDisplay);
        bool characterSilenced = characterState.HasStatusEffect("silenced");

        // Trigger icons which are silenced should appear faded out with a slightly different background color
        triggerDisplayUIs.ForEach(ui =>
        {
            // A trigger icon gets the alternate background and has its VFX disabled only when the
            // character is silenced and that icon can be silenced.
            var silenceTrigger = characterSilenced && ui.CanBeSilenced;
            ui.SetAlternateBackground(silenceTrigger);
            ui.SetVfxEnabled(!silenceTrigger);
        });
    }

    /// <summary>
    /// A damage of int.MaxValue means no damage event, so there is no number and no knockback.
    /// Otherwise a popup shows the amount, colored negative for damage and positive for healing,
    /// and damage also starts the state's hit-react movement with its timing and balance data.
    /// </summary>
    public void ApplyStateToUI(CharacterState charState, PopupNotificationManager popupNotificationManager, int damage = int.MaxValue, 
        bool doingDamage = true, bool showNumber = true, RelicState relicState = null)
    {
        AssertNotDestroyed();
        if (damage < int.MaxValue)
        {
            if (showNumber)
            {
                PopupNotificationUI.NotificationData notificationData = new PopupNotificationUI.NotificationData
                {
                    text = damage.ToString(),
                    colorType = (doingDamage ? ColorDisplayData.ColorType.Negative : ColorDisplayData.ColorType.Positive),
                    outerTrainBoss = charState.IsOuterTrainBoss(),
                    source = PopupNotificationUI.Source.DamageHeal,
                    sprite = relicState?.GetIcon()
                };
                popupNotificationManager.ShowNotification(notificationData, this);
            }

            if (doingDamage)
            {
                float kbTime = charState.ActiveTiming.HitReactTime;
                float kbBackTimePct = charState.GetBalanceData().GetCharacterAnimationData().hitReactBackTimePct;
                float kbBackDist = charState.GetBalanceData().GetCharacterAnimationData().hitReactBackDist;
                charState.DoMovementHitReact(kbTime, kbBackTimePct, kbBackDist);
            }
        }

        // Living characters refresh their health, stats visibility and ability. Dead ones have the
        // health bar zeroed and their non-looping VFX detached so those effects can play out on
        // their own.
        if (charState.IsAlive)
        {
            healthBarUI.ApplyStateToUI(charState);
            RefreshStatsVisibility(charState);
            UpdateBasicAbility(charState);
        }
        else
        {
            healthBarUI.SetHealth(0, 0, 0, false);
            DetachNonLoopingVfx(); // Allow death VFX to finish
        }

        var spawnPoint = charState.GetSpawnPoint();
        if (spawnPoint != null)
        {
            // Re-sorts by room index on every call; attached VFX are renumbered when the mesh
            // reports a change.
            SetSortingOrder(spawnPoint.GetIndexInRoom());
        }
        if (charState.IsAlive)
        {
            // Icons are refreshed only while alive, after the health and ability refresh.
            RefreshIcons(charState);
        }
    }

    string GetStatusNotificationString(StatusEffectState effectState, int stacksDelta)
    {
        AssertNotDestroyed();
        // A zero delta gives an empty string. Otherwise the localized format is filled with the
        // display name and the delta, which is blank when stack counts are hidden, and Trim
        // removes stray spaces. Removing 2 stacks passes -2.
        if (stacksDelta == 0)
        {
            return string.Empty;
        }

        var description = effectState.GetDisplayName(false);
        var stacks = effectState.ShowStackCount() ? stacksDelta.ToString() : string.Empty;
        return string.Format("TextFormat_SpacedItems".Localize(), description, stacks).Trim();
    }

    public void AddStatusEffect(CharacterState characterState, CharacterState.StatusEffectStack statusEffectStack, int numStacksAdded,
        PopupNotificationManager popupNotificationManager, bool spawnEffect, RelicState relicState)
    {
        // Icons are refreshed before the popup and VFX, so the new stack shows at once. The popup
        // appears only when spawnEffect is false, multistrike also refreshes the ability display,
        // and size is re-applied last from the state's current size.
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        RefreshIcons(characterState);

        if (statusEffectStack.State.GetStatusId() == "multistrike")
        {
            UpdateBasicAbility(characterState);
        }

        if (!spawnEffect)
        {
            PopupNotificationUI.NotificationData notificationData = new PopupNotificationUI.NotificationData
            {
                text = GetStatusNotificationString(statusEffectStack.State, numStacksAdded),
                colorType = statusEffectManager.GetIconDisplayData(statusEffectStack.State.GetStatusId()).colorType,
                source = PopupNotificationUI.Source.General,
                sprite = relicState?.GetIcon()
            };
            popupNotificationManager.ShowNotification(notificationData, this);
        }

        UpdateStatusEffectVFX(characterState, statusEffectStack, true);
        UpdateCharacterSize(characterState);
    }

    public void RemoveStatusEffect(CharacterState characterState, CharacterState.StatusEffectStack statusEffectStack, int numStacksRemoved,
        PopupNotificationManager popupNotificationManager, RelicState relicState)
    {
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        // A null stack or state is logged and ignored. The removal popup depends on the effect's
        // ShowNotificationsOnRemoval and shows a negated delta flagged as negative.
        if (statusEffectStack?.State == null)
        {
            Log.Error(LogGroups.Gameplay, "CharacterUI.RemoveStatusEffect statusEffectStack or its state is null");
            return;
        }

        if (statusEffectStack.State.ShowNotificationsOnRemoval())
        {
            PopupNotificationUI.NotificationData notificationData = new PopupNotificationUI.NotificationData
            {
                text = GetStatusNotificationString(statusEffectStack.State, -numStacksRemoved),
                colorType = statusEffectManager.GetIconDisplayData(statusEffectStack.State.GetStatusId()).colorType,
                source = PopupNotificationUI.Source.General,
                sprite = relicState?.GetIcon(),
                isNegative = true
            };
            popupNotificationManager.ShowNotification(notificationData, this);
        }

        RefreshIcons(characterState);

        var statusId = statusEffectStack.State.GetStatusId();
        if (statusId == "multistrike")
        {
            UpdateBasicAbility(characterState);
        }
        var persistentVfxRemained = UpdateStatusEffectVFX(characterState, statusEffectStack, false);
        // When VFX handling ran and an entry exists, its recorded stack count is synced to what
        // remains. Once the count reaches 0, the next add sends StatusEffectFirstAdded again.
        if (persistentVfxRemained && statusEffectPersistentVFX.ContainsKey(statusId))
        {
            statusEffectPersistentVFX[statusId].stackSize = statusEffectStack.Count;
        }
        UpdateCharacterSize(characterState);
    }

    private bool UpdateStatusEffectVFX(CharacterState characterState, CharacterState.StatusEffectStack statusEffectStack, bool stacksAdded)
    {
        // Hellforged bosses return false before any VFX work. For every other character the method
        // returns true, whether or not anything was shown or removed.
        if (characterState.IsHellforgedBoss()) 
        {
            return false;   // No persistent status effect fx for hellforged bosses as they take too much screen space, but they still have the fisrt added and last removed fx
        }

        var statusId = statusEffectStack.State.GetStatusId();
        // The stack decides what happens. Showing plays the one-shot added VFX and adds or
        // reactivates the persistent set. Removal hides the persistent set, sends
        // StatusEffectLastRemoved and plays the removed VFX.
        if (statusEffectStack.ShouldShowVFX(stacksAdded))
        {
            ShowStatusEffectAddedVFX(characterState, statusEffectStack.State);
            AddPersistentStatusEffectVFX(characterState, statusEffectStack);
        }
        else if (statusEffectStack.ShouldRemoveVFX())
        {
            RemovePersistentVFX(statusId);
            OnAnimEvent(AnimNote.StatusEffectLastRemoved, new AnimEventFx.Params(){statusId = statusId });

            ShowStatusEffectRemovedVFX(characterState, statusEffectStack.State);
        }
        return true;
    }

    void RemovePersistentVFX(string statusEffectId)
    {
        // Hides the persistent objects but keeps the entry, so AddPersistentStatusEffectVFX can
        // reactivate them instead of spawning new ones.
        if (statusEffectPersistentVFX.ContainsKey(statusEffectId))
        {
            foreach (GameObject persistentVfx in statusEffectPersistentVFX[statusEffectId].persistentVfxs)
            {
                persistentVfx.SetActive(false);
            }
        }
    }

    public void RemoveAllPersistentVFX()
    {
        // Hides every persistent set, then drops all entries, so the next add for any status
        // spawns fresh objects.
        foreach (var statusIdStacks in statusEffectPersistentVFX)
        {
            RemovePersistentVFX(statusIdStacks.Key);
        }

        statusEffectPersistentVFX.Clear();
    }

    private void UpdateCharacterSize(CharacterState characterState)
    {
        // Scale comes from the gap between current and base size steps. Growth is ignored when the
        // state blocks visual size increases, while shrinking is always applied. Example: base 2
        // and current 4 give index 2, scale 1.5; current 0 gives 1 / 1.5, about 0.667.
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;

        float sizeScale = 1;

        int characterSizeSteps = characterState.GetSize();
        int baseCharacterSizeSteps = characterState.GetSourceCharacterData().GetSize();
        bool canChangeVisualSize = (characterSizeSteps < baseCharacterSizeSteps) || characterState.BlockVisualSizeIncrease() == false;
        if (characterSizeSteps != baseCharacterSizeSteps && canChangeVisualSize)
        {
            int sizeSteps = characterSizeSteps - baseCharacterSizeSteps; //somewhat silly now, but if sizeSteps were negative our index is wrong, so...
            bool negSizeSteps = sizeSteps < 0;
            sizeSteps = Mathf.Abs(sizeSteps);
            // A gap of 12 steps, for example, is logged and clamped to index 10, which gives
            // 1.687.
            if (sizeSteps >= CharacterSizeScales.Length)
            {
                Log.Error(LogGroups.Gameplay, $"Trying to increment size of character to {sizeSteps}, which is out of bounds. Clamping size.");
                sizeSteps = CharacterSizeScales.Length - 1;
            }

            sizeScale = CharacterSizeScales[sizeSteps];
            if (negSizeSteps)
            {
                // Epsilon only guards the division; every table entry is at least 1.
                sizeScale = 1f / (sizeScale + Mathf.Epsilon);
            }
        }
        // Applied even when nothing changed, which resets any earlier scale to 1.
        SetScale(sizeScale);
    }

    void ShowStatusEffectAddedVFX(CharacterState characterState, StatusEffectState statusEffectState)
    {
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        // Sends StatusEffectAdded to the AnimEventFx children, then spawns the effect's on-added
        // primary and extra VFX.
        OnAnimEvent(AnimNote.StatusEffectAdded, new AnimEventFx.Params() { statusId = statusEffectState.GetStatusId() });
        AddStatusEffectCastVFX(characterState, vfxManager, statusEffectState.GetSourceStatusEffectData().GetOnAddedVFX(), statusEffectState.GetSourceStatusEffectData().GetMoreOnAddedVFX());
    }

    public void ShowStatusEffectTriggeredVFX(CharacterState characterState, StatusEffectState statusEffectState)
    {
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        // Spawns the effect's on-triggered primary and extra VFX; there is no anim note for this
        // case.
        AddStatusEffectCastVFX(characterState, vfxManager, statusEffectState.GetSourceStatusEffectData().GetOnTriggeredVFX(), statusEffectState.GetSourceStatusEffectData().GetMoreOnTriggeredVFX());
    }

    void ShowStatusEffectRemovedVFX(CharacterState characterState, StatusEffectState statusEffectState)
    {
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        AddStatusEffectCastVFX(characterState, vfxManager, statusEffectState.GetSourceStatusEffectData().GetOnRemovedVFX(), statusEffectState.GetSourceStatusEffectData().GetMoreOnRemovedVFX());
    }

    public void ShowStatusEffectAffectedVFX(CharacterState characterState, VfxAtLoc affectedVfx)
    {
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        AddStatusEffectCastVFX(characterState, vfxManager, affectedVfx);
    }

    public void ShowDamageVFX(CharacterState characterState, VfxAtLoc damageVfx)
    {
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        AddStatusEffectCastVFX(characterState, vfxManager, damageVfx);
    }

    public bool ShowEffectVFX(CharacterState characterState, VfxAtLoc effectVfx)
    {
        AssertNotDestroyed();
        // Reports whether any VFX prefab was spawned; preview mode gives false.
        if (characterState.PreviewMode)
            return false;
        return AddStatusEffectCastVFX(characterState, vfxManager, effectVfx);
    }

    void AddStatusEffectCastVFX(CharacterState characterState, GameVFXManager vfxManager, VfxAtLoc vfxAtLocPrimary, VfxAtLocList vfxMoreList)
    {
        AssertNotDestroyed();
        // The primary VFX comes first, then each entry of the optional extra list, each handled on
        // its own and with its result ignored.
        AddStatusEffectCastVFX(characterState, vfxManager, vfxAtLocPrimary);

        if (vfxMoreList != null)
        {
            var vfxAtLocList = vfxMoreList.GetVfxList();
            foreach (var vfxAtLoc in vfxAtLocList)
            {
                AddStatusEffectCastVFX(characterState, vfxManager, vfxAtLoc);
            }
        }
    }

    // We use CharacterUI and its animation events to sync Spine with VFX playing
    // Returns true if at least one VFX prefab was spawned
    bool AddStatusEffectCastVFX(CharacterState characterState, GameVFXManager vfxManager, VfxAtLoc vfxAtLoc)
    {
        // Skips preview mode, a null entry and a missing prefab for the current facing. When the
        // named location is missing, spawning falls back to the center anchor, but a None location
        // spawns nothing. One instance is spawned per position found.
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return false;
        if (vfxAtLoc == null)
            return false;

        GameObject vfxPrefab = vfxAtLoc.GetVfxPrefab(_facingDir);
        if (vfxPrefab == null)
            return false;

        // Runs on every spawn, so a pool for this prefab exists before SpawnVfx is called.
        vfxManager.SetupVfxPool(vfxPrefab, null, 2, 2, canBeCleanedUp: true);

        GetVfxPositions(vfxPositionsCache, vfxAtLoc.GetSpawnLocation());
        if (vfxPositionsCache.Count == 0)
        {
            if (vfxAtLoc.GetSpawnLocation() == VfxAtLoc.Location.None)
            {
                Log.Warning(LogGroups.Gameplay, $"VFX Spawn location None specified for spawning [{vfxPrefab.name}] on [{debugName}].  Must specify a valid location.  VFX not spawned.");
            }
            else
            {
                Log.Warning(LogGroups.Gameplay, $"VFX Spawn location [{vfxAtLoc.GetSpawnLocation()}] not found on [{debugName}] for VFX [{vfxPrefab.name}].  Spawning VFX at center.");
                GetVfxPositions(vfxPositionsCache, VfxAtLoc.Location.CharacterCenter);
            }
        }

        bool vfxSpawned = false;
        foreach (var position in vfxPositionsCache)
        {
            GameObject spawnedVfx = vfxManager.SpawnVfx(vfxPrefab, position, GetVfxRotation(vfxAtLoc.GetFacing(), _facingDir),
                keepPrefabPosition: false); // particle system re-centred on position
            if (spawnedVfx == null)
            {
                Log.Warning(LogGroups.Gameplay, $"CharacterUI.AddStatusEffectCastVFX: [{debugName}] VFX [{vfxPrefab.name}] wasn't successuflly spawned.");
                continue;
            }

            // Only the main particle system's loop flag is checked and turned off, so a one-shot
            // effect stops on its own; persistent effects go through AddPersistentStatusEffectVFX
            // instead.
            ParticleSystem mainPs = GameVFXManager.GetParticleSystem(spawnedVfx);
            var main = mainPs.main;
            if (main.loop)
            {
                // Warn about any looping particles used as an add or remove VFX because there are specific methods for managing persistent / looping particles
                var mainHook = mainPs.main;
                mainHook.loop = false;
                Log.Warning(LogGroups.Gameplay, $"CharacterUI.AddStatusEffectCastVFX: [{debugName}] VFX [{vfxPrefab.name}] is looping.  We have turned off its looping.");
            }

            // Parenting makes the VFX follow the character, and registering it as allowed in front
            // of everything lets non-negative orders move up to TopAllInnerCharsSortingOrder. A
            // dead character leaves the VFX where the manager placed it.
            if (characterState.IsAlive)
            {
                spawnedVfx.transform.SetParent(transform);
                AddAttachedParticleSystems(spawnedVfx.transform, true);
            }

            vfxSpawned = true;
        }
        return vfxSpawned;
    }

    void RemovePersistentVfx(GameObject vfx)
    {
        // Removes the whole status entry that owns the given object and stops at the first match.
        foreach (KeyValuePair<string, PersistentVfx> entry in statusEffectPersistentVFX)
        {
            if (entry.Value.persistentVfxs.Contains(vfx))
            {
                statusEffectPersistentVFX.Remove(entry.Key);
                break;
            }
        }
    }

    void AddPersistentStatusEffectVFX(CharacterState characterState, CharacterState.StatusEffectStack statusEffectStack)
    {
        // The first add for a status spawns its persistent objects, registers their particle
        // systems for sorting and stores the set; later adds reactivate the stored set.
        // StatusEffectFirstAdded fires whenever the recorded count is 0, and the count is then
        // updated from the stack.
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        PersistentVfx existingVfx = null;
        if (statusEffectPersistentVFX.ContainsKey(statusEffectStack.State.GetStatusId()))
        {
            existingVfx = statusEffectPersistentVFX[statusEffectStack.State.GetStatusId()];
        }

        if (existingVfx == null)
        {
            existingVfx = new PersistentVfx();

            SpawnPersistentVFX(existingVfx.persistentVfxs, statusEffectStack.State.GetSourceStatusEffectData().GetPersistentVFX(), statusEffectStack.State.GetSourceStatusEffectData().GetMorePersistentVFX());

            existingVfx.persistentVfxs.ForEach(go => AddAttachedParticleSystems(go.transform, true));

            statusEffectPersistentVFX[statusEffectStack.State.GetStatusId()] = existingVfx;
        }
        else
        {
            foreach (GameObject persistentVfx in existingVfx.persistentVfxs)
            {
                persistentVfx.SetActive(true);
            }
        }

        if (existingVfx.stackSize == 0)
        {
            OnAnimEvent(AnimNote.StatusEffectFirstAdded, new AnimEventFx.Params() { statusId = statusEffectStack.State.GetStatusId() });
        }

        existingVfx.stackSize = statusEffectStack.Count;
    }

    private void SpawnPersistentVFX(List<GameObject> vfxSpawned, VfxAtLoc vfxAtLocPrimary, VfxAtLocList vfxMoreList)
    {
        // The primary entry is spawned first, then each extra entry, all appended to the same
        // list.
        AssertNotDestroyed();
        SpawnPersistentVFX(vfxSpawned, vfxAtLocPrimary);

        if (vfxMoreList != null)
        {
            var vfxAtLocList = vfxMoreList.GetVfxList();
            foreach (var vfxAtLoc in vfxAtLocList)
            {
                SpawnPersistentVFX(vfxSpawned, vfxAtLoc);
            }
        }
    }

    // We use CharacterUI and its animation events to sync Spine with VFX playing
    void SpawnPersistentVFX(List<GameObject> vfxSpawned, VfxAtLoc vfxAtLoc)
    {
        // Absolute locations get a VfxParent child under the anchor, rotated for facing, and the
        // prefab is instantiated beneath it, while bone locations go to the mesh. If nothing was
        // added and the entry is not empty, it is retried once at the center; the retry stops once
        // the location is the center or not a character location.
        AssertNotDestroyed();
        if (vfxAtLoc == null)
            return;

        // Count before spawning, compared afterwards to detect that nothing was added.
        int oldVfxSpawnedCount = vfxSpawned.Count;
        if (vfxAtLoc.GetSpawnLocation().HasAttributes(VfxAtLoc.LocAttr.Character | VfxAtLoc.LocAttr.Absolute)) // Place in anchor locations on the character model
        {
            GameObject vfxPrefab = vfxAtLoc.GetVfxPrefab(_facingDir);
            Transform vfxAnchor = GetVfxAnchor(vfxAtLoc.GetSpawnLocation());
            if (vfxAnchor != null && vfxPrefab != null)
            {
                // An intermediate parent carries the facing rotation, so the instantiated prefab
                // keeps its own local transform.
                GameObject vfxParent = new GameObject("VfxParent");
                vfxParent.transform.SetParent(vfxAnchor, false);
                vfxParent.transform.localRotation = GetVfxRotation(vfxAtLoc.GetFacing(), _facingDir);

                GameObject vfx = Instantiate(vfxPrefab, vfxParent.transform);
                vfxSpawned.Add(vfx);
            }
        }
        else if (vfxAtLoc.GetSpawnLocation().HasAttributes(VfxAtLoc.LocAttr.Character | VfxAtLoc.LocAttr.Bone)) // Place on bones belonging to the filled in mesh/anim rig/version (Spine) // The mesh version can place on multiple bones
        {
            characterMesh.SpawnPersistentVFX(vfxSpawned, vfxAtLoc);
        }

        if (vfxSpawned.Count == oldVfxSpawnedCount && !vfxAtLoc.IsEmpty()) // if something specified but nothing spawned then show a warning and find somewhere else to use
        {
            Log.Warning(LogGroups.Gameplay, $"VFX Spawn location [{vfxAtLoc.GetSpawnLocation()}] not found on [{debugName}] for VFX [{vfxAtLoc.GetVfxPrefab(_facingDir)?.name}].  Spawning VFX at center.");

            if (vfxAtLoc.GetSpawnLocation().HasAttributes(VfxAtLoc.LocAttr.Character) &&
                vfxAtLoc.GetSpawnLocation() != VfxAtLoc.Location.CharacterCenter)
            {
                SpawnPersistentVFX(vfxSpawned, new VfxAtLoc(vfxAtLoc, VfxAtLoc.Location.CharacterCenter));
            }
        }
    }

    // This fixes the ongoing VFX left behind when the status effects fx lasted beyond
    //	the end of a battle due to delay of the status effect VFX removal.
    void DetachNonLoopingVfx()
    {
        // Called from ApplyStateToUI for a character that is not alive. The first pass releases
        // each root particle system whose IsInfinite is false and leaves the others attached; the
        // second pass prunes entries whose renderer is gone or no longer under this transform.
        AssertNotDestroyed();
        if (_characterState.PreviewMode) // Preview mode is setup directly without combat
            return;
        // Walks backwards so RemoveAt does not skip entries.
        for (int i = attachedParticleSystems.Count - 1; i >= 0; i--)//for each psynob of charui
        {
            var attachedPs = attachedParticleSystems[i];
            if (attachedPs.rootOfPs)
            {
                if (attachedPs.ps == null)
                {
                    Log.Warning(LogGroups.Engine, $"CharacterUI.DetachNonLoopingVfx: Attached VFX has been deleted from outside the character. {attachedPs.debugName}");
                    continue; // this happens when the VFX is not managed and become an orphan
                }

                if (!attachedPs.ps.IsInfinite())
                {
                    // The pooled object is taken to be the particle system's parent, and that
                    // object is what the VFX manager is asked about.
                    var vfxWithPs = attachedPs.ps.transform.parent?.gameObject;
                    if (vfxManager.IsManagingVfx(vfxWithPs))
                    {
                        // Unparenting lets the pooled effect outlive this character. A looping
                        // effect is stopped gently; a non-looping one gets
                        // ApplyStopSpeedMultiplier.
                        vfxWithPs.transform.parent = null;
                        if (attachedPs.ps.main.loop)
                        {
                            GameVFXManager.StopVfxGently(vfxWithPs);
                        }
                        else
                        {
                            attachedPs.ps.ApplyStopSpeedMultiplier();
                        }
                    }
                    else //not managed
                    {
                        // Spawn status effect character in their own VFX manager and remove them from decoy SceneVFXManager.
                        RemovePersistentVfx(attachedPs.ps.gameObject);
                        sceneVfxManager?.AddVfx(attachedPs.ps, true); // move the VFX from the CharacterEffect to the SceneVFX to ensure that CharacterUI does not contain any ps when it is destroyed after BattleScene
                    }
                    // Released entries stop being tracked whichever branch handled them.
                    attachedParticleSystems.RemoveAt(i);
                }
            }
        }

        // Second pass, after the releases, drops entries whose renderer is gone or no longer under
        // this character.
        for (int j = attachedParticleSystems.Count - 1; j >= 0; j--)
        {
            var attachedPs = attachedParticleSystems[j];
            if (attachedPs.renderer == null || !IsVfxAttached(attachedPs.renderer.transform))
            {
                attachedParticleSystems.RemoveAt(j);
            }
        }
    }

    // This fixes the ongoing pooled VFX left behind when the status effects fx lasted beyond
    //	the end of a battle due to delay of the status effect VFX removal.
    void OnDestroyReleasePooledVfx()
    {
        // For each root particle system whose parent the VFX manager manages, the object is
        // unparented and stopped along with its children, so destroying this character leaves it
        // intact. Preview characters only log, and unmanaged systems are left in place. A final
        // pass prunes stale entries.
        if (vfxManager == null) // VfxManager may no longer exist during the destruction phase of battle
        {
            return;
        }
        for (int i = attachedParticleSystems.Count - 1; i >= 0; i--)//for each psynob of charui
        {
            var attachedPs = attachedParticleSystems[i];
            if (!attachedPs.rootOfPs)
                continue;

            var vfxWithPs = attachedPs.ps.OrNull()?.transform.parent?.gameObject;
            if (vfxManager.IsManagingVfx(vfxWithPs) == false)
                continue;

            if (_characterState.PreviewMode)
            {
                Log.Warning(LogGroups.Engine, "CharacterUI.DetachPooledVfx: Destroying a CharacterUI in PreviewMode that has a spawned VFX");
                continue;
            }
            vfxWithPs.transform.parent = null;
            attachedPs.ps.Stop(true);
            attachedParticleSystems.RemoveAt(i);
        }

        for (int i = attachedParticleSystems.Count - 1; i >= 0; i--)
        {
            var attachedPs = attachedParticleSystems[i];
            if (attachedPs.renderer == null || !IsVfxAttached(attachedPs.renderer.transform))
            {
                attachedParticleSystems.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Only Forward-facing VFX on a character with negative facing turn 180 degrees around y; every
    /// other combination keeps the identity rotation.
    /// </summary>
    public static Quaternion GetVfxRotation(VfxAtLoc.Facing vfxFacing, float characterFacing)
    {
        return (vfxFacing == VfxAtLoc.Facing.Forward && characterFacing < 0f) ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
    }

    public void PlayTriggerVFX(CharacterTriggerState triggerState)
    {
        AssertNotDestroyed();
        // Finds the first trigger icon of the same type and plays its VFX; a trigger without an
        // icon is ignored, and when two icons share a type only the first plays.
        int triggerIndex = triggerDisplayTypes.IndexOf(triggerState.GetTrigger());
        if (triggerIndex >= 0)
        {
            triggerDisplayUIs[triggerIndex].PlayTriggerVFX();
        }
    }

    private void RefreshStatsVisibility(CharacterState charState)
    {
        // The stats flag drives the ability display, health bar and status row together, while the
        // trigger row follows the separate status icons info flag.
        AssertNotDestroyed();
        bool statsEnabled = charState.GetStatsDisplayEnabled();
        bool statusInfoEnabled = charState.GetStatusIconsInfoEnabled();

        if (!charState.IsOuterTrainBoss())
            statsResizer.ApplyAlternativeDimensions(charState.IsRoomAtCharacterUICapacity());
        primaryAbilityDisplay.gameObject.SetActive(statsEnabled);
        healthBarUI.gameObject.SetActive(statsEnabled);
        statusEffectIconContainer.gameObject.SetActive(statsEnabled);
        triggerIconContainer.gameObject.SetActive(statusInfoEnabled);
    }

    public void SetDetailsAlpha(float alpha)
    {
        AssertNotDestroyed();
        detailsRootCanvasGroup.alpha = alpha; 
    }

    public void HideDetails()
    {
        AssertNotDestroyed();
        // Changes only alpha; raycasts stay under SetInteractable's control.
        detailsRootCanvasGroup.alpha = 0.0f;
    }

    public void DoIdleAnimation()
    {
        // Cancels running moves, snaps back to the rest position from Setup and loops the idle
        // chosen by GetIdleAnim.
        AssertNotDestroyed();
        transform.DOKill(false);
        transform.localPosition = GetDisplayLocalOffset();
        characterMesh.PlayAnimLoop(GetIdleAnim());
    }

    public void MoveToBackground(float timeFade, float fadeAlpha, float fadeDetailsAlpha, float fadeGrayscale, float distFadeZ, System.Action completedCallback)
    {
        // Grayscale, sprite fade and details alpha start together; the z move uses the moving-back
        // layer, then ends on CharacterBackground before the callback.
        AssertNotDestroyed();
        characterMesh.DoGrayscale(timeFade, fadeGrayscale);
        characterMesh.DoSpriteFade(timeFade, fadeAlpha);
        SetDetailsAlpha(fadeDetailsAlpha);
        DoFadeBackMovement(timeFade, distFadeZ, SortingLayers.CharacterBackground, completedCallback);
    }

    public void MoveToForeground(float timeFade, int sortingOrder, System.Action completedCallback)
    {
        // Undoes MoveToBackground with no grayscale, full opacity and full details alpha, moving z
        // back to the rest z and ending on the Default layer.
        AssertNotDestroyed();
        characterMesh.DoGrayscale(timeFade, 0f);
        characterMesh.DoSpriteFade(timeFade, 1.0f);
        SetDetailsAlpha(1.0f);
        DoFadeBackMovement(timeFade, GetDisplayLocalOffset().z, SortingLayers.Default, completedCallback);
    }

    public void DoAttackAnimation(float direction, float beforeStrikeTime, float afterStrikeTime, System.Action completedCallback, Anim anim = Anim.Attack)
    {
        // With a mesh animation, tweening localPosition.x to its own value serves only as a timer.
        // WindupStart fires now; after beforeStrikeTime the attack plays and AttackHits fires;
        // after afterStrikeTime idle resumes and the callback runs. Without the animation, the
        // transform itself lunges.
        AssertNotDestroyed();
        transform.DOKill(false);
        // If the the mesh has this attack animation use that
        if (characterMesh.HasAnim(anim))
        {
            AnimEventFx.Params animEventParams = new AnimEventFx.Params();

            // Animation speed scalar occurs here, for Pyre Heart
            if (_isPyreHeart)
            {
                // if beforeStrikeTime is 0, it will cause a DivideByZero error in the steps below
                float currentBeforeStrikeTime = beforeStrikeTime > 0 ? beforeStrikeTime : 0.001f;
                float desiredBeforeStrikeTime = 1f; // 1 seconds for its animations (it's huge and slow)

                // The multiplier is 1 second divided by the windup, so a beforeStrikeTime of 0.5
                // gives a VFX speed multiplier of 2.
                float speedScale = desiredBeforeStrikeTime / currentBeforeStrikeTime;
                animEventParams = new AnimEventFx.Params() { VfxSpeedMultiplier = speedScale };
            }

            System.Action attackAction = () =>
            {
                AssertNotDestroyed();
                characterMesh.PlayAnim(anim, 100f, 0.0f);
                // AttackHits is sent from code as the attack animation starts, not by an animation
                // event.
                OnAnimEvent(AnimNote.AttackHits);
                transform.DOLocalMoveX(transform.localPosition.x, afterStrikeTime).OnComplete(() =>
                {
                    AssertNotDestroyed();
                    characterMesh.PlayAnimLoop(GetIdleAnim());
                    completedCallback?.Invoke();
                });
            };

            OnAnimEvent(AnimNote.WindupStart, animEventParams);

            if (beforeStrikeTime > 0)
            {
                transform.DOLocalMoveX(transform.localPosition.x, beforeStrikeTime).OnComplete(() =>
                {
                    attackAction();
                });
            }
            else
            {
                attackAction();
            }
        }
        else
        {
            Vector3 startPos = transform.localPosition;
            float windUpDelay = beforeStrikeTime;
            afterStrikeTime -= 0.05f;  // this is to compensate to make sure that it goes back before the next attack
            // With a windup, the character pulls 0.2 back over half the windup, waits the other
            // half, darts 0.3 forward in 0.05 s and returns over the reduced afterStrikeTime.
            // Example: windup 0.4 and after 0.3 give 0.2, 0.2, 0.05 and 0.25 s.
            if (windUpDelay > 0.0f)
            {
                transform.DOLocalMove(startPos - new Vector3(0.2f * direction, 0.0f, 0.0f), windUpDelay / 2.0f).SetEase(Ease.InOutQuad).OnComplete(() =>
                {
                    AssertNotDestroyed();
                    transform.DOLocalMove(startPos + new Vector3(0.3f * direction, 0.0f, 0.0f), 0.05f).SetEase(Ease.InOutQuad).SetDelay(windUpDelay / 2.0f).OnComplete(() =>
                    {
                        AssertNotDestroyed();
                        transform.DOLocalMove(startPos, afterStrikeTime).SetEase(Ease.OutQuad).OnComplete(() =>
                        {
                            AssertNotDestroyed(); // upon successful battle, CLoseBattleScene is activated -> character is destroyed.
                            completedCallback?.Invoke();
                        });
                    });
                });
            }
            else
            {
                // Without a windup, two 0.1 s flashes toward a color with components of 3 play
                // back to back, while the character darts 0.3 forward and returns.
                Color attackFlashColor = new Color(3f, 3f, 3f);
                DoColorFlash(0.1f, attackFlashColor, () =>
                {
                    AssertNotDestroyed();
                    DoColorFlash(0.1f, attackFlashColor);
                });
                transform.DOLocalMove(startPos + new Vector3(0.3f * direction, 0.0f, 0.0f), 0.05f).SetEase(Ease.InOutQuad).OnComplete(() =>
                {
                    AssertNotDestroyed();
                    transform.DOLocalMove(startPos, afterStrikeTime).SetEase(Ease.OutQuad).OnComplete(() =>
                    {
                        AssertNotDestroyed();
                        completedCallback?.Invoke();
                    });
                });
            }
        }
    }

    // Cool effect where the boss "raises his/her eyebrows". Use it with discretion.
    public void DoActionReadyAnimation()
    {
        // Two back-to-back 0.1 s flashes with no movement; the nested flash has no destroyed check
        // of its own.
        AssertNotDestroyed();
        Color attackFlashColor = new Color(3f, 3f, 3f);
        DoColorFlash(0.1f, attackFlashColor, () =>
        {
            DoColorFlash(0.1f, attackFlashColor);
        });
    }

    public void DoExecuteActionAnimation(Anim anim = Anim.Attack)
    {
        AssertNotDestroyed();
        // Does nothing when the mesh lacks the animation. Otherwise it plays the animation,
        // returns to idle on the Complete note, and sends WindupStart and AttackHits together with
        // no gap between them.
        if (characterMesh.HasAnim(anim))
        {
                characterMesh.PlayAnim(anim, -1f, 0.0f, (noteType) =>
                {
                    if (noteType == AnimNote.Complete)
                    {
                        characterMesh.PlayAnimLoop(GetIdleAnim());
                    }
                });
                OnAnimEvent(AnimNote.WindupStart);
                OnAnimEvent(AnimNote.AttackHits);
        }
    }

    public void DoDamageAnimation(CharacterState characterState, float direction, float hitReactTime, float hitReactBackTimePct, float hitReactBackDist, System.Action completedCallback)
    {
        // Preview characters are skipped, including the callback. A red flash always plays, and a
        // HitReact animation plays when present, going back to idle on Complete unless the
        // character died. completedCallback runs only after the return move, so a dead character
        // never gets it.
        AssertNotDestroyed();
        if (characterState.PreviewMode)
            return;
        transform.DOKill(false);
        DoColorFlash(0.3f, Color.red);
        if (characterMesh.HasAnim(Anim.HitReact))
        {
            characterMesh.PlayAnim(Anim.HitReact, hitReactTime, 0.0f, (noteType) =>
            {
                AssertNotDestroyed();
                if (noteType == AnimNote.Complete)
                {
                    if (!characterState.IsDead)
                        characterMesh.PlayAnimLoop(GetIdleAnim());
                }
            });
        }

        if (!characterState.IsDead)
        {
            // Clamping keeps both phase durations non-negative and their sum equal to
            // hitReactTime. Example: time 0.5, pct 0.4 and distance 0.3 facing +1 move x by -0.3
            // over 0.2 s, then back over 0.3 s.
            hitReactBackTimePct = Mathf.Clamp(hitReactBackTimePct, 0.0f, 1.0f);
            float backupPosX = transform.localPosition.x + hitReactBackDist * -direction;
            transform.DOLocalMoveX(backupPosX, hitReactTime * hitReactBackTimePct).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                AssertNotDestroyed();
                // Returns to the rest x from Setup rather than to the x where the knockback began.
                transform.DOLocalMoveX(GetDisplayLocalOffset().x, hitReactTime * (1.0f - hitReactBackTimePct)).SetEase(Ease.InQuad).OnComplete(() =>
                {
                    completedCallback?.Invoke();
                });
            });
        }
    }

    public void DoDeathAnimation(float direction, float deathSlideTime, float deathSlideDist, System.Action completedCallback)
    {
        // Plays Death if present, otherwise HitReact, otherwise only slides. The slide moves
        // against direction by deathSlideDist with an accelerating ease, and the callback waits
        // for the slide, not for the animation, whose time argument is ten times the slide time.
        AssertNotDestroyed();
        transform.DOKill(false);
        if(characterMesh.HasAnim(Anim.Death))
        {
            characterMesh.PlayAnim(Anim.Death, deathSlideTime * 10f);
        }
        else if (characterMesh.HasAnim(Anim.HitReact))
        {
            characterMesh.PlayAnim(Anim.HitReact, deathSlideTime * 10f);
        }
        transform.DOLocalMoveX(transform.localPosition.x + -direction * deathSlideDist, deathSlideTime).SetEase(Ease.InCubic).OnComplete(() =>
        {
            completedCallback?.Invoke();
        });
    }

    public void DoSpriteFadeout(float duration, bool fadeOut, float setDelay = 0f)
    {
        AssertNotDestroyed();
        characterMesh.DoSpriteFadeout(duration, fadeOut, setDelay);
    }

    public void DoColorFlash(float duration, Color toColor, System.Action callback = null)
    {
        AssertNotDestroyed();
        characterMesh.DoColorFlash(duration, toColor, callback);
    }

    public void DoDissolve(float delay, float duration, System.Action callback = null)
    {
        AssertNotDestroyed();
        // Replaces any running dissolve. After delay, the mesh dissolve starts and the details
        // canvas fades to 0 over duration; the callback, if any, is placed at delay + duration, so
        // delay 0.5 and duration 1 fire it at 1.5 s.
        _virtualTween?.Kill(false);
        _virtualTween = DOTween.Sequence();
        _virtualTween.InsertCallback(delay, ()=> characterMesh.DoDissolve(duration, 1.0f));
        _virtualTween.Insert(delay, detailsRootCanvasGroup.DOFade(0, duration));
        if (callback != null)
        {
            _virtualTween.InsertCallback(delay + duration, () => callback());
        }
    }

    public void DoFadeBackMovement(float duration, float destZ, SortingLayers destSortingLayer, System.Action callback = null)
    {
        // Cancels other transform tweens and uses the moving-back layer while z changes, then sets
        // the destination layer before the callback. For the Pyre Heart, SetSortingLayer forces
        // Default.
        AssertNotDestroyed();
        transform.DOKill(false);
        SetSortingLayer(SortingLayers.CharacterMovingBack);
        transform.DOLocalMoveZ(destZ, duration).OnComplete(() =>
        {
            SetSortingLayer(destSortingLayer);
            callback?.Invoke();
        });
    }

    public float GetScale()
    {
        AssertNotDestroyed();
        return scaleTransform.localScale.x; //assuming x==y on the scale
    }

    public void SetScale(float scale)
    {
        AssertNotDestroyed();
        // Scales x and y only, then shifts the transform by min.y - min.y * scale so the mesh
        // bottom keeps its height. Example: min.y -1 and scale 1.5 give offset 0.5, and -1 * 1.5 +
        // 0.5 = -1. This also resets the transform's x and z offsets to 0.
        scaleTransform.localScale = new Vector3(scale,scale, scaleTransform.localScale.z);
        float scaleOffset = _meshBounds.min.y - _meshBounds.min.y * scale;
        scaleTransform.localPosition = new Vector3(0.0f, scaleOffset, 0.0f);
    }

    public void SetVisible(bool setVisible)
    {
        AssertNotDestroyed();
        gameObject.SetActive(setVisible);
        // The stats resizer is shown or hidden along with this object.
        statsResizer.gameObject.SetActive(setVisible);
    }

    public void SetHighlightVisible(bool setVisible, SelectionStyle highlightColor)
    {
        AssertNotDestroyed();
        characterMesh.SetHighlightVisible(setVisible, highlightColor);
    }

    public void UpdateClipBottom(CharacterState characterState, CameraControls gameCamera, RoomManager roomManager)
    {
        AssertNotDestroyed();
        characterMesh.UpdateClipBottom(characterState, gameCamera, roomManager);
    }

    // In backgroundTrain (for hope train intro), we want the characters to appear grayish gradually
    public void UpdateGradientEffect()
    {
        AssertNotDestroyed();
        characterMesh.UpdateGradientEffect();
    }

    public void UpdateDissolveEffect()
    {
        AssertNotDestroyed();
        characterMesh.UpdateDissolveEffect();
    }

    // Add rim lights added to the existing bright/dark rims on the sprite
    public void SetRimLights(List<RimLight> rimLights)
    {
        AssertNotDestroyed();
        rimLights?.ForEach(rimLight => SetRimLight(rimLight));
    }

    public void SetRimLight(RimLight rimLight)
    {
        AssertNotDestroyed();
        characterMesh.SetRimLight(rimLight);
    }

    public void SetKeyboardViewingIndictorVisible(bool setVisible)
    {
        keyboardViewingIndicator.enabled = setVisible;
    }

    // Index of 0 is the bottom room
    void SetSortingOrder(int indexInRoom)
    {
        // Room index i maps to -i times the band width: index 0 gives 0, index 2 gives -10, and
        // int.MaxValue gives 1 * 5 = 5. VFX are renumbered only when the mesh reports that its
        // order changed.
        AssertNotDestroyed();
        int order = (indexInRoom == int.MaxValue) ? 1 : -indexInRoom; // like the display case / items window being in onwords.  Don't render on top of other UI or Weather effects.
        order *= NumSortOrdersPerChar; // size each character's sorting order space

        if (characterMesh.SetSortingOrder(order))
        {
            UpdateVfxSortingOrder();
        }
    }

    public void SetSortingLayer(SortingLayers sortingLayer)
    {
        AssertNotDestroyed();
        // The Pyre Heart stays on Default whatever layer is requested, including during fade
        // moves.
        if (_isPyreHeart)
        {
            sortingLayer = SortingLayers.Default;
        }

        if (characterMesh.SetSortingLayer(sortingLayer))
        {
            UpdateVfxSortingOrder();
        }
    }

    static int GetVfxLocalSortOrder(int sortingOrderVfx)
    {
        // Wraps any order into the band -2..2 with a modulo kept non-negative. Example: 7 gives (7
        // + 2) % 5 = 4, minus 2 = 2; -3 gives -1 % 5 = -1, corrected to 4, minus 2 = 2.
        sortingOrderVfx += NumSortOrdersBehindChar;
        sortingOrderVfx %= NumSortOrdersPerChar;

        // modulus may end up negative.  Make correction
        if (sortingOrderVfx < 0)
            sortingOrderVfx += NumSortOrdersPerChar;

        sortingOrderVfx -= NumSortOrdersBehindChar;
        return sortingOrderVfx;
    }

    private bool IsVfxAttached(Transform transVfx)
    {
        // True when the given transform sits under this character, as judged by the HasParent
        // extension.
        return transVfx.HasParent(this.transform);
    }

    // Attaches particle systems on the expectation they will be part of this objects hierarchy until destruction.
    private void AddAttachedParticleSystems(Transform transRoot, bool canBePutInFrontOfAll)
    {
        // Includes inactive children. Only systems with a renderer are tracked, each renderer's
        // order is first clamped into the band -2..2, and a full renumbering runs only if
        // something was added.
        AssertNotDestroyed();
        if (transRoot == null)
            return;
        int oldPartSysCount = attachedParticleSystems.Count;
        ParticleSystem[] allParticleSystems = transRoot.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem partSys in allParticleSystems)
        {
            Renderer renderer = partSys.GetComponent<Renderer>();
            if (renderer != null)
            {
                // A system is a root when its parent has no ParticleSystem; DetachNonLoopingVfx
                // and OnDestroyReleasePooledVfx act only on roots.
                bool isPartSysRoot = partSys.transform.parent?.GetComponent<ParticleSystem>() == null;
                attachedParticleSystems.Add(new AttachedParticleSystem(partSys, renderer, canBePutInFrontOfAll, isPartSysRoot));
                // keep untouched VFX (the ones which were set up and told attach other) within the character set
                renderer.sortingOrder = renderer.sortingOrder.Clamp(-NumSortOrdersBehindChar, NumSortOrdersInFrontOfChar);
            }
        }

        if (oldPartSysCount < attachedParticleSystems.Count)
            UpdateVfxSortingOrder();
    }

    // Ensure that the VFX is the same level as the Character, but in front
    // Also set LayerID to be that as the character
    private void UpdateVfxSortingOrder()
    {
        // Pruning and renumbering share one backward pass. Each VFX keeps its place in the band,
        // with 0 raised to 1. Behind-character VFX, or any VFX that may not go in front of
        // everything, sit relative to the character's order; the rest sit relative to
        // TopAllInnerCharsSortingOrder.
        AssertNotDestroyed();

        bool canBePutInFrontOfAll = true;
        // The outer train boss never gets front-of-all VFX ordering, and its googly eyes follow
        // its own order.
        if (_characterState.IsOuterTrainBoss())
        {
            canBePutInFrontOfAll = false; // skip on boss, not important
        }
        int sortingOrderCharacter = characterMesh.GetSortingOrder();
        // This layer is copied to every tracked renderer, so the VFX draw on the character's
        // current layer.
        int sortingLayerId = characterMesh.GetSortingLayer().LayerID();
        // Similar to Fmod, only loop through the existing list only once.
        for (int i = attachedParticleSystems.Count - 1; i >= 0; i--)//foreach psynob of charui
        {
            var attachedPs = attachedParticleSystems[i];
            if (attachedPs.renderer == null || !IsVfxAttached(attachedPs.renderer.transform))
            {
                attachedParticleSystems.RemoveAt(i);
            }
            else
            {
                int sortingOrderVfx = GetVfxLocalSortOrder(attachedPs.renderer.sortingOrder);  // Keep the order relative from other VFX

                // Don't put vfx of sorting order 0 ahead of characters
                if (sortingOrderVfx == 0)
                {
                    sortingOrderVfx = 1;
                }

                // Example with the character at -10: a VFX order of 2 becomes 0 + 2 = 2 when
                // front-of-all is allowed and -10 + 2 = -8 when it is not, and an order of -1
                // becomes -11.
                int desiredVfxMinSortingOrder = sortingOrderCharacter;

                if (sortingOrderVfx >= 0 && canBePutInFrontOfAll && attachedPs.canBePutInFrontOfAll) //e.g. Damage Number might need to be shown in front of the boss (same room name as the BossUIData)
                {
                    desiredVfxMinSortingOrder = TopAllInnerCharsSortingOrder; // The VFX will be as high as the desired attacking (and behind the ATK DEF icon)
                }
                //recompute the similar offset (level) from the Character's local space but move all VFX to be ahead of their own Character counterpart.
                int sortingOrderVfxFixed = desiredVfxMinSortingOrder + sortingOrderVfx;
                attachedPs.renderer.sortingOrder = sortingOrderVfxFixed;

                //Also change any child VFXLayerId to the one in SortingLayers
                attachedPs.renderer.sortingLayerID = sortingLayerId;
            } //end else
        } //end for loop
        // Change layerId and max sorting order of the googlyeyes to the boss one in SortingLayers
        foreach (var comp in _googlyEyeComps)
        {
            // Googly eyes go to the top inner order when allowed, otherwise to the character's own
            // order.
            comp.SetSortingOrder(sortingLayerId, canBePutInFrontOfAll ? TopAllInnerCharsSortingOrder : sortingOrderCharacter);
        }

    }

    public void OnAnimEvent(AnimNote animNote)
    {
        AssertNotDestroyed();
        OnAnimEvent(animNote, new AnimEventFx.Params());
    }

    public void OnAnimEvent(AnimNote animNote, AnimEventFx.Params animEventParams)
    {
        AssertNotDestroyed();
        // Notes are ignored in preview mode and while _animEventFxs is still null.
        if (_characterState.IsAnyPartInPreviewMode()) // Apparently OnDisable of CharacterUI in PreviewMode causes an OnAnimEvent so we return here to avoid occupying any unnecessary resources
        {
            return;
        }

        // Prevent weird state (apparently in PvpRistart trial, the flow will call OnAnimEvent after CharacterUI has been cleaned-up by RoomUI.Cleanup)
        if (_animEventFxs == null)
        {
            return;
        }

        foreach (AnimEventFx animEvent in _animEventFxs)
        {
            animEvent.OnAnimEvent(animNote, animEventParams);
        }
    }

    private Anim GetIdleAnim()
    {
        AssertNotDestroyed();
        // The Relentless idle is used only by the outer train boss during its Relentless attack
        // phase.
        if (_characterState.IsOuterTrainBoss() && _characterState.GetBossState().GetCurrentAttackPhase() == BossState.AttackPhase.Relentless)
        {
            return Anim.Idle_Relentless;
        }
        return Anim.Idle;
    }

    public void ToggleAscendDescendPreview(int roomDelta)
    {
        if (moveAscendDisplay != null)
        {
            moveAscendDisplay.SetActive(roomDelta > 0);
        }
        if (moveDescendDisplay != null)
        {
            moveDescendDisplay.SetActive(roomDelta < 0);
        }
    }

    public void DisplayCheatIds(bool enable)
    {
        AssertNotDestroyed();
        cheatIdRoot.gameObject.SetActive(enable);
    }

    public void SetDestroyedState(CharacterState.DestroyedState destroyedState)
    {
        // The new state must be greater than the current one, or the assert logs. The method then
        // kills tweens and uses the mesh field directly, with no lazy lookup or destroyed check,
        // before recording the new state.
        Log.Assert(destroyedState > this.destroyedState, LogGroups.Engine, $"Error: CharacterUI.SetDestroyedState: {debugName}: Current destroyed state {this.destroyedState}, New destroyed state {destroyedState}");
        CleanUp();
        _characterMesh.SetDestroyedState(destroyedState);
        this.destroyedState = destroyedState;
    }

    public void SetAllowDestroyedAccess(bool allow)
    {
        // Passes the flag to the mesh field directly, bypassing the property's lookup and
        // destroyed check.
        _characterMesh.SetAllowDestroyedAccess(allow);
        allowDestroyedAccess = allow;
    }

    public void AssertNotDestroyed(CharacterState.DestroyedState destroyedStateNotAllowed = CharacterState.DestroyedState.InRemoveList)
    {
        // Reports when the state is at or past destroyedStateNotAllowed, unless it is exactly
        // InRemoveList and access was allowed. With the default limit, InRemoveList reports unless
        // SetAllowDestroyedAccess(true) ran, and any later state reports in every case.
        if (destroyedState >= destroyedStateNotAllowed && !(destroyedState == CharacterState.DestroyedState.InRemoveList && allowDestroyedAccess))
        {
            CharacterState.SendNotDestoyedError($"Error: CharacterUI.AssertNotDestroyed: {debugName}: destroyed state {destroyedState}{System.Environment.NewLine}{System.Environment.NewLine}{CoroutineController.CurrentExecuting}{System.Environment.NewLine}");
        }
    }

    public void UnhoverCharacterStats()
    {
        foreach (var c in statUIs)
        {
            c.OrNull()?.SetHovered(false);
        }
    }

    public void SetInteractable(bool interactable)
    {
        // Only toggles raycast blocking; visibility is unchanged.
        detailsRootCanvasGroup.blocksRaycasts = interactable;
    }

    private sealed class PersistentVfx
    {
        /// <summary>
        /// The last stack count seen for the status; 0 means the next add sends
        /// StatusEffectFirstAdded.
        /// </summary>
        public int stackSize;
        public List<GameObject> persistentVfxs = new List<GameObject>(6);
    }

    /// <summary>
    /// Snapshot taken when a particle system is registered. The name is copied so a warning can
    /// still identify the system after it has been destroyed.
    /// </summary>
    private struct AttachedParticleSystem
    {
        public readonly ParticleSystem ps;
        public readonly Renderer renderer;
        public readonly bool canBePutInFrontOfAll;
        public readonly bool rootOfPs;
        public readonly string debugName;

        public AttachedParticleSystem(ParticleSystem ps, Renderer renderer, bool canBePutInFrontOfAll, bool rootOfPs)
        {
            this.ps = ps;
            this.renderer = renderer;
            this.canBePutInFrontOfAll = canBePutInFrontOfAll;
            this.rootOfPs = rootOfPs;
            this.debugName = ps.name;
        }
    }


}
