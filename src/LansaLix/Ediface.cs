/*
 * Positions the battle camera and train pieces for a scene. It collects the child room anchors and
 * sorts them, and the two door anchor lists, by height. It attaches each room to an anchor by the
 * room's index and drives a separate kill camera anchor when a character is killed. The camera
 * offset is a fixed vector, replaced by a small-aspect vector when the screen aspect is at or
 * below a bound and the current scenario's spawn pattern is an outer train boss. The save,
 * graphics and preferences managers arrive through the dependency injector after Start registers
 * this component, and their signals re-push offsets to the room anchors or toggle the train
 * animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using LansaLix;

using System;

namespace LansaLix {
    public sealed class Ediface : MonoBehaviour, IClient {

        [SerializeField] private bool _isActive = true;

        [SerializeField] private BalanceData _balanceData = null;

        [SerializeField] private Animator _trainAnimator;

        [SerializeField] private Vector3 _cameraEulerAngles;

        [SerializeField] private Vector3 _cameraOffsetFixed = new Vector3(0f, 2f, -10f);
        [SerializeField] private Vector3 _cameraOffsetFixedSmallAspect;
        /// <summary>
        /// HandleResolutionChanged compares this with `&lt;=` against the resolution's aspect
        /// ratio, so its scale must match what GetAspectRatio returns.
        /// </summary>
        [SerializeField, Tooltip("Aspect Ratio (e.g. 4:3) x 1000")] private float _aspectRatioMinBound;

        [SerializeField] private Ease _cameraEaseMethod = Ease.OutCubic;

        [SerializeField] private Vector3 _roomOffsetSelected = new Vector3(0f, 0f, -1f);

        [SerializeField] private GameObject _playerTrain = null;
        [SerializeField] private GameObject _enemyTrain = null;

        [SerializeField] private List<DoorAnchor> _exitDoorAnchors = null;
        [SerializeField] private List<DoorAnchor> _enterDoorAnchors = null;

        /// <summary>
        /// RefreshRoomAnchors fills this once from child components and sorts it by ascending world
        /// y, so a list position is the room index that AttachRoomToAnchor looks up.
        /// </summary>
        private List<RoomAnchor> _roomAnchors = new List<RoomAnchor>(10);

        [SerializeField] private CameraAnchor _killCameraAnchor;
        [SerializeField] private float _killCameraTransitionTime = 0.25f;
        [SerializeField] private Ease _killCameraTransitionMethod = Ease.OutCubic;
        
        [SerializeField] private Vector3 _killRoomStartOffset = new Vector3(0f, 0f, -1f);

        [SerializeField] private Vector3 _outerBossKillRoomStartOffset = new Vector3(0f, 0f, -1f);

        [SerializeField] private Vector3 _hellforgedBossKillRoomStartOffset = new Vector3(0f, 0f, -1f);

        [SerializeField] private Vector3 _pyreKillRoomStartOffset = new Vector3(0f, 0f, -1f);

        [SerializeField] private Vector3 _killRoomEndOffset = new Vector3(0f, 0f, -1f);
        [SerializeField] private Vector3 _killCameraEulerAngles;

        [SerializeField] private FurnaceAnchor _furnaceAnchor;
        [SerializeField] private Transform _furnacePopupTextAnchorTransform;

        private SaveManager _saveManager;
        private GraphicsSettingsManager _graphicsManager;
        private PreferencesManager _preferencesManager;

        /// <summary>
        /// Holds the camera offset last chosen by HandleResolutionChanged or UpdateCurrentOffset,
        /// and is pushed to room anchors together with _cameraEulerAngles.
        /// </summary>
        private Vector3 _currentOffsetPosition;
		
		#region public interface
        public bool isActive {
            get{ return _isActive; }
        }



        /// <summary>
        /// Recomputes the offset and makes sure the anchors are collected before indexing. A room
        /// index at or past the anchor count is ignored, so with three anchors a room of index 3 is
        /// attached nowhere.
        /// </summary>
        public void AttachRoomToAnchor(RoomState room) {
             UpdateCurrentOffset();
            RefreshRoomAnchors();
            int roomIndex = room.GetRoomIndex();
            if(roomIndex < _roomAnchors.Count) {
                _roomAnchors[roomIndex].SetInterpolationParams(Ease.Linear);
                _roomAnchors[roomIndex].SetCameraInterpolationParams(_cameraEaseMethod);
                _roomAnchors[roomIndex].SetCameraOffsets(_currentOffsetPosition, _cameraEulerAngles);
                _roomAnchors[roomIndex].AttachRoom(room, _roomOffsetSelected);
            }
        }

        /// <summary>
        /// Needs the anchor list to be filled by Start or AttachRoomToAnchor; with no child
        /// anchors, the access at index 0 throws.
        /// </summary>
        public void ActivateFirstRoomAnchor() {
            _roomAnchors[0].ActivateAnchor();
        }

        public void DeactivateRoomAnchors() {
            for(int i = 0; i < _roomAnchors.Count; i++) {
                _roomAnchors[i].DeactivateAnchor();
            }
        }

        public bool IsKillCamActivated(){
            return _killCameraAnchor.IsActive();
        }

        public void ActivateKillCam(CharacterState character){
            // If it's a pyre heart, move the camera from the highest part of the spine to the bottom of the spine tower
            var startPos = character.transform.position + _killRoomStartOffset;
            // The boss checks choose between the hellforged and outer offsets, then the pyre check
            // runs last, so a pyre heart's offset wins over either boss offset.
            if (character.IsHellforgedBoss())
            {
                startPos = character.transform.position + _hellforgedBossKillRoomStartOffset;
            } else if (character.IsOuterTrainBoss()) {
                startPos = character.transform.position + _outerBossKillRoomStartOffset;
            }

            if (character.IsPyreHeart()) {
                startPos = character.transform.position + _pyreKillRoomStartOffset;
            }
            

            _killCameraAnchor.SetInitialPosition(startPos);
            _killCameraAnchor.SetInitialLookDirection(_killCameraEulerAngles);
            _killCameraAnchor.SetInterpolationParams(_killCameraTransitionMethod);

            // Interpolates from the start position set above to the anchor over
            // _killCameraTransitionTime seconds, using the configured ease.
            _killCameraAnchor.ActivateAnchor(AnchorActivateOption.InterpToAnchor, _killCameraTransitionTime);;

            SoundManager.PlaySfxSignal.Dispatch("CameraZoom");
        }

        /// <summary>
        /// Coroutine meant to run after ActivateKillCam; completedCallback runs once the wait or
        /// the pan ends, so it must not be null.
        /// </summary>
        public IEnumerator TransitionKillCamera(CharacterState character, float duration, Action completedCallback){
            // For the pyre heart, move the camera from the highest part of the spine to the bottom of the spine tower
            if (character.IsPyreHeart() || character.IsHellforgedBoss()) {
                yield return CoreUtil.WaitForSecondsOrBreak(duration);
            } else {
                float startTime = Time.time;
                while (Time.time - startTime < duration)
                {
                    // Each fixed step moves the anchor by (end - start) times the fixed step, so
                    // over the whole duration the total move is about (end - start) times
                    // duration. For example, a difference of (0,0,1) over 2 seconds moves about 2
                    // units, in the anchor's local space because Translate defaults to self space.
                    Vector3 direction = (_killRoomEndOffset - _killRoomStartOffset) * Time.fixedDeltaTime;
                    _killCameraAnchor.transform.Translate(direction);
                    yield return new WaitForFixedUpdate();
                }
            }
            completedCallback();
        }

        public void DeactivateKillCam(){
            _killCameraAnchor.DeactivateAnchor();
        }

        public Vector3 GetExitDoorPosition(int index) {
            return _exitDoorAnchors[index].transform.position;
        }

        public Vector3 GetEnterDoorPosition(int index) {
            return _enterDoorAnchors[index].transform.position;
        }

        public Vector3 GetFurnacePosition() {
            return _furnaceAnchor.transform.position;
        }

        public Vector3 GetFurnacePopupTextPosition() {
            return _furnacePopupTextAnchorTransform.position;
        }

        public void SetEnemyTrainDocked(bool setDocked, float duration) {
            // Kills any tweens already on the transform so that a new dock or undock move does not
            // run against an unfinished one.
            DOTween.Kill(_enemyTrain.transform);
            // Docked means local x of 0; undocked slides the train to local x of -100 over
            // duration seconds.
            _enemyTrain.transform.DOLocalMoveX(setDocked ? 0f : -100f, duration); 
        }

        public Vector3 GetEnemyTrainPosition() {
            return _enemyTrain.transform.position;
        }

        public GameObject GetPlayerTrainSection() {
            return _playerTrain;
        }

        /// <summary>
        /// Applies the current offset to every anchor already collected; it does not gather
        /// anchors, so before the first refresh it changes nothing.
        /// </summary>
        public void RefreshAttachedRoomSettings() {
            UpdateCurrentOffset();
            foreach (RoomAnchor room in _roomAnchors)
            {
                room.SetCameraOffsets(_currentOffsetPosition, _cameraEulerAngles);
            }
        }
		#endregion // public interface

		#region private methods
        private void RefreshRoomAnchors() {
            // Child anchors are gathered only while the list is empty, so anchors added afterwards
            // are not picked up.
            if(_roomAnchors.Count == 0) {
                 RoomAnchor[] roomAnchors = this.gameObject.GetComponentsInChildren<RoomAnchor>();
                if(roomAnchors != null) {
                    _roomAnchors.AddRange(roomAnchors);
                    _roomAnchors.Sort(
                        delegate(RoomAnchor first, RoomAnchor second) {
                            // assume for now that the anchors are laid out linearly
                            if (first.transform.position.y < second.transform.position.y) {
                                return -1;
                            } else if (first.transform.position.y > second.transform.position.y) {
                                return 1;
                            } else {
                                return 0;
                            }
                        }
                    );
                }
            }
            
            // The door lists are re-sorted by ascending world y on every call, so index 0 is the
            // lowest door, matching the room anchor order.
            _exitDoorAnchors.Sort(
                delegate(DoorAnchor first, DoorAnchor second) {
                            // assume for now that the anchors are laid out linearly
                            if (first.transform.position.y < second.transform.position.y) {
                                return -1;
                            } else if (first.transform.position.y > second.transform.position.y) {
                                return 1;
                            } else {
                                return 0;
                            }
                        }
            );

            _enterDoorAnchors.Sort(
                delegate(DoorAnchor first, DoorAnchor second) {
                              // assume for now that the anchors are laid out linearly
                            if (first.transform.position.y < second.transform.position.y) {
                                return -1;
                            } else if (first.transform.position.y > second.transform.position.y) {
                                return 1;
                            } else {
                                return 0;
                            }
                        }
            );
        }



        private void Awake () {
        }

        /// <summary>
        /// Anchors are collected before registering with the injector, so offsets pushed from
        /// provider callbacks reach the anchors present at start.
        /// </summary>
        private void Start() {
            RefreshRoomAnchors();
            this.gameObject.SetActive(_isActive);
            DepInjector.AddClient(this);
        }

        private void OnDestroy() {
            // Stops any dock tween still running on the enemy train before this object goes away.
            if(_enemyTrain != null) {
                _enemyTrain.transform.DOKill();
            }
            // The null-conditional removal covers managers that were never mapped.
            _graphicsManager?.screenSettingsChangedSignal.RemoveListener(HandleResolutionChanged);
            _preferencesManager?.battleBackgroundStaticChanged.RemoveListener(SetMovingFromPrefs);

            DepInjector.RemoveClient(this);
        }
        #endregion // private methods

        #region IClient implementation
        public void NewProviderAvailable(IProvider newProvider) {
            DepInjector.MapProvider(newProvider, ref _saveManager);
            DepInjector.MapProvider(newProvider, ref _graphicsManager);
            // The listener is added only when MapProvider reports a mapping. The current
            // preference is applied at once so the animator matches it without waiting for a
            // change.
            if (DepInjector.MapProvider(newProvider, ref _preferencesManager)) {
                _preferencesManager.battleBackgroundStaticChanged.AddListener(SetMovingFromPrefs);
                SetMovingFromPrefs(_preferencesManager.BattleBackgroundStaticEnabled);
            }

            // Resolution handling reads scenario data from the save manager, so it waits until
            // both managers exist; then the current screen settings are applied immediately.
            if (_saveManager != null && _graphicsManager != null) {
                _graphicsManager.screenSettingsChangedSignal.AddListener(HandleResolutionChanged);
                HandleResolutionChanged(_graphicsManager.CurrentScreenSettings);
            }
        }

        public void ProviderRemoved(IProvider removeProvider) {
            DepInjector.UnmapProvider<SaveManager>(removeProvider, ref _saveManager);
            DepInjector.UnmapProvider<GraphicsSettingsManager>(removeProvider, ref _graphicsManager);
            DepInjector.UnmapProvider(removeProvider, ref _preferencesManager);
        }

        public void NewProviderFullyInstalled(IProvider newProvider) {
        }

        public void NewProviderFullyInitialized(IProvider initProvider) {}
        #endregion // IClient implementation

        /// <summary>
        /// Uses the fixed offset unless both a small aspect and a boss scenario hold. With no
        /// scenario or no spawn pattern, isBossRoom stays false and the fixed offset is used.
        /// </summary>
        private void HandleResolutionChanged(GraphicsSettingsManager.ScreenSettings screenSettings) {
            Vector3 adjustedCameraPosition = _cameraOffsetFixed;
            bool isBossRoom = false;
            if (_saveManager.GetCurrentScenarioData() != null && _saveManager.GetCurrentScenarioData().GetSpawnPattern() != null) {
                isBossRoom = _saveManager.GetCurrentScenarioData().GetSpawnPattern().IsOuterTrainBoss();
            }

            if (screenSettings.resolution.GetAspectRatio() <= _aspectRatioMinBound && isBossRoom) {
                adjustedCameraPosition = _cameraOffsetFixedSmallAspect;
            }
            _currentOffsetPosition = adjustedCameraPosition;

            foreach (RoomAnchor room in _roomAnchors)
            {
                room.SetCameraOffsets(_currentOffsetPosition, _cameraEulerAngles);
            }
        }

        /// <summary>
        /// Until both managers are mapped the fixed offset is used, since HandleResolutionChanged
        /// needs each of them.
        /// </summary>
        private void UpdateCurrentOffset() {
            if (_graphicsManager == null || _saveManager == null) {
                _currentOffsetPosition = _cameraOffsetFixed;
                return;
            }
            HandleResolutionChanged(_graphicsManager.CurrentScreenSettings);
        }

        private void SetMovingFromPrefs(bool isStatic) {
            // A static background preference disables the train animator; false re-enables it.
            _trainAnimator.enabled = !isStatic;
        }
    }
}
