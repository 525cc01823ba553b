/*
 * Contract exposing a player's GameObject, transform and position, and a way to stop it.
 */
using UnityEngine;

namespace LansaLix
{
    public interface IPlayerController
    {
        GameObject GetGameObject();
        Transform GetTransform();

        Vector3 GetPosition();
        void Stop(bool faceForward = true);
    }
}
