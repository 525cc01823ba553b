/*
 * Loads and releases the Addressables assets that game-data owners such as cards, characters and
 * backgrounds need, counting how many owners and how many scene instances hold each asset. Each
 * public Load method fills a set of owners through a collect lambda and hands it to LoadOwners.
 * LoadOwners filters the set and unloads earlier owners of the chosen types that are no longer
 * wanted. It then starts a coroutine that begins one Addressables load per distinct runtime key,
 * waits until a shared counter of running loads reaches zero, and gives each owner's references
 * their assets. An asset is released only when its owner count and instance count are both zero.
 * Only one batch runs at a time: a batch requested while _loading is set returns through its
 * callback without loading anything.
 */
#define LANSALIX_LOGGING_ENABLED

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;


public class AssetLoadingManager : MonoBehaviour, IProvider, IClient {
    public static bool SuppressLogs { get; set; }

    /// <summary>
    /// Serialized source of the game data, card pools and always-load characters read by the
    /// collect lambdas and by GetStatusSummary.
    /// </summary>
    [SerializeField] private AssetLoadingData _assetLoadingData = default;

    public static readonly string CARD_GROUP = "CardPrefabs";
    public static readonly string CHARACTER_GROUP = "CharacterPrefabs";

    bool _allLoaded = false;
    /// <summary>
    /// True from the start of LoadAllCoroutine until just before its completion callback, and used
    /// to turn away an overlapping batch.
    /// </summary>
    bool _loading = false;
    /// <summary>
    /// Owners whose every valid asset reference loaded. StartLoad skips owners in this set, and
    /// UnloadAll acts only on owners in it.
    /// </summary>
    HashSet<IAddressableAssetOwner> _assetOwnersLoaded = new HashSet<IAddressableAssetOwner>();
    /// <summary>
    /// One entry per asset runtime key, shared by all owners that reference that key. Entries that
    /// failed stay here with an owner count of zero, so a later batch retries them.
    /// </summary>
    Dictionary<Hash128, AssetInfo> _assetsLoaded = new Dictionary<Hash128, AssetInfo>(200);
    /// <summary>
    /// Reverse lookup from a loaded prefab to its entry, used by InstantiateAsset.
    /// SetAssetInfoAsset keeps it in step with each entry's asset.
    /// </summary>
    Dictionary<GameObject, AssetInfo> _prefabAssetsLoaded = new Dictionary<GameObject, AssetInfo>(200);
    /// <summary>
    /// Per-batch map from each owner being loaded to the references started for it. It is cleared
    /// at the start of every batch and read by the finish and cleanup passes.
    /// </summary>
    Dictionary<IAddressableAssetOwner, List<AssetReference>> _tempOwnerLoadingInfo = new Dictionary<IAddressableAssetOwner, List<AssetReference>>(100);
    /// <summary>
    /// Addressables loads started and not yet completed. StartLoad increments it and
    /// OnAssetDoneLoading decrements it, and the coroutine waits for it to reach zero.
    /// </summary>
    int _numLoadingTasksRunning = 0;
    /// <summary>
    /// Reused lists handed out to owners in _tempOwnerLoadingInfo. Only the first
    /// _numPoolOwnerLoadingRefsInUse entries belong to the current batch, so the lists stored in
    /// the map are valid only until the next batch resets the count.
    /// </summary>
    List<List<AssetReference>> _poolOwnerLoadingRefs = new List<List<AssetReference>>(100);
    int _numPoolOwnerLoadingRefsInUse = 0;
    /// <summary>
    /// Scratch list for the references of one owner during StartLoad. It is cleared before each
    /// use, and its contents are not kept after the call.
    /// </summary>
    List<AssetReference> _tempOwnerLoadingRefs = new List<AssetReference>(4);
    /// <summary>
    /// Scratch list used by UnloadAll. It is separate from the loading list so the two passes do
    /// not share contents.
    /// </summary>
    List<AssetReference> _tempOwnerUnloadingRefs = new List<AssetReference>(4);

    CheatScreen _cheatScreen;

    /// <summary>
    /// Set in Start, so GetInst returns null until this component has started.
    /// </summary>
    static AssetLoadingManager _singletonInst;

    #region AppLifetime
	/// <summary>
	/// Records this instance for GetInst before registering it with DepInjector. The AppManager
	/// calls bracket the startup.
	/// </summary>
	public void Start() {
        AppManager.LogManagerStartBegin(GetType());
        _singletonInst = this;

        DepInjector.AddProvider(this);
        AppManager.LogManagerStartEnd(GetType());
    }

	/// <summary>
	/// Removes the cheats that NewProviderAvailable added under the "AssetLoadingManager" category,
	/// and unregisters this provider. No assets are unloaded here.
	/// </summary>
	void OnDestroy() {
        if (_cheatScreen != null) {
            _cheatScreen.RemoveCheats("AssetLoadingManager");
        }

        DepInjector.Remove<AssetLoadingManager>(this);
    }

    public static AssetLoadingManager GetInst() {
        return _singletonInst;
    }
    #endregion

    // AssetBundle paths not known to Unity are specified in LocalPath in resource_locations.json.  This
    // works for base game bundles.  This modifies bundle paths that include a prefix known only to us.
    // It handles DLC bundles.
    public static string ModifyAssetBundlePath(string path) {
        // The prefix check ignores case. Any path without this prefix is returned unchanged.
        if (path.StartsWith("DlcLoadPath", StringComparison.OrdinalIgnoreCase)) {
            // "DlcLoadPath/UniqueShiftToken/DLC_3/unique shift token"
            string[] elements = path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // At least five segments are needed, and the fourth must start with "DLC_"
            // (case-sensitive). For example, "DlcLoadPath/a/b/DLC_2/c.bundle" splits into five
            // segments with "DLC_2" at index 3. Shorter paths are returned as they came in.
            if (elements.Length >= 5 && elements[0].Equals("DlcLoadPath", StringComparison.OrdinalIgnoreCase) &&
                elements[3].StartsWith("DLC_")) {
                // The text after "DLC_" must parse as an int that is a defined DLC value.
                // Otherwise the path is left unchanged.
                if (int.TryParse(elements[3].Substring("DLC_".Length), out int dlcInt) &&
                    Enum.IsDefined(typeof(DLC), dlcInt)) {
                    DLC thisDlc = (DLC)dlcInt;

                    // Get the actual DLC path
                    // e.g. "[AppData]/Local/.../DLC_3"
                    string dlcPath = AppManager.PlatformServices.GetDlcRuntimePath(thisDlc);

                    // Carve out the portion of the bundle's location path that follows the load path prefix
                    IEnumerable<string> bundlePathRelativeToDlc = elements.Skip(1);

                    // Skip(1) drops only the prefix segment, so every later segment, including the
                    // DLC_n folder, is appended under the runtime DLC path. The example above
                    // becomes dlcPath/a/b/DLC_2/c.bundle.
                    string modFullPath = Path.Combine(dlcPath, Path.Combine(bundlePathRelativeToDlc.ToArray()));

                    path = modFullPath;
                }
            }
        }
        return path;
    }


