/*
 * When this object is selected and the current input mode uses navigation,
 * UIElementTooltipManager's signal forces the assigned provider's tooltip to show temporarily.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ForceTooltipOnSelect : MonoBehaviour, ISelectHandler
{
	[SerializeField] private TooltipProviderComponent tooltipProvider;
	
	void Start () {
	
	}
    public void OnSelect(BaseEventData eventData)
    {
        // The provider check uses Unity's object bool conversion, so a missing provider skips the
        // dispatch.
        if(enabled && tooltipProvider && InputManager.Inst.currentInputModeUsesNavigation)
        {
			UIElementTooltipManager.ForceTooltipSignal.Dispatch(tooltipProvider, UIElementTooltipManager.ForcedDuration.Temporary);
        }
    }
}
