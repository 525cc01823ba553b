/*
 * Base behaviour for a scene point that a player or camera is moved to. It keeps two flag sets,
 * the features the anchor has and the features it permits, plus an active flag. It also builds an
 * eight-corner interact box and can reparent or restore its visual geometry. Awake allocates the
 * box and records the geometry's starting parent, and Start registers the anchor with DepInjector.
 * The save manager mapped through the IClient callbacks supplies the duration that the
 * ActivateAnchor overloads pass on. Until that manager is mapped, the duration is 0.
 */
using UnityEngine;
using DG.Tweening;
using System;

namespace LansaLix
{
    public abstract class BaseAnchor : MonoBehaviour, IAnchorController, IClient
    {

        /// <summary>
        /// Bit flags, so values combine with | and are tested with &amp;; for example CanBeTouched
        /// | CanBeLocked is 3.
        /// </summary>
        [Flags]
        public enum Options
        {
            None                 = 0,       // No Options
            CanBeTouched         = 1 << 0,  // Can be walked up to and touched. Anchors can store an interact volume.
            CanBeLocked          = 1 << 1,  // Can be locked off.  The Anchor may have a lock/unlock states.
            CanBeSwitchedOnOff   = 1 << 2,  // Anchor may be switchable
            CanBeOpenedClosed    = 1 << 3,  // Anchor may be openable
            CanBeDisabled        = 1 << 4,  // Anchor may be inactive
        }

        protected bool _isActive = false;
        protected DG.Tweening.Ease _interpEaseType = DG.Tweening.Ease.Linear;
        protected SaveManager _saveManager;

        // Note that not all anchors have these next lines...
        protected GameObject visualGeomObj;
        protected Transform initialVisualGeoParent;
        protected Transform interactLocator;
        protected Transform headLookLocator;
        protected Vector3[] interactVolume;

        public Options anchorOptions;
        /// <summary>
        /// Not serialized, so it holds None on every load. OptionIsAllowed is false for every flag
        /// until a subclass overrides anchorOptionsAllowed or its setter is used.
        /// </summary>
        [NonSerialized] private Options _anchorOptionsAllowed;

        /// <summary>
        /// Chosen on every read from the save manager's current state. A room picked by user input
        /// gets the player room-scroll duration. Otherwise anchors with UseBossTiming take
        /// HeroAscensionPause and the rest take BossCameraCombatMoveDuration. It returns 0 while no
        /// save manager is mapped.
        /// </summary>
        protected float _interpDuration
        {
            get
            {
                if( _saveManager != null )
                {
                    var timing = _saveManager.GetActiveTiming();
                    if(_saveManager.SelectedRoomFromUserInput)
                    {
                        //when selecting a room from the user selection, want something that's quick
                        // but not instant like crossing a 'room line'
                        var animTiming = _saveManager.GetBalanceData().GetAnimationTimingData();
                        return animTiming.playerScrollRoomDuration;
                    }
                    return UseBossTiming ? timing.HeroAscensionPause : timing.BossCameraCombatMoveDuration;
                }
                return 0;
            }
        }    
        
        /// <summary>
        /// Subclasses return true to take the HeroAscensionPause branch of _interpDuration.
        /// </summary>
        protected virtual bool UseBossTiming{ get { return false; } }
        public IPlayerController playerController { get; protected set; } = null;
        public ICameraController cameraController { get; protected set; } = null;

        public virtual Options anchorOptionsAllowed { get { return _anchorOptionsAllowed; } set { _anchorOptionsAllowed = value; } }

        //------------------------------------------------
        // IClient Implementation
        //------------------------------------------------
        public void NewProviderAvailable(IProvider newProvider)
        {
            // Passes the field by reference so the provider can assign it; this is where
            // _interpDuration gets its timing data.
            newProvider.MapProvider(ref _saveManager);
        }

        public void NewProviderFullyInstalled(IProvider newProvider)
        {
        }

        public void ProviderRemoved(IProvider removeProvider)
        {
            // Hands the same field reference to the injector when that provider goes away.
            DepInjector.UnmapProvider(removeProvider, ref _saveManager);
        }

        /// <summary>
        /// Tests the anchor's own flags. With a combined mask it is true when any one bit matches,
        /// and Options.None always gives false. Example: anchorOptions 3 and CanBeLocked (2) gives
        /// 3 &amp; 2 = 2, so true.
        /// </summary>
        public bool HasOption(Options option)
        {
            return ((anchorOptions & option) != 0);
        }

        /// <summary>
        /// Same bit test as HasOption, but against the permitted set rather than the set the anchor
        /// has.
        /// </summary>
        public bool OptionIsAllowed(Options option)
        {
            return ((anchorOptionsAllowed & option) != 0);
        }

        /// <summary>
        /// Sets or clears only the given bits and leaves the rest; bSet false with CanBeLocked
        /// turns 3 into 1.
        /// </summary>
        public void SetOption(Options option, bool bSet = true)
        {
            if (bSet)
            {
                anchorOptions |= option;
            }
            else
            {
                anchorOptions &= ~option;
            }
        }

