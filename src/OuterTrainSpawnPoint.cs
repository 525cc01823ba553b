/*
 * A spawn point flagged as lying outside the train, whose position is its local position and whose
 * parent and UI object are stored here. Its room index is fixed at int.MaxValue.
 */
using System;
using UnityEngine;
[Serializable]
public sealed class OuterTrainSpawnPoint : SpawnPoint
{
    public const int IndexInRoom = int.MaxValue;

    Transform _parent;
    SpawnPointUI _spawnPointUI;

    public override bool IsOutsideTrain => true;

    public override Vector3 GetPosition() => GetLocalPosition();

    public override Transform GetParent() => _parent;
    public SpawnPointUI GetSpawnPointUI() => _spawnPointUI;

    public void SetLocalPosition(Vector3 v) => base.SetLocalPosition(v);

    public void SetSpawnPointUI(SpawnPointUI ui) => _spawnPointUI = ui;
}
