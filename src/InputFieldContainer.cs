/*
 * Wraps a text input field behind a trigger button and routes screen input between them.
 * ApplyScreenInput reports whether it consumed an input: the trigger button opens the field, and
 * while the field is focused or selected it swallows keyboard and gamepad input, closing on
 * confirm or cancel keys. Opening first tries the platform virtual keyboard, whose callback writes
 * the text back and closes; otherwise the inline field is activated. Closing returns selection to
 * the trigger button.
 */
using LansaLix;
using UnityEngine;

public class InputFieldContainer : MonoBehaviour
{
    [SerializeField]
    private string fieldTitleLocalizationKey;

    [SerializeField]
    private string fieldDescriptionLocalizationKey;

    [SerializeField]
    private GameUISelectableInputField inputField;

    [SerializeField]
    private GameUISelectableButton triggerButton;

    private bool activated;
    private Color initialCaretColor;

    public GameUISelectableButton button => triggerButton;
    public TMPro.TMP_InputField.OnChangeEvent onValueChanged => inputField.onValueChanged;
    public string text { get => inputField.text; set => inputField.text = value; }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (triggerButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            ActivateInputField();
            return true;
        }

        // Once the field owns input, every keyboard or gamepad event returns true so other
        // handlers never see typing; other device types fall through to false.
        if (inputField.isFocused || InputManager.Inst.IsGameUIComponentSelected(inputField))
        {
            if (mapping.IsID(InputManager.Controls.Clicked))
            {
                DeactivateInputField();
                return true;
            }

            if (mapping.deviceID == InputDeviceType.Keyboard)
            {
                switch (mapping.keyCode)
                {
                    case KeyCode.Tab:
                    // Any other key is consumed without closing so it reaches the text field.
                    case KeyCode.Return:
                    case KeyCode.Escape:
                        DeactivateInputField();
                        break;
                }

                return true;
            }
            else if (mapping.deviceID == InputDeviceType.Gamepad)
            {
                if (triggeredMappingID == InputManager.Controls.Close || triggeredMappingID == InputManager.Controls.Cancel)
                {
                    DeactivateInputField();
                }

                return true;
            }
        }

        return false;
    }

    public void Clear()
    {
        text = null;
    }

    private void ActivateInputField()
    {
        var platformsServices = AppManager.PlatformServices;
        // A false result means no virtual keyboard was shown, so the inline field takes keyboard
        // focus instead.
        if (!platformsServices.TryShowVirtualKeyboard(fieldTitleLocalizationKey?.Localize(), fieldDescriptionLocalizationKey?.Localize(), text, HandleVirtualKeyboardText))
        {
            inputField.ActivateInputField();
        }
    }

    private void DeactivateInputField()
    {
        // In navigation mode selection simply moves to the trigger button; otherwise the field is
        // deactivated and selection is returned only if the field still holds it.
        if (InputManager.Inst.currentInputModeUsesNavigation == true)
        {
            InputManager.Inst.SelectGameUIComponent(triggerButton, true);
        }
        else 
        {
            inputField.DeactivateInputField();
            if (InputManager.Inst.IsGameUIComponentSelected(inputField))
            {
                InputManager.Inst.SelectGameUIComponent(triggerButton, true);
            } 
        }
    }

    /// <summary>
    /// Virtual keyboard callback: stores the entered text, then closes as if confirmed.
    /// </summary>
    private void HandleVirtualKeyboardText(string text)
    {
        inputField.text = text;

        DeactivateInputField();
    }
}
