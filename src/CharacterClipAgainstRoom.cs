/*
 * Moves a character's bottom clip height every frame, so the part of the character below a room's
 * clip edge is hidden. It also fades that clip in or out when the character's room goes above or
 * back to the selected room. The room used for clipping follows the character's spawn room. Moving
 * to a lower room index takes effect at once. Moving to a higher one waits until the character's
 * mesh center rises above that room's clip edge. The owner calls UpdateClipBottom each frame and
 * OnDestroy on teardown. The clip value goes to a Material when one is given, otherwise to the
 * Spine mesh's material properties.
 */
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using UnityEngine;

public sealed class CharacterClipAgainstRoom
{
    private const float FADE_CLIP_BOTTOM_TO_CLIPPING_DURATION = 0.2f;
    private const float FADE_CLIP_BOTTOM_TO_SHOWING_DURATION = 0.5f;
    private const string MAT_PROP_CLIP_BOTTOM_V = "_ClipBottomV";
    private const string MAT_PROP_CLIP_BOTTOM_ALPHA = "_ClipBottomAlpha";

    /// <summary>
    /// -1 means no room has been chosen yet; the first update sets it to the spawn room's index.
    /// </summary>
    private int _clipRoomIdx = -1;
    private Transform _quadTransform = null;
    private Bounds _meshBounds = default;
    /// <summary>
    /// Starts false, so a first update that must clip starts a fade to hidden, while a first update
    /// that does not clip starts no tween.
    /// </summary>
    private bool _wasClippingBottom = false;
    private Tweener _clipTween = null;
    private int _matPropClipBottomV = -1;
    private int _matPropClipBottomAlpha = -1;

    public CharacterClipAgainstRoom(Transform quadTransform, Bounds meshBounds)
    {
        _quadTransform = quadTransform;
        _meshBounds = meshBounds;

        _matPropClipBottomV = Shader.PropertyToID(MAT_PROP_CLIP_BOTTOM_V);
        _matPropClipBottomAlpha = Shader.PropertyToID(MAT_PROP_CLIP_BOTTOM_ALPHA);
    }

    /// <summary>
    /// The class is a plain object, so its owner must call this to stop a running tween from
    /// writing to the material after teardown.
    /// </summary>
    public void OnDestroy()
    {
        KillClipTween();
    }

