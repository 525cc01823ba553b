/*
 * Defines the task kinds a loading screen runs one after another: asset loads sent to the
 * AssetLoadingManager, waits measured in seconds or frames, wrappers around a coroutine or an
 * async function, save-file operations and ending the game. Each task overrides StartTask, calls
 * base.StartTask first and starts its work. When that work completes, the task calls SetDone and
 * then loadingScreen.TryToDoNextTask so the screen can move to its next task. Most asset loads
 * also pass AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc, bound to the save manager, as the
 * owner filter. Save-file tasks carry a user id and a RestrictId (file type, file id, operation).
 * These are used to detect a matching save in the neighbouring queued task, to throttle writes and
 * to check the signed-in user. Flushable tasks supply CopyForFlushing, which returns a copy with
 * no done callback.
 */
using System;
using System.Collections;
using LansaLix.Logging;
using System.Linq;
using UnityEngine;

namespace LansaLix.Loading
{
    /// <summary>
    /// Load assets that the player may need on the Class Selection screens
    /// </summary>
    public sealed class LoadClassSelectionAssets : LoadingTask
    {
        /// <summary>
        /// The display style is fixed to FullScreen, so callers choose only the done callback.
        /// </summary>
        public LoadClassSelectionAssets(Action doneCallback)
            : base(LoadingScreen.DisplayStyle.FullScreen, doneCallback)
        {
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            // The first lambda is the owner filter the manager applies while loading. The second
            // lambda runs once the class selection assets have loaded.
            loadingScreen.AssetLoadingManager.LoadClassSelectionAssets((IAddressableAssetOwner owner) =>
            {
                return AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc(owner, loadingScreen.SaveManager);
            },
            () =>
            {
                // SetDone runs before TryToDoNextTask, so this task already reports done when the
                // screen looks for the next one.
                SetDone();
                loadingScreen.TryToDoNextTask();
            });
        }
    }

    public sealed class LoadUnitSynthesisAssets : LoadingTask
    {
        public LoadUnitSynthesisAssets(LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : base(screenStyle, doneCallback)
        {
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            // Only deck cards whose GetSpawnCharacterData is non-null are passed on. Linq's Where
            // is deferred, so this filter runs when the manager enumerates the sequence, not at
            // this line.
            loadingScreen.AssetLoadingManager.LoadCharactersForUnitSynthesis(loadingScreen.SaveManager.CollectCardsInDeck().Where(c => c.GetSpawnCharacterData() != null), () =>
            {
                SetDone();
                loadingScreen.TryToDoNextTask();
            });
        }
    }

    public sealed class LoadChampionUpgradeAssets : LoadingTask
    {
        public LoadChampionUpgradeAssets(LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : base(screenStyle, doneCallback)
        {
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            // Takes the first deck card state for which IsChampionCard is true. The code needs
            // such a card to exist, because cardState is dereferenced on the next line.
            CardState cardState = loadingScreen.SaveManager.GetDeckState().Find((CardState cs)=> {
                return cs.IsChampionCard();
            });
            // The card data is resolved by id through the full game data, then only that one
            // card's character is loaded.
            CardData cardData = loadingScreen.SaveManager.GetAllGameData().FindCardData(cardState.GetCardDataID());
            loadingScreen.AssetLoadingManager.LoadCharacterFromCard(cardData, () =>
            {
                SetDone();
                loadingScreen.TryToDoNextTask();
            });
        }
    }