    #region Load Coordination
    /// <summary>
    /// Lets callers see whether a batch is in progress. A batch issued during one completes at once
    /// without loading.
    /// </summary>
    public bool IsLoading() {
        return _loading;
    }

    /// <summary>
    /// Returns false to drop an owner from a batch. LoadOwners applies the filter before working
    /// out what to unload, so a loaded owner that the filter drops and that falls in the unload
    /// types is unloaded.
    /// </summary>
    public delegate bool DoesOwnerPassFilter(IAddressableAssetOwner owner);

    /// <summary>
    /// Loads champion and starter cards of every class. The unload set is every loaded card and
    /// character minus the requested owners, so any other loaded cards and characters are released.
    /// </summary>
    public void LoadClassSelectionAssets(DoesOwnerPassFilter filterFn, Action callback = null) {
        LoadOwners(callback,
            collectOwners: (HashSet<IAddressableAssetOwner> ownersToLoad) => {
                List<ClassData> allClassData = _assetLoadingData.AllGameData.GetBalanceData().GetClassDatas();
                foreach (ClassData classData in allClassData) {
                    ownersToLoad.UnionWith(classData.GetAllChampionCards());
                    ownersToLoad.UnionWith(classData.GetAllStarterCards());
                }
            },
            doesPassFilterFn: filterFn,
            collectPotentiallyUnload: (HashSet<IAddressableAssetOwner> ownersToUnload) => {
                CollectLoaded<CardData>(ownersToUnload);
                CollectLoaded<CharacterData>(ownersToUnload);
            });
    }

    /// <summary>
    /// Loads the cards one class pairing can use: always-load pools, each pool's selection for the
    /// classes, deck, story and relic cards, and the cards those reference. Null lists are skipped.
    /// Loaded cards outside this set are unloaded.
    /// </summary>
    public void LoadClassAssets(ClassData mainClass, ClassData subClass, List<CardData> cardsInDeck, List<CardData> storyCards, List<CardData> relicCards, SaveManager saveManager, DoesOwnerPassFilter filterFn, Action callback = null) {
        LoadOwners(callback,
            collectOwners: (HashSet<IAddressableAssetOwner> ownersToLoad) => {
                // Collect always-load cards first with no duplicate concerns
                HashSet<CardData> cardsToLoad = new HashSet<CardData>();
                // Always-load pools are added in full, whatever the classes are.
                foreach (CardPool alwaysLoadCardPool in _assetLoadingData.CardPoolsAlwaysLoad) {
                    for (int j = 0; j < alwaysLoadCardPool.GetNumCards(); ++j) {
                        cardsToLoad.Add(alwaysLoadCardPool.GetCardAtIndex(j));
                    }
                }

                // Collect all the card pools' cards to load looking at all the player options
                // The load can be canceled later because we don't start doing the actual loading until these calls return
                foreach (CardPool cardPool in _assetLoadingData.CardPoolsAll) {
                    cardsToLoad.UnionWith(CardPoolHelper.GetCardsToLoadForClass(cardPool, mainClass, subClass, saveManager));
                }

                if (cardsInDeck != null) {
                    cardsToLoad.UnionWith(cardsInDeck);
                }

                if (storyCards != null) {
                    cardsToLoad.UnionWith(storyCards);
                }

                if (relicCards != null) {
                    cardsToLoad.UnionWith(relicCards);
                }

                // Grows the set in place with the cards it references. Those cards are then
                // loaded, and they are kept out of the unload diff.
                AllGameData.AddCardsReferencedByCards(cardsToLoad, _assetLoadingData.BalanceData);

                // Copies the cards into the owner set, dropping nulls.
                ConvertAllToOwnerList(ownersToLoad, cardsToLoad);
            },
            doesPassFilterFn: filterFn,
            collectPotentiallyUnload: (HashSet<IAddressableAssetOwner> ownersToUnload) => {
                CollectLoaded<CardData>(ownersToUnload);
            });
    }

    /// <summary>
    /// Only adds. No collectPotentiallyUnload is given, so nothing is released. additionalCards
    /// must not be null, because the HashSet constructor throws on a null collection. Characters
    /// referenced by the cards, and those characters' own references, are added when
    /// loadSpawnedCharacters is true.
    /// </summary>
    public void LoadAdditionalCards(List<CardData> additionalCards, bool loadSpawnedCharacters = true, DoesOwnerPassFilter filterFn = null, Action callback = null) {
        LoadOwners(callback,
            collectOwners: (HashSet<IAddressableAssetOwner> ownersToLoad) => {
                HashSet<CardData> cardsToLoad = new HashSet<CardData>(additionalCards);
                AllGameData.AddCardsReferencedByCards(cardsToLoad, _assetLoadingData.BalanceData);
                ownersToLoad.UnionWith(cardsToLoad);

                if (loadSpawnedCharacters) {
                    HashSet<CharacterData> loadedCharacters = new HashSet<CharacterData>();
                    foreach (CardData cardData in cardsToLoad) {
                        cardData.CollectReferencedCharacters(loadedCharacters, _assetLoadingData.BalanceData);
                    }
                    AllGameData.AddCharactersReferencedByCharacters(loadedCharacters);
                    ownersToLoad.UnionWith(loadedCharacters);
                }
            },
            doesPassFilterFn: filterFn,
            collectPotentiallyUnload: null);
    }

    /// <summary>
    /// Adds the given characters and the characters they reference, without unloading anything. The
    /// list must not be null.
    /// </summary>
    public void LoadAdditionalCharacters(List<CharacterData> additionalCharacters, DoesOwnerPassFilter filterFn = null, Action callback = null) {
        LoadOwners(callback,
            collectOwners: (HashSet<IAddressableAssetOwner> ownersToLoad) => {
                HashSet<CharacterData> charactersToLoad = new HashSet<CharacterData>(additionalCharacters);
                AllGameData.AddCharactersReferencedByCharacters(charactersToLoad);
                ownersToLoad.UnionWith(charactersToLoad);
            },
            doesPassFilterFn: filterFn,
            collectPotentiallyUnload: null);
    }

