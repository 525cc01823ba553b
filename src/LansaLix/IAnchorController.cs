using UnityEngine;
using DG.Tweening;

namespace LansaLix {
    public interface IAnchorController {
        /// <summary>
        /// The option is a flags set, so SnapToAnchor and InterpToAnchor combine, e.g. value 3.
        /// </summary>
        void ActivateAnchor(AnchorActivateOption option);
        void ActivateAnchor(AnchorActivateOption option, float duration);
        void DeactivateAnchor();
        bool IsActive();

        // this is Track position (we have different options to his base location)
        Vector3 GetAnchorPosition();

        Vector3 GetActivatedOffsetPosition();

        void SetInterpolationParams(Ease easeType);

        IPlayerController playerController { get; }
        ICameraController cameraController { get; }
    }
}