        private enum InteractStatus
        {
            InteractYes,
            InteractNo,
        }

        /// <summary>
        /// Writes the eight corners of an axis-aligned box into interactVolume and returns the
        /// chosen center through the ref parameter. It returns false without touching center when
        /// touching isn't permitted or no corner array exists. A BoxCollider on the interact
        /// locator wins. Without one, the player's BoxCollider is used at play time, and otherwise
        /// a 0.1 extent around the anchor position.
        /// </summary>
        public bool SetInteractVolume( ref Vector3 center )
        {
            if (!OptionIsAllowed(Options.CanBeTouched)) { return false; }
            if (interactVolume == null || interactVolume.Length == 0) { return false; }

            center = GetAnchorPosition();
            Vector3 cubeHalfDim = new Vector3(0.1f, 0.1f, 0.1f);
            bool useBoardIcons = true;
            if (interactLocator != null)
            {
                BoxCollider bc = interactLocator.gameObject.GetComponent< BoxCollider>();
                if(bc!=null)
                {
                    center = bc.transform.position + bc.center;
                    cubeHalfDim = bc.size;
                    // Stops the player-collider branch below from replacing the locator's box.
                    useBoardIcons = false;
                }
            }

            // The player's collider is only used at play time; outside play mode the anchor or
            // locator box is kept.
            if (useBoardIcons && Application.isPlaying && ( playerController != null) )
            {
                BoxCollider playerBoxCollider = playerController.GetGameObject().GetComponent<BoxCollider>();
                if (playerBoxCollider != null )
                {
                    center =  playerBoxCollider.transform.position + playerBoxCollider.center; ;
                    cubeHalfDim = playerBoxCollider.size;
                }
            }

            // Indices 0 to 3 form the lower face and 4 to 7 the upper, each ordered +x+z, +x-z,
            // -x+z, -x-z. With center (0,0,0) and the default 0.1 extent, corner 0 is
            // (0.1,-0.1,0.1) and corner 7 is (-0.1,0.1,-0.1). The array needs at least eight
            // entries, as Awake allocates.
            interactVolume[0].Set(center.x + cubeHalfDim.x, center.y - cubeHalfDim.y, center.z + cubeHalfDim.z);
            interactVolume[1].Set(center.x + cubeHalfDim.x, center.y - cubeHalfDim.y, center.z - cubeHalfDim.z);
            interactVolume[2].Set(center.x - cubeHalfDim.x, center.y - cubeHalfDim.y, center.z + cubeHalfDim.z);
            interactVolume[3].Set(center.x - cubeHalfDim.x, center.y - cubeHalfDim.y, center.z - cubeHalfDim.z);

            interactVolume[4].Set(center.x + cubeHalfDim.x, center.y + cubeHalfDim.y, center.z + cubeHalfDim.z);
            interactVolume[5].Set(center.x + cubeHalfDim.x, center.y + cubeHalfDim.y, center.z - cubeHalfDim.z);
            interactVolume[6].Set(center.x - cubeHalfDim.x, center.y + cubeHalfDim.y, center.z + cubeHalfDim.z);
            interactVolume[7].Set(center.x - cubeHalfDim.x, center.y + cubeHalfDim.y, center.z - cubeHalfDim.z);

            return true;
        }

        //check if an interactVolume is needed
        protected void OnAwakeInitInteractVolume()
        {            
            // The array is created only when CanBeTouched is permitted at Awake time; an existing
            // non-empty array is kept as it is.
            if (OptionIsAllowed(Options.CanBeTouched) == true)
            {
                if (interactVolume == null || interactVolume.Length == 0)
                {
                    interactVolume = new Vector3[8];
                }
            }
        }

        /// <summary>
        /// Moves the visual geometry onto go's pose and then parents it there. Setting
        /// transform.parent keeps the world pose, so the geometry ends up exactly on go. Nothing
        /// happens when the anchor has no visual geometry.
        /// </summary>
        public void ParentAnchorToObject(GameObject go)
        {
            if (visualGeomObj != null)
            {
                visualGeomObj.transform.localPosition = Vector3.zero;
                visualGeomObj.transform.localRotation = Quaternion.identity;
            
                visualGeomObj.transform.position = go.transform.position;
                visualGeomObj.transform.rotation = go.transform.rotation;
                            
                visualGeomObj.transform.parent = go.transform; 
            }
        }
    
        /// <summary>
        /// Places the geometry at the parent recorded in Awake before reparenting, so it returns to
        /// that parent's pose.
        /// </summary>
        public void UnParentAnchor()
        {
            if (visualGeomObj != null)
            {
                visualGeomObj.transform.position = initialVisualGeoParent.transform.position;
                visualGeomObj.transform.rotation = initialVisualGeoParent.transform.rotation;
                visualGeomObj.transform.parent = initialVisualGeoParent;
            }
        }

