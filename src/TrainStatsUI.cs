/*
 * Shows a hover panel with three train stats, each drawn in a colour that marks a rise or fall
 * from its base value. The panel is hidden at start and on every screen change, opens on pointer
 * enter over this component, and closes on pointer exit.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public class TrainStatsUI : MonoBehaviour
{
    [SerializeField] private GameObject contentRoot;
    [SerializeField] private GameObject background;
    [SerializeField] private TMP_Text energyPerTurnLabel;
    [SerializeField] private TMP_Text cardsPerTurnLabel;
    [SerializeField] private TMP_Text capacityPerFloorLabel;

    [Space, SerializeField] private Color defaultTextColor;
    [SerializeField] private Color increasedTextColor;
    [SerializeField] private Color decreasedTextColor;

    private void Start()
    {
        ToggleVisibility(false);
    }

    public void SetEnergyPerTurn(int baseValue, int modifiedValue)
    {
        SetLabel(energyPerTurnLabel, baseValue, modifiedValue);
    }
    
    public void SetCardsPerTurn(int baseValue, int modifiedValue)
    {
        SetLabel(cardsPerTurnLabel, baseValue, modifiedValue);
    }
    
    public void SetCapacityPerFloor(int baseValue, int modifiedValue)
    {
        SetLabel(capacityPerFloorLabel, baseValue, modifiedValue);
    }

    public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Input is handled only when the triggered component is this instance.
        if (triggeredUI?.component?.GetComponent<TrainStatsUI>() == this)
        {
            switch (triggeredMappingID)
            {
                case InputManager.Controls.PointerEnter:
                    ToggleVisibility(true);
                    // Only pointer enter returns true. Pointer exit and input meant for other
                    // components return false.
                    return true;
                case InputManager.Controls.PointerExit:
                    ToggleVisibility(false);
                    break;
            }
        }
        return false;
    }

    public void HandleScreenChanged()
    {
        ToggleVisibility(false);
    }

    private void ToggleVisibility(bool show)
    {
        // Comparing with contentRoot's current state means the cursor style request is only
        // dispatched on a real show or hide.
        if (contentRoot.activeSelf != show)
        {
            contentRoot.SetActive(show);
            background.SetActive(show);

            InputManager.cursorStyleRequest.Dispatch(show ? InputManager.CursorStyle.Examine : InputManager.CursorStyle.Default);
        }
    }

    private void SetLabel(TMP_Text label, int baseValue, int modifiedValue)
    {
        TextMeshProHelper.SetTextSafe(label, LocalizationUtil.FormatNumber(modifiedValue));
        // For example, base 3 and modified 4 uses the increased colour, 3 and 2 uses the decreased
        // colour, and equal values use the default colour.
        var newColor = defaultTextColor;
        if (modifiedValue > baseValue)
        {
            newColor = increasedTextColor;
        }
        else if (modifiedValue < baseValue)
        {
            newColor = decreasedTextColor;
        }

        label.color = newColor;
    }
}
