/*
 * Called when a character moves between spawn points; it also states whether it applies in preview
 * mode.
 */
using UnityEngine;

public interface IRoomStateSpawnPointsChangedModifier
{
    bool CanApplyInPreviewMode { get; }

    void SpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint, CardManager cardManager);
}