    /// <summary>
    /// Loads the characters a scenario needs and its background. Loaded characters and backgrounds
    /// outside that set are unloaded.
    /// </summary>
    public void LoadScenarioAssets(ScenarioData scenarioData, DoesOwnerPassFilter filterFn, Action callback = null) {
        LoadOwners(callback,
            collectOwners: (HashSet<IAddressableAssetOwner> ownersToLoad) => {
                // Collect characters
                HashSet<CharacterData> charactersToLoad = new HashSet<CharacterData>();
                // Always-load characters, e.g. for handling timeline events like CreatureCurseOwner.
                charactersToLoad.UnionWith(_assetLoadingData.CharactersAlwaysLoad);

                // This reads only owners that a finished batch already put in _assetOwnersLoaded.
                // Every element is a CardData, so the as cast yields non-null.
                foreach(IAddressableAssetOwner cardAsset in CollectLoaded<CardData>()) {
                    (cardAsset as CardData).CollectReferencedCharacters(charactersToLoad, _assetLoadingData.BalanceData);
                }
                scenarioData.CollectReferencedCharacters(charactersToLoad);

                AllGameData.AddCharactersReferencedByCharacters(charactersToLoad);

                ownersToLoad.UnionWith(charactersToLoad);

                // Collect background
                ownersToLoad.Add(scenarioData.GetBackgroundData());
            },
            doesPassFilterFn: filterFn,
            collectPotentiallyUnload: (HashSet<IAddressableAssetOwner> ownersToUnload) => {
                CollectLoaded<CharacterData>(ownersToUnload);
                CollectLoaded<BackgroundData>(ownersToUnload);
            });
    }

    /// <summary>
    /// Loads the characters referenced by the given cards, dropping nulls, and unloads nothing.
    /// </summary>
    public void LoadCharactersForUnitSynthesis(IEnumerable<CardData> cards, Action callback = null) {
        LoadOwners(callback,
            collectOwners: (HashSet<IAddressableAssetOwner> ownersToLoad) => {
                HashSet<CharacterData> charactersToLoad = new HashSet<CharacterData>();
                foreach(CardData card in cards) {
                    card.CollectReferencedCharacters(charactersToLoad, _assetLoadingData.BalanceData);
                }
                ConvertAllToOwnerList(ownersToLoad, charactersToLoad);
            },
            doesPassFilterFn: null,
            collectPotentiallyUnload: null);
    }

    /// <summary>
    /// Same as LoadCharactersForUnitSynthesis for a single card.
    /// </summary>
    public void LoadCharacterFromCard(CardData card, Action callback = null) {
        LoadOwners(callback,
            collectOwners: (HashSet<IAddressableAssetOwner> ownersToLoad) => {
                HashSet<CharacterData> charactersToLoad = new HashSet<CharacterData>();
                card.CollectReferencedCharacters(charactersToLoad, _assetLoadingData.BalanceData);
                ConvertAllToOwnerList(ownersToLoad, charactersToLoad);
            },
            doesPassFilterFn: null,
            collectPotentiallyUnload: null);
    }

    /// <summary>
    /// A null collection gives an empty batch. The coroutine still runs and the callback is still
    /// called.
    /// </summary>
    public void LoadCardsForCompendium(IEnumerable<CardData> compendiumCards, DoesOwnerPassFilter filterFn, Action callback = null) {
        LoadOwners(callback,
            collectOwners: (HashSet<IAddressableAssetOwner> ownersToLoad) => {
                if(compendiumCards != null) {
                    ownersToLoad.UnionWith(compendiumCards);
                }
            },
            doesPassFilterFn: filterFn,
            collectPotentiallyUnload: null);
    }

    /// <summary>
    /// Loads the given cards without filtering or unloading. A null collection gives an empty
    /// batch.
    /// </summary>
    public void LoadCardsForRunSummary(IEnumerable<CardData> cards, Action callback = null) {
        LoadOwners(callback,
            collectOwners: (HashSet<IAddressableAssetOwner> ownersToLoad) => {
                if(cards != null) {
                    ownersToLoad.UnionWith(cards);
                }
            },
            doesPassFilterFn: null,
            collectPotentiallyUnload: null);
    }


    /// <summary>
    /// Order is collect, filter, unload, load. Unloading runs synchronously before the loads start.
    /// An asset held only by an owner being dropped reaches an owner count of zero and is released,
    /// then loaded again if a new owner needs it. The caller's callback ignores the failure list
    /// and runs even when some owners failed.
    /// </summary>
    private void LoadOwners(Action callback, Action<HashSet<IAddressableAssetOwner>> collectOwners, DoesOwnerPassFilter doesPassFilterFn, Action<HashSet<IAddressableAssetOwner>> collectPotentiallyUnload) {
        HashSet<IAddressableAssetOwner> ownersToLoad = new HashSet<IAddressableAssetOwner>();
        collectOwners(ownersToLoad);

        if (doesPassFilterFn != null) {
            ownersToLoad.RemoveWhere(owner => !doesPassFilterFn(owner));
        }

        if (collectPotentiallyUnload != null) {
            HashSet<IAddressableAssetOwner> ownersToUnload = new HashSet<IAddressableAssetOwner>();
            collectPotentiallyUnload(ownersToUnload);

            ownersToUnload.ExceptWith(ownersToLoad);

            UnloadAll(ownersToUnload);
        }

        LoadAll(ownersToLoad,
            completedCallback: (List<IAddressableAssetOwner> failedToLoad) => {
                if (callback != null) {
                    callback();
                }
            });
    }

    /// <summary>
    /// Returns a new set filtered by type, so callers may change it without touching
    /// _assetOwnersLoaded.
    /// </summary>
    HashSet<IAddressableAssetOwner> CollectLoaded<T>() where T : IAddressableAssetOwner {
        HashSet<IAddressableAssetOwner> loadedCards = new HashSet<IAddressableAssetOwner>(_assetOwnersLoaded);
        loadedCards.RemoveWhere(owner => !(owner is T));
        return loadedCards;
    }

    /// <summary>
    /// Adds the loaded owners of type T to the caller's set.
    /// </summary>
    void CollectLoaded<T>(HashSet<IAddressableAssetOwner> ownersToUnload) where T : IAddressableAssetOwner {
        HashSet<IAddressableAssetOwner> loadedCards = CollectLoaded<T>();
        ownersToUnload.UnionWith(loadedCards);
    }

    /// <summary>
    /// Adds non-null entries only. The type constraint lets typed sets feed an owner collection.
    /// </summary>
    static void ConvertAllToOwnerList<T>(ICollection<IAddressableAssetOwner> collectionDest, ICollection<T> collectionSrc) where T : IAddressableAssetOwner {
        foreach (T t in collectionSrc) {
            if (t != null) {
                collectionDest.Add(t);
            }
        }
    }

    /// <summary>
    /// A card passes only if the save manager reports its required DLC as installed. Every other
    /// owner passes. Callers can wrap it in a lambda to use it as a DoesOwnerPassFilter.
    /// </summary>
    public static bool IsOwnerInBaseGameOrInstalledDlc(IAddressableAssetOwner owner, SaveManager saveManager) {
        if(owner is CardData card) {
            return saveManager.IsDlcInstalled(card.GetRequiredDLC());
        } else {
            return true;
        }
    }

    /// <summary>
    /// A null owner counts as not loaded.
    /// </summary>
    bool IsAssetOwnerLoaded(IAddressableAssetOwner assetOwner) {
        if (assetOwner == null) {
            return false;
        }
        return _assetOwnersLoaded.Contains(assetOwner);
    }

