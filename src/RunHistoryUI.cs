/*
 * Drives the paged, sortable list of past runs: it requests a page from the run history manager,
 * builds one row per run, and opens a run's summary when its button is pressed. Initalize must run
 * first, since it restores page and sort and starts the first fetch. That fetch may first wait for
 * cached save files to upload. The fetchingGameRuns flag blocks overlapping fetches until a page
 * or an error arrives.
 */
using static HadesNetworkCaller;
using LansaLix;
using LansaLix.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RunHistoryUI : MonoBehaviour
{
    [SerializeField] private GameUISelectableDropdown sortDropdown;
    [SerializeField] private PaginationControls paginationControls;
    [SerializeField] private VerticalLayoutGroup rowsRoot;
    [SerializeField] private int maxRows;
    [SerializeField] private CanvasGroup interactivityCanvasGroup;
    [SerializeField] private Spinner loadingSpinner;

    [Space, SerializeField] private List<SortOption> sortOptions;

    /// <summary>
    /// True from the start of a fetch until a page or a failure is handled. While it is set,
    /// further page requests are ignored.
    /// </summary>
    private bool fetchingGameRuns;
    // For fetching the data after uploading it if we're coming back to run history and something in the cache couldn't be uploaded already
    private bool processSaveFileCache;
    /// <summary>
    /// The dialog shown while the save file cache synchronizes. It is closed when a page loads or a
    /// failure is reported.
    /// </summary>
    private Dialog waitingDialog;
    private Coroutine processingSaveCacheCoroutine;

    private ScreenManager screenManager;
    private SaveManager saveManager;
    private List<RunAggregateDataRow> currentRows;
    private HadesNetworkCaller.SortFieldName currentSortFieldName;
    private HadesNetworkCaller.SortDirection currentSortDirection;
    public Signal closeScreenSignal = new Signal();

    public IGameUIComponent GetDefaultGameUISelectable() => currentRows.GetValueOrDefault(0)?.Button;

    private void Start()
    {
        // Page requests from the pagination controls go through the same guarded fetch as the
        // first load. OnDestroy removes this listener again.
        paginationControls.pageRequestSignal.AddListener(FetchGameRuns);
    }

    private void OnDestroy()
    {
        paginationControls?.pageRequestSignal.RemoveListener(FetchGameRuns);
    }

    public void Initalize(RunHistoryUIState uiState, ScreenManager screenManager, SaveManager saveManager)
    {
        this.screenManager = screenManager;
        this.saveManager = saveManager;

        currentSortFieldName = uiState.CurrentSortFieldName;
        currentSortDirection = uiState.CurrentSortDirection;

        sortDropdown.SetOptions(sortOptions.Select(option => option.labelKey.Localize()).ToList());

        // Shows the label of the option that matches the saved field and direction. When no option
        // matches, the value passed is null.
        sortDropdown.SetValue(FindSortOption(currentSortFieldName, currentSortDirection)?.labelKey.Localize());
        sortDropdown.optionChosenSignal.AddListener(HandleSortOptionChosen);

        // Requests cache processing for the first fetch only. FetchGameRuns clears the flag once
        // it acts on it.
        processSaveFileCache = true;

        FetchGameRuns(uiState.CurrentPage);
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // When the dropdown handles the input as a close, nothing else on the screen reacts to
        // that same press.
        if (sortDropdown.TryClose(mapping, triggeredUI))
        {
            return true;
        }

        if ((sortDropdown.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID)) || paginationControls.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        if (currentRows != null)
        {
            foreach(var row in currentRows)
            {
                if(row.WasRunSummaryButtonTriggered(triggeredUI, triggeredMappingID))
                {
                    ShowRunSummary(row.GetRunData());
                    return true;
                }
            }
        }

        return false;
    }

    private SortOption FindSortOption(HadesNetworkCaller.SortFieldName fieldName, HadesNetworkCaller.SortDirection direction) => sortOptions?.Find(o => o.fieldName == fieldName && o.direction == direction);

    private void HandleSortOptionChosen(int index, string value)
    {
        if(sortOptions.HasIndex(index))
        {
            var option = sortOptions[index];

            ChangeSort(option.fieldName, option.direction);
        }
    }

    private void ChangeSort(HadesNetworkCaller.SortFieldName fieldName, HadesNetworkCaller.SortDirection direction)
    {
        currentSortFieldName = fieldName;
        currentSortDirection = direction;

        // A new sort always restarts at page 1, because the old page number belongs to the old
        // order.
        FetchGameRuns(1);
    }

    private void ShowRunSummary(RunAggregateData runData)
    {
        // This local dialog and cancel flag belong to this one request. The field of the same name
        // is used only for the cache synchronization dialog.
        Dialog waitingDialog = null;
        bool ignoreNetworkResponse = false;
        Dialog.Data dialogData = new Dialog.Data
        {
            content = "Message_RunSummary_Loading".Localize(),
            button1Text = "Cancel".Localize(),
            closeAutomatically = true,
            dialogInstantiated = (dialog) => { waitingDialog = dialog; },
            callback1 = () => { ignoreNetworkResponse = true; }
        };
        // Pressing Cancel sets ignoreNetworkResponse, so a response that arrives later is dropped
        // instead of closing a dialog or switching screens.
        screenManager.ShowDialog(dialogData);

        saveManager.RunHistoryManager.GetGameRun(
            runData.GetAnalyticsPlayerId(),
            runData.GetID(), 
            (runAggregateData) => 
            {
                // The result is also dropped if the player has left the run history screen while
                // waiting for it.
                if(!ignoreNetworkResponse && screenManager.GetScreenActive(ScreenName.RunHistory))
                {
                    waitingDialog?.Close();

                    // Captures the current page and sort, so the summary's back action can rebuild
                    // run history at the same place.
                    RunHistoryUIState uiState = new RunHistoryUIState
                    {
                        CurrentPage = paginationControls.GetCurrentPage(),
                        CurrentSortFieldName = currentSortFieldName,
                        CurrentSortDirection = currentSortDirection,
                    };

                    screenManager.ShowScreen(
                        ScreenName.RunSummary,
                        summaryScreen =>
                        {
                            (summaryScreen as RunSummaryScreen).Setup(
                                runAggregateData, 
                                () => screenManager.ShowScreen(
                                ScreenName.RunHistory, 
                                screen => (screen as RunHistoryScreen).Setup(saveManager, uiState)
                                ));
                        });
                }
            },
            (error) => 
            {
                if(!ignoreNetworkResponse && screenManager.GetScreenActive(ScreenName.RunHistory))
                {
                    waitingDialog?.Close();
                    var responseKey = error.GetResponseLocalizationKey("Message_RunSummaryLoadFailed");
                    screenManager.ShowNotificationDialog(responseKey.Localize());
                    SetFetchingGameRuns(false);
                }
            });
    }

    private void SetFetchingGameRuns(bool fetching)
    {
        // Besides setting the flag, this blocks input through the canvas group, shows the spinner,
        // and hides the rows and pagination while a request is out. Passing false reverses each of
        // these steps.
        fetchingGameRuns = fetching;

        if (interactivityCanvasGroup != null)
        {
            interactivityCanvasGroup.interactable = !fetchingGameRuns;
        }

        loadingSpinner.OrNull()?.Toggle(fetchingGameRuns);
        rowsRoot.OrNull()?.gameObject.SetActive(!fetchingGameRuns);
        paginationControls.OrNull()?.gameObject.SetActive(!fetchingGameRuns);
    }

    /// <summary>
    /// Polls each frame until the save manager stops processing its cache. If files are still
    /// waiting to upload after that, the history is reported as failed rather than fetched.
    /// </summary>
    private IEnumerator WaitForSaveFileCache(int page)
    {
        yield return new WaitUntil(() => !saveManager.ProcessingSaveFileCache);

        if (saveManager.HasCachedSaveFilesToUpload)
        {
            HandleRunHistoryFailure("Message_RunHistoryLoadFailed");
        }
        else
        {
            GetGameRuns(page);
        }
    }

    private void FetchGameRuns(int page)
    {
        // Ignores requests while one is outstanding, including page clicks made during a fetch.
        if(fetchingGameRuns)
        {
            return;
        }

        SetFetchingGameRuns(true);

        // Don't allow jumping multiple pages to a page we have not fetched yet
        if(saveManager.RunHistoryManager.HasData() && saveManager.RunHistoryManager.GetMigrationState() < RunHistoryMigrationHelper.MigrationState.MigrationDone && page > (paginationControls.GetCurrentPage() + 1))
        {
            page = paginationControls.GetCurrentPage() + 1;
        }

        if(!processSaveFileCache || !saveManager.HasCachedSaveFilesToUpload)
        {
            GetGameRuns(page);
            return;
        }

        // The flag is cleared before waiting, so later page requests go straight to the fetch even
        // if some uploads are still pending.
        processSaveFileCache = false;

        // Processing is started only if the save manager isn't already running it. Either way, the
        // coroutine below waits for it to finish.
        if (!saveManager.ProcessingSaveFileCache)
        {
            saveManager.ProcessSaveFileCache();
        }

        // The dialog's callback stops the waiting coroutine and dispatches closeScreenSignal, so
        // no fetch follows it. It relies on the coroutine handle stored below.
        screenManager.ShowWaitingDialog("Message_RunHistorySynchronizing".Localize(), (dialog) => waitingDialog = dialog, () =>
        {
            StopCoroutine(processingSaveCacheCoroutine);
            processingSaveCacheCoroutine = null;

            closeScreenSignal.Dispatch();
        });

        processingSaveCacheCoroutine = StartCoroutine(WaitForSaveFileCache(page));
    }

    private void GetGameRuns(int page)
    {
        saveManager.RunHistoryManager.GetGameRuns(
            saveManager.GetAnalyticsUserId(),
            page,
            maxRows,
            currentSortFieldName,
            currentSortDirection,
            (runAggregateDatas) =>
            {
                if(screenManager.GetScreenActive(ScreenName.RunHistory))
                {
                    ShowGameRunPage(runAggregateDatas);
                }
            },
            (error) =>
            {
                if (screenManager.GetScreenActive(ScreenName.RunHistory))
                {
                    var responseKey = error.GetResponseLocalizationKey("Message_RunHistoryLoadFailed");
                    HandleRunHistoryFailure(responseKey);
                }
            });
    }

    private void ShowGameRunPage(RunAggregateDatas runDatas)
    {
        waitingDialog?.Close();

        paginationControls.OrNull()?.SetPage(runDatas.GetCurrentPage(), runDatas.GetTotalPageCount(), PaginationControls.NO_PAGE);
        SetFetchingGameRuns(false);

        if (runDatas != null && rowsRoot != null)
        {
            currentRows = rowsRoot.PopulateViewList<RunAggregateData, RunAggregateDataRow>(runDatas.GetRuns().ToList());

            RefreshNavigation();
        }
    }

    private void RefreshNavigation()
    {
        // Moving from the sort dropdown leads to the first row, and the pagination buttons link to
        // the last row still active in the hierarchy, so navigation skips hidden rows.
        SelectableUtil.SetExplicitVerticalNavigation(sortDropdown, null, currentRows[0]?.Button);
        SelectableUtil.SetExplicitRowNavigation(paginationControls.GetButtons(), currentRows.FindLast(r => r.gameObject.activeInHierarchy)?.Button, null);
        InputManager.Inst.ReselectSelectedUI();
    }

    private void HandleRunHistoryFailure(string errorKey)
    {
        waitingDialog?.Close();

        // Closing the error notification also closes the whole screen.
        screenManager.ShowNotificationDialog(errorKey.Localize(), () => closeScreenSignal.Dispatch());
        SetFetchingGameRuns(false);

        // Empties the row list, so a failed load leaves no rows from an earlier page behind.
        if (rowsRoot != null)
        {
            rowsRoot.ClearViewList<RunAggregateDataRow>();
            currentRows?.Clear();
        }
    }

    /// <summary>
    /// One dropdown entry, set up in the inspector: the sort field and direction sent with each
    /// page request, plus the label key that is shown.
    /// </summary>
    [Serializable]
    private class SortOption
    {
        public HadesNetworkCaller.SortFieldName fieldName;
        public HadesNetworkCaller.SortDirection direction;
        [LocalizedTextKey] public string labelKey;
    }

    /// <summary>
    /// The saved position of the history screen, handed to Initalize. By default it is page 1,
    /// sorted descending on the default field.
    /// </summary>
    public class RunHistoryUIState
    {
        public int CurrentPage { get; set; } = 1;

        public SortFieldName CurrentSortFieldName { get; set; } = default;

        public SortDirection CurrentSortDirection { get; set; } = SortDirection.Desc;
    }
}
