/*
 * Shows a room's targeting visuals: three particle highlights picked by TargetType, a keyboard
 * viewing highlight, and a sprite preview of a character about to spawn. currentTargetType caches
 * the state on screen so ShowRoomHighlight skips repeat requests, and HideAllHighlights resets it
 * to None. The keyboard no-target transforms are only handed out to callers.
 */
using UnityEngine;

public sealed class RoomTargetingUI : MonoBehaviour
{
    public enum TargetType
    {
        None,
        Highlighted,
        Valid,
        Invalid
    }
    /// <summary>
    /// Cached shown state; when it equals the requested type, ShowRoomHighlight does nothing.
    /// </summary>
    TargetType currentTargetType = TargetType.None;

    [SerializeField] ParticleSystem roomHighlight = null;
    [SerializeField] ParticleSystem roomValidHighlight = null;
    [SerializeField] ParticleSystem roomInvalidHighlight = null;
    [SerializeField] ParticleSystem roomKeyboardViewingCharacterHighlight = null;
    [SerializeField] SpriteRenderer characterPreview = null;
    [SerializeField] Transform keyboardNoTargetLeft = null;
    [SerializeField] Transform keyboardNoTargetCenter = null;
    [SerializeField] Transform keyboardNoTargetRight = null;

    public void HideAllHighlights()
    {
        roomHighlight.gameObject.SetActive(false);
        roomValidHighlight.gameObject.SetActive(false);
        roomInvalidHighlight.gameObject.SetActive(false);
        roomKeyboardViewingCharacterHighlight.gameObject.SetActive(false);
        characterPreview.enabled = false;
        // Resetting the cache means a later request for the previous type is applied again rather
        // than skipped.
        currentTargetType = TargetType.None;
    }

    public Vector3 GetRoomHighlighterPosition()
    {
        if (roomHighlight == null)
        {
            return Vector3.zero;
        }

        return roomHighlight.transform.position;
    }

    public ParticleSystem GetRoomHighlight()
    {
        return roomHighlight;
    }

    public Transform GetKeyboardNoTargetLeft()
    {
        return keyboardNoTargetLeft;
    }

    public Transform GetKeyboardNoTargetCenter()
    {
        return keyboardNoTargetCenter;
    }

    public Transform GetKeyboardNoTargetRight()
    {
        return keyboardNoTargetRight;
    }

    public void CharacterPlacementPreview(SpawnPoint spawningCharacterPoint, CardState cardState, MonsterManager monsterManager)
    {
        if (spawningCharacterPoint == null ||
            cardState == null)
        {
            // No spawn point or card clears the preview.
            characterPreview.sprite = null;
            characterPreview.enabled = false;
            return;
        }

        var characterData = cardState.GetSpawnCharacterData();
        // Without character data the preview keeps its previous sprite and position.
        if (characterData != null)
        {
            characterPreview.sprite = characterData.GetSprite();
            characterPreview.enabled = true;
            var hasPrefab = characterData.HasCharacterPrefabVariant();
            var prefab = monsterManager.GetDefaultCharacterPrefab();
            if (hasPrefab)
            {
                prefab = characterData.GetCharacterPrefabVariant();
            }

            var characterUI = prefab.GetComponentInChildren<CharacterUI>();
            // Offset is the variant prefab's CharacterUI local position, otherwise sprite-based
            // defaults; for example, a point at (2,0,0) with offset (0,1.5,0) places the preview
            // at (2,1.5,0).
            var offsets = hasPrefab ? characterUI.transform.localPosition : characterUI.GetDefaultSpriteOffsets(characterData.GetSprite());

            var targetPosition = spawningCharacterPoint.GetPosition() + offsets;
            characterPreview.transform.position = targetPosition;
        }
    }

    public void ShowRoomHighlight(TargetType targetType)
    {
        // A repeated type returns early, so it also leaves the keyboard highlight as it is.
        if (currentTargetType == targetType)
        {
            return;
        }

        currentTargetType = targetType;
        // At most one of the three highlights is active, and None turns them all off.
        roomHighlight.gameObject.SetActive(currentTargetType == TargetType.Highlighted);
        roomValidHighlight.gameObject.SetActive(currentTargetType == TargetType.Valid);
        roomInvalidHighlight.gameObject.SetActive(currentTargetType == TargetType.Invalid);
        roomKeyboardViewingCharacterHighlight.gameObject.SetActive(false);
    }

    public void ShowRoomKeyboardViewingCharacterHighlight(bool show)
    {
        if (show)
        {
            // Hiding the room highlights first keeps them from showing alongside the keyboard
            // highlight, which is then switched on below.
            ShowRoomHighlight(TargetType.None);
        }

        roomKeyboardViewingCharacterHighlight.gameObject.SetActive(show);
    }
}
