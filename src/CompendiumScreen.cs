/*
 * Runs the compendium book screen. Its tabs and section pages are gathered from child objects and
 * keyed by section. The current section decides which page is open, which tab is selected, whether
 * the book shows open or closed, and which page-turn zones are enabled. Input is routed to the
 * open section first, then to tabs, then to screen-level controls. Most paths consume the input. A
 * separate navigation layer for the filter toolbar is pushed and popped as input mode and section
 * change. Listeners attached in Awake and elsewhere are detached in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;

public class CompendiumScreen : UIScreen
{
	public enum Section
	{
		NONE,
		Checklist,
		Cards,
		Blessings,
		Stats,
		ChampUpgrades,
		CardFrames
	}

	[SerializeField]
	private AllGameData allGameData;

	[SerializeField]
	private FilterToolbar filterToolbar;

	[SerializeField]
	private List<PageTurnZone> pageTurnZones;

	[SpaceAttribute]
	[SerializeField]
	private CompendiumSectionChecklist checklistSection;

	[SerializeField]
	private GameObject bookClosedRoot;

	[SerializeField]
	private GameObject bookOpenRoot;

	private Dictionary<Section, CompendiumTab> tabsBySection = new Dictionary<Section, CompendiumTab>();

	private Dictionary<Section, CompendiumSection> pagesBySection = new Dictionary<Section, CompendiumSection>();

	private SaveManager saveManager;

	private StatusEffectManager statusEffectManager;

	private CheatScreen cheatScreen;

	private PaginatedCompendiumSection[] paginatedSections;

	private Section currentSection;

	private bool filterToolbarNavigationEnabled;

	/// <summary>
	/// Order used for tab hints and scroll navigation; NONE sits at index 0 so the closed book
	/// comes before the first real section.
	/// </summary>
	private static readonly List<Section> SECTION_ORDER = new List<Section>(7)
	{
		Section.NONE,
		Section.Checklist,
		Section.Cards,
		Section.ChampUpgrades,
		Section.Blessings,
		Section.CardFrames,
		Section.Stats
	};

	protected void Awake()
	{
		// includeInactive finds hidden tabs and pages too; if two components share a section, the
		// later one replaces the earlier in the dictionary.
		CompendiumTab[] componentsInChildren = GetComponentsInChildren<CompendiumTab>(includeInactive: true);
		foreach (CompendiumTab compendiumTab in componentsInChildren)
		{
			tabsBySection[compendiumTab.section] = compendiumTab;
		}
		CompendiumSection[] componentsInChildren2 = GetComponentsInChildren<CompendiumSection>(includeInactive: true);
		foreach (CompendiumSection compendiumSection in componentsInChildren2)
		{
			pagesBySection[compendiumSection.section] = compendiumSection;
		}
		paginatedSections = GetComponentsInChildren<PaginatedCompendiumSection>(includeInactive: true);
		PaginatedCompendiumSection[] array = paginatedSections;
		foreach (PaginatedCompendiumSection paginatedCompendiumSection in array)
		{
			// Page counts can change after a page turn or a filter change, so the turn zones
			// re-evaluate whenever a paginated section reports a change.
			paginatedCompendiumSection.pageCountChangedSignal.AddListener(RefreshPageTurnZones);
		}
		foreach (PageTurnZone pageTurnZone in pageTurnZones)
		{
			pageTurnZone.pageTurnSignal.AddListener(TurnPage);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		foreach (PageTurnZone pageTurnZone in pageTurnZones)
		{
			pageTurnZone.pageTurnSignal.RemoveListener(TurnPage);
		}
		PaginatedCompendiumSection[] array = paginatedSections;
		foreach (PaginatedCompendiumSection paginatedCompendiumSection in array)
		{
			paginatedCompendiumSection.pageCountChangedSignal.RemoveListener(RefreshPageTurnZones);
		}
		foreach (CompendiumSection value in pagesBySection.Values)
		{
			value.RemoveListeners();
		}
		cheatScreen?.RemoveCheats("Compendium");
		// Covers the case where the screen is destroyed while a checklist animation is still
		// waiting on the loading transition.
		LoadingScreen.TransitionCompleteSignal?.RemoveListener(AnimateChecklistChanges);
	}

	public override void SetScreenActive(bool active)
	{
		if (active)
		{
			// Resetting to NONE before closing everything means the next SetSection call with any
			// real section passes its change check and opens that page.
			currentSection = Section.NONE;
			CloseAllSections();
		}
		base.SetScreenActive(active);
	}

	public override ScreenName GetScreenName()
	{
		return ScreenName.Compendium;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Minimal;
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref statusEffectManager);
		// Cheats are registered only when this provider actually supplied a cheat screen.
		if (DepInjector.MapProvider(newProvider, ref cheatScreen))
		{
			cheatScreen.AddCheat("Compendium: Discover All", "Compendium", delegate
			{
				// Every page writes its discoveries into the metagame save; saving then starts,
				// and initialization is requested again so the pages rebuild from the updated
				// save.
				foreach (CompendiumSection value2 in pagesBySection.Values)
				{
					value2.DiscoverAllCheat(saveManager.GetMetagameSave());
				}
				saveManager.StartSavingMetagame();
				TryInitialize(requireInitialization: true);
			});
			cheatScreen.AddCheat("Compendium: Master All Cards", "Compendium", delegate
			{
				// Only the first cards section found is used; if no page is a cards section, the
				// cheat still saves and reinitializes but changes nothing.
				CompendiumSectionCards compendiumSectionCards = (from s in pagesBySection.Values.Select((CompendiumSection s) => s as CompendiumSectionCards)
					where s != null
					select s).FirstOrDefault();
				compendiumSectionCards?.MasterAllCardsCheat(saveManager.GetMetagameSave());
				saveManager.StartSavingMetagame();
				TryInitialize(requireInitialization: true);
			});
		}
	}

	protected override bool CanInitialize()
	{
		// Initialize needs all three of these, so the screen waits until every one has been
		// injected.
		return base.CanInitialize() && assetLoadingManager != null && saveManager != null && statusEffectManager != null;
	}

	protected override void Initialize()
	{
		Log.Verbose(LogGroups.Gameflow, "Entered Logbook");
		base.Initialize();
		AppManager.PlayerStatsManager.RefreshFriendStats();
		foreach (KeyValuePair<Section, CompendiumSection> item in pagesBySection)
		{
			item.Value.Initialize(this, saveManager, assetLoadingManager, statusEffectManager, soundManager);
		}
		// firstSectionIndex is 1 (Checklist) and lastSectionIndex is 6 (Stats), so those two tabs
		// hide their left and right hints respectively.
		int firstSectionIndex = SECTION_ORDER.FindIndex((Section s) => s != Section.NONE);
		int lastSectionIndex = SECTION_ORDER.Count - 1;
		foreach (KeyValuePair<Section, CompendiumTab> item2 in tabsBySection)
		{
			// A tab whose section is not in SECTION_ORDER gets -1 and is treated as neither first
			// nor last.
			int sectionIndex = SECTION_ORDER.IndexOf(item2.Key);
			item2.Value.SetSectionOrder(sectionIndex == firstSectionIndex, sectionIndex == lastSectionIndex);
		}
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		CompendiumSection currentSectionUI = GetCurrentSectionUI();
		// The open section gets the first chance at input, so its own handling overrides every
		// screen-level binding below.
		if (currentSectionUI != null && currentSectionUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
		{
			return true;
		}
		if (triggeredMappingID == InputManager.Controls.Submit && TryTriggerTab(triggeredUI))
		{
			return true;
		}
		switch (triggeredMappingID)
		{
		case InputManager.Controls.Cheat:
		case InputManager.Controls.Settings:
			screenManager.HandleCommonInputs(triggeredMappingID);
			return true;
		case InputManager.Controls.Cancel:
		case InputManager.Controls.Escape:
			// If the filter toolbar held navigation, Cancel or Escape only backs out of it;
			// otherwise the common handling runs.
			if (!DisableFilterToolbarNavigation())
			{
				screenManager.HandleCommonInputs(triggeredMappingID);
			}
			return true;
		case InputManager.Controls.Close:
			if (!DisableFilterToolbarNavigation())
			{
				SoundManager.PlaySfxSignal.Dispatch("UI_Logbook_Close");
				LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.FullScreen, base.Close));
			}
			return true;
		case InputManager.Controls.Left:
		case InputManager.Controls.TabLeft:
			// Left and Right count as directional navigation and use the section's
			// navigation-specific check, while TabLeft and TabRight use the plain page-turn check;
			// if no turn is possible, the input falls through to the turn zones below.
			if (CanTurnPageWithinSection(PageTurnZone.TurnDir.Left, triggeredMappingID == InputManager.Controls.Left))
			{
				TurnPage(PageTurnZone.TurnDir.Left);
				return true;
			}
			break;
		case InputManager.Controls.Right:
		case InputManager.Controls.TabRight:
			if (CanTurnPageWithinSection(PageTurnZone.TurnDir.Right, triggeredMappingID == InputManager.Controls.Right))
			{
				TurnPage(PageTurnZone.TurnDir.Right);
				return true;
			}
			break;
		case InputManager.Controls.ScrollUp:
			return AdjustSection(-1);
		case InputManager.Controls.ScrollDown:
			return AdjustSection(1);
		case InputManager.Controls.AccessHud:
			// ToggleFilterToolbarNavigation always returns false, so AccessHud is reported as
			// unhandled even after toggling.
			return ToggleFilterToolbarNavigation();
		case InputManager.Controls.Submit:
			if (currentSection == Section.NONE)
			{
				// From the closed book, Submit steps from index 0 to index 1 and opens the
				// Checklist.
				return AdjustSection(1);
			}
			break;
		}
		if (triggeredUI != null)
		{
			foreach (PageTurnZone pageTurnZone in pageTurnZones)
			{
				if (triggeredUI.IsGameUIComponent(pageTurnZone) && pageTurnZone.HandleInputMappingID(triggeredMappingID))
				{
					return true;
				}
			}
		}
		// Any input not claimed above is still reported as handled.
		return true;
	}

	private bool TryTriggerTab(IGameUIComponent triggeredUI)
	{
		CompendiumTab compendiumTab = ((triggeredUI != null) ? triggeredUI.component?.GetComponent<CompendiumTab>() : null);
		if (compendiumTab != null)
		{
			SoundManager.PlaySfxSignal.Dispatch("UI_Logbook_Tab");
			SetSection(compendiumTab.section);
			return true;
		}
		return false;
	}

	public void SetSection(Section section)
	{
		if (currentSection != section)
		{
			Log.Verbose(LogGroups.Compendium, $"Opening compendium section {section}");
			// The old page and tab are closed before currentSection changes, because both getters
			// read currentSection.
			GetCurrentSectionUI()?.Close();
			GetCurrentTab()?.SetSelected(selected: false);
			currentSection = section;
			GetCurrentSectionUI()?.Open(screenManager.IsGameplayScreenActive());
			GetCurrentTab()?.SetSelected(selected: true);
			SetBookOpen(section != Section.NONE);
			RefreshPageTurnZones();
			// Switching sections always drops the filter toolbar's navigation layer.
			DisableFilterToolbarNavigation();
		}
	}

	private CompendiumSection GetCurrentSectionUI()
	{
		// Returns null when no page is registered for the current section, for example NONE when
		// no page declares it.
		pagesBySection.TryGetValue(currentSection, out var value);
		return value;
	}

	private CompendiumTab GetCurrentTab()
	{
		tabsBySection.TryGetValue(currentSection, out var value);
		return value;
	}

	private void CloseAllSections()
	{
		foreach (KeyValuePair<Section, CompendiumSection> item in pagesBySection)
		{
			item.Value.Close();
		}
		foreach (KeyValuePair<Section, CompendiumTab> item2 in tabsBySection)
		{
			item2.Value.SetSelected(selected: false);
		}
		SetBookOpen(open: false);
		RefreshPageTurnZones();
	}

	private void SetBookOpen(bool open)
	{
		bookOpenRoot.SetActive(open);
		bookClosedRoot.SetActive(!open);
		foreach (CompendiumTab value in tabsBySection.Values)
		{
			value.TogglePosition(open);
		}
	}

	private void TurnPage(PageTurnZone.TurnDir dir)
	{
		if (CanTurnPageWithinSection(dir))
		{
			GetCurrentSectionUI().TurnPage((int)dir);
			RefreshPageTurnZones();
		}
	}

	private bool AdjustSection(int dir)
	{
		// Example: from Checklist (index 1), -1 reaches NONE and returns false, so scrolling never
		// closes the book; from Stats (index 6), +1 falls outside the list and also returns false.
		int sectionIndex = SECTION_ORDER.IndexOf(currentSection);
		sectionIndex += dir;
		if (!SECTION_ORDER.HasIndex(sectionIndex) || SECTION_ORDER[sectionIndex] == Section.NONE)
		{
			return false;
		}
		Section section = SECTION_ORDER[sectionIndex];
		SetSection(section);
		SoundManager.PlaySfxSignal.Dispatch("UI_Logbook_Tab");
		return true;
	}

	private void RefreshPageTurnZones()
	{
		foreach (PageTurnZone pageTurnZone in pageTurnZones)
		{
			pageTurnZone.SetEnabled(CanTurnPageWithinSection(pageTurnZone.direction));
		}
	}

	public override void OnInputModeChanged(InputDeviceType newDeviceID, InputDeviceType previousDeviceID)
	{
		base.OnInputModeChanged(newDeviceID, previousDeviceID);
		RefreshPageTurnZones();
		if (!inputManager.currentInputModeUsesNavigation)
		{
			// The toolbar layer is only useful in navigation-based input modes, so it is dropped
			// when switching away from them.
			DisableFilterToolbarNavigation();
		}
	}

	public bool IsLayerNavigatable(INavigationLayer layer)
	{
		if (InputManager.Inst.currentInputModeUsesNavigation && AllowUINavigation())
		{
			// Only the layer at index 0 of the navigation stack counts as navigable.
			return navigationLayerStack.GetValueOrDefault(0) == layer;
		}
		return false;
	}

	private bool CanTurnPageWithinSection(PageTurnZone.TurnDir dir, bool isDirectionalInput = false)
	{
		CompendiumSection currentSectionUI = GetCurrentSectionUI();
		if (currentSectionUI == null)
		{
			return false;
		}
		if (isDirectionalInput)
		{
			return currentSectionUI.CanNavigationTurnPage(dir);
		}
		return currentSectionUI.CanTurnPage(dir);
	}

	private bool DisableFilterToolbarNavigation()
	{
		// The return value tells callers whether the toolbar was holding navigation, so a single
		// Cancel, Escape or Close first just leaves the toolbar.
		if (navigationLayerStack.Contains(filterToolbar))
		{
			PopNavigationLayer(filterToolbar);
			return true;
		}
		return false;
	}

	private bool ToggleFilterToolbarNavigation()
	{
		// The layer is pushed only when the toolbar is visible and was not already on the stack;
		// otherwise the call just removes it.
		if (filterToolbar.gameObject.activeInHierarchy && !DisableFilterToolbarNavigation())
		{
			PushNavigationLayer(filterToolbar);
		}
		return false;
	}

	public void ShowChecklistChanges(List<ChecklistChangeData> changes)
	{
		checklistSection.SetChanges(changes);
		SetSection(Section.Checklist);
		// While a loading screen is showing, the animation waits for its transition to finish so
		// it is not played behind the loading screen.
		if (LoadingScreen.IsDisplaying())
		{
			LoadingScreen.TransitionCompleteSignal.AddListener(AnimateChecklistChanges);
		}
		else
		{
			AnimateChecklistChanges();
		}
	}

	private void AnimateChecklistChanges()
	{
		// The handler removes itself so each registration animates only once.
		LoadingScreen.TransitionCompleteSignal.RemoveListener(AnimateChecklistChanges);
		StartCoroutine(checklistSection.AnimateChangesCoroutine());
	}
}