    public class LoadClassAssets : LoadingTask
    {
        public LoadClassAssets(LoadingScreen.DisplayStyle screenStyle, Action doneCallback = null)
            : base(screenStyle, doneCallback)
        {
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            // The load covers the main class and subclass, the current deck, every story card, the
            // cards given by relics and the save manager, all filtered by owner.
            loadingScreen.AssetLoadingManager.LoadClassAssets(loadingScreen.SaveManager.GetMainClass(), loadingScreen.SaveManager.GetSubClass(),
                loadingScreen.SaveManager.CollectCardsInDeck(), loadingScreen.StoryManager.CollectAllStoryCards(), loadingScreen.SaveManager.CollectCardsGivenByRelics(),
                loadingScreen.SaveManager,
                (IAddressableAssetOwner owner) =>
                {
                    return AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc(owner, loadingScreen.SaveManager);
                },
                () =>
                {
                    // RefetchAssets runs before SetDone, so the next task starts only after the
                    // save manager has refetched its assets.
                    loadingScreen.SaveManager.RefetchAssets();
                    SetDone();
                    loadingScreen.TryToDoNextTask();
                });
        }
    }

    public class LoadAdditionalCards : LoadingTask
    {
        public LoadAdditionalCards(System.Collections.Generic.List<CardData> additionalCards,
            bool loadSpawnedCharacters, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : base(screenStyle, doneCallback)
        {
            // Copies the caller's list, so adding to or clearing it after construction does not
            // change what this task loads.
            _additionalCards = new System.Collections.Generic.List<CardData>(additionalCards);
            _loadSpawnedCharacters = loadSpawnedCharacters;
        }

        public LoadAdditionalCards(CardData additionalCard,
            bool loadSpawnedCharacters, LoadingScreen.DisplayStyle screenStyle,
            Action doneCallback)
            : base(screenStyle, doneCallback)
        {
            // The single-card overload wraps the card in a one-element list, so StartTask has only
            // one path.
            _additionalCards = new System.Collections.Generic.List<CardData>(1);
            _additionalCards.Add(additionalCard);
            _loadSpawnedCharacters = loadSpawnedCharacters;
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            // _loadSpawnedCharacters is passed through unchanged; this task does not use it
            // otherwise.
            loadingScreen.AssetLoadingManager.LoadAdditionalCards(_additionalCards, _loadSpawnedCharacters,
                (IAddressableAssetOwner owner) =>
                {
                    return AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc(owner, loadingScreen.SaveManager);
                },
                () =>
                {
                    SetDone();
                    loadingScreen.TryToDoNextTask();
                }
            );
        }

        private System.Collections.Generic.List<CardData> _additionalCards;
        private bool _loadSpawnedCharacters;
    }

    public class LoadAdditionalCharacters : LoadingTask
    {
        public LoadAdditionalCharacters(System.Collections.Generic.List<CharacterData> additionalCharacters,
            LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : base(screenStyle, doneCallback)
        {
            // Copies the caller's list, so later changes to it do not affect this task.
            _additionalCharacters = new System.Collections.Generic.List<CharacterData>(additionalCharacters);
        }

        public LoadAdditionalCharacters(CharacterData additionalCharacter,
            LoadingScreen.DisplayStyle screenStyle,
            Action doneCallback)
            : base(screenStyle, doneCallback)
        {
            // The single-character overload wraps the character in a one-element list, like the
            // card overload above.
            _additionalCharacters = new System.Collections.Generic.List<CharacterData>(1);
            _additionalCharacters.Add(additionalCharacter);
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            loadingScreen.AssetLoadingManager.LoadAdditionalCharacters(_additionalCharacters,
                (IAddressableAssetOwner owner) =>
                {
                    return AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc(owner, loadingScreen.SaveManager);
                },
                () =>
                {
                    SetDone();
                    loadingScreen.TryToDoNextTask();
                }
            );
        }

        private System.Collections.Generic.List<CharacterData> _additionalCharacters;
    }

