using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// The battle camera rig. Camera anchors (rooms, bosses, the kill cam) attach to it and move it
    /// with the ICameraController calls; once a move ends the rig follows the active camera anchor.
    /// Arrival at a destination raises CoreSignals.CameraArrivedAtDestination and finishing a turn
    /// raises CoreSignals.CameraLookingAtDestinationDirection, which room selection waits for.
    /// Shakes are offsets laid over the position and never change where the rig rests.
    /// Look directions are Euler angles, as the anchors store them.
    /// </summary>
    public sealed class CameraControls : MonoBehaviour, ICameraController, IProvider
    {
        [Serializable]
        private struct ShakeSettings
        {
            public float duration;
            public float intensity;
            public int vibrato;
            public float randomness;
        }

        [SerializeField]
        private Camera _mainCamera = null;

        [Header("Damage shakes")]
        [SerializeField]
        private ShakeSettings smallDamageShake = new ShakeSettings { duration = 0.15f, intensity = 0.05f, vibrato = 30, randomness = 90f };
        [SerializeField]
        private ShakeSettings mediumDamageShake = new ShakeSettings { duration = 0.2f, intensity = 0.1f, vibrato = 40, randomness = 90f };
        [SerializeField]
        private ShakeSettings largeDamageShake = new ShakeSettings { duration = 0.3f, intensity = 0.2f, vibrato = 50, randomness = 90f };
        [SerializeField]
        private ShakeSettings bossDamageShake = new ShakeSettings { duration = 0.5f, intensity = 0.35f, vibrato = 60, randomness = 90f };

        private Vector3 restPosition;
        private Vector3 lookEulerAngles;
        private bool hasLookDirection;
        private Vector3 shakeOffset;

        private Tween positionTween;
        private Tween lookTween;
        private Coroutine shakeCoroutine;

        private bool cameraPaused;
        private IAnchorController activeAnchorController;
        private IAnchorController pausedAnchorController;

        public Camera mainCamera
        {
            get
            {
                if (_mainCamera == null)
                {
                    _mainCamera = GetComponentInChildren<Camera>();
                }
                return _mainCamera;
            }
        }

        /// <summary>
        /// Where the rig rests, before any fixed offset or shake.
        /// </summary>
        public Vector3 MainCameraPosition => restPosition;

        /// <summary>
        /// Added to the rest position every frame; zero unless someone sets it.
        /// </summary>
        public Vector3 FixedOffsetPosition { get; set; }

        private void Awake()
        {
            restPosition = transform.position;
        }

        private void Start()
        {
            DepInjector.AddProvider(this);
        }

        private void OnDestroy()
        {
            positionTween?.Kill();
            lookTween?.Kill();
            DepInjector.RemoveProvider(this);
        }

        private void LateUpdate()
        {
            if (cameraPaused)
            {
                return;
            }

            // Between moves the rig stays on the active camera anchor, which may itself be moving
            // (the kill cam drifts its anchor).
            if (positionTween == null && activeAnchorController is CameraAnchor cameraAnchor && cameraAnchor.IsActive())
            {
                restPosition = cameraAnchor.transform.position;
            }

            ApplyTransform();
        }

        #region ICameraController

        public void ActivateCamera()
        {
            ActivateCamera(CameraActivateOption.CutToCamera);
        }

        public void ActivateCamera(CameraActivateOption method)
        {
            cameraPaused = false;
            if (mainCamera != null)
            {
                mainCamera.enabled = true;
            }
            // Cutting jumps straight to the end of any move in progress.
            if (method == CameraActivateOption.CutToCamera)
            {
                positionTween?.Complete();
                lookTween?.Complete();
            }
            ApplyTransform();
        }

        public void DeactivateCamera()
        {
            if (mainCamera != null)
            {
                mainCamera.enabled = false;
            }
        }

        public void PauseCamera(bool Paused)
        {
            cameraPaused = Paused;
        }

        public void SetInstantPosition(Vector3 destination)
        {
            positionTween?.Kill();
            positionTween = null;
            restPosition = destination;
            ApplyTransform();
            CoreSignals.CameraArrivedAtDestination.Dispatch();
        }

        public void SetInstantLookAtDirection(Vector3 direction)
        {
            lookTween?.Kill();
            lookTween = null;
            lookEulerAngles = direction;
            hasLookDirection = true;
            ApplyTransform();
            CoreSignals.CameraLookingAtDestinationDirection.Dispatch();
        }

        public void SetDestinationPosition(Vector3 destination, float duration = 1, Ease ease = Ease.Linear)
        {
            if (duration <= 0f)
            {
                SetInstantPosition(destination);
                return;
            }

            positionTween?.Kill();
            Vector3 start = restPosition;
            positionTween = DOVirtual.Float(0f, 1f, duration, t => restPosition = Vector3.Lerp(start, destination, t))
                .SetEase(ease)
                .OnComplete(() =>
                {
                    positionTween = null;
                    restPosition = destination;
                    CoreSignals.CameraArrivedAtDestination.Dispatch();
                });
        }

        public void SetDestinationLookAtPosition(Vector3 position, float duration = 1, Ease ease = Ease.Linear)
        {
            SetDestinationLookAtDirection(DirectionToEulerAngles(position - restPosition), duration, ease);
        }

        public void SetDestinationLookAtDirection(Vector3 direction, float duration = 1, Ease ease = Ease.Linear)
        {
            // With no earlier direction there is nothing to turn from, so the camera faces it at
            // once.
            if (duration <= 0f || !hasLookDirection)
            {
                SetInstantLookAtDirection(direction);
                return;
            }

            lookTween?.Kill();
            Vector3 start = lookEulerAngles;
            lookTween = DOVirtual.Float(0f, 1f, duration, t => lookEulerAngles = LerpAngles(start, direction, t))
                .SetEase(ease)
                .OnComplete(() =>
                {
                    lookTween = null;
                    lookEulerAngles = direction;
                    CoreSignals.CameraLookingAtDestinationDirection.Dispatch();
                });
        }

        public void AttachToAnchorController(IAnchorController controller)
        {
            activeAnchorController = controller;
            pausedAnchorController = null;
        }

        public void DetachFromAnchorController(IAnchorController controller)
        {
            // Only the anchor in control can let go; a stale anchor detaching changes nothing.
            if (activeAnchorController == controller)
            {
                activeAnchorController = null;
            }
            if (pausedAnchorController == controller)
            {
                pausedAnchorController = null;
            }
        }

        public void PauseActiveAnchorController()
        {
            if (activeAnchorController != null)
            {
                pausedAnchorController = activeAnchorController;
                activeAnchorController = null;
            }
        }

        public void UnpauseActiveAnchorController(CameraActivateOption method)
        {
            if (pausedAnchorController == null)
            {
                return;
            }
            IAnchorController controller = pausedAnchorController;
            pausedAnchorController = null;
            // Activating the anchor again attaches it and brings the camera back to it, cutting or
            // moving.
            controller.ActivateAnchor(method == CameraActivateOption.CutToCamera ? AnchorActivateOption.SnapToAnchor : AnchorActivateOption.InterpToAnchor);
        }

        #endregion

        #region Shakes

        /// <summary>
        /// Shakes for a hit of the given size. Nothing happens when the player turned shaking off
        /// or for DamageShake.NONE.
        /// </summary>
        public void DoDamageShake(bool shakeEnabled, CharacterState.DamageShake damageShake)
        {
            ShakeSettings settings;
            switch (damageShake)
            {
                case CharacterState.DamageShake.Small:
                    settings = smallDamageShake;
                    break;
                case CharacterState.DamageShake.Medium:
                    settings = mediumDamageShake;
                    break;
                case CharacterState.DamageShake.Large:
                    settings = largeDamageShake;
                    break;
                case CharacterState.DamageShake.Boss:
                    settings = bossDamageShake;
                    break;
                default:
                    return;
            }
            Shake(shakeEnabled, settings.duration, settings.intensity, settings.vibrato, settings.randomness);
        }

        public void Shake(bool shakeEnabled, ScreenManager.CameraShakeParams shakeParams)
        {
            if (shakeParams == null)
            {
                return;
            }
            Shake(shakeEnabled, shakeParams.duration, shakeParams.intensity, shakeParams.vibrato, shakeParams.randomness);
        }

        /// <summary>
        /// Jolts the camera for duration seconds: vibrato jolts a second, each up to intensity
        /// units away and dying down to nothing by the end. Each jolt turns back roughly opposite
        /// the last one, off by up to randomness degrees. A new shake replaces a running one.
        /// </summary>
        public void Shake(bool shakeEnabled, float duration, float intensity, int vibrato, float randomness)
        {
            if (!shakeEnabled || duration <= 0f || intensity <= 0f)
            {
                return;
            }
            if (shakeCoroutine != null)
            {
                StopCoroutine(shakeCoroutine);
            }
            shakeCoroutine = StartCoroutine(ShakeCoroutine(duration, intensity, Mathf.Max(vibrato, 1), randomness));
        }

        private IEnumerator ShakeCoroutine(float duration, float intensity, int vibrato, float randomness)
        {
            float elapsed = 0f;
            float joltInterval = 1f / vibrato;
            float sinceJolt = joltInterval;
            float angle = UnityEngine.Random.Range(0f, 360f);
            while (elapsed < duration)
            {
                sinceJolt += Time.deltaTime;
                if (sinceJolt >= joltInterval)
                {
                    sinceJolt = 0f;
                    angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                    float strength = intensity * (1f - elapsed / duration);
                    float radians = angle * Mathf.Deg2Rad;
                    shakeOffset = new Vector3(Mathf.Cos(radians) * strength, Mathf.Sin(radians) * strength, 0f);
                }
                yield return null;
                elapsed += Time.deltaTime;
            }
            shakeOffset = Vector3.zero;
            shakeCoroutine = null;
        }

        #endregion

        private void ApplyTransform()
        {
            transform.position = restPosition + FixedOffsetPosition + shakeOffset;
            if (hasLookDirection)
            {
                transform.rotation = Quaternion.Euler(lookEulerAngles.x, lookEulerAngles.y, lookEulerAngles.z);
            }
        }

        /// <summary>
        /// Euler angles (pitch, yaw, no roll) that face along direction.
        /// </summary>
        private static Vector3 DirectionToEulerAngles(Vector3 direction)
        {
            double yaw = Math.Atan2(direction.x, direction.z) * 180.0 / Math.PI;
            double flat = Math.Sqrt(direction.x * direction.x + direction.z * direction.z);
            double pitch = -Math.Atan2(direction.y, flat) * 180.0 / Math.PI;
            return new Vector3((float)pitch, (float)yaw, 0f);
        }

        /// <summary>
        /// Turns each angle the short way round, so 350 to 10 passes through 0.
        /// </summary>
        private static Vector3 LerpAngles(Vector3 from, Vector3 to, float t)
        {
            return new Vector3(LerpAngle(from.x, to.x, t), LerpAngle(from.y, to.y, t), LerpAngle(from.z, to.z, t));
        }

        private static float LerpAngle(float from, float to, float t)
        {
            float delta = ((to - from) % 360f + 540f) % 360f - 180f;
            return from + delta * t;
        }
    }
}