    /// <summary>
    /// A missing entry, or one that is still loading or has failed, counts as not loaded.
    /// </summary>
    bool IsAssetLoaded(Hash128 runtimeKey) {
        AssetInfo info;
        _assetsLoaded.TryGetValue(runtimeKey, out info);
        if (info == null) {
            return false;
        }
        return info.Loaded;
    }
    #endregion

    #region Load
    /// <summary>
    /// Returns at once. Results arrive through completedCallback when the coroutine, which runs on
    /// this MonoBehaviour, finishes.
    /// </summary>
    void LoadAll(ICollection<IAddressableAssetOwner> ownersToLoadList, Action<List<IAddressableAssetOwner>> completedCallback = null) {
        StartCoroutine(LoadAllCoroutine(ownersToLoadList, completedCallback));
    }

    IEnumerator LoadAllCoroutine(ICollection<IAddressableAssetOwner> ownersToLoad, Action<List<IAddressableAssetOwner>> completedCallback) {
        Log.Assert(_loading == false, LogGroups.AssetLoading, "AssetLoadingManger: !_loading");
        if (_loading) {
            CallCompletedCallback(ownersToLoad, completedCallback);
            yield break;
        }

        _loading = true;

        Log.Assert(_numLoadingTasksRunning == 0, LogGroups.AssetLoading, "AssetLoadingManger: _numLoadingTasksRunning == 0");
        // Forces the counter back to zero in case the assert above fired.
        _numLoadingTasksRunning = 0;

        #region StartLoadAssets
        // 1. Collect data that we need to record along the way, before we can do FinishLoad
        _tempOwnerLoadingInfo.Clear();
        // Resets the pool index so this batch reuses the lists of earlier batches.
        _numPoolOwnerLoadingRefsInUse = 0;
        foreach (IAddressableAssetOwner owner in ownersToLoad) {
            // Loads that fail synchronously decrement the counter inside this loop, so only loads
            // still in flight keep the wait below going.
            StartLoad(owner);
        }
        #endregion

        // Wait for all async operations to be done, so all assets that will be loaded have finished loading
        yield return new WaitUntil(() => { return _numLoadingTasksRunning <= 0; });

        #region Finish Load Assets
        // Runs only after every started load has completed, so each entry has a final Loaded or
        // Failed status here.
        foreach (KeyValuePair<IAddressableAssetOwner, List<AssetReference>> assetOwnerToAssetRefs in _tempOwnerLoadingInfo) {
            FinishLoad(assetOwnerToAssetRefs.Key, assetOwnerToAssetRefs.Value);
        }
        #endregion

        #region Cleanup
        // Check entries in the asset manager that failed
        foreach (KeyValuePair<IAddressableAssetOwner, List<AssetReference>> assetOwnerToAssetRefs in _tempOwnerLoadingInfo) {
            List<AssetReference> assetRefList = assetOwnerToAssetRefs.Value;
            foreach (AssetReference assetRef in assetRefList) {
                // An entry may be missing here if FinishLoad released it for a partly loaded owner.
                // Failed entries stay in the dictionary.
                _assetsLoaded.TryGetValue(assetRef.RuntimeKey, out AssetInfo info);
                if ((info != null) && info.Failed) {
                    Log.Assert(info.ownerCount == 0, LogGroups.AssetLoading, "AssetLoadingManger: StartLoad: if the entry failed to load, we keep it around with an ownerCount of zero");
                }
            }
        }
        #endregion

        // Cleared before the callback, so the callback can start another batch.
        _loading = false;

        CallCompletedCallback(ownersToLoad, completedCallback);
    }

    /// <summary>
    /// An owner counts as failed if it is not in _assetOwnersLoaded. Owners loaded by an earlier
    /// batch count as succeeded. A null owner is always listed as failed.
    /// </summary>
    void CallCompletedCallback(ICollection<IAddressableAssetOwner> ownersToLoad, Action<List<IAddressableAssetOwner>> completedCallback) {
        if (completedCallback != null) {
            List<IAddressableAssetOwner> failedToLoad = new List<IAddressableAssetOwner>(ownersToLoad.Count);
            foreach (IAddressableAssetOwner owner in ownersToLoad) {
                if (!IsAssetOwnerLoaded(owner)) {
                    failedToLoad.Add(owner);
                }
            }
            completedCallback(failedToLoad);
        }
    }

    /// <summary>
    /// The owner gets a pooled list in the temp map before its references are read. References that
    /// are null or have invalid keys are not recorded, so they are neither loaded nor checked
    /// later. An owner with no valid references keeps an empty list, which FinishLoad treats as
    /// fully loaded.
    /// </summary>
    void StartLoad(IAddressableAssetOwner assetOwner) {
        Log.Assert(_loading == true, LogGroups.AssetLoading, "AssetLoadingManger: StartLoad _loading");

        if ((assetOwner == null) || IsAssetOwnerLoaded(assetOwner)) {
            return;
        }

        List<AssetReference> assetRefList = AddOwnerLoadingToTempDict(assetOwner);

        _tempOwnerLoadingRefs.Clear();
        assetOwner.GetAddressableAssets(_tempOwnerLoadingRefs);
        foreach (AssetReference assetRef in _tempOwnerLoadingRefs) {
            if ((assetRef != null) && assetRef.RuntimeKey.isValid) {
                assetRefList.Add(assetRef);
                
                // Do not emulate a load failure yet!  This is because owners share assets.  If one load fails, the
                // other loads could actually load the shared asset.  We want to make sure we don't fail a load 
                // in the asset manager's ownership that was succesfully done in the Addressables system.  Later we
                // will trim out assets that failed.
                const bool fakeFailure = false;

                StartLoad(assetRef, assetOwner, fakeFailure);
            }
        }
    }

    /// <summary>
    /// Assigns assets to each reference first. Failed references drop their owner count in this
    /// step. If every reference loaded, the owner joins the loaded set. Otherwise, for example with
    /// X loaded and Y failed, Unload clears X from this owner's reference and drops X's count. X is
    /// released if no other owner or instance holds it. The owner stays out of the loaded set, so a
    /// later batch retries it.
    /// </summary>
    void FinishLoad(IAddressableAssetOwner assetOwner, List<AssetReference> assetRefList) {
        Log.Assert(_loading == true, LogGroups.AssetLoading, "AssetLoadingManger: FinishLoad _loading");

        // Assign assets of loaded entry to each reference
        foreach (AssetReference assetRef in assetRefList) {
            FinishLoad(assetRef, assetOwner);
        }

        if (AreAllAssetsLoaded(assetRefList)) {
            _assetOwnersLoaded.Add(assetOwner);
            return;
        }

        // One or more assets failed to load, we need to clean everything up that did load
        // Note that we DO NOT want use UnloadAll (or anthing) as that will release the resource handles back to the Addressables, who may
        // still entertain the load in it's system. The response to the load being done will free whatever resource that's obtained through
        // the LoadAsset method. 
        foreach (AssetReference assetRef in assetRefList) {
            // Unload also needs assetRef.Asset to be set, which the loop above did for each loaded
            // reference.
            if (IsAssetLoaded(assetRef.RuntimeKey)) {
                Unload(assetRef, assetOwner, false);
            }
        }
        Log.Warning(LogGroups.AssetLoading, String.Format("Failed to load [{0}]", assetOwner.GetAssetKey()));
    }

