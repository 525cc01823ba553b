/*
 * Runs queued loading tasks one at a time behind an overlay whose look (full-screen fader, spinner
 * or instant) comes from the highest display style among the pending tasks. It fades in before a
 * task starts and fades out when the queue drains or the style must change. TryToDoNextTask is the
 * central state machine: it runs after a task is added, after each fade finishes, and from tasks
 * themselves once they are done. Tasks added before the screen initializes wait in a static
 * pending queue. On quit, WantsToQuit blocks the first request and runs a coroutine that gathers
 * flushable save tasks into a separate flush queue, which takes priority, then quits again once a
 * final task sets a done flag.
 */
using System;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Scripting;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace LansaLix.Loading {
    public sealed class LoadingScreen : UIScreen {
        /// <summary>
        /// Declared order matters because GetDesiredStyle compares styles with &gt;, so later
        /// members win; for example, a queued Spinner task plus a FullScreen task gives FullScreen,
        /// and Background is the lowest.
        /// </summary>
        public enum DisplayStyle {
            Background,
            Spinner, // Big circle loading spinner in the middle of the screen
            Dialog,
            FullScreen,
        }

        /// <summary>
        /// Normal cycle is Hidden, FadingInToShow, FullyShowing, FadingOutFromShowing, then Hidden
        /// again; TryToDoNextTask can turn FadingOutFromShowing straight back into a fade-in.
        /// </summary>
        public enum State {
            Hidden,
            FadingInToShow,
            FullyShowing,
            FadingOutFromShowing,
        }

        [SerializeField] private Image fader;
        [SerializeField] private GameObject screenArt;
        [SerializeField] private Spinner spinnerCenter;
        [SerializeField] private Spinner spinnerBackground = null; // hooked up in prefab via inspector from existing spinner
        [SerializeField] private Camera sceneCamera;

        private SaveManager _saveManager;
        private StoryManager _storyManager;
        private ScreenManager _screenManager;
        private RunHistoryManager _runHistoryManager;

        /// <summary>
        /// Holds at most one running task plus a first-in-first-out line of waiting ones; a
        /// finished taskInProgress is cleared by LoadingScreen.TryToDoNextTask, not by the queue
        /// itself.
        /// </summary>
        private class Queue {
            public LoadingTask taskInProgress;
            public Queue<LoadingTask> tasks = new Queue<LoadingTask>();
            private string _debugDesc;
            public Queue(string debugDesc) { _debugDesc = debugDesc; }
            public bool HasAnyTask() => taskInProgress != null || HasNextTask();
            public bool HasNextTask() => tasks.Count > 0;

            /// <summary>
            /// Copies into a new list, so the caller may keep iterating while tasks are added; the
            /// running task comes first, then waiting tasks in order.
            /// </summary>
            public IEnumerator<LoadingTask> GetEnumerator(bool includeActive = true) {
                var all = new List<LoadingTask>(tasks.Count + 1);
                if (includeActive && taskInProgress != null) {
                    all.Add(taskInProgress);
                }
                all.AddRange(tasks);
                return all.GetEnumerator();
            }

            /// <summary>
            /// A null task is dropped silently here; AddTaskInst asserts before reaching this
            /// point.
            /// </summary>
            public void AddTask(LoadingTask task) {
                if (task == null) {
                    return;
                }
                tasks.Enqueue(task);
                Log.Verbose(LogGroups.LoadingScreen, $"{_debugDesc} Task added: {task}");
            }

            /// <summary>
            /// Needs no running task and at least one waiting task; Dequeue throws on an empty
            /// queue. taskInProgress is set before StartTask, so a task that finishes at once and
            /// calls TryToDoNextTask is seen as done and cleared.
            /// </summary>
            public void StartNextTask(LoadingScreen loadingScreen) {
                Log.Assert(taskInProgress == null, LogGroups.LoadingScreen, "StartNextTask: " + _debugDesc + ": _taskInProgress == null");
                Log.Assert(tasks.Count > 0, LogGroups.LoadingScreen, "StartNextTask: " + _debugDesc + ": _tasks.Count > 0");
                taskInProgress = tasks.Dequeue();
                Log.Assert(!taskInProgress.IsDone(), LogGroups.LoadingScreen, "StartNextTask: " + _debugDesc + ": !_taskInProgress.IsDone()");
                Log.Verbose(LogGroups.LoadingScreen, $"{_debugDesc} Task starting: {taskInProgress}");
                taskInProgress.StartTask(loadingScreen);
            }
        }

        private Queue _queue = new Queue("Normal");
        private Queue _flushQueue = new Queue("Flush"); // used instead of "queue" when gathering loading tasks immediately before the game closes
        private State _state = State.Hidden;
        private DisplayStyle _style = DisplayStyle.FullScreen;
        private static Queue _pendingQueue = new Queue("Pending"); // used if tasks are added before loading screen exists
        /// <summary>
        /// Set in Initialize and cleared in OnDestroy; every static entry point checks it and falls
        /// back to the pending queue or does nothing when it is null.
        /// </summary>
        private static LoadingScreen _loadingScreenInst;
        private Tweener _fadeTweener;
        /// <summary>
        /// Frame-delay handle for FadeOutFullScreen; KillTween stops it so its callback cannot run
        /// after a state change.
        /// </summary>
        private DelayForFrames _fadeOutDelay;
        /// <summary>
        /// While true, AddTaskInst sends tasks to _flushQueue and drops any task that is not
        /// flushable.
        /// </summary>
        private bool _isGatheringSavesToFlush;
        private CoroutineController _savingBeforeQuitCoroutine;
        /// <summary>
        /// Set by the last task queued in SavingBeforeQuitCoroutine; once set, WantsToQuit lets the
        /// quit go ahead.
        /// </summary>
        private bool _isSavingBeforeQuitDone;
        /// <summary>
        /// Set in OnApplicationQuit; makes FadeIn and FadeOut skip their animations.
        /// </summary>
        private bool _isApplicationQuitting;

        private const float TWEEN_IN_DURATION = 0.5f;
        private const float TWEEN_OUT_DURATION = 0.5f;
        private const bool SHOW_SCREEN_ART = true;
        /// <summary>
        /// Frames FadeOutFullScreen waits before fading; OnStopDisplaying resets NumExtraFrames to
        /// this, so a changed value lasts for one loading cycle only.
        /// </summary>
        private const int DEFAULT_NUM_EXTRA_FRAMES = 5;

        public static int NumExtraFrames { get; set; } = DEFAULT_NUM_EXTRA_FRAMES;

        /// <summary>
        /// When false, FadeOutFullScreen disables the collector after loading, and OnFadeInDone
        /// turns it back on for the next load.
        /// </summary>
        private static bool _gcEnabledDuringGameplay = true;

        /// <summary>
        /// Highest sum in MB seen by LogMemory so far.
        /// </summary>
        private float _maxMemoryUsed = 0;

        /// <summary>
        /// Realtime stamp from OnFadeInDone; FadeOut logs the seconds since it.
        /// </summary>
        private float _timeBeginLoading = 0;

        /// <summary>
        /// Dispatched by OnStopDisplaying once the overlay is hidden with no work left.
        /// </summary>
        public static Signal TransitionCompleteSignal { get; } = new Signal();

        /// <summary>
        /// Registers WantsToQuit with Unity's quit request at runtime start, so the hook exists
        /// before any LoadingScreen instance does; WantsToQuit simply allows quitting while there
        /// is none.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void RunOnStart() {
            // https://docs.unity3d.com/ScriptReference/Application.html
            Application.wantsToQuit += WantsToQuit;
        }

        /// <summary>
        /// Starts with every element hidden and the fader fully transparent, so the first
        /// full-screen fade-in starts from alpha 0 and gets the full tween time.
        /// </summary>
        private void Awake() {
            AppManager.LogBlackScreenTrace(ScreenName.Loading, "LoadingScreen.Awake");
            HideAll();
            fader.color = fader.color.SetAlpha(0);
        }

        /// <summary>
        /// Clearing the instance sends later static AddTask calls to the pending queue; KillTween
        /// keeps tween and delay callbacks from running on a destroyed object.
        /// </summary>
        protected override void OnDestroy() {
            AppManager.LogBlackScreenTrace(ScreenName.Loading, "LoadingScreen.OnDestroy");
            base.OnDestroy();
            Log.Assert(_loadingScreenInst == this, LogGroups.LoadingScreen, "_loadingScreenInst == this");
            _loadingScreenInst = null;
            KillTween();
        }

        public override ScreenName GetScreenName() => ScreenName.Loading;

        public override Hud.State GetHudState() => Hud.State.NONE;

        public override bool AllowUINavigation() => false;

        public override bool HandleBaseScreenChange() => true;
        /// <summary>
        /// Blocks input in any shown style except Background, and stops blocking as soon as a
        /// fade-out begins.
        /// </summary>
        public override bool DoesBlockInteractions() => LoadingScreen.IsDisplaying() && _style != DisplayStyle.Background && _state != State.FadingOutFromShowing;

        public override ScreenManager.ScreenPriority GetScreenPriority() => ScreenManager.ScreenPriority.LoadingScreen;

        /// <summary>
        /// Fills the manager fields as providers appear; CanInitialize waits until all four and the
        /// asset loading manager are present.
        /// </summary>
        public override void NewProviderAvailable(IProvider provider) {
            base.NewProviderAvailable(provider);
            DepInjector.MapProvider(provider, ref _saveManager);
            DepInjector.MapProvider(provider, ref _storyManager);
            DepInjector.MapProvider(provider, ref _screenManager);
            DepInjector.MapProvider(provider, ref _runHistoryManager);
        }

        public override void ProviderRemoved(IProvider removeProvider) {
            base.ProviderRemoved(removeProvider);
            DepInjector.UnmapProvider(removeProvider, ref _saveManager);
            DepInjector.UnmapProvider(removeProvider, ref _storyManager);
            DepInjector.UnmapProvider(removeProvider, ref _screenManager);
            DepInjector.UnmapProvider(removeProvider, ref _runHistoryManager);
        }

        protected override bool CanInitialize() {
            var base_canInitialize = base.CanInitialize();
            var ret = base_canInitialize &&
                      assetLoadingManager != null &&
                      _saveManager != null &&
                      _storyManager != null &&
                      _screenManager != null &&
                      _runHistoryManager != null
                ;
            Log.Debug(LogGroups.Engine, $"LoadingScreen.CanInitialize: {ret}: {GetLogCanInitialize()}");
            return ret;
        }

        protected override string GetLogCanInitialize() =>
            $"{base.GetLogCanInitialize()} " +
            $"assetLoadingManager {assetLoadingManager != null}, " +
            $"_saveManager {_saveManager != null}, " +
            $"_storyManager {_storyManager != null}, " +
            $"_screenManager {_screenManager != null}, " +
            $"_runHistoryManager {_runHistoryManager != null}"
            ;

        /// <summary>
        /// Registers the singleton and moves tasks queued before it existed into the normal queue
        /// in their original order; each AddTaskInst also calls TryToDoNextTask, so the first one
        /// can already start the fade-in.
        /// </summary>
        protected override void Initialize() {
            base.Initialize();
            Log.Assert(_loadingScreenInst == null, LogGroups.LoadingScreen);
            _loadingScreenInst = this;
            foreach(var task in _pendingQueue.tasks) {
                AddTaskInst(task);
            }
            _pendingQueue.tasks.Clear();
            TryToDoNextTask();
        }

        /// <summary>
        /// True in every state except Hidden, including both fade states.
        /// </summary>
        public static bool IsDisplaying() => _loadingScreenInst != null && _loadingScreenInst._state != State.Hidden;

        /// <summary>
        /// Reports Background when no instance exists.
        /// </summary>
        public static DisplayStyle GetDisplayStyle() => _loadingScreenInst != null ? _loadingScreenInst._style : DisplayStyle.Background;

        /// <summary>
        /// Returns true only while the overlay blocks interactions; otherwise it returns false.
        /// </summary>
        public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID) {
            if (!DoesBlockInteractions()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs only when a fade-out ends with an empty queue; it refreshes interactability,
        /// restores the frame delay and signals that the transition is complete.
        /// </summary>
        private void OnStopDisplaying() {
            screenManager?.UpdateInteractable();
            NumExtraFrames = DEFAULT_NUM_EXTRA_FRAMES;
            TransitionCompleteSignal.Dispatch();
        }

        /// <summary>
        /// Gives the pending queue before an instance exists and the normal queue after; the flush
        /// queue is never returned, so IsWorking, HasTask and GetEnumerator see only normal work.
        /// </summary>
        private static Queue GetQueue() => _loadingScreenInst == null ? _pendingQueue : _loadingScreenInst._queue;

        public static void AddTask(LoadingTask task) {
            if (_loadingScreenInst == null) {
                _pendingQueue.AddTask(task);
            } else {
                _loadingScreenInst.AddTaskInst(task);
            }
        }

        /// <summary>
        /// The type test also matches subclasses of T.
        /// </summary>
        public static bool HasTask<T>(bool includeActive = true) where T : LoadingTask {
            var enumerator = GetEnumerator(includeActive);
            while (enumerator.MoveNext()) {
                if (enumerator.Current is T) {
                    return true;
                }
            }
            return false;
        }

        public static IEnumerator<LoadingTask> GetEnumerator(bool includeActive = true) => GetQueue().GetEnumerator(includeActive);

        public static bool IsWorking() {
            return GetQueue().HasAnyTask();
        }

        /// <summary>
        /// Every accepted task is followed by TryToDoNextTask, so adding work is enough to show the
        /// overlay or start the task.
        /// </summary>
        private void AddTaskInst(LoadingTask task) {
            Log.Assert(task != null, LogGroups.LoadingScreen);
            if (task == null) {
                return;
            }
            if (_isGatheringSavesToFlush) {
                if (!task.IsFlushable()) {
                    Log.Warning(LogGroups.LoadingScreen, $"AddTask: {task} won't be added because we're in gathering saves to flush mode");
                    return;
                }
                _flushQueue.AddTask(task);
            } else {
                _queue.AddTask(task);
            }
            TryToDoNextTask();
        }

        /// <summary>
        /// Takes the highest style among the running and waiting tasks, falling back to FullScreen
        /// when the queue is empty; waiting Background and Dialog tasks give Dialog.
        /// </summary>
        private DisplayStyle GetDesiredStyle() {
            DisplayStyle? maxStyle = null;
            var enumerator = GetEnumerator();
            while (enumerator.MoveNext()) {
                if (maxStyle == null || enumerator.Current.GetScreenStyle() > maxStyle) {
                    maxStyle = enumerator.Current.GetScreenStyle();
                }
            }
            return maxStyle.GetValueOrDefault(DisplayStyle.FullScreen);
        }

        /// <summary>
        /// Called after adds, after fades and by tasks when they finish; each call makes at most
        /// one move (start a task, fade in or fade out) based on the current state and the desired
        /// style.
        /// </summary>
        public void TryToDoNextTask() {
            // Finished tasks are cleared first, so the HasAnyTask checks below count only
            // unfinished work.
            if (_queue.taskInProgress != null && _queue.taskInProgress.IsDone()) {
                _queue.taskInProgress = null;
            }
            if (_flushQueue.taskInProgress != null && _flushQueue.taskInProgress.IsDone()) {
                _flushQueue.taskInProgress = null;
            }
            // While the flush queue has work, the overlay state machine below does not run. A
            // flush task starts only when no flushable normal task is running, so a save already
            // in progress is not overlapped by its own copy.
            if (_flushQueue.HasAnyTask()) {
                if (_flushQueue.taskInProgress == null && (_queue.taskInProgress == null || !_queue.taskInProgress.IsFlushable())) {
                    _flushQueue.StartNextTask(this);
                }
                return;
            }
            var desiredStyle = GetDesiredStyle();
            switch(_state) {
            // Any work at all starts a fade-in using the style the queue wants.
            case State.Hidden:
                if (_queue.HasAnyTask()) {
                    FadeIn(desiredStyle);
                }
                break;
            // Reverses a fade-in still in progress if the work vanished or a higher-style task
            // arrived.
            case State.FadingInToShow:
                if (!_queue.HasAnyTask() || _style != desiredStyle) {
                    FadeOut();
                }
                break;
            // Reverses the fade-out only if nothing is running, something waits and the style
            // still matches; otherwise the fade-out finishes and OnFadeOutDone re-enters from
            // Hidden with the new style.
            case State.FadingOutFromShowing:
                if (_queue.taskInProgress == null && _queue.HasNextTask() && _style == desiredStyle) {
                    FadeIn(_style); // we've actually been fading OUT but we have more things we want to do so start fade IN
                }
                break;
            // A running task keeps running even when the style no longer matches; the overlay
            // fades out around it. With the overlay showing Spinner and a FullScreen task waiting,
            // the desired style is FullScreen, so it fades out, reaches Hidden, then fades back in
            // as FullScreen before that task starts.
            case State.FullyShowing:
                if (_queue.taskInProgress != null) {
                    if (_style != desiredStyle) {
                        FadeOut();
                    }
                } else if (_queue.HasNextTask()) {
                    if (_style == desiredStyle) {
                        _queue.StartNextTask(this);
                    } else {
                        FadeOut();
                    }
                } else {
                    FadeOut();
                }
                break;
            default:
                Log.Assert(false, LogGroups.LoadingScreen, "Unknown state");
                break;
            }
        }

        private Dictionary<DisplayStyle, Action> _fadeInAction;
        /// <summary>
        /// Background and Spinner share FadeInSpinner, which picks the spinner from _style; Dialog
        /// completes at once and only FullScreen animates.
        /// </summary>
        private Dictionary<DisplayStyle, Action> FadeInAction { get {
            return _fadeInAction ?? new Dictionary<DisplayStyle, Action> {
                { DisplayStyle.Background, FadeInSpinner }, // same thing, does same thing
                { DisplayStyle.Spinner, FadeInSpinner },
                { DisplayStyle.Dialog, FadeInImmediate },
                { DisplayStyle.FullScreen, FadeInFullScreen },
            };
        }}

        private Dictionary<DisplayStyle, Action> _fadeOutAction;

        /// <summary>
        /// Only FullScreen animates on the way out; every other style hides at once.
        /// </summary>
        private Dictionary<DisplayStyle, Action> FadeOutAction {
            get {
                return _fadeOutAction ?? new Dictionary<DisplayStyle, Action> {
                    { DisplayStyle.Background, FadeOutImmediate }, // same thing, does same thing
                    { DisplayStyle.Spinner, FadeOutImmediate },
                    { DisplayStyle.Dialog, FadeOutImmediate },
                    { DisplayStyle.FullScreen, FadeOutFullScreen },
                };
            }
        }

        /// <summary>
        /// HideAll kills any running tween or frame delay first, so a fade being reversed cannot
        /// finish later and overwrite the state. The fader alpha is kept, so the new tween resumes
        /// from it.
        /// </summary>
        private void FadeIn(DisplayStyle style) {
            HideAll();
            _state = State.FadingInToShow;
            _style = style;
            LogState();
            screenManager?.UpdateInteractable();

            // we may come under a scenario where the app is quitting while loading screens are still underway
            // if this is the case just fade immediately so unity doesn't complain about starting coroutines when a process was killed
            if (_isApplicationQuitting) {
                FadeInImmediate();
            } else {
                FadeInAction[_style].Invoke();
            }
        }

        private void FadeInImmediate() => OnFadeInDone();

        /// <summary>
        /// Screen art shows at once only if the fader is already nearly opaque. Tween time scales
        /// with the alpha still missing: from 0 it takes 0.5 s, from 0.6 it takes 0.2 s, and never
        /// less than 0.05 s.
        /// </summary>
        private void FadeInFullScreen() {
            screenArt.SetActive(fader.color.a > 0.99f);
            fader.gameObject.SetActive(true);
            float timeScaleForFaderAlpha = Mathf.Max(0.05f, TWEEN_IN_DURATION * (1f - fader.color.a));
            _fadeTweener = fader.DOFade(1, timeScaleForFaderAlpha).SetEase(Ease.OutCubic).OnComplete(() => {
                _fadeTweener = null;
                screenArt.SetActive(SHOW_SCREEN_ART);
                LogMemory();
                OnFadeInDone();
            });
        }

        /// <summary>
        /// Uses the center spinner for Spinner and the background spinner for Background, and
        /// finishes at once.
        /// </summary>
        private void FadeInSpinner() {
            (_style == DisplayStyle.Spinner ? spinnerCenter : spinnerBackground).Toggle(true);
            OnFadeInDone();
        }

        /// <summary>
        /// Turns the collector back on for the load and re-enters TryToDoNextTask to start the
        /// first task; with the instant styles this all happens inside the original FadeIn call.
        /// </summary>
        private void OnFadeInDone() {
            _state = State.FullyShowing;
            LogState();
            GCMode = GarbageCollector.Mode.Enabled;
            _timeBeginLoading = Time.realtimeSinceStartup;
            TryToDoNextTask();
        }

        /// <summary>
        /// Like FadeIn, HideAll stops any fade-in tween, and UpdateInteractable runs after the
        /// state change so input is released at once.
        /// </summary>
        private void FadeOut() {
            HideAll();
            _state = State.FadingOutFromShowing;
            LogState();
            screenManager?.UpdateInteractable();

            Log.Verbose(LogGroups.AssetLoading, "LoadingScreen: Loading time " + (Time.realtimeSinceStartup - _timeBeginLoading).ToString("f1") + "s");

            // if the app is quitting just fade immediately
            if (_isApplicationQuitting) {
                FadeOutImmediate();
            } else {
                FadeOutAction[_style].Invoke();
            }
        }

        private void FadeOutImmediate() => OnFadeOutDone();

        private void FadeOutFullScreen() {
            // At the end of loading, don't fade immediately; dump all images to screen but paused, give renderer 5 frames (speculative) to get it to the GPU, then turn on 100% loaded screen
            screenArt.SetActive(fader.color.a > 0.99f);
            fader.gameObject.SetActive(true);

            // Fade out 5 frames after the loading screen finished loading; allows the renderer to draw the screen before fading; avoids white "pop-in" flashes of UI having loaded missing assets
            var numFrames = Math.Max(0, NumExtraFrames);
            _fadeOutDelay = DelayForFrames.Start(numFrames, () => {
                _fadeOutDelay = null;
                screenArt.SetActive(false);
                // Once the frames have passed: back up run history, force a collection, apply the
                // gameplay GC setting, log memory, then start the fade.
                _runHistoryManager?.Backup();

                System.GC.Collect();
                if (!GcEnabledDuringGameplay) {
                    GCMode = GarbageCollector.Mode.Disabled;
                }

                LogMemory();

                // Tween time is proportional to the current alpha: from 1 it takes 0.5 s, from 0.2
                // it takes 0.1 s, never less than 0.05 s.
                float timeScaleForFaderAlpha = Mathf.Max(0.05f, TWEEN_OUT_DURATION * fader.color.a);
                _fadeTweener = fader.DOFade(0, timeScaleForFaderAlpha).SetEase(Ease.InCubic).OnComplete(() => {
                    _fadeTweener = null;
                    OnFadeOutDone();
                });
            }, null);
        }

        /// <summary>
        /// If work arrived during the fade-out, TryToDoNextTask starts again from Hidden; otherwise
        /// the display cycle ends.
        /// </summary>
        private void OnFadeOutDone() {
            _state = State.Hidden;
            LogState();
            HideAll();
            if (_queue.HasAnyTask()) {
                TryToDoNextTask();
            } else {
                OnStopDisplaying();
            }
        }

        /// <summary>
        /// DOTween's Kill does not complete by default, so the OnComplete callbacks that move the
        /// state forward do not run.
        /// </summary>
        private void KillTween() {
            if (_fadeTweener != null) {
                _fadeTweener.Kill();
                _fadeTweener = null;
            }
            if (_fadeOutDelay != null) {
                _fadeOutDelay.Stop();
                _fadeOutDelay = null;
            }
        }

        /// <summary>
        /// Each element is checked first because HideAll runs from Awake and on every state change.
        /// </summary>
        private void HideAll() {
            KillTween();
            fader.OrNull()?.gameObject.SetActive(false);
            screenArt.OrNull()?.SetActive(false);
            spinnerCenter.OrNull()?.Toggle(false);
            spinnerBackground.OrNull()?.Toggle(false);
        }

        /// <summary>
        /// Keeps the loading scene camera on only while no other enabled camera renders layer 0,
        /// Unity's Default layer.
        /// </summary>
        public void UpdateCameraEnabled() => sceneCamera.gameObject.SetActive(!AnyOtherCameraEnabled());

        private bool AnyOtherCameraEnabled() {
            foreach(var camera in Camera.allCameras) {
                // Bit 1 of the culling mask is layer 0.
                if (((camera.cullingMask & 1) != 0) && camera != sceneCamera) {
                    return true;
                }
            }
            return false;
        }

        public static bool IsGatheringSaves() {
            return _loadingScreenInst != null && _loadingScreenInst._isGatheringSavesToFlush;
        }

        /// <summary>
        /// Does nothing without an instance; while gathering is on, AddTask fills the flush queue
        /// instead of the normal queue.
        /// </summary>
        public static void BeginGatheringSaves() {
            if (_loadingScreenInst != null) {
                _loadingScreenInst._isGatheringSavesToFlush = true;
            }
        }

        public static void EndGatheringSaves() {
            if (_loadingScreenInst != null) {
                _loadingScreenInst._isGatheringSavesToFlush = false;
            }
        }

        public static void FlushSaves() {
            _loadingScreenInst?.FlushSavesInst();
        }

        public static bool IsApplicationQuitting() {
            return _loadingScreenInst != null ? _loadingScreenInst._isApplicationQuitting : false;
        }

        /// <summary>
        /// Copies only waiting flushable tasks into the flush queue; the originals stay in the
        /// normal queue. Base CopyForFlushing throws NotSupportedException, so any task reporting
        /// itself flushable needs its own copy.
        /// </summary>
        private void FlushSavesInst() {
            foreach(var task in _queue.tasks) {
                if (task.IsFlushable()) {
                    _flushQueue.AddTask(task.CopyForFlushing());
                }
            }
            TryToDoNextTask();
        }

        /// <summary>
        /// Collector on, and the quitting flag makes every later fade immediate.
        /// </summary>
        private void OnApplicationQuit() {
            GCMode = GarbageCollector.Mode.Enabled;
            _isApplicationQuitting = true;
        }

        /// <summary>
        /// Returning false cancels Unity's quit. The first call starts the save coroutine; that
        /// coroutine calls Application.Quit again, and this time the done flag lets the quit go
        /// ahead.
        /// </summary>
        private static bool WantsToQuit() {
            Log.Verbose(LogGroups.LoadingScreen, "WantsToQuit");

            // for safety; should never be null while playing
            if (_loadingScreenInst == null) {
                return true;
            }

            // we're currently doing what we need to in order to quit and now the game
            // wants to be quit after that's done
            if (_loadingScreenInst.IsSavingBeforeQuit() && _loadingScreenInst._isSavingBeforeQuitDone) {
                Log.Verbose(LogGroups.LoadingScreen, "WantsToQuit Allow quitting because saving is done");
                return true;
            }

            // we don't want to quit the game until saving is complete, just tell the game we don't want to quit
            // and start the coroutine that's going to save the game
            Log.Verbose(LogGroups.LoadingScreen, "WantsToQuit Don't allow quitting yet because we want to save the game first");
            _loadingScreenInst._savingBeforeQuitCoroutine = _loadingScreenInst.StartCoroutineController(_loadingScreenInst.SavingBeforeQuitCoroutine());
            return false;
        }

        public bool IsSavingBeforeQuit() {
            return _savingBeforeQuitCoroutine != null;
        }

        /// <summary>
        /// Spinner tasks of one frame force the overlay on. When the screen was hidden, the first
        /// one can start at once through the instant fade-in, leaving nothing waiting, so a second
        /// is queued to keep work pending.
        /// </summary>
        private IEnumerator SavingBeforeQuitCoroutine() {
            _isSavingBeforeQuitDone = false;

            // make sure the loading screen is active
            AddTask(new LoadWaitFrames(1, DisplayStyle.Spinner));
            if (!_queue.HasNextTask()) {
                AddTask(new LoadWaitFrames(1, DisplayStyle.Spinner));
            }

            // this will change the queue that gets used so that we can both gather and flushes
            // the loading queue at the same time
            BeginGatheringSaves();
            CoreSignals.QuittingApplicationSignal.Dispatch();
            AddTask(new LoadInstantly(DisplayStyle.Background, () => {
                _isSavingBeforeQuitDone = true;
            }, flushable: true));
            EndGatheringSaves();

            // Waits on the flag from the final task, not on the queue, because the flush queue is
            // not visible to IsWorking.
            yield return new WaitUntil(() => _isSavingBeforeQuitDone);
            Log.Verbose(LogGroups.LoadingScreen, "SavingBeforeQuitCoroutine done.  Now quitting game.");

            // after this function exits Unity will attempt to quit again and WantsToQuit will
            // be called again but this time save the game because we recorded that save as
            // complete.
            Application.Quit();
        }
        
        private void LogState() {
        }

        /// <summary>
        /// Multiplying by 1/1048576 turns bytes into MB: 524288000 bytes gives 500.0. The three
        /// figures are summed, and _maxMemoryUsed keeps the peak.
        /// </summary>
        private void LogMemory() {
            float bytesPerMB = 1 / (1024f * 1024f);
            float unityMemory = Profiler.GetTotalAllocatedMemoryLong() * bytesPerMB;
            float monoMemory = Profiler.GetMonoHeapSizeLong() * bytesPerMB; // == total allocated bytes (this includes garbage)
            float graphicsDriverMemory = Profiler.GetAllocatedMemoryForGraphicsDriver() * bytesPerMB; // on Switch this is also Mono
            var _ = GC.GetTotalMemory(false);
            float totalMemory = unityMemory + monoMemory + graphicsDriverMemory;
            _maxMemoryUsed = Mathf.Max(_maxMemoryUsed, totalMemory);
            Log.Verbose(LogGroups.AssetLoading, $"LoadingScreen: GC {GCMode}, Memory {totalMemory.ToString("f1")} MB (Highest so far: {_maxMemoryUsed.ToString("f1")} MB), Unity {unityMemory.ToString("f1")}, Mono {monoMemory.ToString("f1")}, Graphics Driver {graphicsDriverMemory.ToString("f1")}, {this.AssetLoadingManager.GetStatusSummary()}");
        }

        /// <summary>
        /// Logs only when the mode actually changes, but always writes it.
        /// </summary>
        private static GarbageCollector.Mode GCMode {
            get => GarbageCollector.GCMode;
            set {
                if (GarbageCollector.GCMode != value) {
                    Log.Verbose(LogGroups.AssetLoading, $"LoadingScreen: GC mode changed to {value}");
                }
                GarbageCollector.GCMode = value;
            }
        }

        /// <summary>
        /// Setting it changes the collector mode at once, not just at the next fade-out.
        /// </summary>
        public static bool GcEnabledDuringGameplay { 
            get => _gcEnabledDuringGameplay; 
            set { 
                _gcEnabledDuringGameplay = value;
                GCMode = _gcEnabledDuringGameplay ? GarbageCollector.Mode.Enabled : GarbageCollector.Mode.Disabled;
            }
        }

        /// <summary>
        /// These accessors are how tasks reach managers; LoadScreen uses ScreenManager.
        /// </summary>
        public SaveManager SaveManager => _saveManager;

        public StoryManager StoryManager => _storyManager;

        public ScreenManager ScreenManager => _screenManager;

        public AssetLoadingManager AssetLoadingManager => assetLoadingManager;
    }

    /// <summary>
    /// Base for queued work. A subclass calls SetDone when it finishes and must then call
    /// TryToDoNextTask itself, as LoadScreen does, because the queue does not poll.
    /// </summary>
    public abstract class LoadingTask {
        private LoadingScreen.DisplayStyle screenStyle;
        protected Action doneCallback;
        private bool done;
        private float timeStarted;

        public LoadingTask(LoadingScreen.DisplayStyle screenStyle, Action doneCallback) {
            this.screenStyle = screenStyle;
            this.doneCallback = doneCallback;
            done = false;
        }
        public LoadingScreen.DisplayStyle GetScreenStyle() => screenStyle;
        public bool IsFullScreen() => screenStyle == LoadingScreen.DisplayStyle.FullScreen;
        public bool IsDone() => done;
        /// <summary>
        /// Only flushable tasks survive gathering mode and are copied by FlushSaves.
        /// </summary>
        public virtual bool IsFlushable() => false;
        public virtual LoadingTask CopyForFlushing() => throw new NotSupportedException();

        /// <summary>
        /// Only records the start time for the SetDone log; overrides call it first.
        /// </summary>
        public virtual void StartTask(LoadingScreen loadingScreen) {
            timeStarted = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Runs once only: the callback fires before done is set, so IsDone is still false inside
        /// it. The callback is dropped afterwards.
        /// </summary>
        protected void SetDone() {
            if (!done) {
                Log.Verbose(LogGroups.LoadingScreen, $"Task done: {this} {(Time.realtimeSinceStartup - timeStarted).ToString("f1")}s");
                doneCallback?.Invoke();
                doneCallback = null;
                done = true;
            }
        }

        /// <summary>
        /// Gives, for example, "LoadScreen [FullScreen] [done]".
        /// </summary>
        public override string ToString() => $"{GetType().Name} [{screenStyle}]{(IsDone() ? " [done]" : "")}";
    }

    /// <summary>
    /// Always uses the FullScreen style; finishes when the screen manager invokes
    /// screenActiveEndTaskCallback.
    /// </summary>
    public class LoadScreen : LoadingTask {
        //this name field is what you want players to actually personally see in loading screen labels
        public ScreenName name { get; private set; }
        public bool active { get; private set; }
        /// <summary>
        /// Null until StartLoadingScreen builds it.
        /// </summary>
        public ScreenManager.ScreenActiveCallback screenActiveEndTaskCallback { get; protected set; }

        private ScreenManager.ScreenActiveCallback screenActiveCallback;

        public LoadScreen(ScreenName name, bool active, ScreenManager.ScreenActiveCallback screenActiveCallback = null, Action doneCallback = null) : base(LoadingScreen.DisplayStyle.FullScreen, doneCallback) {
            this.name = name;
            this.active = active;
            this.screenActiveCallback = screenActiveCallback;
            screenActiveEndTaskCallback = null;
        }

        public override void StartTask(LoadingScreen loadingScreen) {
            base.StartTask(loadingScreen);
            StartLoadingScreen(loadingScreen);
        }
    
    
        /// <summary>
        /// The callback runs the caller's callback, then SetDone, then TryToDoNextTask. This order
        /// lets the next queued task start only after this one counts as done.
        /// </summary>
        protected virtual void StartLoadingScreen(LoadingScreen loadingScreen) {
            screenActiveEndTaskCallback = (screen) => {
                screenActiveCallback?.Invoke(screen); 
                SetDone();
                loadingScreen.TryToDoNextTask();
            };
            loadingScreen.ScreenManager.SetScreenActiveFromLoadingScreen(this);
            
        }

        public virtual bool DoesAllowScreenInitialization() => true;

        /// <summary>
        /// Gives, for example, "LoadScreen [FullScreen] [Loading] [show]".
        /// </summary>
        public override string ToString() => $"{base.ToString()} [{name}] [{(active ? "show" : "hide")}]";
    }
}