    public class LoadBattleIntroAssets : LoadingTask
    {
        public LoadBattleIntroAssets(ScenarioData scenarioData, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : base(screenStyle, doneCallback)
        {
            this.scenarioData = scenarioData;
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);

            // Starts with an empty list. When scenarioData is null, the list stays empty and the
            // load is still requested with it.
            System.Collections.Generic.List<CharacterData> characters = new System.Collections.Generic.List<CharacterData>();
            scenarioData?.CollectBattleIntroCharacters(characters, loadingScreen.SaveManager);
            loadingScreen.AssetLoadingManager.LoadAdditionalCharacters(characters,
                (IAddressableAssetOwner owner) =>
                {
                    return AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc(owner, loadingScreen.SaveManager);
                },
                () =>
                {
                    SetDone();
                    loadingScreen.TryToDoNextTask();
                }
            );
        }

        public override string ToString()
        {
            // Null-safe, so a task without a scenario prints its base string followed by " []".
            return base.ToString() + " [" + (scenarioData?.name ?? string.Empty) + "]";
        }

        private ScenarioData scenarioData;
    }

    /// <summary>
    /// Load assets for a scenario
    /// </summary>
    public class LoadScenarioAssets : LoadingTask
    {
        public LoadScenarioAssets(ScenarioData scenarioData, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : base(screenStyle, doneCallback)
        {
            this.scenarioData = scenarioData;
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            loadingScreen.AssetLoadingManager.LoadScenarioAssets(scenarioData, (IAddressableAssetOwner owner) =>
            {
                return AssetLoadingManager.IsOwnerInBaseGameOrInstalledDlc(owner, loadingScreen.SaveManager);
            },
            () =>
            {
                SetDone();
                loadingScreen.TryToDoNextTask();
            });
        }

        public override string ToString()
        {
            return base.ToString() + " [" + scenarioData.name + "]";
        }

        private ScenarioData scenarioData;
    }

    public class LoadWaitSecs : LoadingTask
    {
        public LoadWaitSecs(float duration, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : base(screenStyle, doneCallback)
        {
            this.duration = duration;
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            // The wait runs as a coroutine hosted on GlobalMonoBehavior.Inst.
            GlobalMonoBehavior.Inst.StartCoroutine(RunCoroutine(loadingScreen));
        }

        private IEnumerator RunCoroutine(LoadingScreen loadingScreen)
        {
            // Unity's WaitForSeconds uses scaled time, so the wait lasts longer when
            // Time.timeScale is below 1.
            yield return new WaitForSeconds(duration);
            SetDone();
            loadingScreen.TryToDoNextTask();
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), duration);
        }

        private float duration;
    }

    public class LoadWaitFrames : LoadingTask
    {
        public LoadWaitFrames(int numFrames, LoadingScreen.DisplayStyle screenStyle, Action doneCallback = null)
            : base(screenStyle, doneCallback)
        {
            // Clamps the count to at least one. For example, 0 or -3 both become 1, so the value
            // given to DelayForFrames.Run is never below 1.
            this.numFrames = Math.Max(1, numFrames);
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            GlobalMonoBehavior.Inst.StartCoroutine(DelayForFrames.Run(numFrames, () =>
            {
                SetDone();
                loadingScreen.TryToDoNextTask();
            }));
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), numFrames);
        }

        private int numFrames;
    }

    public class RunCoroutineTask : LoadingTask
    {
        public RunCoroutineTask(Func<LoadingTask, IEnumerator> coroutineFn, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : base(screenStyle, doneCallback)
        {
            _coroutineFn = coroutineFn;
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            GlobalMonoBehavior.Inst.StartCoroutine(RunCoroutine(loadingScreen));
        }

        private IEnumerator RunCoroutine(LoadingScreen loadingScreen)
        {
            // The caller's coroutine receives this task and runs under its own
            // CoroutineController. The outer coroutine then checks IsRunning once per frame
            // through WaitUntil and finishes the task when it returns false.
            CoroutineController coroutineController = GlobalMonoBehavior.Inst.StartCoroutineController(_coroutineFn(this));
            yield return new WaitUntil(() =>
            {
                return !coroutineController.IsRunning();
            });

            SetDone();
            loadingScreen.TryToDoNextTask();
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), _coroutineFn);
        }

