using System.Linq;
using UnityEngine;
using LansaLix;

public class UIElementTooltipManager : MonoBehaviour
{

    public static Signal<ITooltipProvider, ForcedDuration> ForceTooltipSignal { get; } = new Signal<ITooltipProvider, ForcedDuration>();

    public enum ForcedDuration
    {
        None,       // default behavior
        Temporary,  // will hide upon mouse exit, select other element, or hide shortcut pressed
        Persistent  // will hide upon mouse exit, select other element, or hide shortcut pressed on mouse, nothing on controller
    }

    [SerializeField]
    UIElementTooltipContainer exemplar; // For dynamically created single tooltip containers.

    ObjectPool<UIElementTooltipContainer> tooltipContainerPool;
    bool forcedTooltipsThisFrame;

    void Start()
    {
        tooltipContainerPool = new ObjectPool<UIElementTooltipContainer>(()=>
        {
            var pooledTooltipContainer = Instantiate(exemplar, transform);
            pooledTooltipContainer.gameObject.SetActive(false);
            return pooledTooltipContainer;
        }, 1, 5); //initial pool size, max dynamic pool size. Number of pools is limited to tooltip preference options (5 is the inspector defined max, arbitrarily).

        // The exemplar is only a template for the pool and is never shown itself.
        exemplar.gameObject.SetActive(false);

        ForceTooltipSignal.AddListener(HandleForceTooltipSignal);
    }

    void OnDestroy()
    {
        ForceTooltipSignal.RemoveListener(HandleForceTooltipSignal);
    }

    void LateUpdate()
    {
        // NOTE: This property is set specifically to address a bug that occurs in our Monster Break upgrade UI.
        // The screen space elements use an overlay camera. That camera's tick is in LateUpdate(). This is to make 
        // sure that forced tooltips (--> mouse-exits) aren't all colliding. This exposes a little bit of our system 
        // because of how we do deferred pointer exit processing.
        forcedTooltipsThisFrame = false;
    }

    void HandleForceTooltipSignal(ITooltipProvider tooltipProvider, ForcedDuration duration)
    {
        if (tooltipProvider == null || duration == ForcedDuration.None)
        {
            return;
        }

        // Only the first forced tooltip in a frame clears the others, so several forced in the
        // same frame all stay visible until LateUpdate resets the flag.
        if (!forcedTooltipsThisFrame)
        {
            ClearTooltips();
        }

        AddTooltip(tooltipProvider, duration);

        forcedTooltipsThisFrame = true;
    }

    /// <summary>
    /// Takes input from all device types (mouse, controller, keyboard) and determines which tooltips to display. 
    /// Trigger a mouse-exit for all currently persistent tooltips when using controller navigation.
    /// </summary>
    public void ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, 
        InputManager.Controls triggeredMappingID, InputManager inputManager)
    {
        InputManager.Controls mappingID = mapping != null ? (InputManager.Controls)mapping.GetID() : triggeredMappingID;

        switch (mappingID)
        {
            case InputManager.Controls.PointerEnter:
                ITooltipProvider tooltipProvider = triggeredUI.component.GetComponent<ITooltipProvider>();
                // Hovering replaces every open tooltip, but only when the provider is enabled and
                // has at least one tooltip.
                if (tooltipProvider != null && tooltipProvider.tooltipsEnabled && tooltipProvider.tooltips.Count > 0)
                {
                    ClearTooltips();
                    AddTooltip(tooltipProvider);

                    // examine cursor
                    if (ShouldChangeCursor(triggeredUI))
                    {
                        inputManager.ApplyCursorStyle(InputManager.CursorStyle.Examine);
                    }
                }
                break;
            case InputManager.Controls.PointerExit:
                if (triggeredUI.component.GetComponent<ITooltipProvider>() != null)
                {
                    ClearTooltips();

                    // default cursor
                    if (ShouldChangeCursor(triggeredUI))
                    {
                        inputManager.RemoveCursorStyle();
                    }
                }
                break;
        }

        // A null mapping means the input came from code, such as a rehover, and is treated as
        // mouse input.
        var deviceType = (InputDeviceType)(mapping == null ? (int)InputDeviceType.Mouse : (int)mapping.deviceID);

        // If there are forced tooltips to display this frame, we don't want to go through deactivation case.
        if (!forcedTooltipsThisFrame && (!CoreInput.DeviceUsesNavigation(deviceType) || InputManager.IsDirectional(triggeredMappingID)))
        {
            foreach (UIElementTooltipContainer tooltipContainer in tooltipContainerPool.toList)
            {
                // Temporary tooltips always disappear on controller/keyboard navigation
                // Persistent tooltips disappear when they're not active on the device
                if (tooltipContainer.duration == ForcedDuration.Temporary || 
                    (tooltipContainer.duration == ForcedDuration.Persistent && !CoreInput.DeviceUsesNavigation(deviceType))) 
                {
                    tooltipContainer.DisableTooltips();
                    // The container is released while toList is still being walked, so this relies
                    // on Release not changing the list being iterated.
                    tooltipContainerPool.Release(tooltipContainer);
                }
            }
        }
    }

    bool ShouldChangeCursor(IGameUIComponent triggeredUI)
    {
        if (triggeredUI.component.GetComponent<IBlockExamineCursor>() != null)
        {
            return false;
        }

        GameUISelectableButton selectableUI = triggeredUI as GameUISelectableButton;
        if (selectableUI != null && selectableUI.CanBeActivated())
        {
            return false;
        }

        return true;
    }

    void AddTooltip(ITooltipProvider tooltipProvider, ForcedDuration duration = ForcedDuration.None)
    {
        // A container already showing this provider is reused, so the same provider never gets two
        // containers.
        UIElementTooltipContainer container =
            tooltipContainerPool.toList.Find((UIElementTooltipContainer c) => c.tooltipProvider == tooltipProvider);

        if (container == null)
        {
            container = tooltipContainerPool.Retrieve();
        }
        
        container.EnableTooltips();
        container.ShowTooltipsForProvider(tooltipProvider, duration);
    }

    public void ClearTooltips()
    {
        foreach (UIElementTooltipContainer tooltipContainer in tooltipContainerPool.toList)
        {
            // Each container is disabled before release so that no pooled container stays visible.
            tooltipContainer.DisableTooltips();
        }

        tooltipContainerPool.ReleaseAll();
    }

    public void RehoverSelectedObject(ITooltipRehoverable rehoverable, InputManager inputManager)
    {
        // Replays an exit and then an enter, only for a provider that is shown now, to rebuild its
        // tooltips in place.
        if (tooltipContainerPool.toList.Any((UIElementTooltipContainer c) => c.tooltipProvider == rehoverable.tooltipProvider))
        {
            ApplyScreenInput(null, rehoverable.gameUISelectable, InputManager.Controls.PointerExit, inputManager);
            ApplyScreenInput(null, rehoverable.gameUISelectable, InputManager.Controls.PointerEnter, inputManager);
        }
    }
}
