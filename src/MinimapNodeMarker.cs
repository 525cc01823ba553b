/*
 * Displays one map node on the minimap: Set keeps the node data, swaps in its minimap icon when it
 * has one and fills the label and tooltip, while null data hides the marker through Clear.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LansaLix;

public class MinimapNodeMarker : MonoBehaviour, IDataView<MapNodeData> {
	[SerializeField]
	private Image icon;
	[SerializeField]
	private TMP_Text label;
	[SerializeField]
	private TooltipProviderComponent tooltipProvider;

	private MapNodeData data;
	
    private GameUISelectableWithNavigation _selectableUI; 
    public GameUISelectableWithNavigation SelectableUI => _selectableUI ?? (_selectableUI = GetComponent<GameUISelectableWithNavigation>()); 

	public void Set(MapNodeData data, int index = 0) {
		if (data == null) {
			Clear();
			return;
		}

		gameObject.SetActive(true);
		this.data = data;
		// Without a minimap icon, whatever sprite the Image already holds is kept.
		if (data.GetMinimapIcon() != null) {
			icon.sprite = data.GetMinimapIcon();
		}
		RefreshLocalizedContent();
	}

	public void RefreshLocalizedContent() {
		if (data != null) {
			TextMeshProHelper.SetTextSafe(label, data.GetTooltipTitle(), true);
			// The title goes to the label, so the tooltip gets a null title and carries only the
			// body.
			tooltipProvider.SetTooltipLocalized(null, data.GetTooltipBody(), TooltipDesigner.TooltipDesignType.Default);
		}
	}

	public void Clear() {
		gameObject.SetActive(false);
		data = null;
	}
}
