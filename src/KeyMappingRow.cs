/*
 * Displays one key-to-control mapping row and sends Submit presses on its rebind, add and delete
 * buttons to callbacks carried in the row's data. Set fills the labels and activates the row, and
 * Clear hides the row and drops its data. ApplyScreenInput uses whatever data the last Set stored.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KeyMappingRow : MonoBehaviour, IDataView<KeyMappingScreen.KeyMappingRowData>
{
    [SerializeField]
    private TMP_Text keyLabel;

    [SerializeField]
    private TMP_Text controlLabel;

    [SerializeField]
    private GameUISelectableButton rebindButton;

    [SerializeField]
    private GameUISelectableButton addButton;

    [SerializeField]
    private GameUISelectableButton deleteButton;

    [SerializeField]
    private Image background;

    public KeyMappingScreen.KeyMappingRowData keyMappingData { get; private set; }

    public void Set(KeyMappingScreen.KeyMappingRowData data, int index)
    {
        // A null entry hides the row through Clear instead of filling it with empty labels.
        if (data == null)
        {
            Clear();
            return;
        }

        this.gameObject.SetActive(true);
        this.keyMappingData = data;

        // When no key is bound yet, the key label shows a localized unset text. The control label
        // always comes from the mapping definition.
        TextMeshProHelper.SetTextSafe(keyLabel, data.keyDef != null ? data.keyDef.GetDisplayName() : "ScreenKeyMapping_UnsetKey".Localize(), true);
        TextMeshProHelper.SetTextSafe(controlLabel, data.mappingDef.GetDisplayName(), true);
        // Add and delete are usable only once a key is bound. Rebind is left as it is either way.
        addButton.interactable = data.keyDef != null;
        deleteButton.interactable = data.keyDef != null;

        // Rows are striped by index parity. Index 3 gives 3 % 2 = 1, so its background is shown.
        // Index 4 gives 0, so its background is hidden.
        this.background.enabled = index % 2 > 0;
    }

    public void Clear()
    {
        this.gameObject.SetActive(false);
        this.keyMappingData = null;
    }

    /*
     * API
     */
    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Only Submit on one of this row's three buttons is consumed. Each button passes the row's
        // own data to its callback. Any other input returns false, so the caller can handle it.
        if (triggeredMappingID == InputManager.Controls.Submit)
        {
            if (triggeredUI != null)
            {
                if (triggeredUI.IsGameUIComponent(this.rebindButton))
                {
                    this.keyMappingData.bindCallback(this.keyMappingData);
                    return true;
                }

                if (triggeredUI.IsGameUIComponent(this.addButton))
                {
                    this.keyMappingData.addCallback(this.keyMappingData);
                    return true;
                }

                if (triggeredUI.IsGameUIComponent(this.deleteButton))
                {
                    this.keyMappingData.removeCallback(this.keyMappingData);
                    return true;
                }
            }
        }
        return false;
    }
}
