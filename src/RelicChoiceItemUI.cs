/*
 * One selectable relic entry in a choice list. Set shows the data through RelicInfoUI and
 * re-enables the button, while null input clears and hides the entry. Selection is shown by
 * toggling an optional effect object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;

public sealed class RelicChoiceItemUI : MonoBehaviour, IDataView<CollectableRelicData>, IGameUISubComponent
{
    [SerializeField]
    private RelicInfoUI relicInfoUI;

    [SerializeField]
    private GameObject selectionEffect;

    [SerializeField]
    private Button button;

    [SerializeField]
    private TextMeshProUGUI buttonLabel;

    /// <summary>
    /// Null whenever the entry is hidden.
    /// </summary>
    public RelicData relicData { get; private set; }

    public Transform IconRoot => relicInfoUI?.IconRoot;

    public bool interactable
    {
        // Reads as false when no button is assigned. Setting it without a button does nothing.
        get => button != null && button.interactable;
        set
        {
            if (button)
            {
                button.interactable = value;
            }
        }
    }

    public void Clear()
    {
        relicData = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Each non-null Set makes the entry interactable again, even if it was disabled before.
    /// </summary>
    public void Set(CollectableRelicData data, int index = 0)
    {
        if (data != null)
        {
            relicData = data;
            gameObject.SetActive(true);

            interactable = true;

            relicInfoUI.Set(data);
        }
        else
        {
            Clear();
        }
    }

    public void SetStatusEffectManager(StatusEffectManager statusEffectManager)
    {
        relicInfoUI.SetStatusEffectManager(statusEffectManager);
    }

    /// <summary>
    /// The selection effect is optional, so a missing one is skipped.
    /// </summary>
    public void SetSelected(bool selected)
    {
        if (selectionEffect != null)
        {
            selectionEffect.SetActive(selected);
        }
    }
}
