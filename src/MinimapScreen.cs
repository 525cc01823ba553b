/*
 * Full-run minimap screen. Once the save manager is injected, it builds one MinimapSection per
 * section display entry, scrolls to the player's current distance and puts the player marker
 * there. Sections are rebuilt only when the save's run id changes or Reset is called, and a repeat
 * initialization otherwise only refreshes localized text. focusedSectionIndex is shared by
 * scripted scrolling, manual scrolling and input, and it maps linearly onto the ScrollRect's
 * vertical position with section 0 at the top. Layout groups are turned off after preloading and
 * back on when sections are built or the language changes.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;

public class MinimapScreen : UIScreen {

	/// <summary>
	/// Seconds of tween per unit of normalized scroll distance, so a full top-to-bottom scroll
	/// takes half a second.
	/// </summary>
	private const float SCROLL_DURATION_FACTOR = 0.5f;

	/// <summary>
	/// -1 means no section is focused yet, so the first ScrollToSection is not skipped as a repeat.
	/// </summary>
	private int focusedSectionIndex = -1;

	[SerializeField]
	private MapDisplayData mapDisplayData;
	[SerializeField]
	private VerticalLayoutGroup sectionLayout;
	[SerializeField]
	private NavigationGroup navGroup;
	[SerializeField]
	private Transform playerMarker;

	[Space]
	[SerializeField]
	private Image topFader;
	[SerializeField]
	private Image bottomFader;
	[SerializeField]
	private float scrollPercentCutoffForFader;

	private SaveManager saveManager;
	private List<MinimapSection> sections;
	private ScrollRect scrollRect;

	private bool preloaded;
	private string language;
	private string runId;

	protected override void OnDestroy() {
		base.OnDestroy();
		// Kills any running scroll tween on the ScrollRect so its update and complete callbacks
		// stop once the screen is destroyed.
		scrollRect?.DOKill();
	}

	public override ScreenName GetScreenName() {
		return ScreenName.Minimap;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority() {
		return ScreenManager.ScreenPriority.AboveHud;
	}

	public override IGameUIComponent GetDefaultGameUISelectable() {
		return sections.GetValueOrDefault(focusedSectionIndex)?.GetDefaultGameUISelectable();
	}

	public override void NewProviderAvailable(IProvider newProvider) {
		base.NewProviderAvailable(newProvider);
		DepInjector.MapProvider(newProvider, ref this.saveManager);
	}

	protected override bool CanInitialize() {
		return base.CanInitialize() && this.saveManager != null;
	}

	public override IEnumerator PreloadAssets() {
		yield return base.PreloadAssets();
		PreloadingInitialize();
		// Waits two frames so the freshly enabled layout groups can place the sections, then
		// disables them so those positions stay as computed.
		yield return null;
		yield return null;
		EnableLayoutGroups(false);
	}

	protected override void Initialize() {
		base.Initialize();
		PreloadingInitialize();
		UpdateMapPosition();
		// StartCoroutine can't run on an inactive object, so the navigation refresh is skipped
		// while the screen is hidden.
		if (gameObject.activeSelf) {
			StartCoroutine(RefreshNavigation());
		}
	}

	public void Reset() {
		preloaded = false;
		// An emptied list together with preloaded = false makes the next PreloadingInitialize
		// rebuild the sections even for the same run id.
		sections.Clear();
		TryInitialize(true);
	}

	private void PreloadingInitialize() {
		bool shouldRegenerateSections = runId != saveManager.GetRunId();
		// Repeat calls for the same run return early, while a new run id forces a rebuild even
		// after preloading.
		if (preloaded && !shouldRegenerateSections) {
			return;
		}
		preloaded = true;
		runId = saveManager.GetRunId();

		if (sections.IsNullOrEmpty() || shouldRegenerateSections) {
			sections = GameObjectUtil.PopulateViewList<MapDisplayData.SectionDisplayData, MinimapSection, SaveManager>(sectionLayout, mapDisplayData.sectionDisplayData, saveManager);
			EnableLayoutGroups(true);
		}
		else {
			OnLanguageChanged();
		}

		scrollRect = scrollRect ?? GetComponentInChildren<ScrollRect>();
		
		// Removing before adding keeps a single HandleManualScroll subscription however often this
		// runs.
		scrollRect.onValueChanged.RemoveListener(HandleManualScroll);
		scrollRect.onValueChanged.AddListener(HandleManualScroll);
		language = LocalizationUtil.CurrentLanguage;
	}

	private void UpdateMapPosition() {
		int location = saveManager.GetCurrentDistance();
		bool isInBattle = saveManager.IsInBattle() || saveManager.IsInBattleIntro();
		ScrollToSection(location, UpdateSelectionInFocusedSection, true);
		// After a battle's rewards or while leaving it, the marker goes on the previous section's
		// battle anchor. For example, distance 4 puts it on section 3, while the scroll above
		// still used 4.
		if (saveManager.GetGameSequence() == SaveData.GameSequence.BattlePostCombatRewards || saveManager.GetGameSequence() == SaveData.GameSequence.LeavingBattle) {
			--location;
			isInBattle = true;
		}
		// Any distance with no matching section hides the marker instead of leaving it on its old
		// parent.
		if (sections.HasIndex(location)) {
			sections[location].AddPlayerMarker(playerMarker, saveManager.GetCurrentBranch(), isInBattle);
		}
		else {
			playerMarker.gameObject.SetActive(false);
		}
		if (!sections.IsNullOrEmpty()) {
			RunState runState = saveManager.GetRunState();
			// Section index doubles as distance, so section x is dimmed by the branch chosen at
			// distance x.
			for (int x = 0; x < sections.Count; ++x) {
				sections[x].SetChosenBranch(runState.GetChosenBranchAtDistance(x));
			}
		}
	}

	private void EnableLayoutGroups(bool enable) {
		sections?.ForEach(s => s.EnableLayoutGroups(enable));
	}

	private void ScrollToSection(int section, Action callback = null, bool forceInstantScroll = false) {
		// An empty list never scrolls, and a scroll to the already focused section is skipped
		// unless an instant scroll is forced.
		if (sections.Count <= 0 || (section == focusedSectionIndex && !forceInstantScroll)) {
			return;
		}

		focusedSectionIndex = section;
		PreviouslySelectedUI = null;
		scrollRect = scrollRect ?? GetComponentInChildren<ScrollRect>();

		float entryDist = section;
		// Maps the index onto 0 to Count - 3 and clamps it, so the last sections share the bottom.
		// With 10 sections, section 3 gives 3/7 ≈ 0.43 and a normalized position of 0.57, while
		// sections 7 to 9 all give 0.
		float maxDist = sections.Count - 3;
		float scrollProportion = Mathf.Clamp01(entryDist / maxDist);

		if (forceInstantScroll) {
			scrollRect.verticalNormalizedPosition = 1 - scrollProportion;
			HandleScroll();
			callback?.Invoke();
			return;
		}

		CoreSignals.HideAllTooltips.Dispatch();

		float percentToScroll = 1 - scrollProportion;
		// Duration scales with distance: going from 1 to 0.57 takes 0.43 × 0.5 ≈ 0.21 seconds.
		float distToScroll = Mathf.Abs(scrollRect.verticalNormalizedPosition - percentToScroll);
		scrollRect.DOVerticalNormalizedPos(percentToScroll, distToScroll * SCROLL_DURATION_FACTOR).SetEase(Ease.Linear)
			.OnUpdate(() => {
				HandleScroll();
			})
			.OnComplete(() => {
				callback?.Invoke();
			});
	}

	private void UpdateSelectionInFocusedSection() {
		MinimapSection section = sections.GetValueOrDefault(focusedSectionIndex);
		// Only applies in navigation input modes. A selection outside the focused section is
		// replaced by the screen manager's default selection, and otherwise the current one is
		// reselected.
		if (section && inputManager.currentInputModeUsesNavigation) {
			IGameUIComponent selectedComponent = inputManager.GetSelectedGameUIComponentInScene(gameObject.scene);
			if (selectedComponent?.component != null && !selectedComponent.component.transform.IsChildOf(section.transform)) {
				screenManager.SelectDefaultGameObject(false, false, false);
			}
			else {
				inputManager.ReselectSelectedUI();
			}
		}
	}

	private void HandleManualScroll(Vector2 pos) {
		HandleScroll();
		// Converts the position back to a section on the same Count - 3 scale as ScrollToSection.
		// With 10 sections, position 0.57 gives round(0.43 × 7) = 3.
		focusedSectionIndex = Mathf.RoundToInt((1 - scrollRect.verticalNormalizedPosition) * (sections.Count - 3));
	}

	private void HandleScroll() {
		float verticalPosition = scrollRect.verticalNormalizedPosition;
		// Each fader fades in over the first scrollPercentCutoffForFader of travel away from its
		// edge. With a cutoff of 0.1, the top fader has alpha 0 at position 1 and is fully shown
		// at 0.9 and below.
		topFader.color = topFader.color.SetAlpha(Mathf.InverseLerp(1, 1 - scrollPercentCutoffForFader, verticalPosition));
		bottomFader.color = bottomFader.color.SetAlpha(Mathf.InverseLerp(0, scrollPercentCutoffForFader, verticalPosition));
	}

	private void AdjustFocusedSection(int adjustment) {
		// Clamping to real indices makes paging past either end stop at the first or last section.
		int newSection = Mathf.Clamp(focusedSectionIndex + adjustment, 0, sections.Count - 1);
		ScrollToSection(newSection, UpdateSelectionInFocusedSection);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID) {
		switch (triggeredMappingID) {
			case InputManager.Controls.Cheat:
				screenManager.HandleCommonInputs(triggeredMappingID);
				break;
			case InputManager.Controls.Close:
			case InputManager.Controls.Cancel:
			case InputManager.Controls.Escape:
			case InputManager.Controls.Minimap:
				soundManager.PlaySfx("UI_Logbook_Close", LansaLix.Audio.AudioSfxPriority.Normal, false);
				Close();
				break;
			case InputManager.Controls.ScrollUp:
				AdjustFocusedSection(-2);
				break;
			case InputManager.Controls.ScrollDown:
				AdjustFocusedSection(2);
				break;
		}
		// After the mapping is handled, a directional move that lands inside a section scrolls
		// that section into view.
		if (triggeredUI != null && InputManager.IsDirectional(triggeredMappingID)) {
			TryScrollToSelectedUI(triggeredUI);
		}
		// The input is reported as consumed whether or not a case matched.
		return true;
	}

	private void TryScrollToSelectedUI(IGameUIComponent triggeredUI) {
		MinimapSection section = triggeredUI?.component?.GetComponentInParent<MinimapSection>();
		if (section != null) {
			int focusedSection = sections.IndexOf(section);
			ScrollToSection(focusedSection, () => {
				inputManager.ReselectSelectedUI();
			});
		}
	}

	public override void SetScreenActive(bool active) {
		base.SetScreenActive(active);
		// A language change made while the screen was hidden is caught up on the next show, with
		// layout groups re-enabled so the new text can lay out.
		if (active && language != LocalizationUtil.CurrentLanguage) {
			EnableLayoutGroups(true);
			OnLanguageChanged();
		}
	}

	public override void OnLanguageChanged() {
		base.OnLanguageChanged();
		sections?.ForEach(s => s.OnLanguageChanged());
		language = LocalizationUtil.CurrentLanguage;
	}
	
	private IEnumerator RefreshNavigation() {
		// Rebuilds navigation at the end of the frame, and the check covers the screen being
		// destroyed or hidden during that wait.
		yield return new WaitForEndOfFrame();
		if (!GameObjectUtil.IsDestroyedOrInactive(this)) {
			navGroup.RefreshNavigation();
			inputManager.ReselectSelectedUI();
		}
	}
}
