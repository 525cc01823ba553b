using LansaLix;
using UnityEngine;

/// <summary>
/// A place for the battle camera: where it stands (this anchor's position) and which way it looks
/// (Euler angles). Activating the anchor attaches the camera to it and moves the camera there,
/// cutting or interpolating; while active the camera follows the anchor. Rooms and boss anchors own
/// one each and the Ediface one for the kill cam.
/// </summary>
public sealed class CameraAnchor : BaseAnchor, IClient
{
    private Vector3 _initialPosition;
    private Vector3 _initialLookDirection;
    private CameraControls _cameraControls;

    public override void Awake()
    {
        base.Awake();
        _initialPosition = transform.position;
    }

    /// <summary>
    /// Sets where the camera stands, in world space.
    /// </summary>
    public void SetInitialPosition(Vector3 position)
    {
        _initialPosition = position;
        transform.position = position;
    }

    /// <summary>
    /// Sets where the camera stands as an offset from the anchor's root (its parent anchor).
    /// </summary>
    public void SetInitialOffsetPosition(Vector3 offset)
    {
        SetInitialPosition(GetAnchorRoot().position + offset);
    }

    /// <summary>
    /// Sets the camera's look direction as Euler angles.
    /// </summary>
    public void SetInitialLookDirection(Vector3 eulerAngles)
    {
        _initialLookDirection = eulerAngles;
    }

    public Vector3 GetInitialPosition()
    {
        return _initialPosition;
    }

    /// <summary>
    /// Puts the anchor back at its initial position and brings the camera to it: at once with
    /// SnapToAnchor or no duration, otherwise over duration with the interpolation ease.
    /// </summary>
    public override void ActivateAnchor(AnchorActivateOption activate, float duration)
    {
        base.ActivateAnchor(activate, duration);
        transform.position = _initialPosition;

        if (cameraController == null)
        {
            return;
        }
        cameraController.AttachToAnchorController(this);
        if ((activate & AnchorActivateOption.SnapToAnchor) != 0 || duration <= 0f)
        {
            cameraController.SetInstantPosition(_initialPosition);
            cameraController.SetInstantLookAtDirection(_initialLookDirection);
        }
        else
        {
            cameraController.SetDestinationPosition(_initialPosition, duration, _interpEaseType);
            cameraController.SetDestinationLookAtDirection(_initialLookDirection, duration, _interpEaseType);
        }
    }

    public override void DeactivateAnchor()
    {
        base.DeactivateAnchor();
        cameraController?.DetachFromAnchorController(this);
    }

    public override void OnDrawGizmos()
    {
        DrawAnchorGizmos("CameraAnchor.png");
    }

    //------------------------------------------------
    // IClient: also keeps the battle camera
    //------------------------------------------------
    public new void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        if (DepInjector.MapProvider(newProvider, ref _cameraControls))
        {
            cameraController = _cameraControls;
        }
    }

    public new void ProviderRemoved(IProvider removeProvider)
    {
        base.ProviderRemoved(removeProvider);
        if (DepInjector.UnmapProvider(removeProvider, ref _cameraControls))
        {
            cameraController = null;
        }
    }
}
