/*
 * A selectable game-mode entry that delegates triggering, the spinner, interactability and default
 * selection to its play button, with an optional notification badge.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class GameModeOption : MonoBehaviour
{
    [SerializeField]
    private ProcessingSpinnerButton playButton = null;

    [SerializeField]
    private Image notification = null;

    public IGameUIComponent GetDefaultGameUISelectable() => playButton.button;

    public bool TryTrigger(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
        => playButton.button.TryTrigger(triggeredUI, triggeredMappingID);

    public void ToggleSpinner(bool active) => playButton.ToggleSpinner(active);

    public void SetInteractable(bool interactable) => playButton.interactable = interactable;

    /// <summary>
    /// The badge is optional; with no Image assigned this does nothing.
    /// </summary>
    public void EnableNotification(bool enable) => notification.OrNull()?.gameObject.SetActive(enable);
}