    /// <summary>
    /// Finds or creates the entry for the key. An existing entry gains one owner, and a new entry
    /// starts at one through its constructor. A new Addressables load starts only if the entry is
    /// neither Loading nor Loaded. A second owner of the same key in one batch therefore shares the
    /// load already in flight, and a Failed entry is loaded again.
    /// </summary>
    void StartLoad<T>(AssetReferenceT<T> assetRef, IAddressableAssetOwner assetOwner, bool fakeFailure) where T : UnityEngine.Object {
        Log.Assert(_loading == true, LogGroups.AssetLoading, "AssetLoadingManger: StartLoad _loading");

        Log.Assert((assetRef != null) && assetRef.RuntimeKey.isValid, LogGroups.AssetLoading, "AssetLoadingManger: StartLoad (assetRef != null) && assetRef.RuntimeKey.isValid");
        if (assetRef == null || !assetRef.RuntimeKey.isValid) {      
            return;
        }

        Log.Verbose(LogGroups.AssetLoading, String.Format("Loading asset begin [{0}] [{1}]", assetRef.DebugName, assetOwner.GetAssetKey()));
        AssetInfo info;
        _assetsLoaded.TryGetValue(assetRef.RuntimeKey, out info);
        if (info != null) {
            if (!info.Failed && info.ownerCount == 0) {
                // We expect it to be non-Failed and have one or more owners, or Failed and have no owners (to allow for a future attempt)
                Log.Error(LogGroups.AssetLoading, String.Format("AssetLoadingManger: StartLoad: if the entry loaded, we expect its ownerCount to be > 0 - [{0}] [{1}]", assetRef.DebugName, assetOwner.GetAssetKey()));
            }
            // The count goes up even when the entry is already Loaded. The new owner then holds
            // the asset without a new load.
            ++info.ownerCount;
        } else {
            info = new AssetInfo(assetRef);
            _assetsLoaded[assetRef.RuntimeKey] = info;
        }

        if (!info.Loading && !info.Loaded) {
            // For example, a second owner of a key that is still loading in this batch raises the
            // count to 2 and skips this block, because the entry is Loading.
            Log.Assert(info.ownerCount == 1 || (!info.Loaded && info.ownerCount >= 1), LogGroups.AssetLoading, "AssetLoadingManger: StartLoad info.ownerCount == 1 || (!info.Loaded && info.ownerCount >= 1)");
            Log.Assert(info.asset == null, LogGroups.AssetLoading, "AssetLoadingManger: StartLoad info.asset == null");

            info.status = AssetStatus.Loading;

            // Incremented before the load starts, so a load that completes synchronously
            // decrements a count that already includes it.
            ++_numLoadingTasksRunning;

            // IsEditorMode returns false, so this branch always runs.
            if (!IsEditorMode()) {
                // An empty path means the key has no Addressables location at all. A non-empty
                // path means the location names a bundle that could not be found. Both cases
                // finish at once as a failure through AsyncOpFailed, which decrements the counter
                // and marks the entry Failed.
                if (!Addressables.HasResourceLocation(assetRef.RuntimeKey, out string path)) {
                    if (string.IsNullOrEmpty(path)) {
                        Log.Error(LogGroups.AssetLoading, $"AssetLoadingManger: {assetRef.DebugName} must be made Addressable.  It failed to load because it wasn't in an Addressables package.");
                    } else {
                        Log.Warning(LogGroups.AssetLoading, $"AssetLoadingManger: {assetRef.DebugName} bundle {path} not found.  Is it DLC that isn't installed?");
                    }
                    // Collect information about failure, but do not assign to the asset reference.  We want the caller, if it has an asset handle, to unload it
                    OnAssetDoneLoading(info, new AsyncOpFailed<T>().Init(assetRef), fakeFailure);
                    return;
                }
                IAsyncOperation<T> asyncOp = Addressables.LoadAsset<T>(info.runtimeKey);
                // An operation that has already failed is handled immediately instead of through
                // Completed.
                if (asyncOp.Status == AsyncOperationStatus.Failed) {
                    OnAssetDoneLoading(info, asyncOp, fakeFailure);
                } else {
                    // The handler captures this entry, so the result lands on the entry that
                    // started the load, whichever owner requested it.
                    asyncOp.Completed += (IAsyncOperation<T> op) => { OnAssetDoneLoading(info, op, fakeFailure); };

                    Log.Assert(asyncOp.Status == AsyncOperationStatus.None, LogGroups.AssetLoading, "AssetLoadingManger: StartLoad asyncOp.Status == AsyncOperationStatus.None");
                }
            }
        }
    }

    /// <summary>
    /// Decrements the running count, clamping at zero, then stores the result through
    /// SetAssetInfoAsset so the prefab map follows. The status becomes Loaded only for a succeeded
    /// operation without fakeFailure, and Failed otherwise.
    /// </summary>
    void OnAssetDoneLoading<T>(AssetInfo info, IAsyncOperation<T> asyncOp, bool fakeFailure) where T : UnityEngine.Object {
        --_numLoadingTasksRunning;
        Log.Assert(_numLoadingTasksRunning >= 0, LogGroups.AssetLoading, "AssetLoadingManger: OnAssetDoneLoading: _numLoadingTasksRunning >= 0");
        if (_numLoadingTasksRunning < 0) {
            _numLoadingTasksRunning = 0;
        }

        // NOTE: I have found that if you're in the middle of ReleaseAllOperations() that you'll get 
        // results = null and a failed asyncOp
        UnityEngine.Object asset = asyncOp.Result;
        SetAssetInfoAsset(info, asset);

        Log.Assert((asyncOp.Status == AsyncOperationStatus.Succeeded) || (asyncOp.Status == AsyncOperationStatus.Failed), LogGroups.AssetLoading, "AssetLoadingManger: OnAssetDoneLoading: (asyncOp.Status == AsyncOperationStatus.Succeeded) || (asyncOp.Status == AsyncOperationStatus.Failed)");

        info.status = (asyncOp.Status == AsyncOperationStatus.Succeeded && !fakeFailure) ? AssetStatus.Loaded : AssetStatus.Failed;
    }

