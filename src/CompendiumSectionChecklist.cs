/*
 * Runs the checklist section of the compendium: a main page, a Hellforged page shown only when
 * that DLC is installed, a covenant rank meter with friends, win streaks and challenge progress.
 * Changes given before Initialize are stored and applied once it finishes. ApplyChanges sends the
 * covenant rank and win streak changes to their widgets and all changes to the pages.
 * AnimateChangesCoroutine then plays win streaks, the rank meter, the main page and the Hellforged
 * page in that order, turning pages as needed. Each applied step plays one of three cycling sounds
 * and moves particles to where the change happened.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LansaLix;

public class CompendiumSectionChecklist : CompendiumSection
{
    [SerializeField] private ChecklistPage mainChecklistPage = null;
    [SerializeField] private ChecklistPage hellforgedChecklistPage = null;
    [SerializeField] private GameUISelectableButton mainPageButton = null;
    [SerializeField] private GameUISelectableButton hellforgedPageButton = null;

    [SerializeField, Space] private CovenantRankMeter covenantRankMeter = null;
    [SerializeField] private TransformResizer covenantRankMeterResizer = null;
    [SerializeField] private GameObject winStreakSection = null;
    [SerializeField] private LayoutGroup winStreakLayout = null;
    [SerializeField] private SpChallengeProgressUI spChallengeProgressUI = null;
    [SerializeField] private ParticleSystem particles = null;


    /// <summary>
    /// Stays null when the win streak section is hidden.
    /// </summary>
    private List<ChecklistWinStreakUI> winstreakUIs = null;

    /// <summary>
    /// Changes waiting to be applied; null once they have been applied.
    /// </summary>
    private List<ChecklistChangeData> changeDatas = null;
    private bool initialized = false;
    private bool enableHellforgedPage = false;
    private ChecklistPage currentPage = null;
    private int sfxIndex = 0;

    public override void Initialize(CompendiumScreen compendiumScreen, SaveManager saveManager, AssetLoadingManager assetLoadingManager, StatusEffectManager statusEffectManager, SoundManager soundManager)
    {
        base.Initialize(compendiumScreen, saveManager, assetLoadingManager, statusEffectManager, soundManager);

        mainChecklistPage.Initialize(saveManager);

        // The Hellforged page is only initialized when the DLC is installed; other code checks
        // enableHellforgedPage before using it.
        enableHellforgedPage = saveManager.IsDlcInstalled(DLC.Hellforged);
        if (enableHellforgedPage)
        {
            hellforgedChecklistPage.Initialize(saveManager);
        }

        spChallengeProgressUI.Initialize(saveManager.GetMetagameSave());

        // Runs after spChallengeProgressUI.Initialize, because the meter resizer reads whether
        // that UI ended up active.
        InitializeCovenantRankMeter();
        InitializeWinStreaks();

        SetPage(mainChecklistPage);

        // Changes that SetChanges received before initialization are applied here.
        if (!changeDatas.IsNullOrEmpty())
        {
            ApplyChanges();
        }

        initialized = true;
    }
    
    public override void RemoveListeners()
    {
        base.RemoveListeners();
        AppManager.PlayerStatsManager?.AllStatsDownloadedSignal.RemoveListener(HandleAllStatsDownloaded);
        AppManager.PlayerStatsManager?.AvatarDownloaded.RemoveListener(HandleAvatarDownloaded);
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (covenantRankMeter.ApplyScreenInput(triggeredUI, triggeredMappingID))
        {
            return true;
        }
        if(mainPageButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            SetPage(mainChecklistPage);
            return true;
        }
        if(hellforgedPageButton.TryTrigger(triggeredUI, triggeredMappingID))
        {
            SetPage(hellforgedChecklistPage);
            return true;
        }
        return false;
    }

    private void SetPage(ChecklistPage setPage)
    {
        // Selecting the page already shown does nothing, so it plays no page-turn sound and makes
        // no selection change.
        if (currentPage != setPage)
        {
            currentPage = setPage;
            soundManager.PlaySfx("UI_Logbook_PageTurn");
            RefreshPage();
            mainNavLayer.SetDefaultGameSelectable(currentPage.GetDefaultGameUISelectable());
            if(compendiumScreen.IsLayerNavigatable(mainNavLayer))
            {
                // Need to use force here because this won't get refreshed the next time the compendium is opened in the same session
                InputManager.Inst.SelectGameUIComponent(currentPage.GetDefaultGameUISelectable(), true, true);
            }
        }
    }
    private void RefreshPage()
    {
        mainChecklistPage.Toggle(currentPage==mainChecklistPage);
        hellforgedChecklistPage.Toggle(currentPage == hellforgedChecklistPage);

        // Each page button is shown only while its page is not the current one; the Hellforged
        // button is also hidden when the DLC is not installed.
        mainPageButton.gameObject.SetActive(currentPage != mainChecklistPage);
        hellforgedPageButton.gameObject.SetActive(enableHellforgedPage && currentPage != hellforgedChecklistPage);
    }

    private void InitializeCovenantRankMeter()
    {
        covenantRankMeterResizer.ApplyAlternativeDimensions(spChallengeProgressUI.gameObject.activeSelf);

        // Turns the section on for the setup and puts back its earlier active state afterwards.
        bool wasActive = gameObject.activeSelf;
        gameObject.SetActive(true);
        int currentLevel = saveManager.GetMetagameSave().GetMaxAscensionLevel(true);
        // The meter is set up with a maximum of 25; a level above that is shown as beyond max.
        covenantRankMeter.Initialize(currentLevel, 25, saveManager.GetAnalyticsUserId());
        if (AppManager.PlayerStatsManager.cachedPlayerAvatar != null)
        {
            covenantRankMeter.UpdatePlayerAvatar(AppManager.PlayerStatsManager.cachedPlayerAvatar);
        }
        // If the stats are already downloaded, friends are shown at once; otherwise the handler is
        // registered to run when they arrive.
        if (AppManager.PlayerStatsManager.AllStatsDownloaded)
        {
            HandleAllStatsDownloaded();
        }
        else
        {
            AppManager.PlayerStatsManager.AllStatsDownloadedSignal.AddListener(HandleAllStatsDownloaded);
        }
        gameObject.SetActive(wasActive);
    }

    private void HandleAllStatsDownloaded()
    {
        // Unsubscribes itself so friends are filled only once, then listens for avatars that
        // finish downloading later.
        AppManager.PlayerStatsManager.AllStatsDownloadedSignal.RemoveListener(HandleAllStatsDownloaded);
        AppManager.PlayerStatsManager?.AvatarDownloaded.AddListener(HandleAvatarDownloaded);
        covenantRankMeter.ShowFriends(AppManager.PlayerStatsManager.GetFriendsPlayerStats(new PlayerStatFocus { StatType = PlayerStatFocus.PlayerStatType.AscensionLevel }));
    }

    private void HandleAvatarDownloaded(PlayerStats stats)
    {
        covenantRankMeter.UpdateAvatar(stats);
    }

    private void InitializeWinStreaks()
    {
        var bestWinstreaks = new List<WinStreak>();
        // Gets one best win streak per bucket start level, creating an empty one when none exists
        // yet.
        foreach(var startLevel in MetagameSaveData.WINSTREAK_BUCKET_START_LEVELS)
        {
            bestWinstreaks.Add(metagameSave.GetBestWinStreakForLevel(startLevel,createIfMissing: true));
        }

        // Win streaks appear only after at least one ascension level has been reached, not
        // counting post-max victories.
        bool showWinstreaks = (saveManager.GetMetagameSave().GetMaxAscensionLevel(includePostMaxLevelVictory: false) > 0);
        winStreakSection.gameObject.SetActive(showWinstreaks);
        if (showWinstreaks)
        {
            winstreakUIs = winStreakLayout.PopulateViewList<WinStreak, ChecklistWinStreakUI>(bestWinstreaks);
        }
    }

    public void SetChanges(List<ChecklistChangeData> changes)
    {
        changeDatas = changes;
        if (initialized)
        {
            ApplyChanges();
        }
    }

    private void ApplyChanges()
    {
        // Only covenant rank and best win streak changes are handled here; the pages filter the
        // full list themselves.
        foreach (var change in changeDatas)
        {
            if (change.feature == ChecklistFeature.CovenantRank)
            {
                covenantRankMeter.SetChangeData(change);
            }
            else if(change.feature == ChecklistFeature.BestWinStreak)
            {
                winstreakUIs?.ForEach(ui => ui.SetChangeData(change));
            }
        }

        mainChecklistPage.ApplyChanges(changeDatas);
        if (enableHellforgedPage)
        {
            hellforgedChecklistPage.ApplyChanges(changeDatas);
        }
        // When only the Hellforged page has changes, it is opened so those changes are visible.
        if (!mainChecklistPage.HasChanges && enableHellforgedPage && hellforgedChecklistPage.HasChanges)
        {
            SetPage(hellforgedChecklistPage);
        }
        // Cleared so a later Initialize does not apply the same changes again.
        changeDatas = null;
    }


    public IEnumerator AnimateChangesCoroutine()
    {
        var timing = saveManager.GetBalanceData().GetChecklistAnimationTimingData();
        // Restarts the sound cycle so every animation run begins with the first sound.
        sfxIndex = 0;

        if (!mainChecklistPage.HasChanges && enableHellforgedPage && hellforgedChecklistPage.HasChanges)
        {
            SetPage(hellforgedChecklistPage);
        }

        if (!winstreakUIs.IsNullOrEmpty())
        {
            foreach (var winstreak in winstreakUIs)
            {
                yield return winstreak.AnimateChangeCoroutine(timing, HandleChangeApplied);
            }
        }

        yield return covenantRankMeter.AnimateChangeCoroutine(timing, HandleChangeApplied);

        if (mainChecklistPage.HasChanges)
        {
            // Each page is brought into view before its own changes play.
            yield return TurnPageIfNeededCoroutine(mainChecklistPage, timing);
            yield return mainChecklistPage.AnimateChangesCoroutine(timing, HandleChangeApplied);
        }
        if (hellforgedChecklistPage.HasChanges)
        {
            yield return TurnPageIfNeededCoroutine(hellforgedChecklistPage,timing);
            yield return hellforgedChecklistPage.AnimateChangesCoroutine(timing, HandleChangeApplied);
        }
    }

    private IEnumerator TurnPageIfNeededCoroutine(ChecklistPage setPage, BalanceData.ChecklistChangeAnimationTiming timing)
    {
        if (currentPage != setPage)
        {
            // Pauses one spacing interval before and after the turn, so the page change is not
            // mixed into the animations around it.
            yield return new WaitForSeconds(timing.changeAnimationSpacing);
            SetPage(setPage);
            yield return new WaitForSeconds(timing.changeAnimationSpacing);
        }
    }

    private void HandleChangeApplied(Vector3 pos)
    {
        // Cycles through three sound names: sfxIndex 0, 1, 2, 3 gives Upgrade_Stat_1, 2, 3, 1.
        var sfx = $"Upgrade_Stat_{(sfxIndex++ %3 +1)}";
        SoundManager.PlaySfxSignal.Dispatch(sfx);
        particles.transform.position = pos;
        particles.gameObject.SetActive(true);
        particles.Play();
    }
}