        /// <summary>
        /// Goes up one level only: the immediate parent when there is one, otherwise this anchor's
        /// own transform.
        /// </summary>
        public Transform GetAnchorRoot()
        {
            Transform anchorRoot = transform;
            if( transform.parent != null )
            {
                anchorRoot = transform.parent;
            }
            return anchorRoot;
        }
        
        public void ShowVisibleGeo(bool bShow=true)
        {
            if (visualGeomObj != null)
            {
                visualGeomObj.SetActive(bShow);
            }
        }

        public void PlayAnimOnVisibleGeo(string animName)
        {
            if (visualGeomObj != null)
            {
                PlayAnimOnGameObject(animName, visualGeomObj);
            }
        }

        public bool IsAnimPlayingOnVisibleGeo(string animName)
        {
            if (visualGeomObj != null)
            {
                return IsAnimPlayingOnGameObject(animName, visualGeomObj);
            }
            return false;
        }

        public void PlayAnimOnGameObject(string animName, GameObject gobj )
        {
        }

        public bool IsAnimPlayingOnGameObject(string animName, GameObject gobj)
        {
            return false;
        }

        /// <summary>
        /// Copies world position and rotation from this anchor onto the player transform in one
        /// step, with no interpolation.
        /// </summary>
        public void SnapPlayerToAnchorPos()
        {
            if (playerController != null)
            {
                Transform pt = playerController.GetTransform();

                // An alternative is to parent, then unparent propagating the position and rotation
                pt.position = transform.position;
                pt.rotation = transform.rotation;
            }
        }

        /// <summary>
        /// True with either locator because GetHeadLookLocatorPos falls back to the interact
        /// locator. With neither, the position falls back further to this transform.
        /// </summary>
        public bool HasHeadLookLocator()
        {
            return ( headLookLocator != null || interactLocator != null );
        }

        public Vector3 GetHeadLookLocatorPos()
        {
            if (headLookLocator != null)
            {
                return headLookLocator.position;
            }

            return GetInteractionPos();
        }

        public bool HasInteractPos()
        {
            return ( interactLocator != null );
        }


        /// <summary>
        /// Falls back to the anchor's own position, so callers get a point even without a locator.
        /// </summary>
        public Vector3 GetInteractionPos()
        {
            if (interactLocator != null)
            {
                return interactLocator.position;
            }
            return transform.position;
        }

        /// <summary>
        /// Both shorter overloads read _interpDuration at call time and forward to the
        /// three-argument version that subclasses override. The base version only sets the active
        /// flag and does not use the duration.
        /// </summary>
        public virtual void ActivateAnchor()
        {
            ActivateAnchor(AnchorActivateOption.None, _interpDuration);
        }

        public virtual void ActivateAnchor(AnchorActivateOption activate)
        {
            ActivateAnchor(activate, _interpDuration);
        }

        public virtual void ActivateAnchor(AnchorActivateOption activate, float duration)
        {
            _isActive = true;
        }

        public virtual void DeactivateAnchor()
        {
            _isActive = false;
        }

        public virtual bool IsActive()
        {
            return _isActive;
        }

        public virtual Vector3 GetAnchorPosition()
        {
            return transform.position;
        }

        public virtual Vector3 GetActivatedOffsetPosition()
        {
            return transform.position;
        }

        public virtual void SetInterpolationParams(DG.Tweening.Ease easeType)
        {
            _interpEaseType = easeType;
        }

        /// <summary>
        /// Returns the live _interpDuration, so the result follows the save manager's timing and
        /// room-selection state.
        /// </summary>
        public virtual float GetInterpDuration()
        {
            return _interpDuration;
        }

        /// <summary>
        /// Allocates the interact volume, then records the geometry's parent so UnParentAnchor has
        /// a restore target before any ParentAnchorToObject call.
        /// </summary>
        public virtual void Awake()
        {
            OnAwakeInitInteractVolume();
            if (visualGeomObj != null)
            {
                initialVisualGeoParent = visualGeomObj.transform.parent;
            }
        }

        public virtual void Start()
        {
            // Registers for provider callbacks; _saveManager stays unset until a provider maps it
            // in NewProviderAvailable.
            DepInjector.AddClient(this);
        }

        public virtual void OnDestroy()
        {
            // Paired with the AddClient call in Start.
            DepInjector.RemoveClient(this);
        }

        public virtual void OnDrawGizmos()
        {
            DrawAnchorGizmos("Anchor.png");
        }

        protected virtual void DrawAnchorGizmos(string iconName)
        {
        }

        public void DrawAnchorGizmoForwardBack(Vector3 forward)
        {
        }

        public void DrawAnchorGizmoForwardBlocked(Vector3 forward, Vector3 right)
        {
        }

        /// <summary>
        /// Conditional on UNITY_EDITOR, so calls to this and the two methods below, argument
        /// expressions included, are removed from builds without that symbol.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        protected virtual void DebugEditorValidateAnchor()
        {
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public virtual void DebugEditorDisplay(bool bShowIt, ref string stateInfo)
        {
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        protected void DebugEditorLogAnchor(bool bShowIt, object format, params object[] paramList)
        {
        }
    }
}
