/*
 * One node in a row of upgrade levels. Its index picks the label sprite and hides the connector on
 * the first node, and the flag from the view list either enables the node or greys it out.
 */
using LansaLix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeLevelNode : MonoBehaviour, IDataView<bool> 
{
    [SerializeField] private GameUISelectableButton button = null;
    [SerializeField] private SpriteSwapper labelSpriteSwapper = null;
    [SerializeField] private GameObject connector = null;
    [SerializeField] private List<ColorSwapper> disabledColorSwappers = null;
    [SerializeField] private Image indicator = null;

    public GameUISelectableButton Button => button;

    #region IDataView
    public void Set(bool isEnabled, int index)
    {
        gameObject.SetActive(true);
        labelSpriteSwapper.SetSprite(index);
        // Node 0 has no connector, so three nodes show two connectors.
        connector.SetActive(index > 0);
        SetEnabled(isEnabled);
    }

    public void SetSelected(bool selected)
    {
        indicator.enabled = selected;
    }

    public void SetEnabled(bool enabled)
    {
        button.interactable = enabled;
        labelSpriteSwapper.gameObject.SetActive(enabled);
        foreach (var colorSwapper in disabledColorSwappers)
        {
            // A disabled node hides its label and switches every listed color swapper to its
            // alternative color.
            colorSwapper.SetAlternativeColor(!enabled);
        }
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    public bool WasTriggered(IGameUIComponent triggeredUI)
    {
        // Counts only when the button can be activated and the triggered component is this node's
        // button.
        return button.CanBeActivated() && triggeredUI != null && triggeredUI.IsGameUIComponent(button);
    }
    #endregion
}
