/*
 * Shows its object only when every flag of the given state is in showInState; Locked shows under
 * Discovered and Locked.
 */
using System;
using UnityEngine;

public class ToggleByDiscoveryState : MonoBehaviour
{
    [Flags]
    public enum DiscoveryState
    {
        Discovered = 1,
        Undiscovered = 2,
        Locked = 4
    }

    [SerializeField, EnumFlag]
    private DiscoveryState showInState;

    public void Toggle(DiscoveryState state)
    {
        base.gameObject.SetActive((state & showInState) == state);
    }
}
