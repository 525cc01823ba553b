using DG.Tweening;
using LansaLix;
using UnityEngine;

/// <summary>
/// The resting place of one floor of the train and of the camera that looks at it. The attached
/// room sits on the anchor and moves out by the selected offset while it is the selected floor;
/// the anchor's camera anchor (a child) comes and goes with it.
/// </summary>
public sealed class RoomAnchor : BaseAnchor
{
    [SerializeField]
    private CameraAnchor _cameraAnchor = null;

    private Vector3 _roomOffsetSelected;

    public CameraAnchor GetCameraAnchor()
    {
        return _cameraAnchor;
    }

    /// <summary>
    /// Puts the room on this anchor; offsetSelected is how far it moves out while selected.
    /// </summary>
    public void AttachRoom(RoomState room, Vector3 offsetSelected)
    {
        _roomOffsetSelected = offsetSelected;
        room.AttachToAnchor(this);
    }

    public void SetCameraInterpolationParams(Ease easeType)
    {
        if (_cameraAnchor != null)
        {
            _cameraAnchor.SetInterpolationParams(easeType);
        }
    }

    public void SetCameraOffsets(Vector3 cameraPositionOffset, Vector3 cameraEulerAngles)
    {
        if (_cameraAnchor != null)
        {
            _cameraAnchor.SetInitialOffsetPosition(cameraPositionOffset);
            _cameraAnchor.SetInitialLookDirection(cameraEulerAngles);
        }
    }

    /// <summary>
    /// Selects this floor: Instant cuts the camera to it, any other mode moves the camera there.
    /// </summary>
    public void ActivateAnchor(RoomState.SelectionMode mode)
    {
        if (mode == RoomState.SelectionMode.Instant)
        {
            ActivateAnchor(AnchorActivateOption.SnapToAnchor, 0f);
        }
        else
        {
            ActivateAnchor(AnchorActivateOption.InterpToAnchor);
        }
    }

    public override void ActivateAnchor(AnchorActivateOption activate, float duration)
    {
        base.ActivateAnchor(activate, duration);
        if (_cameraAnchor != null)
        {
            _cameraAnchor.ActivateAnchor(activate, duration);
        }
    }

    public override void DeactivateAnchor()
    {
        // The camera anchor lets go first, as BossAnchor does.
        if (_cameraAnchor != null)
        {
            _cameraAnchor.DeactivateAnchor();
        }
        base.DeactivateAnchor();
    }

    /// <summary>
    /// How far the attached room moves out from the anchor while selected (an offset, not a
    /// position).
    /// </summary>
    public override Vector3 GetActivatedOffsetPosition()
    {
        return _roomOffsetSelected;
    }

    public override void OnDrawGizmos()
    {
        DrawAnchorGizmos("RoomAnchor.png");
    }
}
