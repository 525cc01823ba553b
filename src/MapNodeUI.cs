/*
 * Map node button for non-battle nodes that pairs a MapNodeData and a reward location with an icon
 * built from the data's prefab. Set binds the data and rebuilds the icon. RefreshState works out
 * from saves and layout whether the node can activate, has been visited, is clickable and joins
 * navigation. TryTriggerNode hands activation to the data only when the last RefreshState allowed
 * it, and first stores the node's viewport point on the location.
 */
using System;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using LOG = LansaLix.Logging.Log;

public sealed class MapNodeUI : MapNodeUIBase
{
    public enum BranchState
    {
        NONE,
        Shared,
        Chosen,
        Unchosen,
        Highlighted,
        Unhighlighted,
        Available
    }
    
    /// <summary>
    /// Layout and save context for RefreshState; branchState tells how this node relates to the
    /// current branch choice.
    /// </summary>
    public struct RefreshStateData
    {
        public SaveManager saveManager;
        public bool inActiveSection;
        public bool inFocusedSection;
        public BranchState branchState;
        public bool showingBranchChoiceUI;
    }

    [SerializeField]
    private TooltipProviderComponent tooltipProvider;
    [SerializeField]
    private TooltipSide overrideTooltipSideWhenShowingAllTooltips = TooltipSide.Top;
    
    [SerializeField]
    private GameObject placeholderRoot;
    [SerializeField]
    private Transform overridePlacement;

    private MapNodeIcon icon;
    private MapNodeData data;
    private RewardState.Location location;
    private Camera mapCamera;
    private bool canActivate;
    private bool visited;
    
    public bool CanActivate => canActivate;
    public bool ActiveAndUnvisited => canActivate && !visited;
    public Transform OverridePlacement => overridePlacement;

    public void Set(MapNodeData data, RewardState.Location location, Camera mapCamera)
    {
        if (data == null)
        {
            Clear();
            return;
        }
        
        gameObject.SetActive(true);

        this.data = data;
        this.location = location;
        this.mapCamera = mapCamera;

        // Any icon from an earlier Set is destroyed. When the data has no icon prefab the error is
        // logged and the placeholder is left as it was.
        if (icon?.gameObject)
        {
            Destroy(icon.gameObject);
        }
        
        if (data.GetMapIconPrefab() == null)
        {
            LOG.Error(LogGroups.Gameplay, "No map icon prefab for " + data.GetTooltipTitle());            
        }
        else
        {
            icon = Instantiate(data.GetMapIconPrefab());
            icon.transform.SetParent(transform);
            icon.transform.localScale = Vector3.one;
            icon.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

            placeholderRoot.OrNull()?.SetActive(false);
        }

        if (tooltipProvider)
        {
            tooltipProvider.SetTooltipLocalized(data.GetTooltipTitle(), data.GetTooltipBody());
        }

        SetHovered(false);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        data = null;
        location = null;
    }

    public MapNodeData GetData()
    {
        return data;
    }

    public string GetMapNodeDataName()
    {
        return data.name;
    }

    public MapScreen.BranchSelection GetBranch()
    {
        if (location == null)
        {
            return MapScreen.BranchSelection.NoBranch;
        }
        // The location's Branch value is cast straight to the enum, so its numbering must match
        // MapScreen.BranchSelection. An unbound node reports NoBranch.
        return (MapScreen.BranchSelection)location.Branch;
    }

    public void RefreshState(RefreshStateData stateData)
    {
        if (data == null)
        {
            gameObject.SetActive(false);
            return;
        }
        
        gameObject.SetActive(true);

        // Activation needs the save rules to allow it, the node to be in the active section, and
        // its branch to be neither Unchosen nor Unhighlighted. For example, a Highlighted node in
        // the active section that its data allows can activate, while the same node marked
        // Unhighlighted cannot.
        bool activatableForSaves = data.CanBeTriggered(location, stateData.saveManager);
        bool activatableForLayout = stateData.inActiveSection && stateData.branchState != BranchState.Unchosen;
        canActivate = activatableForSaves && activatableForLayout && stateData.branchState != BranchState.Unhighlighted;
        visited = data.HasBeenVisited(location, stateData.saveManager);
        
        icon?.SetState(canActivate, visited);

        // Nodes outside the active section are always interactable; inside it, only those not on
        // the Unchosen branch are.
        bool showingTooltips = !stateData.inActiveSection || activatableForLayout;
        SetButtonInteractable(showingTooltips);

        // While the branch choice panel is up, nodes in the active section drop out of navigation.
        // Interactable nodes in other sections keep it.
        bool focusedForNavigation = showingTooltips && (!stateData.inActiveSection || !stateData.showingBranchChoiceUI);
        ToggleNavigation(focusedForNavigation);
        
        tooltipProvider.SetTooltipSide(stateData.showingBranchChoiceUI ? overrideTooltipSideWhenShowingAllTooltips : TooltipSide.Right);
        if (stateData.showingBranchChoiceUI)
        {
            // During the branch choice, tooltips of Highlighted and Shared nodes are forced to
            // stay open.
            if (stateData.branchState is BranchState.Highlighted or BranchState.Shared)
            {
                UIElementTooltipManager.ForceTooltipSignal.Dispatch(tooltipProvider, UIElementTooltipManager.ForcedDuration.Persistent);
            }
        }
    }

    public void SetVisited()
    {
        visited = true;
        icon?.SetState(canActivate, visited);
    }

    public bool TryTriggerNode(SaveManager saveManager, ScreenManager screenManager, Action callback)
    {
        SetHovered(false);

        if (data != null && canActivate)
        {
            LOG.Verbose(LogGroups.Gameflow, "Triggered Map Node of type " + (data.name ?? data.GetType().ToString()));
            // The node's position is converted through the map camera into a viewport point before
            // the data handles the trigger.
            location.CurrentViewportPoint = mapCamera.WorldToViewportPoint(gameObject.transform.position);
            data.TriggerNode(location, saveManager, screenManager, callback);
            return true;
        }

        return false;
    }

    public void SetFrozen(bool frozen, float duration = 0)
    {
        icon?.SetFrozen(frozen, duration);
    }

    public void SetHovered(bool hovered)
    {
        icon?.SetHovered(hovered);
    }

    public void DisableInteractionWithoutChangingState()
    {
        icon?.HideEnabledFX();
        SetButtonInteractable(false);
    }

    protected override void SetSelected(bool selected)
    {
        icon?.SetSelected(selected);
    }
}
