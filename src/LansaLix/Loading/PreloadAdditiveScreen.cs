/*
 * Runs a screen as a loading task only to preload its assets, then closes it again. If the screen
 * manager says the screen is not a candidate for preloading, the task completes at once. Otherwise
 * it sets screenActiveEndTaskCallback and asks the screen manager to activate the screen. The
 * callback then runs a coroutine that waits a frame, waits for PreloadAssets, calls PreloadClose,
 * waits another frame and finishes the task.
 */
using System;
using System.Collections;
using UnityEngine;

namespace LansaLix.Loading
{
    public class PreloadAdditiveScreen : LoadScreen
    {
        public PreloadAdditiveScreen(ScreenName name, Action doneCallback = null) : base(name, true, null, doneCallback)
        {
        }

        protected override void StartLoadingScreen(LoadingScreen loadingScreen)
        {
            if (!loadingScreen.ScreenManager.IsCandidateForPreloading(name))
            {
                SetDone();
                loadingScreen.TryToDoNextTask();
                return;
            }

            screenActiveEndTaskCallback = (IScreen screen) =>
            {
                // If the activated screen is not a UIScreen, the cast yields null, so the
                // coroutine skips preloading and only finishes the task.
                GlobalMonoBehavior.Inst.StartCoroutine(FinishPreloadingScreen(screen as UIScreen, loadingScreen));
            };

            loadingScreen.ScreenManager.SetScreenActiveFromLoadingScreen(this);
        }

        private IEnumerator FinishPreloadingScreen(UIScreen screen, LoadingScreen loadingScreen)
        {
            if (screen != null)
            {
                yield return null;
                yield return screen.PreloadAssets();
                screen.PreloadClose();
                yield return null;
            }

            // Callback to signal the task has finished
            SetDone();
            loadingScreen.TryToDoNextTask();
        }

        public override bool DoesAllowScreenInitialization()
        {
            return false;
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", base.ToString(), name);
        }
    }
}
