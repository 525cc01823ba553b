/*
 * Icon-based ClassSelectionUI that builds one ClassSelectionIcon per available option and turns
 * clicks and submits into SetIndex. Pointer enter also selects, but only in input modes that use
 * navigation. The current index is shown as the Activated button state. The icon at the
 * non-interactable index, the one taken by the other picker, cannot be interacted with except in
 * mouse mode, and input mode changes refresh this through the listener paired in Start and
 * OnDestroy. The class also moves the selection off a class that becomes unavailable and cycles a
 * "Flash" highlight across enabled, non-random icons as an attract animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;

public class ClassSelectionIconUI : ClassSelectionUI
{
	protected virtual void Start()
	{
		CoreSignals.InputModeChanged.AddListener(OnInputModeChanged);
	}

	protected virtual void OnDestroy()
	{
		CoreSignals.InputModeChanged.RemoveListener(OnInputModeChanged);
	}

	protected override void RefreshClasses(SaveManager saveManager)
	{
		this.classIcons = GameObjectUtil.PopulateViewList<ClassSelectionUI.ClassOptionData, ClassSelectionIcon, SaveManager>(base.transform, this.availableClasses, saveManager);
		// The highlight set is taken once, when icons are rebuilt. Icons that change state later
		// are not added or removed until the next refresh.
		this.classIconsToHighlight = this.classIcons.Where((ClassSelectionIcon c) => c.IsEnabled && c.data != null && !c.data.isRandom).ToList<ClassSelectionIcon>();
	}

	public override IGameUIComponent GetDefaultGameSelectable()
	{
		// Falls back to the first icon when currentIndex is out of range, and returns null only
		// when there are no icons.
		ClassSelectionIcon classSelectionIcon = IEnumerableUtility.GetValueOrDefault<ClassSelectionIcon>(this.classIcons, this.currentIndex) ?? IEnumerableUtility.GetValueOrDefault<ClassSelectionIcon>(this.classIcons, 0);
		if (classSelectionIcon == null)
		{
			return null;
		}
		return classSelectionIcon.Button;
	}

	protected override IExplicitNavElement GetPriorityNavigationTarget()
	{
		// Unlike the default selectable, this has no fallback; an out-of-range index yields null.
		ClassSelectionIcon currentIcon = IEnumerableUtility.GetValueOrDefault<ClassSelectionIcon>(this.classIcons, this.currentIndex);
		if (currentIcon == null)
		{
			return null;
		}
		return currentIcon.Button;
	}

	protected override void RefreshSelectedClass()
	{
		if (this.classIcons == null)
		{
			return;
		}
		for (int i = 0; i < this.classIcons.Count; i++)
		{
			this.classIcons[i].SetActivated(i == this.currentIndex);
		}
	}

	protected override void RefreshNonInteractableClass()
	{
		if (this.classIcons == null)
		{
			return;
		}
		for (int i = 0; i < this.classIcons.Count; i++)
		{
			// In mouse mode every icon stays interactable, including the one at the
			// non-interactable index.
			bool isInteractable = i != this.currentNonInteractableIndex || InputManager.Inst.currentInputDeviceMode == InputDeviceType.Mouse;
			this.classIcons[i].SetInteractable(isInteractable);
		}
	}

	public virtual void OnInputModeChanged(InputDeviceType deviceID, InputDeviceType previousDeviceID)
	{
		this.RefreshNonInteractableClass();
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		switch (triggeredMappingID)
		{
		case InputManager.Controls.Clicked:
		case InputManager.Controls.Submit:
			if (this.TrySetIndexFromIcon(triggeredUI))
			{
				return true;
			}
			break;
		case InputManager.Controls.PointerEnter:
			if (InputManager.Inst.currentInputModeUsesNavigation && this.TrySetIndexFromIcon(triggeredUI))
			{
				return true;
			}
			break;
		}
		return false;
	}

	private bool TrySetIndexFromIcon(IGameUIComponent triggeredUI)
	{
		ClassSelectionIcon classSelectionIcon = ((triggeredUI != null) ? triggeredUI.component.GetComponent<ClassSelectionIcon>() : null);
		if (classSelectionIcon != null && classSelectionIcon.data != null && !classSelectionIcon.data.isLocked && this.classIcons != null)
		{
			int iconIndex = this.classIcons.IndexOf(classSelectionIcon);
			// Clicking the already selected icon returns false, so the input is not consumed here.
			if (iconIndex > -1 && iconIndex != this.currentIndex)
			{
				this.SetIndex(this.classIcons.IndexOf(classSelectionIcon));
				return true;
			}
		}
		return false;
	}

	public void SwapClassIfNecessary(ClassSelectionUI.ClassOptionData disabledClass, ClassSelectionUI.ClassOptionData replacementClass)
	{
		// Acts only when the disabled option is a real class and is the one currently selected.
		if (disabledClass == null || disabledClass.isRandom || !disabledClass.Matches(this.currentClass))
		{
			return;
		}
		// A real replacement that differs from the disabled class is taken directly. Otherwise the
		// next unused class is searched for, and a null result clears the selection.
		if (replacementClass != null && !replacementClass.isRandom && !replacementClass.Matches(disabledClass))
		{
			base.SetSelectedClass(replacementClass.GetID());
			return;
		}
		base.SetSelectedClass(this.GetNextUnusedClass(disabledClass)?.GetID());
	}

	public void DisableSubClassNavForSelectedMainClass(ClassSelectionUI.ClassOptionData mainClass)
	{
		if (mainClass == null)
		{
			return;
		}
		base.SetNonInteractableClass(mainClass.GetID());
	}

	private ClassSelectionUI.ClassOptionData GetNextUnusedClass(ClassSelectionUI.ClassOptionData disabledClass)
	{
		// Scans the options after the current index, then wraps to the start, skipping the current
		// option itself. With 5 options and currentIndex 3 the order is 4, 0, 1, 2. Random, locked
		// and matching options are passed over.
		for (int i = this.currentIndex + 1; i < this.availableClasses.Count; i++)
		{
			if (!this.availableClasses[i].isRandom && !this.availableClasses[i].isLocked && !this.availableClasses[i].Matches(disabledClass))
			{
				return this.availableClasses[i];
			}
		}
		for (int j = 0; j < this.currentIndex; j++)
		{
			if (!this.availableClasses[j].isRandom && !this.availableClasses[j].isLocked && !this.availableClasses[j].Matches(disabledClass))
			{
				return this.availableClasses[j];
			}
		}
		return null;
	}

	public void UpdateAttractAnimation(ClassSelectionUI.ClassOptionData ignoreClass = null)
	{
		if (this.classIconsToHighlight == null || this.classIconsToHighlight.Count == 0)
		{
			return;
		}
		// Advances the highlight cyclically. With 3 icons, -1 → 0 → 1 → 2 → 0. From the initial
		// value 0, the first call moves to 1.
		this.highlightIndex = (this.highlightIndex + 1) % this.classIconsToHighlight.Count;
		this.RefreshHighlight(ignoreClass);
	}

	public void CancelAttractAnimation()
	{
		// -1 matches no index, so every icon stops flashing; the next UpdateAttractAnimation
		// starts again at 0.
		this.highlightIndex = -1;
		this.RefreshHighlight(null);
	}

	private void RefreshHighlight(ClassSelectionUI.ClassOptionData ignoreClass = null)
	{
		if (this.classIconsToHighlight == null)
		{
			return;
		}
		for (int i = 0; i < this.classIconsToHighlight.Count; i++)
		{
			// The icon matching ignoreClass does not flash even on its turn, but the index still
			// advances, so that step shows no highlight.
			this.classIconsToHighlight[i].SetHighlighted(this.highlightIndex == i && !this.classIconsToHighlight[i].data.Matches(ignoreClass));
		}
	}

	/// <summary>
	/// Filled by RefreshClasses; the refresh methods return early while it is null.
	/// </summary>
	private List<ClassSelectionIcon> classIcons;

	private List<ClassSelectionIcon> classIconsToHighlight;

	private int highlightIndex;
}
