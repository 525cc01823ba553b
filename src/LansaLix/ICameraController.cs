/*
 * Contract for a camera that is activated by cut or interpolation, paused, placed or aimed
 * instantly, or moved and aimed toward a target over time. It can follow anchor controllers and
 * pause or resume the active one. Its main position is read-only, while its fixed offset can be
 * set.
 */
using UnityEngine;
using DG.Tweening;

namespace LansaLix {
    public interface ICameraController
    {
        void ActivateCamera();
        void ActivateCamera(CameraActivateOption method);
        void DeactivateCamera();

        void PauseCamera(bool Paused);
        void SetInstantPosition(Vector3 destination);
        void SetInstantLookAtDirection(Vector3 direction);

        /// <summary>
        /// Duration defaults to 1 and ease to Linear when omitted; Ease is the DOTween easing curve
        /// applied over that duration.
        /// </summary>
        void SetDestinationPosition(Vector3 destination, float duration = 1, Ease ease = Ease.Linear);
        void SetDestinationLookAtPosition(Vector3 position, float duration = 1, Ease ease = Ease.Linear);
        void SetDestinationLookAtDirection(Vector3 direction, float duration = 1, Ease ease = Ease.Linear);

        //Anchors
        void AttachToAnchorController(IAnchorController controller);
        void DetachFromAnchorController(IAnchorController controller);
        void PauseActiveAnchorController();
        void UnpauseActiveAnchorController(CameraActivateOption method);

        //MainCameraPosition is a readonly value as it is only under control by the specialty AnchorController.
        Vector3 MainCameraPosition { get; }
        Vector3 FixedOffsetPosition { get; set; }
    }
}
