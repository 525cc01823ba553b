/*
 * A button state sub-component that enables or disables an inspector-assigned Behaviour to follow
 * the active state.
 */
using UnityEngine;

public class ButtonStateBehaviourToggle : ButtonStateSubComponent
{
    [SerializeField] private Behaviour targetBehaviour;

    protected override void SetActive(bool active)
        {
            targetBehaviour.enabled = active;
        }
}