    /// <summary>
    /// The indexer throws if the key is missing. The entry was created in StartLoad this batch, and
    /// this owner's own count keeps it from being removed before this call.
    /// </summary>
    void FinishLoad(AssetReference assetRef, IAddressableAssetOwner assetOwner) {
        AssetInfo info = _assetsLoaded[assetRef.RuntimeKey];

        // If the asset failed to load, remove the owner ref count we just added, because the caller doesn't expect that it owns this asset
        if (!info.Loaded) {
            // Takes back the count that StartLoad added, so the caller does not own an asset that
            // failed.
            --info.ownerCount;
            Log.Warning(LogGroups.AssetLoading, $"Failed to load {info.assetDebugName}");
        }

        Log.Assert(info.Loaded == (info.asset != null), LogGroups.AssetLoading, "AssetLoadingManger: FinishLoad: info.Loaded == (info.asset != null)");
        if (info.Loaded) {
           
	        // Give the request the asset it requested we load (we're assuming 1 entry is only loaded for 1 request)
            assetRef.SetAsset(info.asset);
        }

        Log.Verbose(LogGroups.AssetLoading, String.Format("Loading asset end [{0}] [{1}] [{2}]",
            assetRef.DebugName, assetOwner.GetAssetKey(), info.Loaded ? "Succeeded" : "Failed"));
    }
    #endregion Load

    #region Unload
    /// <summary>
    /// Unloads each owner in the collection. Owners that are not loaded are skipped.
    /// </summary>
    void UnloadAll(ICollection<IAddressableAssetOwner> ownersToLoad) {
        foreach (IAddressableAssetOwner owner in ownersToLoad) {
            UnloadAll(owner);
        }
    }

    /// <summary>
    /// Reads the owner's references again from GetAddressableAssets instead of using the recorded
    /// batch lists. The owner leaves the loaded set even when an asset is held back by live
    /// instances.
    /// </summary>
    void UnloadAll(IAddressableAssetOwner assetOwner) {
        if ((assetOwner == null) || !IsAssetOwnerLoaded(assetOwner)) {
            return;
        }

        _tempOwnerUnloadingRefs.Clear();
        assetOwner.GetAddressableAssets(_tempOwnerUnloadingRefs);
        foreach (AssetReference assetRef in _tempOwnerUnloadingRefs) {
            Unload(assetRef, assetOwner, false);
        }

        _assetOwnersLoaded.Remove(assetOwner);
        Log.Verbose(LogGroups.AssetLoading, String.Format("Unloaded [{0}]", assetOwner.GetAssetKey()));
    }

    /// <summary>
    /// Returns false only when the last owner lets go while instances still exist. The entry then
    /// stays with zero owners until NotifyDestroyInst releases it. A reference with no asset
    /// returns true without changing any count, so references that were never assigned are not
    /// counted twice.
    /// </summary>
    bool Unload(AssetReference assetRef, IAddressableAssetOwner assetOwner, bool simulate) {
        if ((assetRef == null) || !assetRef.RuntimeKey.isValid || (assetRef.Asset == null)) {
            return true;
        }

        Log.Verbose(LogGroups.AssetLoading, String.Format("Unloading asset begin [{0}] [{1}]", assetRef.DebugName, assetOwner.GetAssetKey()));

        // Copy the asset so the assetRef doesn't accidentally auto release it
        UnityEngine.Object asset = assetRef.Asset;
        // The reference is cleared before any of the early returns below, so it is empty on every
        // path past this point.
        assetRef.SetAsset(null);

        AssetInfo info;
        _assetsLoaded.TryGetValue(assetRef.RuntimeKey, out info);
        if (info == null) {
            Log.Error(LogGroups.AssetLoading, String.Format("No asset entry for asset being unloaded {0}", assetRef));
            return true;
        }

        Log.Assert(!info.Loading, LogGroups.AssetLoading, "AssetLoadingManger: Unload: the caller has to make sure that it's waited for loading to be done before it tries to unload the asset");
        Log.Assert(!info.Failed, LogGroups.AssetLoading, "AssetLoadingManger: Unload: if it failed to load, the assetRef.Asset should have been null (we expect that it wasn't assigned an asset)");
        // Loading or Failed entries return after clearing the reference, without changing counts.
        if (info.Failed || info.Loading) {
            return true;
        }
        Log.Assert(info.Loaded, LogGroups.AssetLoading, "AssetLoadingManger: Unload: info.Loaded");
        Log.Assert(info.asset == asset, LogGroups.AssetLoading, "AssetLoadingManger: Unload: this entry's asset should be the one that the assetRef had");

        // For example, three owners become two and nothing is released. The asset is released only
        // when the count reaches zero.
        --info.ownerCount;
        Log.Assert(info.ownerCount >= 0, LogGroups.AssetLoading, "AssetLoadingManger: Unload: info.ownerCount >= 0");
        if (info.ownerCount < 0) {
            info.ownerCount = 0;
        }

        // Drop the asset and free ref once nothing owns it
        if (info.ownerCount == 0) {
            if (info.instCount > 0) {
                // There are instances in the scene.  We need to destroy the instances first, then it'll auto release later
                Log.Warning(LogGroups.AssetLoading, $"Unloading asset {assetRef.DebugName} failed.  It has {info.instCount} instances in scene.  We expect that soon this instance will be destroyed so that this asset unloads.");


                return false;
            }
            // Releases the handle and removes the entry. A later load of this key creates a fresh
            // entry.
            UnloadAsset(info);
        }
        Log.Verbose(LogGroups.AssetLoading, String.Format("Unloading asset end [{0}] [{1}]", assetRef.DebugName, assetOwner.GetAssetKey()));

        return true;
    }

    /// <summary>
    /// Requires a Loaded entry with no owners and no instances. The asset is cleared through
    /// SetAssetInfoAsset so the prefab map entry goes too, then the entry is removed by key.
    /// </summary>
    void UnloadAsset(AssetInfo info) {
        Log.Assert(info.Loaded, LogGroups.AssetLoading, "AssetLoadingManger: UnloadAsset: info.Loaded");
        Log.Assert((info.ownerCount == 0) && (info.instCount == 0), LogGroups.AssetLoading, "AssetLoadingManger: UnloadAsset: (info.ownerCount == 0) && (info.instCount == 0)");

        if (!IsEditorMode()) {
            Addressables.ReleaseAsset(info.asset);
        }

        SetAssetInfoAsset(info, null);
        _assetsLoaded.Remove(info.runtimeKey);
    }

    /// <summary>
    /// The only place an entry's asset changes, which keeps _prefabAssetsLoaded in step.
    /// Non-GameObject assets become null through the as casts and are ignored by the map helpers.
    /// Setting the same object again returns early, so the prefab mapping is not removed and added
    /// back.
    /// </summary>
    void SetAssetInfoAsset(AssetInfo info, UnityEngine.Object asset) {
        if (info.asset == asset) {
            return;
        }

        RemovePrefabAsset(info.asset as GameObject, info);
        AddPrefabAsset(asset as GameObject, info);

        info.asset = asset;
    }
    #endregion

