/*
 * Tests dialogs on a dialog screen built in code. The scene's ScreenManager opens notification and
 * confirmation dialogs on it, and input reaches them through ApplyScreenInput. The screen is
 * active only while a dialog is open. A lone Dialog is also driven directly to check its width
 * table, close options and delayed button. AppDialogNotifications is checked holding file-error
 * notices back while the intro screen is up. Each test sets its localization terms through LocKit,
 * and Dispose clears them.
 */
using System;
using System.Collections;
using System.Linq;
using I2.Loc;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 26, dialogs and notifications: dialogs open on the dialog screen, stack, answer their buttons and close the
    /// screen with the last one; the rules under it (a dialog's buttons and keys, the notices that wait for the intro).
    /// </summary>
    public class Job26_Dialogs : GameTest
    {
        public override void Dispose()
        {
            base.Dispose();
            // Clearing after the base cleanup keeps one test's terms from reaching the next.
            LocKit.Clear();
        }

        /// <summary>
        /// Empty mapping, for input where no particular control mapping matters.
        /// </summary>
        private static readonly CoreInputControlMapping NoMapping = new CoreInputControlMapping();

        /// <summary>The dialog screen of the scene, with one dialog of each style as its template.</summary>
        internal static DialogScreen DialogScreen(ScreenManager screens)
        {
            // Resets localization to English alone and adds the terms the screen's button keys
            // name below, so labels read OK, Yes and No.
            LanguageSourceData main = LocKit.Reset(("English", "en", 0));
            LocKit.Term(main, "Dialog_Ok", "OK");
            LocKit.Term(main, "Dialog_Yes", "Yes");
            LocKit.Term(main, "Dialog_No", "No");
            // The manager starts with the dialog screen off; showing a dialog is what turns it on.
            screens.SetScreenActive(ScreenName.Dialog, false);
            DialogScreen screen = UiKit.Build<DialogScreen>("DialogScreen");
            UiKit.Set(screen, "notificationButtonKey", "Dialog_Ok");
            UiKit.Set(screen, "confirmationButton1Key", "Dialog_Yes");
            UiKit.Set(screen, "confirmationButton2Key", "Dialog_No");
            UiKit.Build<Dialog>("Dialog", screen.transform).gameObject.SetActive(true);
            // DontDestroyOnLoad keeps the screen alive if a scene loads during the test.
            UnityEngine.Object.DontDestroyOnLoad(screen.gameObject);
            screen.gameObject.SetActive(true);
            // Two 1/60 s frames let the screen and its dialog start up before any dialog is shown.
            EngineLoop.RunFrames(2, 1f / 60f);
            return screen;
        }

        private static Dialog[] Open(DialogScreen screen)
        {
            // Only active dialogs count; closed ones stay behind as inactive children.
            return screen.GetComponentsInChildren<Dialog>(false);
        }

        private static string Text(Dialog dialog, string label)
        {
            return UiKit.Get<TMP_Text>(dialog, label).text;
        }

        private static GameUISelectableButton Button(Dialog dialog, string name)
        {
            return UiKit.Get<GameUISelectableButton>(dialog, name);
        }

        [Fact]
        public void DialogsStackAnswerTheirButtonsAndTheLastOneClosesTheScreen()
        {
            Boot();
            ScreenManager screens = Find<ScreenManager>();
            DialogScreen screen = DialogScreen(screens);
            int ok = 0, yes = 0, no = 0;

            screens.ShowNotificationDialog("Saved!", () => ok++);
            Assert.True(screens.GetScreenActive(ScreenName.Dialog));
            Dialog notice = Assert.Single(Open(screen));
            Assert.Equal("Saved!", Text(notice, "contentLabel"));
            Assert.Equal("OK", Text(notice, "button1Label"));
            // A notification has a single answer, so its second button is hidden.
            Assert.False(Button(notice, "button2").gameObject.activeSelf);

            screens.ShowConfirmationDialog("Quit?", () => yes++, () => no++);
            Assert.Equal(2, Open(screen).Length);
            // The newest dialog is the last active child.
            Dialog question = Open(screen).Last();
            Assert.NotSame(notice, question);
            Assert.Equal("Yes", Text(question, "button1Label"));
            Assert.Equal("No", Text(question, "button2Label"));

            // Keys go to the top dialog only; Escape closes it without an answer.
            Assert.True(screen.ApplyScreenInput(NoMapping, null, InputManager.Controls.Escape));
            Assert.Same(notice, Assert.Single(Open(screen)));
            Assert.Equal(0, yes + no);
            Assert.True(screens.GetScreenActive(ScreenName.Dialog));

            // The last dialog's button answers it, and the screen closes with it.
            Assert.True(screen.ApplyScreenInput(NoMapping, Button(notice, "button1"), InputManager.Controls.Submit));
            // The notice's OK runs its callback once.
            Assert.Equal(1, ok);
            Assert.Empty(Open(screen));
            Assert.False(screens.GetScreenActive(ScreenName.Dialog));

            // Closed dialogs are used again.
            screens.ShowConfirmationDialog("Again?", () => yes++, () => no++);
            Dialog again = Assert.Single(Open(screen));
            // Counting inactive children as well gives two, the most ever open at once, so no
            // third dialog was made.
            Assert.Equal(2, screen.GetComponentsInChildren<Dialog>(true).Length);
            Assert.True(screen.ApplyScreenInput(NoMapping, Button(again, "button2"), InputManager.Controls.Submit));
            // button2 is the No answer; yes is still 0 because Escape earlier answered nothing.
            Assert.Equal((0, 1), (yes, no));
            Assert.False(screens.GetScreenActive(ScreenName.Dialog));
        }

        [Fact]
        public void ADialogsButtonsAndKeysFollowItsData()
        {
            Dialog dialog = UiKit.Build<Dialog>("Dialog");
            // The width table is a private list, and its rows are instances of the private nested
            // WidthCutoff type, made by reflection.
            var widths = (IList)UiKit.Get<object>(dialog, "widthsByCharacterCount");
            Type cutoff = typeof(Dialog).GetNestedType("WidthCutoff", System.Reflection.BindingFlags.NonPublic);
            // From 0 characters the width is 400; from 80 it is 600. So the 100-character text
            // below gets 600 and "short" (5 characters) gets 400.
            foreach (var (chars, width) in new[] { (0, 400f), (80, 600f) })
            {
                object row = Activator.CreateInstance(cutoff);
                UiKit.Set(row, "minCharacterCount", chars);
                UiKit.Set(row, "width", width);
                widths.Add(row);
            }
            dialog.gameObject.SetActive(true);
            EngineLoop.RunFrames(1, 0.1f);
            GameUISelectableButton button1 = Button(dialog, "button1");
            GameUISelectableButton button2 = Button(dialog, "button2");
            RectTransform content = UiKit.Get<RectTransform>(dialog, "contentRoot");
            // Mapping for a mouse click, used to deliver clicks that land on no button (selection
            // null).
            var clicked = new CoreInputControlMapping(InputManager.Controls.Clicked, InputType.None);
            int first = 0, second = 0;

            // Kept open after its answer; the width follows the length of the text.
            dialog.Show(new Dialog.Data { content = new string('x', 100), button1Text = "A", button2Text = "B", callback1 = () => first++, callback2 = () => second++, closeAutomatically = false });
            Assert.Equal(600f, content.rect.width);
            Assert.True(dialog.ApplyScreenInput(NoMapping, button2, InputManager.Controls.Submit));
            Assert.Equal(1, second);
            Assert.False(dialog.IsClosed());
            // A click beside the buttons does not choose between two answers.
            dialog.ApplyScreenInput(clicked, null, InputManager.Controls.Clicked);
            Assert.Equal(0, first);
            dialog.Close();
            Assert.True(dialog.IsClosed());

            // The close keys can be turned off; a one-button dialog can close with a click anywhere.
            dialog.Show(new Dialog.Data { content = "short", callback1 = () => first++, allowKeyToClose = false, clickAnywhereToClose = true });
            Assert.Equal(400f, content.rect.width);
            // Escape still counts as handled, but with allowKeyToClose false the dialog stays
            // open.
            Assert.True(dialog.ApplyScreenInput(NoMapping, null, InputManager.Controls.Escape));
            Assert.False(dialog.IsClosed());
            // With one button, the click anywhere gives answer 1 and closes the dialog, so first
            // goes from 0 to 1.
            dialog.ApplyScreenInput(clicked, null, InputManager.Controls.Clicked);
            Assert.Equal(1, first);
            Assert.True(dialog.IsClosed());

            // A delayed first button answers only once its delay is over.
            dialog.Show(new Dialog.Data { content = "wait", callback1 = () => first++, button1Delay = 0.5f, overlayBlocksInteraction = false });
            // Inside the 0.5 s delay, Submit is not handled and gives no answer.
            Assert.False(dialog.ApplyScreenInput(NoMapping, button1, InputManager.Controls.Submit));
            Assert.Equal(1, first);
            // Six 0.1 s frames make 0.6 s, which is past the delay.
            EngineLoop.RunFrames(6, 0.1f);
            Assert.True(dialog.ApplyScreenInput(NoMapping, button1, InputManager.Controls.Submit));
            Assert.Equal(2, first);
        }

        [Fact]
        public void NoticesWaitUntilTheIntroIsOverAndOneFileErrorIsShownAtATime()
        {
            // Localization is reset before Boot so the booted scene starts with an English source.
            LanguageSourceData main = LocKit.Reset(("English", "en", 0));
            Boot();
            ScreenManager screens = Find<ScreenManager>();
            DialogScreen screen = DialogScreen(screens);
            // DialogScreen reset localization again, so the error terms go into the source it left
            // in place.
            main = LocalizationManager.Sources[0];
            LocKit.Term(main, "Error_SaveFailed", "The game could not be saved.");
            LocKit.Term(main, "Error_LoadFailed", "The game could not be loaded.");
            var notices = new GameObject("AppDialogNotifications").AddComponent<AppDialogNotifications>();
            // While the intro screen is active, file-error notices wait.
            screens.SetScreenActive(ScreenName.IntroLogos, true);
            Frames(2);

            CoreSignals.FileIOErrorSignal.Dispatch("Error_SaveFailed");
            // A full second of frames with the intro still up shows nothing.
            EngineLoop.RunFrames(10, 0.1f);
            Assert.Empty(Open(screen));

            screens.SetScreenActive(ScreenName.IntroLogos, false);
            // The held notice is not yet shown two 0.1 s frames after the intro closes; three more
            // frames bring it.
            EngineLoop.RunFrames(2, 0.1f);
            Assert.Empty(Open(screen));                               // a moment after the intro
            CoreSignals.FileIOErrorSignal.Dispatch("Error_LoadFailed"); // dropped: one is on its way
            EngineLoop.RunFrames(3, 0.1f);
            // Only the held save error appears; the load error sent while it waited was not queued
            // behind it.
            Dialog shown = Assert.Single(Open(screen));
            Assert.Equal("The game could not be saved.", Text(shown, "contentLabel"));

            // While it is open another error is dropped too; once closed, the next one is shown.
            CoreSignals.FileIOErrorSignal.Dispatch("Error_LoadFailed");
            EngineLoop.RunFrames(5, 0.1f);
            Assert.Single(Open(screen));
            // Closing lets errors through again; the one sent while the dialog was open was
            // dropped, so a new one is sent.
            shown.Close();
            Frames(2);
            CoreSignals.FileIOErrorSignal.Dispatch("Error_LoadFailed");
            EngineLoop.RunFrames(5, 0.1f);
            Assert.Equal("The game could not be loaded.", Text(Assert.Single(Open(screen)), "contentLabel"));
            UnityEngine.Object.DestroyImmediate(notices.gameObject);
        }
    }
}
