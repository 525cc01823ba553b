/*
 * Turns scroll-up and scroll-down input into page jumps among this object's direct children. When
 * the selected UI element is one of those children, selection moves by elementsPerPage siblings.
 * If the target sibling can't be selected, siblings progressively nearer to the current one are
 * tried.
 */
using LansaLix;
using UnityEngine;

public class SelectableListNavigationHelper : MonoBehaviour
{
	[SerializeField]
	private int elementsPerPage;

	public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		Transform selectedTransform = ((triggeredUI != null) ? triggeredUI.component?.transform : null);
		if (selectedTransform != null && selectedTransform.parent == base.transform)
		{
			switch (triggeredMappingID)
			{
			case InputManager.Controls.ScrollUp:
				return TryJumpSelection(selectedTransform, -elementsPerPage);
			case InputManager.Controls.ScrollDown:
				return TryJumpSelection(selectedTransform, elementsPerPage);
			}
		}
		// Returning false leaves the input for other handlers.
		return false;
	}

	private bool TryJumpSelection(Transform child, int jump)
	{
		int siblingIndex = child.GetSiblingIndex();
		int targetIndex = siblingIndex + jump;
		// Example: at index 2 with 5 per page, indices 7, 6, 5, 4 and 3 are tried in order;
		// out-of-range indices are skipped, so near the end the farthest selectable sibling in
		// range wins. A jump of zero selects nothing.
		if (targetIndex > siblingIndex)
		{
			for (int i = targetIndex; i > siblingIndex; i--)
			{
				if (TrySelectChild(i))
				{
					return true;
				}
			}
		}
		else if (targetIndex < siblingIndex)
		{
			for (int i = targetIndex; i < siblingIndex; i++)
			{
				if (TrySelectChild(i))
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool TrySelectChild(int index)
	{
		if (CoreUtil.INRANGE(index, 0, base.transform.childCount - 1))
		{
			IGameUIComponent component = base.transform.GetChild(index).GetComponent<IGameUIComponent>();
			if (component != null && component.CanBeSelected())
			{
				InputManager.Inst.SelectGameUIComponent(component, true, false);
				return true;
			}
		}
		return false;
	}
}
