/*
 * Shows a team's relics, or run mutators, as RelicIconUI views and serves as the landing point for
 * floating relic rewards. Set, SetMutators and RelicAddedNotification replace the relics list and
 * call Refresh. Refresh builds icons for the displayed part of the list, pushes the stored
 * StatusEffectManager and CardStatistics to them, resizes the grid and updates visibility.
 * SetCardStatistics subscribes to stat increments, which are forwarded to the icons until
 * OnDestroy unsubscribes. When a reward lands, the last visible icon pops in with a scale tween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;

public class RelicCollectionUI : FloatingRewardReceiver, IRelicNotifications
{
	
	public override RewardType rewardType
	{
		get
		{
			return this._rewardType;
		}
	}

	
	protected void Awake()
	{
		// Keeps a grid assigned in the inspector and only falls back to looking one up on this
		// object.
		this.gridLayoutGroup = this.gridLayoutGroup ?? base.GetComponent<GridLayoutGroup>();
		if (this.gridLayoutGroup)
		{
			
			// The inspector value is cached before Refresh starts overwriting constraintCount, so
			// it stays the upper bound for every later refresh.
			this.maxGridConstraint = this.gridLayoutGroup.constraintCount;
		}
	}

	
	protected void OnDestroy()
	{
		this.ClearRelics();
		// Removes the handler added in SetCardStatistics so the statistics object stops calling
		// into this destroyed view.
		GameObjectUtil.OrNull<CardStatistics>(this.cardStatistics)?.RemoveOnStatIncrementedSignal(this.HandleStatIncrementedSignal);
		Tween relicIconTween = this._relicIconTween;
		if (relicIconTween != null)
		{
			
			TweenExtensions.Kill(relicIconTween, false);
		}
	}

	
	public IGameUIComponent GetDefaultGameUISelectable()
	{
		RelicIconUI firstVisibleRelic = this.GetFirstVisibleRelic();
		if (firstVisibleRelic == null)
		{
			
			return null;
		}
		return firstVisibleRelic.SelectableUI;
	}

	
	protected virtual RelicIconUI GetFirstVisibleRelic()
	{
		// Only the first icon is checked; if it is missing or its own GameObject is inactive, null
		// is returned even when later icons are shown.
		RelicIconUI firstRelicIcon = this.relicIcons.GetValueOrDefault(0);
		if (firstRelicIcon && firstRelicIcon.gameObject.activeSelf)
		{
			
			return firstRelicIcon;
		}
		return null;
	}

	
	private RelicIconUI FindRelicUI(RelicState relicState)
	{
		if (relicState != null && this.relicIcons != null)
		{
			
			
			foreach (RelicIconUI relicIconUI in this.relicIcons)
			{
				// Returns the first icon whose state equals relicState; the result is null when
				// either the state or the icon list is missing, or when no icon matches.
				if (relicIconUI.GetRelicState() == relicState)
				{
					
					return relicIconUI;
				}
			}
			
		}
		return null;
	}

	
	
	public void RelicAddedNotification(List<RelicState> relics, RelicState newRelic, Team.Type team)
	{
		// Notifications for the other team are ignored; the serialized team picks which side this
		// view follows.
		if (this.team == team)
		{
			
			this.Set(relics);
			// Set has already refreshed; this refreshes again and re-applies the stored manager to
			// the rebuilt icons.
			this.SetStatusEffectManager(this.statusEffectManager);
		}
	}

	
	public void RelicTriggeredNotification(RelicState relic, IRelicEffect triggeredEffect)
	{
	}

	
	public void SetVisible(bool visible)
	{
		this.visible = visible;
		this.RefreshVisibility();
	}

	
	protected void RefreshVisibility()
	{
		bool hasRelics = this.relics?.Count > 0;
		// Reads as visible && (!hideWhenNoRelics | hasRelics): the view is hidden whenever
		// SetVisible(false) was called, and also when empty if hideWhenNoRelics is set. A null
		// relics list counts as empty because the lifted comparison null > 0 is false.
		base.gameObject.SetActive(this.visible && !this.hideWhenNoRelics | hasRelics);
		if (this.placeholderToShowWhenNoRelics)
		{
			
			// The placeholder follows emptiness alone, independent of visible.
			this.placeholderToShowWhenNoRelics.SetActive(!hasRelics);
		}
	}

	
	public void SetMutators(List<MutatorState> mutators)
	{
		this.ClearRelics();
		
		foreach (MutatorState mutatorState in mutators)
		{
			// MutatorState entries go into the RelicState list, so each mutator is displayed
			// through the same relic icon path.
			this.relics.Add(mutatorState);
		}
		this.Refresh();
	}

	
	public void Set(List<RelicState> relics)
	{
		this.ClearRelics();
		
		foreach (RelicState relicState in relics)
		{
			this.relics.Add(relicState);
		}
		this.Refresh();
	}

	
	public void Set(RelicData[] relicDatas)
	{
		this.ClearRelics();
		
		foreach (RelicData relicData in relicDatas)
		{
			// Null entries in the data array are skipped; each remaining asset is wrapped in a new
			// RelicState.
			if (relicData != null)
			{
				
				this.relics.Add(new RelicState(relicData));
			}
		}
		this.Refresh();
	}

	
	protected virtual void ClearRelics()
	{
		this.relics.Clear();
	}

	
	protected override void Refresh()
	{
		// Only the first GetAdjustedDisplayCount(total) relics get icons; relics keeps the full
		// set.
		List<RelicState> list = Enumerable.Take<RelicState>(this.relics, this.GetAdjustedDisplayCount(this.relics.Count)).ToList<RelicState>();
		this.relicIcons = GameObjectUtil.PopulateViewList<RelicState, RelicIconUI>(this, list);
		this.ApplyStatusEffectManagerToRelicIcons();
		this.RefreshConditionLabels(false);
		if (this.gridLayoutGroup)
		{
			
			// Example: with maxGridConstraint 5, three displayed icons give a constraint of 3 and
			// eight icons give 5.
			this.gridLayoutGroup.constraintCount = Mathf.Min(list.Count, this.maxGridConstraint);
		}
		this.RefreshVisibility();
	}

	
	public bool SetSelectedRelic(RelicIconUI relicIcon)
	{
		bool result = false;
		if (this.relicIcons != null)
		{
			int i = 0;
			int count = this.relicIcons.Count;
			while (i < count)
			{
				
				RelicIconUI relicIconUI = this.relicIcons[i];
				// Only the matching icon is selected and all others are deselected; the result is
				// true only if relicIcon is in the list.
				relicIconUI.SetSelected(relicIconUI == relicIcon);
				result = (result || relicIconUI == relicIcon);
				i++;
			}
		}
		return result;
	}

	
	public void SetStatusEffectManager(StatusEffectManager setStatusEffectManager)
	{
		// Refresh runs even for a null argument, rebuilding the icons and re-applying whatever
		// manager was stored before.
		this.Refresh();
		if (setStatusEffectManager != null)
		{
			
			this.statusEffectManager = setStatusEffectManager;
			this.ApplyStatusEffectManagerToRelicIcons();
		}
	}

	
	protected void RefreshConditionLabels(bool forceUpdateCountLabel = false)
	{
		if (this.cardStatistics != null && this.relicIcons != null)
		{
			
			
			foreach (RelicIconUI relicIconUI in this.relicIcons)
			{
				
				// forceUpdateCountLabel is passed through unchanged; Refresh always uses false.
				relicIconUI.RefreshConditionLabel(this.cardStatistics, forceUpdateCountLabel);
			}
			
		}
	}

	
	protected void ApplyStatusEffectManagerToRelicIcons()
	{
		if (this.statusEffectManager != null && this.relicIcons != null)
		{
			
			
			foreach (RelicIconUI relicIconUI in this.relicIcons)
			{
				
				relicIconUI.SetStatusEffectManager(this.statusEffectManager);
			}
			
		}
	}

	
	public void SetCardStatistics(CardStatistics cardStatistics)
	{
		this.cardStatistics = cardStatistics;
		cardStatistics.AddOnStatIncrementedSignal(this.HandleStatIncrementedSignal);
	}

	
	private void HandleStatIncrementedSignal(CardState affectedCard, CardStatistics.TrackedValueType trackedValueType)
	{
		foreach (RelicIconUI relicIconUI in this.relicIcons)
		{
			
			// The affected card is not forwarded; each icon receives only the statistics object
			// and which tracked value changed.
			relicIconUI.HandleStatIncremented(this.cardStatistics, trackedValueType);
		}
	}

	
	public void SetSaveManager(SaveManager setSaveManager)
	{
		this.saveManager = setSaveManager;
	}

	
	protected override Vector3 GetFloatingRewardTargetPoint(FloatingRewardUI rewardUI)
	{
		this.gridLayoutGroup = this.gridLayoutGroup ?? base.GetComponent<GridLayoutGroup>();
		// Steps GetFinalIndexInGrid whole cells plus spacing along both axes, moves to the cell
		// centre, then zeroes the axis that is not the start axis. Example: cell 100x100, spacing
		// 10x10 and index 2 give (220,220), plus half a cell (50,50) makes (270,270), and a
		// horizontal start axis turns it into (270,0) before it is converted to world space.
		Vector3 localTargetPoint = (this.gridLayoutGroup.cellSize + this.gridLayoutGroup.spacing) * (float)this.GetFinalIndexInGrid();
		localTargetPoint += (Vector3)this.gridLayoutGroup.cellSize / 2f;
		if (this.gridLayoutGroup.startAxis == GridLayoutGroup.Axis.Horizontal)
		{
			
			localTargetPoint.y = 0f;
		}
		else
		{
			localTargetPoint.x = 0f;
		}
		return base.transform.TransformPoint(localTargetPoint);
	}

	
	protected virtual int GetFinalIndexInGrid()
	{
		// The adjusted count of all relics, which as a zero-based index is the slot just after the
		// last displayed icon.
		return this.GetAdjustedDisplayCount(this.relics.Count);
	}

	
	protected override void DoReceiveRewardAnimation()
	{
		// A hidden view skips the pop-in.
		if (!this.visible)
		{
			
			return;
		}
		// Targets the last displayed icon; HasIndex guards against an empty or short icon list.
		int index = this.GetVisibleRelicCount() - 1;
		if (this.relicIcons.HasIndex(index))
		{
			Tween relicIconTween = this._relicIconTween;
			if (relicIconTween != null)
			{
				
				// An unfinished previous pop-in is stopped before a new one starts.
				TweenExtensions.Kill(relicIconTween, false);
			}
			GameObjectUtil.SetScale(this.relicIcons[index].transform, 0f, 0f, float.NaN);
			// Starts at zero scale and grows to 1 over 0.5 seconds; OutBack overshoots slightly
			// before settling.
			this._relicIconTween = TweenSettingsExtensions.SetEase<DG.Tweening.Core.TweenerCore<Vector3, Vector3, DG.Tweening.Plugins.Options.VectorOptions>>(ShortcutExtensions.DOScale(this.relicIcons[index].transform, 1f, 0.5f), Ease.OutBack);
		}
	}

	
	protected virtual int GetVisibleRelicCount()
	{
		return this.GetAdjustedDisplayCount(this.relics.Count);
	}

	
	[SerializeField]
	private RewardType _rewardType = RewardType.Relic;

	
	[SerializeField]
	private Team.Type team;

	
	[SerializeField]
	private bool hideWhenNoRelics;

	
	[SerializeField]
	private GameObject placeholderToShowWhenNoRelics;

	
	private bool visible = true;

	
	/// <summary>
	/// Full list of shown relics; relicIcons holds views for the displayed part only and is null
	/// before the first Refresh.
	/// </summary>
	protected List<RelicState> relics = new List<RelicState>();

	
	protected List<RelicIconUI> relicIcons;

	
	protected GridLayoutGroup gridLayoutGroup;

	
	protected RectTransform rectTransform;

	
	private StatusEffectManager statusEffectManager;

	
	private CardStatistics cardStatistics;

	
	protected SaveManager saveManager;

	
	private Tween _relicIconTween;

	
	/// <summary>
	/// Largest grid constraint count, read from the inspector in Awake.
	/// </summary>
	private int maxGridConstraint;
}