    public void UpdateClipBottom(CharacterState characterState, 
                                 CameraControls gameCamera, 
                                 RoomManager roomManager, 
                                 Material material, 
                                 CharacterUIMeshSpine charMeshSpine)
    {
        // Outer train bosses are never clipped or faded.
        if(characterState.IsOuterTrainBoss())
        {
            return;
        }

        RoomState roomState = characterState?.GetSpawnPoint()?.GetRoomOwner();
        Camera cameraCore = gameCamera?.mainCamera;

        if (roomState == null || cameraCore == null || roomManager == null)
        {
            return;
        }

        // When a Spine mesh is supplied, its current bounds and transform replace the constructor
        // values on every call.
        if(charMeshSpine != null)
        {
            _meshBounds = charMeshSpine.Mesh.bounds;
            _quadTransform = charMeshSpine.MeshRenderer.transform;
        }

        if (_clipRoomIdx < 0)
        {
            _clipRoomIdx = roomState.GetRoomIndex();
        }

        if (_clipRoomIdx != roomState.GetRoomIndex())
        {
            if (_clipRoomIdx > roomState.GetRoomIndex())
            {
                _clipRoomIdx = roomState.GetRoomIndex();
            }
            else // (_clipRoomIdx < roomState.GetRoomIndex())
            {
                // Uses the vertical middle of the mesh bounds, taken to world space, as the
                // character's height for the room-entry test.
                float characterWorldY = _quadTransform.TransformPoint(0.0f, 0.5f * (_meshBounds.min.y + _meshBounds.max.y), 0.0f).y;
                float commingRoomClipY = roomState.GetCharClipEdgePt().y;
                if (characterWorldY > commingRoomClipY)
                {
                    _clipRoomIdx = roomState.GetRoomIndex();
                }
            }
        }

        roomState = roomManager.GetRoom(_clipRoomIdx);
        // Clipping applies while the selected room index is below the clip room's index; a change
        // in either direction starts a fade.
        bool isClipBottom = roomManager.GetSelectedRoom() < roomState.GetRoomIndex();
        if (isClipBottom != _wasClippingBottom)
        {
            DoFadeClipBottom(isClipBottom, material, charMeshSpine);
        }
        _wasClippingBottom = isClipBottom;

        float worldX = _quadTransform.position.x;

        // Both reference points take the character's own X, so only their heights matter when they
        // are projected onto the character.
        Vector3 worldClipEdgePt = roomState.GetCharClipEdgePt();
        worldClipEdgePt.x = worldX;

        Vector3 worldSpawnPt = roomState.GetCharClipSpawnPt();
        worldSpawnPt.x = worldX;

        Vector3 worldMeshMaxPt = _quadTransform.TransformPoint(0.0f, _meshBounds.max.y, 0.0f);
        Vector3 worldMeshMinPt = _quadTransform.TransformPoint(0.0f, _meshBounds.min.y, 0.0f);

        Vector2 vwClipEdgePt = cameraCore.WorldToViewportPoint(worldClipEdgePt);
        Vector2 vwSpawnPt = cameraCore.WorldToViewportPoint(worldSpawnPt);
        Vector3 vwMeshMaxPt = cameraCore.WorldToViewportPoint(worldMeshMaxPt);
        Vector3 vwMeshMinPt = cameraCore.WorldToViewportPoint(worldMeshMinPt);

        Vector2 vwMeshVec = vwMeshMaxPt - vwMeshMinPt;
        float vwMeshVecDist = vwMeshVec.magnitude;

        // t is the clip point's fraction of the way from the mesh bottom to its top in viewport
        // space, and the larger of the two points' projections is used. For example, with a mesh
        // 0.2 long in viewport space and projections of 0.05 and 0.08, t = 0.08 / 0.2 = 0.4. t is
        // not clamped, so the point can fall outside the mesh. When the mesh is almost zero length
        // on screen, the guard skips the divide and t stays 0, which is the mesh bottom.
        float t = 0.0f;
        if (vwMeshVecDist > 0.0001f)
        {
            vwMeshVec /= vwMeshVecDist;
            float spawnDist = Vector2.Dot(vwClipEdgePt - (Vector2)vwMeshMinPt, vwMeshVec);
            float edgePtDist = Vector2.Dot(vwSpawnPt - (Vector2)vwMeshMinPt, vwMeshVec);
            t = Mathf.Max(spawnDist, edgePtDist);
            t /= vwMeshVecDist;
        }

        Vector3 vwClipMeshPt = vwMeshMinPt + t * (vwMeshMaxPt - vwMeshMinPt);

        Vector3 worldClipMeshPt = cameraCore.ViewportToWorldPoint(vwClipMeshPt);

        if(material != null)
        {
            material.SetFloat(_matPropClipBottomV, worldClipMeshPt.y);
        }
        else
        {
            charMeshSpine.SetMaterialPropFloat(_matPropClipBottomV, worldClipMeshPt.y);
        }
    }

    /// <summary>
    /// Kills any running fade first so two tweens never write the alpha at once. The duration
    /// scales with the distance still to go. Clipping from alpha 0.6 to 0 takes 0.2 * 0.6 = 0.12 s,
    /// and showing from 0 to 1 takes 0.5 s. Nothing shorter than 0.05 s is used.
    /// </summary>
    private void DoFadeClipBottom(bool clipBottom, Material material, CharacterUIMeshSpine charMeshSpine)
    {
        KillClipTween();

        float endValue = clipBottom ? 0.0f : 1.0f;
        float charStateDuration = clipBottom ? FADE_CLIP_BOTTOM_TO_CLIPPING_DURATION : FADE_CLIP_BOTTOM_TO_SHOWING_DURATION;

        float curAlpha = material != null ? material.GetFloat(_matPropClipBottomAlpha) : charMeshSpine.GetMaterialPropFloat(_matPropClipBottomAlpha);
        float duration = Mathf.Max(0.05f, charStateDuration * Mathf.Abs(endValue - curAlpha));
        if(material != null)
        {
            _clipTween = material.DOFloat(endValue, MAT_PROP_CLIP_BOTTOM_ALPHA, duration);
        }
        else
        {
            // Spine materials are not tweened directly, so the tween reads and writes the property
            // through the mesh's getter and setter.
            _clipTween = DOTween.To(() =>                   { return charMeshSpine.GetMaterialPropFloat(_matPropClipBottomAlpha); },
                                    (float x) =>            { charMeshSpine.SetMaterialPropFloat(_matPropClipBottomAlpha, x); },
                                    endValue, duration);
        }
    }

    private void KillClipTween()
    {
        _clipTween?.Kill();
    }
}
