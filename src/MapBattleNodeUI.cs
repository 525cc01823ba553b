/*
 * Map node button for a battle scenario that wraps a BattleNodeIcon. SetScenario may swap the icon
 * for the scenario's own prefab and picks the tooltip text. SetState drives the enabled effects,
 * the icon state and button interactivity. Selection from the base class and ToggleButtonHint
 * together decide whether the control hint shows.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MapBattleNodeUI : MapNodeUIBase
{
    [SerializeField]
    private BattleNodeIcon nodeIcon;
    
    [SerializeField]
    private GameObject enabledFxRoot;
    [SerializeField]
    private ParticleSystem activatedFx;
    [SerializeField]
    private TooltipProviderComponent tooltipProvider;
    [SerializeField]
    private GameUIControlMapping buttonHint;
    
    [Space]
    [SerializeField]
    [LocalizedTextKey]
    private string defaultTooltipTitle;
    [SerializeField]
    [LocalizedTextKey]
    private string defaultTooltipContent;
    
    private bool isBoss;
    private bool isSelected;
    private bool enableButtonHint;
    
    public void SetState(bool enabled, bool showTooltips)
    {
        enabledFxRoot.SetActive(enabled);
        nodeIcon.SetState(enabled);
        SetButtonInteractable(enabled || showTooltips);
    }

    public void SetScenario(ScenarioData scenario, bool complete)
    {
        if (scenario?.GetMapNodePrefab() != null)
        {
            // The scenario prefab takes the old icon's parent and local position and gets unit
            // scale, and the old icon is destroyed. nodeIcon is then rebound to the new object's
            // BattleNodeIcon, so later calls on this node reach the replacement.
            var node = Instantiate(scenario.GetMapNodePrefab());
            node.transform.SetParent(nodeIcon.transform.parent);
            node.transform.localPosition = nodeIcon.transform.localPosition;
            node.transform.localScale = Vector3.one;
            Destroy(nodeIcon.gameObject);

            nodeIcon = node.GetComponent<BattleNodeIcon>();
        }
        
        nodeIcon.gameObject.SetActive(scenario != null);
        nodeIcon.SetComplete(complete);
        if (tooltipProvider && scenario != null)
        {
            // Boss scenarios get their own localized name and description; every other difficulty
            // shares the default tooltip keys set in the inspector.
            if (scenario.GetDifficulty() == ScenarioDifficulty.Boss)
            {
                tooltipProvider.SetTooltipLocalized(scenario.GetBattleName(), scenario.GetBattleDescription());
            }
            else
            {
                tooltipProvider.SetTooltip(defaultTooltipTitle, defaultTooltipContent);
            }
        }
    }

    public void SetHovered(bool hovered)
    {
        nodeIcon.SetHovered(hovered);
    }

    protected override void SetSelected(bool selected)
    {
        nodeIcon.SetSelected(selected);
        isSelected = selected;
        RefreshButtonHint();
    }

    public void Activate()
    {
        activatedFx.Play();
    }

    public void ToggleButtonHint(bool enable)
    {
        enableButtonHint = enable;
        RefreshButtonHint();
    }

    private void RefreshButtonHint()
    {
        // The hint shows only while the hint is enabled and the node is selected at the same time.
        buttonHint.OrNull()?.SetActive(enableButtonHint && isSelected);
    }

    internal void DisableInteractionWithoutChangingState()
    {
        SetButtonInteractable(false);
        enabledFxRoot.SetActive(false);
    }
}
