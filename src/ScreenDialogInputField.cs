using LansaLix;
using UnityEngine;

/// <summary>
/// Text entry panel inside a ScreenDialog.
/// </summary>
public class ScreenDialogInputField : MonoBehaviour
{
    [SerializeField]
    private GameUISelectableInputField inputField = null;

    /// <summary>
    /// Abandons the entry: the text is cleared and the panel hidden.
    /// </summary>
    public void Cancel()
    {
        if (inputField != null)
        {
            inputField.Clear();
        }
        gameObject.SetActive(false);
    }
}