    #region Helpers
    /// <summary>
    /// An empty list returns true.
    /// </summary>
    bool AreAllAssetsLoaded(List<AssetReference> assetRefList) {
        foreach (AssetReference assetRef in assetRefList) {
            if (!IsAssetLoaded(assetRef.RuntimeKey)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Hands out the next pooled list and grows the pool when it runs out. For example, a first
    /// batch of 3 owners creates 3 lists, and a following batch of 5 reuses those and adds 2.
    /// </summary>
    List<AssetReference> AddOwnerLoadingToTempDict(IAddressableAssetOwner assetOwner) {
        Log.Assert(_tempOwnerLoadingInfo.ContainsKey(assetOwner) == false, LogGroups.AssetLoading, "AssetLoadingManger: AddOwnerLoadingToTempDict: !_tempOwnerLoadingInfo.ContainsKey(assetOwner)");

        // Reuse lists to avoid garbage
        if (_numPoolOwnerLoadingRefsInUse >= _poolOwnerLoadingRefs.Count) {
            _poolOwnerLoadingRefs.Add(new List<AssetReference>(4));
        }
        List<AssetReference> assetRefList = _poolOwnerLoadingRefs[_numPoolOwnerLoadingRefsInUse];
        ++_numPoolOwnerLoadingRefsInUse;
        // Cleared because a reused list may still hold references from an earlier batch.
        assetRefList.Clear();
        _tempOwnerLoadingInfo[assetOwner] = assetRefList;

        return assetRefList;
    }
    #endregion

    #region AssetRefList Lookup
    // We just keep references to assets around in a dictionary to avoid having to look their assetRefs up each time
    // later

    void AddPrefabAsset(GameObject prefab, AssetInfo info) {
        if (prefab == null) {
            return;
        }

        AssetInfo infoInDict;
        if (_prefabAssetsLoaded.TryGetValue(prefab, out infoInDict)) {
            if ((object)info != (object)infoInDict) {
                Log.Error(LogGroups.AssetLoading, String.Format("Entry [{0}] already exists for prefab [{1}].  It is not set to entry [{2}]",
                    infoInDict.assetDebugName, prefab.name, info.assetDebugName));
            }
            return;
        }

        _prefabAssetsLoaded[prefab] = info;
    }

    /// <summary>
    /// Removes the mapping only if it points at this entry. Otherwise it logs an error and leaves
    /// the map as it is.
    /// </summary>
    void RemovePrefabAsset(GameObject prefab, AssetInfo info) {
        if (prefab == null) {
            return;
        }

        AssetInfo infoInDict;
        if (_prefabAssetsLoaded.TryGetValue(prefab, out infoInDict)) {
            if ((object)info != (object)infoInDict) {
                Log.Error(LogGroups.AssetLoading, String.Format("Entry [{0}] for prefab [{1}] was expected to be [{2}]", infoInDict.assetDebugName, prefab.name, info.assetDebugName));
                return;
            }

            _prefabAssetsLoaded.Remove(prefab);
            return;
        }

        Log.Error(LogGroups.AssetLoading, String.Format("An entry for prefab not found [{0}] [{1}]", prefab.name, info.assetDebugName));
    }
    #endregion

    #region Instantiation
    /// <summary>
    /// Mirrors Object.Instantiate with a position and rotation, and routes through InstantiateAsset
    /// so managed prefabs are counted.
    /// </summary>
    public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null) {
        return InstantiateAsset(prefab, () => { return UnityEngine.Object.Instantiate(prefab, position, rotation, parent); });
    }

    /// <summary>
    /// Mirrors Object.Instantiate with a parent and world-space flag, with the same counting.
    /// </summary>
    public GameObject Instantiate(GameObject prefab, Transform parent = null, bool instantiateInWorldSpace = false) {
        return InstantiateAsset(prefab, () => { return UnityEngine.Object.Instantiate(prefab, parent, instantiateInWorldSpace); });
    }

    /// <summary>
    /// There are three outcomes. A prefab missing either a manager entry or an
    /// AddressableAssetPrefab component is instantiated normally and not counted. A managed prefab
    /// that is not Loaded returns null. Otherwise the instance is counted, created, and stamped
    /// with the entry's runtime key and debug name, the key that NotifyDestroyInst later looks up.
    /// </summary>
    GameObject InstantiateAsset(GameObject prefab, Func<GameObject> instantiateFn) {
        if (prefab == null) {
            return null;
        }

        AssetInfo info;
        _prefabAssetsLoaded.TryGetValue(prefab, out info);

        AddressableAssetPrefab existingInfoComponent = prefab.GetComponent<AddressableAssetPrefab>();
        if ((info == null) || (existingInfoComponent == null)) {
            if ((info != null) && (existingInfoComponent == null)) {
                Log.Error(LogGroups.AssetLoading, String.Format("Normal instantiation of an addressable asset that has no AddressableAssetPrefab component [{0}]", info.assetDebugName));
            }
            // The unloaded-component error is logged only in play mode.
            if ((info == null) && (existingInfoComponent != null) && Application.isPlaying) {
                Log.Error(LogGroups.AssetLoading, String.Format("Normal instantiation of a prefab that has an AddressableAssetPrefab component but hasn't been loaded by the manager [{0}]", prefab.name));
            }
            return instantiateFn();
        }

        if (!info.Loaded) {
            Log.Error(LogGroups.AssetLoading, String.Format("Failed to instantiate asset {0}.  It isn't fully loaded [{1}].", info.assetDebugName, info.status.ToString()));
            return null;
        }

        // Counted before instantiation, so a count is already in place for the new copy.
        ++info.instCount;

        Log.Verbose(LogGroups.AssetLoading, String.Format("Instantiated prefab [{0}] [{1}]", prefab.name, info.instCount));

        GameObject instantiated = instantiateFn();
        instantiated.GetComponent<AddressableAssetPrefab>().SetAssetRuntimeKey(info.runtimeKey, info.assetDebugName);

        return instantiated;
    }

    /// <summary>
    /// Decrements the instance count, clamping at zero. If the entry has no owners left and this
    /// was the last instance, this performs the release that Unload deferred by returning false. An
    /// unknown key only logs an error.
    /// </summary>
    public void NotifyDestroyInst(Hash128 assetRuntimeKey, string debugName) {
        AssetInfo info;
        _assetsLoaded.TryGetValue(assetRuntimeKey, out info);
        if (info != null) {
            --info.instCount;

            Log.Assert(info.instCount >= 0, LogGroups.AssetLoading, "AssetLoadingManger: NotifyDestroyInst: info.instCount >= 0");
            if (info.instCount < 0) {
                info.instCount = 0;
            }

            // That was the last instance of a prefab being unloaded, there's no owner left alive to need it
            if ((info.ownerCount == 0) && (info.instCount == 0)) {
                UnloadAsset(info);

                Log.Warning(LogGroups.AssetLoading, String.Format("Prefab instance [{0}] was dangling", debugName));
            }

            Log.Verbose(LogGroups.AssetLoading, String.Format("Destroyed prefab instance [{0}] [{1}]", debugName, info.instCount));
            return;
        }

        Log.Error(LogGroups.AssetLoading, String.Format("Failed to find entry for destroyed inst [{0}] [{1}]", assetRuntimeKey, debugName));
    }
    #endregion

    /// <summary>
    /// An entry starts at Init, is Loading while its operation runs, and ends Loaded or Failed. A
    /// Failed entry can go back to Loading when a later batch requests it.
    /// </summary>
    public enum AssetStatus {
        Init,
        Loading,
        Loaded,
        Failed,
    }

    /// <summary>
    /// Per-key bookkeeping. ownerCount counts owner references holding the asset, and instCount
    /// counts live copies made through Instantiate. The constructor starts ownerCount at 1 because
    /// an entry is created for its first requesting reference.
    /// </summary>
    public class AssetInfo {
        public Hash128 runtimeKey;
        public UnityEngine.Object asset;
        public int ownerCount;
        public int instCount;
        public AssetStatus status;
        public string assetDebugName;

        public AssetInfo(AssetReference assetRef) {
            runtimeKey = assetRef.RuntimeKey;
            assetDebugName = assetRef.DebugName;
            ownerCount = 1;
        }

        public bool Loading { get { return status == AssetStatus.Loading; } }
        public bool Loaded { get { return status == AssetStatus.Loaded; } }
        public bool Failed { get { return status == AssetStatus.Failed; } }

    }

    // Reports a failed load for assets that have no Addressables resource location
    private class AsyncOpFailed<T> : AsyncOperationBase<T> where T : UnityEngine.Object {
        /// <summary>
        /// Sets the key, a default result and a Failed status, and returns itself so it can go
        /// straight into OnAssetDoneLoading. That call then stores a null asset and marks the entry
        /// Failed.
        /// </summary>
        public AsyncOpFailed<T> Init(AssetReferenceT<T> assetRef) {
            Key = assetRef.RuntimeKey;
            m_Result = default(T);
            m_Status = AsyncOperationStatus.Failed;
            return this;
        }
    }

    #region AssetDatabase
    /// <summary>
    /// Returns false, so every load and release goes through Addressables.
    /// </summary>
    private bool IsEditorMode() {
        return false;
    }
    #endregion

    /// <summary>
    /// When MapProvider maps a CheatScreen from the new provider, adds a cheat that calls Dump.
    /// </summary>
    public void NewProviderAvailable(IProvider newProvider) {
        if (DepInjector.MapProvider<CheatScreen>(newProvider, ref _cheatScreen)) {
            _cheatScreen.AddCheat("Bundled Asssets Report", "AssetLoadingManager", () => { Dump(); });
        }
    }

    /// <summary>
    /// No work is needed once a provider is fully installed.
    /// </summary>
    public void NewProviderFullyInstalled(IProvider provider) { }

    /// <summary>
    /// Clears the CheatScreen reference when that provider is removed.
    /// </summary>
    public void ProviderRemoved(IProvider removeProvider) {
        DepInjector.UnmapProvider<CheatScreen>(removeProvider, ref _cheatScreen);
    }

    /// <summary>
    /// Logs three sections: every entry, entries with live instances, and Loaded entries with no
    /// owners. Each section prints "none" when it is empty.
    /// </summary>
    public void Dump() {
        Log.Debug(LogGroups.AssetLoading, $"AssetLoadingManager Report:");

        Log.Debug(LogGroups.AssetLoading, $"Assets: [{_assetsLoaded.Count}]");
        bool anyAssets = false;
        foreach (KeyValuePair<Hash128, AssetInfo> assetInfoKvP in _assetsLoaded) {
            anyAssets = true;
            Log.Debug(LogGroups.AssetLoading, $"    [{assetInfoKvP.Value.assetDebugName}], ownerCount [{assetInfoKvP.Value.ownerCount}], instCount [{assetInfoKvP.Value.instCount}], status [{assetInfoKvP.Value.status}]");
        }
        if (!anyAssets) {
            Log.Debug(LogGroups.AssetLoading, $"    none");
        }

        Log.Debug(LogGroups.AssetLoading, $"Prefab insts:");
        anyAssets = false;
        foreach (KeyValuePair<Hash128, AssetInfo> assetInfoKvP in _assetsLoaded) {
            if (assetInfoKvP.Value.instCount > 0) {
                anyAssets = true;
                Log.Debug(LogGroups.AssetLoading, $"    [{assetInfoKvP.Value.assetDebugName}], ownerCount [{assetInfoKvP.Value.ownerCount}], instCount [{assetInfoKvP.Value.instCount}], status [{assetInfoKvP.Value.status}]");
            }
        }
        if (!anyAssets) {
            Log.Debug(LogGroups.AssetLoading, $"    none");
        }

        Log.Debug(LogGroups.AssetLoading, $"Dangling assets:");
        anyAssets = false;
        foreach (KeyValuePair<Hash128, AssetInfo> assetInfoKvP in _assetsLoaded) {
            // Loaded with no owners is the state Unload leaves when instances still exist.
            // NotifyDestroyInst releases the asset once the last instance goes.
            if (assetInfoKvP.Value.Loaded && (assetInfoKvP.Value.ownerCount < 1)) {
                anyAssets = true;
                Log.Debug(LogGroups.AssetLoading, $"    [{assetInfoKvP.Value.assetDebugName}], ownerCount [{assetInfoKvP.Value.ownerCount}], instCount [{assetInfoKvP.Value.instCount}], status [{assetInfoKvP.Value.status}]");
            }
        }
        if (!anyAssets) {
            Log.Debug(LogGroups.AssetLoading, $"    none");
        }
    }

    /// <summary>
    /// Counts loaded owners by type against the totals in the game data. The interpolated text
    /// holds only numbers, so passing it through string.Format leaves it unchanged.
    /// </summary>
    public string GetStatusSummary() {
        int loadedCards = 0;
        int loadedCharacters = 0;
        int loadedOther = 0;
        foreach (IAddressableAssetOwner owner in _assetOwnersLoaded) {
            if (owner is CardData) {
                ++loadedCards;
            } else if (owner is CharacterData) {
                ++loadedCharacters;
            } else {
                ++loadedOther;
            }
        }
        int allCards = _assetLoadingData.AllGameData.GetNumCardDatas();
        int allCharacters = _assetLoadingData.AllGameData.GetAllCharacterData().Count;

        return string.Format($"Assets loaded: cards {loadedCards}/{allCards}, characters {loadedCharacters}/{allCharacters}, other {loadedOther}");
    }

    public List<CardPool> GetCardPoolsAlwaysLoad() {
        // Returns null when no loading data is assigned.
        return _assetLoadingData?.CardPoolsAlwaysLoad;
    }
}
