/*
 * Wraps a sibling selectable button with a loading spinner. ToggleSpinner shows the spinner and
 * hides the content, or the reverse, and interactable passes straight through to the button.
 */
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GameUISelectableButton))]
public class ProcessingSpinnerButton : MonoBehaviour
{
    [SerializeField] private GameObject content;
    [SerializeField] private Spinner loadingSpinner;
    
    private GameUISelectableButton _button;
    public GameUISelectableButton button => _button ??= GetComponent<GameUISelectableButton>();

    public bool interactable
    {
        get { return button.interactable; }
        set { button.interactable = value; }
    }

    public void ToggleSpinner(bool active)
    {
        loadingSpinner.OrNull()?.Toggle(active);
        content.OrNull()?.SetActive(!active);
    }
}
