/*
 * One minimap row for a single section index. Set picks the track style from the index, splits the
 * section's node data into left branch, right branch, shared center and pact nodes, and fills the
 * marker views and the battle node. The screen then calls AddPlayerMarker and SetChosenBranch, and
 * SetNavigation wires explicit controller links between branch markers and the pact, center and
 * battle nodes, with the external navigation filling every direction left unset. The final section
 * shows its final track and clears its branch, center and battle views.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LansaLix;

public class MinimapSection : MonoBehaviour, IDataView<MapDisplayData.SectionDisplayData, SaveManager>, IExplicitNavElement {

	[SerializeField]
	private HorizontalOrVerticalLayoutGroup sectionNameLayoutGroup;
	[SerializeField]
	private TMP_Text sectionNameLabel;
	[SerializeField]
	private TMP_Text sectionNumberLabel;
	[SerializeField]
	private GameObject splitTrack;
	[SerializeField]
	private GameObject singleTrack;
	[SerializeField]
	private GameObject finalTrack;
	[SerializeField]
	private GameObject bottomBorder;

	[Header("Nodes")]
	[SerializeField]
	private LayoutGroup leftNodeLayout;
	[SerializeField]
	private LayoutGroup rightNodeLayout;
	[SerializeField]
	private MinimapNodeMarker centerNode;
	[SerializeField]
	private MinimapNodeMarker pactNode;
	[SerializeField]
	private MinimapBattleNode battleNode;
	
	// Populated on init
	private List<MinimapNodeMarker> leftNodeMarkers = new List<MinimapNodeMarker>();
	private List<MinimapNodeMarker> rightNodeMarkers = new List<MinimapNodeMarker>();
	
	[Header("Player anchors")]
	[SerializeField]
	private Transform battleAnchor;
	[SerializeField]
	private Transform centerAnchor;
	[SerializeField]
	private Transform leftAnchor;
	[SerializeField]
	private Transform rightAnchor;

	[Header("Branches")]
	[SerializeField]
	private Image leftTrack;
	[SerializeField]
	private Image rightTrack;
	[SerializeField]
	private CanvasGroup leftCanvasGroup;
	[SerializeField]
	private CanvasGroup rightCanvasGroup;
	
	public IGameUIComponent GetDefaultGameUISelectable() {
		MinimapNodeMarker leftBranchNode = leftNodeMarkers.GetValueOrDefault(0);
		// Prefers the first left-branch marker when it can be selected, and otherwise falls back
		// to the battle node or the final track's selectable.
		if (leftBranchNode && leftBranchNode.SelectableUI.CanBeSelected()) {
			return leftBranchNode.SelectableUI;
		}
		return GetDefaultSelectableNode();
	}

	public void Set(MapDisplayData.SectionDisplayData displayData, SaveManager saveManager, int index) {
		gameObject.SetActive(true);
		// dexPlusOne holds the index unchanged, so the label adds one and index 0 reads as section
		// 1, while map data is queried with the raw index.
		int dexPlusOne = index;
		battleNode.name = $"Battle Node {index}";

		// Configure visuals
		TextMeshProHelper.SetLocKey(sectionNameLabel, displayData.SectionNameKey);
		TextMeshProHelper.SetTextSafe(sectionNumberLabel, LocalizationUtil.FormatNumber(dexPlusOne + 1), true);
		bool isFirst = index == 0;
		// Index 0 shows the single track, the index equal to the run length without the Hellforged
		// boss shows the final track, and every other index shows the split track.
		bool isFinal = index == saveManager.GetRunLengthWithoutHellforgedBoss();
		singleTrack.SetActive(isFirst);
		finalTrack.SetActive(isFinal);
		splitTrack.SetActive(!isFirst && !isFinal);
		bottomBorder.SetActive(!isFinal);

		if (isFinal) {
			leftNodeLayout.ClearViewList<MinimapNodeMarker>();
			rightNodeLayout.ClearViewList<MinimapNodeMarker>();
			centerNode.Clear();
			battleNode.Clear();
			return;
		}

		List<MapSection.NodeDataAtLocation> leftBranch = MapSection.GetMapNodeDataForBranch(dexPlusOne, MapScreen.BranchSelection.LeftBranch, saveManager);
		List<MapSection.NodeDataAtLocation> rightBranch = MapSection.GetMapNodeDataForBranch(dexPlusOne, MapScreen.BranchSelection.RightBranch, saveManager);

		List<MapSection.NodeDataAtLocation> sharedNodes = MapSection.ExtractSharedMapNodeData(leftBranch, rightBranch, 1);
		List<MapSection.NodeDataAtLocation> pactNodes = MapSection.ExtractPactMapNodeData(1, leftBranch, rightBranch, sharedNodes);
		List<MapNodeData> left = GetNodeDataInOrder(leftBranch, displayData.GetLeftNodeSlotOrder());
		// A section with no right branch reuses the left branch's node data for the right column,
		// ordered by the right slot order.
		List<MapNodeData> right = GetNodeDataInOrder(rightBranch.IsNullOrEmpty() ? leftBranch : rightBranch, displayData.GetRightNodeSlotOrder());
		
		// With no right branch, the first pact node moves into the right column and leaves the
		// pact list. For example, with two pact nodes the second one goes to pactNode.
		if (rightBranch.IsNullOrEmpty() && !pactNodes.IsNullOrEmpty()) {
			right.Add(pactNodes[0].data);
			pactNodes.RemoveAt(0);
		}

		leftNodeMarkers = GameObjectUtil.PopulateViewList<MapNodeData, MinimapNodeMarker>(leftNodeLayout, left);
		rightNodeMarkers = GameObjectUtil.PopulateViewList<MapNodeData, MinimapNodeMarker>(rightNodeLayout, right);
		centerNode.Set(sharedNodes.GetValueOrDefault(0).data, 0);
		// A null pact list gives null data, which hides the pact marker through Clear.
		pactNode.Set(pactNodes?.GetValueOrDefault(0).data, 0);
		battleNode.Set(saveManager.GetScenarioData(dexPlusOne));
	}

	public void AddPlayerMarker(Transform playerMarker, int branch, bool isInBattle) {
		Transform newParent = centerAnchor;
		// Battle takes precedence, and the side anchors are used only on split-track sections,
		// where branch 0 means left and any other value means right.
		if (isInBattle) {
			newParent = battleAnchor;
		}
		else if (splitTrack.activeSelf) {
			newParent = branch == 0 ? leftAnchor : rightAnchor;
		}
		playerMarker.SetParent(newParent);
		// Reparenting and then zeroing the local position snaps the marker onto the anchor.
		playerMarker.localPosition = Vector3.zero;
		playerMarker.gameObject.SetActive(true);
	}

	private List<MapNodeData> GetNodeDataInOrder(List<MapSection.NodeDataAtLocation> nodes, List<int> order) {
		// Nodes are keyed by their position in the slot order, so the result follows that order
		// and drops unlisted nodes. For example, order [3, 1] over three nodes returns node 3 and
		// then node 1. A repeated slot number only counts its first position.
		var returnables = new SortedDictionary<int, MapNodeData>();
		for (int x = 0; x < nodes.Count; ++x) {
			int locNumber = x + 1;
			if (order.Contains(locNumber)) {
				returnables.Add(order.IndexOf(locNumber), nodes[x].data);
			}
		}
		return returnables.Values.ToList();
	}

	public void SetChosenBranch(int branch) {
		// Branch 0 dims the right side to half alpha, 1 dims the left side, and any other value
		// leaves both at full alpha.
		float leftAlpha = branch == 1 ? .5f : 1;
		float rightAlpha = branch == 0 ? .5f : 1;
		leftTrack.color = leftTrack.color.SetAlpha(leftAlpha);
		rightTrack.color = rightTrack.color.SetAlpha(rightAlpha);
		leftCanvasGroup.alpha = leftAlpha;
		rightCanvasGroup.alpha = rightAlpha;
	}

	public void Clear() {
		gameObject.SetActive(false);
	}

	public void EnableLayoutGroups(bool enable) {
		// Inactive children are included, and the section name group is never toggled.
		HorizontalOrVerticalLayoutGroup[] groups = gameObject.GetComponentsInChildren<HorizontalOrVerticalLayoutGroup>(true);
		foreach (HorizontalOrVerticalLayoutGroup group in groups) {
			if (group != sectionNameLayoutGroup) {
				group.enabled = enable;
			}
		}
	}

	public void OnLanguageChanged() {
		// GetComponentsInChildren without true skips inactive markers, and those refresh when Set
		// activates them again.
		MinimapNodeMarker[] markers = GetComponentsInChildren<MinimapNodeMarker>();
		foreach (MinimapNodeMarker marker in markers) {
			marker.RefreshLocalizedContent();
		}
		battleNode.RefreshLocalizedContent();
	}

	public bool CanBeNavigated() {
		// A hidden or disabled section reports itself as not navigable.
		return isActiveAndEnabled;
	}

	public Selectable GetNavigationTarget(NavigationGroup.Direction direction) {
		// Up targets the battle node, Down tries the pact node, then the center node, then the
		// default node, and any other direction returns null.
		switch (direction) {
			case NavigationGroup.Direction.Up:
				return battleNode.SelectableUI;
			case NavigationGroup.Direction.Down:
				if (pactNode.SelectableUI.CanBeSelected()) {
					return pactNode.SelectableUI;
				}
				if (centerNode.SelectableUI.CanBeSelected()) {
					return centerNode.SelectableUI;
				}
				return GetDefaultSelectableNode();
		}
		return null;
	}

	public GameUISelectableWithNavigation GetDefaultSelectableNode() {
		if (battleNode.SelectableUI.CanBeSelected()) {
			return battleNode.SelectableUI;
		}
		// With no selectable battle node, the first selectable under the final track is used,
		// which is null if that track is inactive.
		return finalTrack.GetComponentInChildren<GameUISelectableWithNavigation>();
	}

	public void SetNavigation(Navigation externalNav) {
		// Only markers whose selectable can be navigated are linked.
		List<Selectable> leftNodes = leftNodeMarkers.Where(n => n.SelectableUI.CanBeNavigated()).Select(n => (Selectable)n.SelectableUI).ToList();
		List<Selectable> rightNodes = rightNodeMarkers.Where(n => n.SelectableUI.CanBeNavigated()).Select(n => (Selectable)n.SelectableUI).ToList();
		
		// Left nodes link rightwards with offset 1, and right nodes link leftwards with offset -1.
		SetBranchNodesNavigation(externalNav, leftNodes, rightNodes, true, 1);
		SetBranchNodesNavigation(externalNav, rightNodes, leftNodes, false, -1);
		
		Navigation battleNavigation = externalNav;
		Navigation centerNavigation = externalNav;
		Navigation pactNavigation = externalNav;

		// Side links are staggered by row: pact takes left 1st and right 2nd, center takes left
		// 2nd and right 3rd, and battle takes left 3rd and right 4th.
		if (leftNodes.Count > 0) {
			pactNavigation.selectOnLeft = leftNodes.First();
			centerNavigation.selectOnLeft = leftNodes.GetValueInRange(1);
			battleNavigation.selectOnLeft = leftNodes.GetValueInRange(2);
		}
		if (rightNodes.Count > 0) {
			pactNavigation.selectOnRight = rightNodes.GetValueInRange(1);
			centerNavigation.selectOnRight = rightNodes.GetValueInRange(2);
			battleNavigation.selectOnRight = rightNodes.GetValueInRange(3);
		}
		
		// The vertical chain runs pact, center, battle from top to bottom and skips a pact or
		// center node that can't be navigated, so for example battle links up to pact when no
		// center exists.
		if (centerNode.SelectableUI.CanBeNavigated()) {
			battleNavigation.selectOnUp = centerNode.SelectableUI;
			centerNavigation.selectOnDown = battleNode.SelectableUI;
			if (pactNode.SelectableUI.CanBeNavigated()) {
				centerNavigation.selectOnUp = pactNode.SelectableUI;
				pactNavigation.selectOnDown = centerNode.SelectableUI;
			}
		}
		else if (pactNode.SelectableUI.CanBeNavigated()) {
			battleNavigation.selectOnUp = pactNode.SelectableUI;
			pactNavigation.selectOnDown = battleNode.SelectableUI;
		}
		
		battleNode.SelectableUI.SetNavigation(battleNavigation);
		centerNode.SelectableUI.SetNavigation(centerNavigation);
		pactNode.SelectableUI.SetNavigation(pactNavigation);
		if (finalTrack.activeSelf) {
			Selectable finalSelectable = finalTrack.GetComponentInChildren<Selectable>();
			if (finalSelectable) { 
				finalSelectable.navigation = externalNav;
			}
		}
	}
	
	private void SetBranchNodesNavigation(Navigation externalNav, List<Selectable> currentNodes, List<Selectable> otherNodes, bool onLeft, int offset) {
		for (int x = 0; x < currentNodes.Count; x++) {
			// Each node starts from externalNav, so the first node's up link stays external.
			Navigation currentNodeNav = externalNav;
			if (currentNodes.HasIndex(x - 1)) {
				currentNodeNav.selectOnUp = currentNodes[x - 1];
			}
			// The last node of a column leads down to the battle node.
			currentNodeNav.selectOnDown = currentNodes.HasIndex(x + 1) ? currentNodes[x + 1] : battleNode.SelectableUI;
			// The default sideways target is the battle node for left nodes and the first left
			// node for right nodes.
			Selectable onOtherBranch = offset > 0 ? battleNode.SelectableUI : otherNodes.FirstOrDefault();
			// Right-column nodes count rows 0 and 1 as the last before center, while left-column
			// nodes count only row 0.
			bool isLastNodeBeforeCenter = x == 0 || (x == 1 && offset < 0);
			// The sideways link goes to the pact node for those rows or when there is no center,
			// otherwise to the center node, otherwise to the other column's node at x + offset.
			// For example, right node 2 links to left node 1.
			if (pactNode.SelectableUI.CanBeNavigated() && (isLastNodeBeforeCenter || !centerNode.SelectableUI.CanBeNavigated())) {
				onOtherBranch = pactNode.SelectableUI;
			}
			else if (centerNode.SelectableUI.CanBeNavigated()) {
				onOtherBranch = centerNode.SelectableUI;
			}
			else if (otherNodes.HasIndex(x + offset)) {
				onOtherBranch = otherNodes[x + offset];
			}
			if (onLeft) {
				currentNodeNav.selectOnRight = onOtherBranch;
			}
			else {
				currentNodeNav.selectOnLeft = onOtherBranch;
			}
			// Navigation is a struct, so the edited copy has to be written back.
			currentNodes[x].navigation = currentNodeNav;
		}
	}
}
