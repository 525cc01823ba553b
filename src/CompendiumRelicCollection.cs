/*
 * Shows one group of relics as a grid with an optional icon, tooltip and divider line, and counts
 * how many of its relics the save has discovered. Set lays out the views and keeps the list of
 * relic views it gets back, and SetUp later walks that same list to apply lock and discovery state
 * from the save. So SetUp relies on Set having run first.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class CompendiumRelicCollection : MonoBehaviour, IDataView<CompendiumRelicCollection.Data>, IDataViewBase
{
	public struct Data
	{
		public List<CollectableRelicData> relics;

		public Sprite sprite;

		public string tooltipContent;

		public int columnCount;
	}

	[SerializeField]
	private GridLayoutGroup relicRoot;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private TooltipProviderComponent tooltipProvider;

	[SerializeField]
	private GameObject topLine;

	private List<CompendiumRelicUI> relicUIs;

	public int NumRelicsTotal { get; private set; }

	public int NumRelicsDiscovered { get; private set; }

	/// <summary>
	/// Gives the first relic view's selectable for UI navigation; the ?. yields null when no first
	/// view comes back.
	/// </summary>
	public IGameUIComponent GetDefaultGameUISelectable()
	{
		return relicUIs.GetValueOrDefault(0)?.SelectableUI;
	}

	public void Set(Data data, int index)
	{
		base.gameObject.SetActive(true);
		relicRoot.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		relicRoot.constraintCount = data.columnCount;
		// The views follow the order of GetNameEnglish, not the order of data.relics.
		List<CollectableRelicData> models = data.relics.OrderBy((CollectableRelicData r) => r.GetNameEnglish()).ToList();
		relicUIs = relicRoot.PopulateViewList<CollectableRelicData, CompendiumRelicUI>(models);
		if ((bool)icon)
		{
			icon.sprite = data.sprite;
		}
		if ((bool)topLine)
		{
			// Only groups after the first show the divider: index 0 hides it, while index 1 and
			// later show it.
			topLine.SetActive(index > 0);
		}
		if ((bool)tooltipProvider)
		{
			tooltipProvider.SetTooltipLocalized(data.tooltipContent, null, TooltipDesigner.TooltipDesignType.Default);
		}
	}

	public void Clear()
	{
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Both counters restart at zero on each call, so calling it again recounts rather than adds.
	/// Views whose relic data is null are skipped and counted in neither total.
	/// </summary>
	public void SetUp(StatusEffectManager statusEffectManager, SaveManager saveManager)
	{
		NumRelicsTotal = 0;
		NumRelicsDiscovered = 0;
		foreach (CompendiumRelicUI relicUI in relicUIs)
		{
			if (!(relicUI.collectableRelicData == null))
			{
				relicUI.SetStatusEffectManager(statusEffectManager);
				bool locked = !saveManager.IsUnlocked(relicUI.collectableRelicData);
				bool discovered = saveManager.GetMetagameSave().HasDiscoveredRelic(relicUI.collectableRelicData);
				// SetLocked takes "undiscovered", so the discovery flag is inverted here.
				relicUI.SetLocked(locked, !discovered);
				NumRelicsTotal++;
				if (discovered)
				{
					NumRelicsDiscovered++;
				}
			}
		}
	}
}
