using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 19, intro and credits: the logos fade in and out in turn, the intro video plays and leads to the main menu,
    /// the credits video ends with its action; the rules under it (skipping, where the intro leads).
    /// </summary>
    public class Job19_IntroCredits : GameTest
    {
        private ScreenManager _screens;

        private void BootForScreens()
        {
            Boot();
            UiKit.BootWithPreferences();
            _screens = Find<ScreenManager>();
        }

        /// <summary>A screen of a scene already loaded: it registers when it starts, hidden until shown.</summary>
        private T Registered<T>(ScreenName name) where T : UIScreen
        {
            _screens.SetScreenActive(name, false);
            T screen = UiKit.Build<T>(typeof(T).Name);
            UnityEngine.Object.DontDestroyOnLoad(screen.gameObject);
            screen.gameObject.SetActive(true);
            Frames(2);
            return screen;
        }

        /// <summary>The logos screen with one logo and then a pause (an entry without an image), hidden until shown.</summary>
        private IntroLogosScreen Logos(GameObject logo, float delay, float fadeIn, float display, float fadeOut, float pause)
        {
            _screens.SetScreenActive(ScreenName.IntroLogos, false);
            IntroLogosScreen logos = UiKit.Build<IntroLogosScreen>("IntroLogosScreen");
            UiKit.Get<Image>(logos, "_fader").color = Color.black;
            logo.transform.SetParent(logos.transform, false);
            logo.SetActive(false);
            object list = UiKit.Get<object>(logos, "_logos");
            System.Type entryType = typeof(IntroLogosScreen).GetNestedType("LogoData", System.Reflection.BindingFlags.NonPublic);
            foreach (var values in new[] { (delay, fadeIn, display, fadeOut, logo), (pause, 0f, 0f, 0f, (GameObject)null) })
            {
                object entry = System.Activator.CreateInstance(entryType);
                UiKit.Set(entry, "delayBefore", values.Item1);
                UiKit.Set(entry, "fadeInDuration", values.Item2);
                UiKit.Set(entry, "displayDuration", values.Item3);
                UiKit.Set(entry, "fadeOutDuration", values.Item4);
                UiKit.Set(entry, "image", values.Item5);
                list.GetType().GetMethod("Add").Invoke(list, new[] { entry });
            }
            UnityEngine.Object.DontDestroyOnLoad(logos.gameObject);
            logos.gameObject.SetActive(true);
            Frames(2);
            return logos;
        }

        [Fact]
        public void TheIntroShowsEachLogoThenTheVideoThenTheMainMenu()
        {
            BootForScreens();
            UiKit.Get<MetagameSaveData>(Find<SaveManager>(), "metagameSaveData").SetHasSeenFtueScenario();
            Registered<IntroFmvScreen>(ScreenName.IntroFmv);

            var logo = new GameObject("Logo");
            IntroLogosScreen logos = Logos(logo, delay: 0.1f, fadeIn: 0.2f, display: 0.3f, fadeOut: 0.2f, pause: 0.2f);
            Image fader = UiKit.Get<Image>(logos, "_fader");
            _screens.ShowScreen(ScreenName.IntroLogos);

            EngineLoop.RunFrames(1, 0.05f);
            Assert.False(logo.activeSelf);
            EngineLoop.RunFrames(4, 0.05f);                       // 0.25 s: fading in
            Assert.True(logo.activeSelf);
            Assert.InRange(fader.color.a, 0.01f, 0.99f);
            EngineLoop.RunFrames(5, 0.05f);                       // 0.5 s: shown
            Assert.Equal(0f, fader.color.a, 3);
            Assert.False(_screens.GetScreenActive(ScreenName.IntroFmv));
            EngineLoop.RunFrames(8, 0.05f);                       // 0.9 s: faded out, pausing
            Assert.Equal(1f, fader.color.a, 3);
            Assert.False(logo.activeSelf);
            Assert.False(_screens.GetScreenActive(ScreenName.IntroFmv));

            EngineLoop.RunFrames(6, 0.05f);                       // the video starts, ends, and the menu follows
            Assert.True(_screens.GetScreenActive(ScreenName.IntroFmv));
            Assert.True(WaitFor(() => _screens.GetScreenActive(ScreenName.MainMenu), 2));
        }

        [Fact]
        public void SkippingEndsTheLogosAndADeepLinkSkipsTheVideo()
        {
            BootForScreens();
            Registered<IntroFmvScreen>(ScreenName.IntroFmv);
            var logo = new GameObject("Logo");
            IntroLogosScreen logos = Logos(logo, delay: 0.1f, fadeIn: 1f, display: 1f, fadeOut: 1f, pause: 0f);
            _screens.ShowScreen(ScreenName.IntroLogos);
            EngineLoop.RunFrames(4, 0.05f);
            Assert.True(logo.activeSelf);

            // A link the game was opened with is for the main menu: the video is not played.
            AppManager.DeepLinkData = new DeepLinkData { LinkType = DeepLinkData.DeepLinkType.Challenge, Sharecode = "ABCD" };
            try
            {
                Assert.True(logos.ApplyScreenInput(new CoreInputControlMapping(), null, InputManager.Controls.Escape));
                Frames(3);
                Assert.True(_screens.GetScreenActive(ScreenName.MainMenu));
                Assert.Null(Find<IntroFmvScreen>().GetComponent<VideoPlayerAVPro>());
                // The skipped logo sequence does not go on.
                Image fader = UiKit.Get<Image>(logos, "_fader");
                float alpha = fader.color.a;
                EngineLoop.RunFrames(40, 0.1f);
                Assert.Equal(alpha, fader.color.a);
            }
            finally
            {
                AppManager.DeepLinkData = new DeepLinkData();
            }
        }

        [Fact]
        public void TheCreditsEndWithTheirActionOnceOrGoBackToTheMainMenu()
        {
            BootForScreens();
            CreditsScreen credits = Registered<CreditsScreen>(ScreenName.Credits);
            int completed = 0;

            // Played to the end.
            credits.SetCreditsCompletedAction(() => completed++);
            _screens.ShowScreen(ScreenName.Credits);
            Assert.True(WaitFor(() => completed == 1, 2));
            Frames(5);
            Assert.Equal(1, completed);

            // Skipped: the action runs at once; the video's end does not run it again.
            credits.SetCreditsCompletedAction(() => completed++);
            _screens.ShowScreen(ScreenName.Credits);
            Assert.True(credits.ApplyScreenInput(new CoreInputControlMapping(), null, InputManager.Controls.Submit));
            Assert.Equal(2, completed);
            Frames(5);
            Assert.Equal(2, completed);

            // Without an action the credits lead back to the main menu.
            _screens.SetScreenActive(ScreenName.MainMenu, false);
            _screens.ShowScreen(ScreenName.Credits);
            Assert.True(WaitFor(() => _screens.GetScreenActive(ScreenName.MainMenu), 2));
            Assert.Equal(2, completed);
        }
    }
}