        Func<LoadingTask, IEnumerator> _coroutineFn;
    }

    public class AsyncTask : LoadingTask
    {
        public AsyncTask(Func<LoadingTask, System.Threading.Tasks.Task> coroutineFn, LoadingScreen.DisplayStyle screenStyle, Action doneCallback)
            : base(screenStyle, doneCallback)
        {
            _asyncFn = coroutineFn;
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            RunCoroutine(loadingScreen);
        }

        /// <summary>
        /// Because SetDone and TryToDoNextTask sit in finally, the loading screen advances even
        /// when _asyncFn throws. The exception itself is not caught here.
        /// </summary>
        private async void RunCoroutine(LoadingScreen loadingScreen)
        {
            try
            {
                await _asyncFn(this);
            }
            finally
            {
                SetDone();
                loadingScreen.TryToDoNextTask();
            }
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), _asyncFn);
        }

        Func<LoadingTask, System.Threading.Tasks.Task> _asyncFn;
    }

    public abstract class SaveDataFileTaskBase : LoadingTask
    {
        /// <summary>
        /// Only Prefs, Metagame and Game take part in the matching-save check in
        /// IsThereAMoreRecentSaveTask.
        /// </summary>
        public enum FileType
        {
            Prefs,
            Metagame,
            Game,
            RunHistory,
            Other
        }

        public enum FileOp
        {
            Load,
            Save,
            Other
        }

        /// <summary>
        /// Together with the user id, this identifies a file operation. Two tasks match only when
        /// the user id and all three fields are equal; fileId is compared by string value.
        /// </summary>
        public class RestrictId
        {
            public readonly FileType fileType;
            public readonly string fileId;
            public readonly FileOp fileOp;

            public RestrictId(FileType fileType, string fileId, FileOp fileOp)
            {
                this.fileType = fileType;
                this.fileId = fileId;
                this.fileOp = fileOp;
            }
        }

        /// <summary>
        /// Passes a null done callback to the base class; SaveDataFileTask and
        /// SaveDataFileReturnValueTask&lt;T&gt; assign doneCallback themselves.
        /// </summary>
        public SaveDataFileTaskBase(LoadingScreen.DisplayStyle screenStyle, string debugName, string userId, RestrictId restrictId, 
                bool flushable,
                Action<System.Exception> errorHandler = null)
            : base(screenStyle, null)
        {
            _debugName = debugName;
            _userId = userId;
            _restrictId = restrictId;
            _flushable = flushable;
            _errorHandler = errorHandler;
        }

        public override bool IsFlushable()
        {
            return _flushable;
        }

        protected abstract System.Threading.Tasks.Task RunAsyncFnInner();

        /// <summary>
        /// Callback to signal the task has started
        /// </summary>
        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            RunAsyncFn(loadingScreen);
        }

        private async void RunAsyncFn(LoadingScreen loadingScreen)
        {
            // Awaiting the one-millisecond delay makes StartTask return before any file work
            // begins; RunAsyncFnInner resumes after that delay.
            await System.Threading.Tasks.Task.Delay(1);

            try
            {
                await RunAsyncFnInner();
            }
            catch (Exception ex)
            {
                // With a handler set, the exception is handed to it and goes no further. Without
                // one it is rethrown, and the finally block still runs first.
                if (_errorHandler != null)
                {
                    _errorHandler(ex);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // Callback to signal the task has finished
                SetDone();
                loadingScreen.TryToDoNextTask();
            }
        }

        /// <summary>
        /// Walks LoadingScreen.GetEnumerator(true) until it reaches this task, then returns the
        /// element the enumerator yields right after it. It returns null when this task is last or
        /// is never found, because the first loop then exhausts the enumerator and the second
        /// MoveNext returns false.
        /// </summary>
        private LoadingTask GetPrevTask()
        {
            System.Collections.Generic.IEnumerator<LoadingTask> enumerator = LoadingScreen.GetEnumerator(true);
            while (enumerator.MoveNext())
            {
                if (enumerator.Current == this)
                {
                    break;
                }
            }

            if (!enumerator.MoveNext())
            {
                return null;
            }

            return enumerator.Current;
        }

        /// <summary>
        /// Returns true only for a Save on Prefs, Metagame or Game when the task from GetPrevTask
        /// is also a SaveDataFileTaskBase with the same user, file type, file id and operation. For
        /// example, two queued Save tasks for Game file "slot1" by the same user make the first
        /// task found this way return true. A Load, or a RunHistory save, always returns false.
        /// </summary>
        private bool IsThereAMoreRecentSaveTask()
        {
            if (_restrictId.fileType != FileType.Prefs && _restrictId.fileType != FileType.Metagame && _restrictId.fileType != FileType.Game)
            {
                return false;
            }

            if (_restrictId.fileOp != FileOp.Save)
            {
                return false;
            }

            SaveDataFileTaskBase prevTask = GetPrevTask() as SaveDataFileTaskBase;
            if (prevTask != null
                && prevTask._userId == _userId
                && prevTask._restrictId.fileType == _restrictId.fileType
                && prevTask._restrictId.fileId == _restrictId.fileId
                && prevTask._restrictId.fileOp == _restrictId.fileOp)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A desired delay of zero or less turns throttling off. Otherwise the method returns true
        /// if a matching save is already next. If any other neighbouring task exists, it returns
        /// false without waiting, so the delay only applies when this task has no neighbour. After
        /// the delay it checks again, because a matching save may have been queued in the meantime.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> RestrictFrequencyOfSaves()
        {
            if (Platform.SaveDataIO.GetDesiredDelayBetweenWrites() <= 0)
            {
                return false;
            }

            if (IsThereAMoreRecentSaveTask())
            {
                return true;
            }

            if (GetPrevTask() != null)
            {
                return false;
            }

            await System.Threading.Tasks.Task.Delay(Platform.SaveDataIO.GetDesiredDelayBetweenWrites());

            if (IsThereAMoreRecentSaveTask())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When savedPerUser is true, the user is invalid if there is no player id, the player has
        /// signed out, or _userId differs from the current platform id. When savedPerUser is false,
        /// the method always returns true and logs nothing.
        /// </summary>
        public bool IsValidUser(bool savedPerUser = true, bool logWarning = true)
        {
            bool bIsValid = true;
            if (savedPerUser)
            {
                if (!AppManager.PlatformServices.HasPlayerID()
                    || AppManager.PlatformServices.HasPlayerSignedOut()
                    || _userId != AppManager.PlatformServices.GetPlayerUniquePlatformID())
                {
                    bIsValid = false;
                }
            }

            if (!bIsValid && logWarning)
            {
                // The signed-out message takes priority; the user-mismatch message is logged only
                // when the player is still signed in.
                if (AppManager.PlatformServices.HasPlayerSignedOut())
                {
                    Logging.Log.Warning(LogGroups.Save, $"Task {this} will not execute because user is signed out");
                }
                else
                {
                    Logging.Log.Warning(LogGroups.Save, $"Task {this} will not execute because it's for user [{_userId}] and current user is [{AppManager.PlatformServices.GetPlayerUniquePlatformID()}]");
                }
            }
            return bIsValid;
        }

        public override string ToString()
        {
            return base.ToString() + " [" + _debugName + "]";
        }

        protected string _debugName;

        protected string _userId;
        protected RestrictId _restrictId;
        protected bool _flushable;
        protected Action<System.Exception> _errorHandler;
    }

    public class SaveDataFileTask : SaveDataFileTaskBase
    {
        public SaveDataFileTask(Func<SaveDataFileTaskBase, System.Threading.Tasks.Task> asyncFn, LoadingScreen.DisplayStyle screenStyle, string debugName, string userId, RestrictId restrictId,
            bool flushable, Action<System.Exception> errorHandler = null,  Action doneCallback = null)
                : base(screenStyle, debugName, userId, restrictId, flushable, errorHandler)
        {
            _asyncFn = asyncFn;
            this.doneCallback = doneCallback;
        }

        protected async override System.Threading.Tasks.Task RunAsyncFnInner()
        {
            await _asyncFn(this);
        }

        public override LoadingTask CopyForFlushing()
        { 
            // The copy keeps everything except the done callback, which is null, so running the
            // flushed copy does not call the caller's callback.
            return new SaveDataFileTask(_asyncFn, GetScreenStyle(), _debugName, _userId, _restrictId, _flushable, _errorHandler, null);
        }

        Func<SaveDataFileTaskBase, System.Threading.Tasks.Task> _asyncFn;
    }

    public class SaveDataFileReturnValueTask<T> : SaveDataFileTaskBase
    {
        public SaveDataFileReturnValueTask(Func<SaveDataFileTaskBase, System.Threading.Tasks.Task<T>> asyncFn, LoadingScreen.DisplayStyle screenStyle, string debugName, string userId, RestrictId restrictId,
            bool flushable, Action<System.Exception> errorHandler = null,  Action<T> doneCallback = null)
                : base(screenStyle, debugName, userId, restrictId, flushable, errorHandler)
        {
            _asyncFn = asyncFn;
            if (doneCallback != null)
            {
                // Wraps the typed callback into the parameterless doneCallback. _result is read
                // when the callback fires, so if the async function threw, the callback receives
                // default(T).
                this.doneCallback = () => doneCallback?.Invoke(_result);
            }
        }

        protected async override System.Threading.Tasks.Task RunAsyncFnInner()
        {
            // Stores the awaited value for the done callback set up in the constructor.
            _result = await _asyncFn(this);
        }

        public override LoadingTask CopyForFlushing()
        { 
            // As with SaveDataFileTask, the flushed copy drops the done callback.
            return new SaveDataFileReturnValueTask<T>(_asyncFn, GetScreenStyle(), _debugName, _userId, _restrictId, _flushable, _errorHandler, null);
        }

        Func<SaveDataFileTaskBase, System.Threading.Tasks.Task<T>> _asyncFn;
        T _result;
    }

    public class LoadInstantly : LoadingTask
    {
        public LoadInstantly(LoadingScreen.DisplayStyle screenStyle, Action doneCallback, bool flushable = false)
            : base(screenStyle, doneCallback)
        {
            _flushable = flushable;
        }

        public override bool IsFlushable()
        {
            return _flushable;
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            // Completes within StartTask itself, with no waiting.
            SetDone();
            loadingScreen.TryToDoNextTask();
        }

        public override LoadingTask CopyForFlushing()
        {
            // The copy is always flushable and has no callback, whatever the original's _flushable
            // was.
            return new LoadInstantly(GetScreenStyle(), null, true);
        }

        private bool _flushable;
    }

    public class LoadEndGame : LoadingTask
    {
        /// <summary>
        /// Always uses the FullScreen style and has no done callback.
        /// </summary>
        public LoadEndGame(GameStateManager gameStateManager, GameStateManager.EndGameReason endGameReason)
            : base(LoadingScreen.DisplayStyle.FullScreen, null)
        {
            this.gameStateManager = gameStateManager;
            this.endGameReason = endGameReason;
        }

        public override void StartTask(LoadingScreen loadingScreen)
        {
            base.StartTask(loadingScreen);
            // EndGame runs synchronously, before this task reports done.
            gameStateManager.EndGame(endGameReason);
            SetDone();
            loadingScreen.TryToDoNextTask();
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), endGameReason);
        }

        private GameStateManager gameStateManager;
        private GameStateManager.EndGameReason endGameReason;
    }
}
