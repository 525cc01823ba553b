/*
 * Polls a sibling Button every frame and swaps the label between two localized texts when the
 * button's interactable state changes.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ChangeButtonLabelWhenInteractable : MonoBehaviour
{
    [SerializeField] private TMP_Text label;
    [SerializeField, LocalizedTextKey] private string interactableTextKey;
    [SerializeField, LocalizedTextKey] private string disabledTextKey;
    
    private Button _button;
    private Button button => _button ??= GetComponent<Button>();

    /// <summary>
    /// Starts false, so a button that begins non-interactable keeps its current label until its
    /// state first flips.
    /// </summary>
    private bool _interactable;

    protected void Update()
    {
        if (button.interactable != _interactable)
        {
            _interactable = button.interactable;
            
            label.OrNull()?.SetTextSafe(
                (_interactable ? interactableTextKey : disabledTextKey).Localize()
            ); 
        }
    }
}
