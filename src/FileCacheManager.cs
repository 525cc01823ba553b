/*
 * Keeps run summaries that could not be uploaded in an on-disk cache and retries them later.
 * Initialize hooks player ID changes so the cache exists only while a player ID is present and the
 * platform supports the feature. AddSaveDataToCache writes a run into the cache as UTF-8 JSON.
 * ProcessSaveFiles starts a single coroutine at a time that walks the cache, uploading entries and
 * removing those that succeed, cannot be parsed or cannot be retried. A network error ends the
 * pass and leaves the remaining entries for a later call.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using LansaLix;
using LansaLix.Networking;
using LansaLix.Logging;

/**
 * This class handles processing of cached save files when Hades isn't able to successfully
 * upload data for a player (i.e. they're offline).
 */
public class FileCacheManager : MonoBehaviour, IProvider
{

    private FileCache _saveFileCache = null;
    private SaveManager _saveManager = null;
    
    /// <summary>
    /// Non-null while a processing pass runs; ProcessSaveFiles checks it so a second pass is not
    /// started.
    /// </summary>
    private Coroutine _processSaveFileCacheCoroutine = null;

    public bool HasSaveFilesToUpload => _saveFileCache != null && _saveFileCache.NumFilesInCache > 0;
    public bool ProcessingSaveFileCache => _processSaveFileCacheCoroutine != null;

    private void Start()
    {
        AppManager.LogManagerStartBegin(GetType());
        DepInjector.AddProvider(this);
        AppManager.LogManagerStartEnd(GetType());
    }

    private void OnDestroy()
    {
        AppManager.PlatformServices.PlayerIDChanged -= HandleUserIdChanged;
        DepInjector.RemoveProvider(this);
    }

    public void Initialize(SaveManager saveManager)
    {
        _saveManager = saveManager;
        // Removing the handler before adding it stops a repeated Initialize from subscribing
        // twice. The direct call then applies the current player state at once.
        AppManager.PlatformServices.PlayerIDChanged -= HandleUserIdChanged;
        AppManager.PlatformServices.PlayerIDChanged += HandleUserIdChanged;
        HandleUserIdChanged();
    }
    
    private void InitUser()
    {
        if (!AppManager.PlatformServices.SupportsFeature(PlatformFeature.UploadFileCache))
            return;

        // Each time a player ID appears, a new FileCache replaces the previous one.
        _saveFileCache = new FileCache(Platform.SaveDir.GetFileCacheDirectory());
    }

    private void ClearUser()
    {
        _saveFileCache = null;
    }
    
    private void HandleUserIdChanged()
    {
        if (AppManager.PlatformServices.HasPlayerID())
        {
            InitUser();
        }
        else
        {
            ClearUser();
        }
    }
    
    public void AddSaveDataToCache(RunAggregateData runAggregateData)
    {
        // Data is dropped without logging when the feature is unsupported or no player ID has set
        // up a cache.
        if (!AppManager.PlatformServices.SupportsFeature(PlatformFeature.UploadFileCache) || _saveFileCache == null)
            return;

        var saveData = JsonUtility.ToJson(runAggregateData);
        var saveDataBytes = Encoding.UTF8.GetBytes(saveData);
        _saveFileCache.AddDataToCache(saveDataBytes);
        Log.Verbose(LogGroups.Save, "Added cached save file: " + runAggregateData.GetID());
    }

    public void ProcessSaveFiles()
    {
        if (HasSaveFilesToUpload && !ProcessingSaveFileCache)
        {
            _processSaveFileCacheCoroutine = StartCoroutine(ProcessSaveFileCache());
        }
    }

    /// <summary>
    /// Returns null when JSON parsing throws, and the caller then discards the entry as unreadable.
    /// </summary>
    private RunAggregateData GetSaveDataFromCacheEntry(FileCacheEntry cacheEntry)
    {
        var byteData = cacheEntry.GetContents();
        var dataString = Encoding.UTF8.GetString(byteData);
        var savedRunAggregateData = ScriptableObject.CreateInstance<RunAggregateData>();
        try
        {
            JsonUtility.FromJsonOverwrite(dataString, savedRunAggregateData);
        }
        catch (Exception e)
        {
            savedRunAggregateData = null;
            Log.Error(LogGroups.Save, "Error populating RunAggregateData instance from saveData: " + dataString + "\n\nException: " + e); 
        }
        return savedRunAggregateData;
    }

    private IEnumerator ProcessSaveFileCache()
    {
        Log.Verbose(LogGroups.Save, $"Number of cached save files found: {_saveFileCache.NumFilesInCache}");
        var hadNetworkError = false;
        // Upload attempts are capped at the count present when the pass began, so entries that
        // keep failing with retryable non-network errors are not retried endlessly within one
        // pass. For example, three files allow at most three attempts.
        var filesInCacheCount = _saveFileCache.NumFilesInCache;
        var fileUploadAttemptsCount = 0;
        while (_saveFileCache.NumFilesInCache > 0 && !hadNetworkError && fileUploadAttemptsCount < filesInCacheCount)
        {
            var cacheEntry = _saveFileCache.GetNextCacheEntryToProcess();
            if(cacheEntry == null)
                continue;
            
            var savedRunAggregateData = GetSaveDataFromCacheEntry(cacheEntry);
            if (savedRunAggregateData == null)
            {
                Log.Verbose(LogGroups.Save, "Invalid cache entry (file was not processed) - removing from cache");
                _saveFileCache.RemoveFromCache(cacheEntry);
                continue;
            }

            fileUploadAttemptsCount++;
            Log.Verbose(LogGroups.Save, "Attempting upload of cached save file with run ID: " + savedRunAggregateData.GetID());

            // Stays null until one of the upload callbacks fires; the WaitUntil below polls it
            // each frame.
            bool? success = null;
            var networkErrorInformationResult = new NetworkErrorInformation();

            var saveMode = savedRunAggregateData.IsPublic() ? HadesNetworkCaller.SaveMode.PUBLIC : HadesNetworkCaller.SaveMode.PRIVATE;
            HadesNetworkCaller.UploadPlayerSaveFile(
                savedRunAggregateData,
                saveMode,
                json =>
                {
                    success = true;
                },
                networkErrorInformation =>
                {
                    success = false;
                    networkErrorInformationResult = networkErrorInformation;
                },
                supportsRetry: true,
                supportsCrossNetworkPlay: AppManager.PlatformServices.SupportsFeature(PlatformFeature.CrossNetworkPlayToggle)
                );
            
            yield return new WaitUntil(() => success != null);
            if (success.Value)
            {
                Log.Verbose(LogGroups.Save, "Successfully processed cached save file");
                _saveFileCache.RemoveFromCache(cacheEntry);
            }
            else
            {
                // A network error keeps the entry and ends the pass. Other failures remove the
                // entry unless the error allows a retry.
                if (networkErrorInformationResult.isNetworkError)
                {
                    // If encountered a network error, then we stop trying - we can continue on next registered signal
                    Log.Warning(LogGroups.Save, "Network error encountered during save file cache processing - aborting");
                    hadNetworkError = true;
                }
                else if (!networkErrorInformationResult.AllowSaveRetry())
                {
                    _saveFileCache.RemoveFromCache(cacheEntry);
                }
            }

            // Pauses a quarter second between uploads.
            yield return CoreUtil.WaitForSecondsOrBreak(0.25f);
        }
        // Clearing the handle lets ProcessSaveFiles start a new pass.
        _processSaveFileCacheCoroutine = null;
    }
}
