/*
 * Supplies relic tooltips to the tooltip system. Data arrives either as RelicData, which is
 * wrapped in a new RelicState, or directly as a RelicState. TooltipGenerator fills the list only
 * once both a relic state and a status effect manager are present, so either setter may come
 * first. The list is regenerated on language changes while enabled, and on enable if the language
 * changed while disabled.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public class RelicTooltipProvider : MonoBehaviour, ITooltipProvider, IGameUISubComponent, IDataView<RelicState>, IDataViewBase, IDataView<RelicData>
{
	protected RelicData srcRelicData;
	protected RelicState relicState;
	protected StatusEffectManager statusEffectManager;
	
	private string currentLanguage;
	private IGameUIComponent _selectableUI;
	
	public virtual TooltipSide tooltipSide => TooltipSide.HorizontalAuto;
	public virtual float tooltipSidePivot => 0.5f;
	public virtual bool tooltipsEnabled { get; set; } = true;
	public List<TooltipContent> tooltips { get; } = new List<TooltipContent>();
	private const int firstTooltipIndex = 0;
	public virtual float tooltipDelay => 0f;
	public Signal clearTooltipsSignal { get; } = new Signal();
	protected virtual TooltipGenerator.OptionalFlags tooltipFlags => TooltipGenerator.OptionalFlags.Lore;
	/// <summary>
	/// Prefers the source data's ID and falls back to the relic state's data ID, or null when
	/// neither is set.
	/// </summary>
	public string CurrentRelicId => srcRelicData?.GetID() ?? relicState?.GetRelicDataID();
	/// <summary>
	/// The component lookup runs once, and the result is cached in _selectableUI.
	/// </summary>
	public IGameUIComponent SelectableUI => _selectableUI ?? (_selectableUI = GetComponent<IGameUIComponent>());

	protected void OnEnable()
	{
		CoreSignals.LanguageChanged.AddListener(OnLanguageChanged);
		// currentLanguage is recorded on every SetupTooltips call, so this only regenerates when
		// the language differs from the last build.
		if(currentLanguage != LocalizationUtil.CurrentLanguage)
			OnLanguageChanged();
	}
	
	protected void OnDisable()
	{
		CoreSignals.LanguageChanged.RemoveListener(OnLanguageChanged);
	}
	
	protected virtual void SetupTooltips()
	{
		tooltips.Clear();
		currentLanguage = LocalizationUtil.CurrentLanguage;
		
		// The list has already been cleared, so it stays empty until both the relic state and the
		// manager exist.
		if (relicState == null || statusEffectManager == null)
		{
			return;
		}
		
		var relicManager = statusEffectManager.GetRelicManager();

		TooltipGenerator.GetRelicTooltips(tooltips, relicState, statusEffectManager, relicManager, tooltipFlags);
	}

	public void SetStatusEffectManager(StatusEffectManager setStatusEffectManager)
	{
		statusEffectManager = setStatusEffectManager;
		SetupTooltips();
	}

	/// <summary>
	/// Replaces only srcRelicData and regenerates from the existing relicState; if that state is
	/// null, Set ignores it and the tooltips are left as they were.
	/// </summary>
	public void SetDataOnExistingRelicState(RelicData setRelicData, int index = 0)
	{
		if (setRelicData != null)
		{
			srcRelicData = setRelicData;
			Set(relicState, index);
		}
	}

	public void Set(RelicData setRelicData, int index = 0)
	{
		if (setRelicData != null)
		{
			srcRelicData = setRelicData;
			var newState = new RelicState();
			newState.Setup(setRelicData);
			Set(newState, index);
		}
	}
	
	private void OnLanguageChanged()
	{
		SetupTooltips();
	}
	
	/// <summary>
	/// Clear resets the data and tooltips but keeps statusEffectManager and currentLanguage.
	/// </summary>
	public virtual void Clear()
	{
		relicState = null;
		srcRelicData = null;
		tooltips.Clear();
	}

	public virtual void Set(RelicState setRelicState, int index)
	{
		if (setRelicState != null)
		{
			relicState = setRelicState;
			SetupTooltips();
		}
	}

	public RelicState GetRelicState()
	{
		return relicState;
	}
}
