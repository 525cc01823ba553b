using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 21: the game's log, error reports (AppManager.SendErrorTracking) and feedback (SaveManager.SendFeedback).</summary>
    public class Job21_Logging : GameTest
    {
        private readonly LogLevel _oldLevel = Log.LogLevel;
        private readonly LogGroups _oldGroups = Log.EnabledGroups;

        public override void Dispose()
        {
            // Restored because RecordsAreFilteredByLevelAndGroup narrows them to warnings and the
            // Save group, which would otherwise hide records in every later test.
            Log.LogLevel = _oldLevel;
            Log.EnabledGroups = _oldGroups;
            base.Dispose();
        }

        /// <summary>
        /// Throws one exception from Update for each assigned message; clearing the message first
        /// stops the same one being thrown again on every frame.
        /// </summary>
        private sealed class Thrower : MonoBehaviour
        {
            public string Message;

            private void Update()
            {
                if (Message != null)
                {
                    string message = Message;
                    Message = null;
                    throw new InvalidOperationException(message);
                }
            }
        }

        /// <summary>
        /// Error reports are throttled for the life of the process; the game under test has sent none yet.
        /// </summary>
        private static void NoReportSentYet()
        {
            // DateTime.MinValue puts the next allowed time in the past, so the coming exception is
            // reported even if an earlier test in the process already sent one.
            typeof(AppManager).GetField("_whenNextErrorReportAllowed", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, DateTime.MinValue);
        }

        private static int ErrorReportRequests()
        {
            return BackendStandIn.Requests.Count(r => r.Path == "/api/v1/errors");
        }

        [Fact]
        public void AnExceptionIsReportedOnceWithTheLogAndTheSave()
        {
            Boot();
            SaveManager save = Job02_Saves.BootToLoadedUser();
            Assert.True(WaitFor(() => BackendStandIn.Sessions.Any(s => s.Token == HadesNetworkCaller.AuthorizationToken)));
            NoReportSentYet();
            int before = BackendStandIn.ErrorReports.Count;

            // A logged error is not reported; an exception is, with the log file and the active run's save.
            Debug.LogError("a plain error");
            var thrower = new GameObject("Thrower").AddComponent<Thrower>();
            thrower.Message = "the train derailed";
            // The thrower raises on its next Update; Debug.LogError above went through the same
            // log, yet only the exception may produce a report.
            Assert.True(WaitFor(() => BackendStandIn.ErrorReports.Count > before), "no error report");
            BackendStandIn.Report report = BackendStandIn.ErrorReports[before];
            Assert.Contains("the train derailed", report.ContentJson);
            Assert.Contains(AppManager.PlatformServices.GetPlayerUniquePlatformID(), report.ContentJson);
            Assert.DoesNotContain(BackendStandIn.ErrorReports, r => r.ContentJson.Contains("a plain error"));
            // The boot writes the log from its start, to a file in debug-logs under the persistent data.
            Assert.Equal(Path.Combine(Application.persistentDataPath, "debug-logs"), Path.GetDirectoryName(Log.LogPath));
            BackendStandIn.ReceivedFile log = Assert.Single(report.Files, f => f.FileName == Path.GetFileName(Log.LogPath));
            string logText = System.Text.Encoding.UTF8.GetString(log.Bytes);
            Assert.Contains("Booting AppManager", logText);
            Assert.Contains("the train derailed", logText);
            BackendStandIn.ReceivedFile saveFile = Assert.Single(report.Files, f => f.FileName == "save-singlePlayer.json");
            Assert.Equal(File.ReadAllBytes(save.ActiveSavePath), saveFile.Bytes);

            // A second exception within five minutes is not reported.
            int requests = ErrorReportRequests();
            thrower.Message = "again";
            // Gives Update frames to throw the second exception, then waits out the full 0.5
            // timeout, since the condition is never true, so a send that slipped past the throttle
            // would have time to arrive.
            Frames(3);
            WaitFor(() => false, 0.5);
            Assert.Equal(requests, ErrorReportRequests());
        }

        /// <summary>
        /// Feedback carries the text, the log, the screenshot and the active save; over the gateway limit the log
        /// keeps its end.
        /// </summary>
        [Fact]
        public void FeedbackCarriesItsFilesAndTrimsTheLogToFit()
        {
            Boot();
            SaveManager save = Job02_Saves.BootToLoadedUser();
            Assert.True(WaitFor(() => BackendStandIn.Sessions.Any(s => s.Token == HadesNetworkCaller.AuthorizationToken)));
            string screenshot = FeedbackEntryUI.ScreenshotPathFilePathCompressed;
            File.WriteAllBytes(screenshot, new byte[] { 0xFF, 0xD8, 1, 2, 3 });
            const int limit = 9961472;

            // One log far under the limit, which is sent whole, and one 1000 bytes over it, which
            // must be trimmed.
            foreach (int logBytes in new[] { 100, limit + 1000 })
            {
                byte[] logContent = new byte[logBytes];
                for (int i = 0; i < logBytes; i++)
                {
                    // A repeating a-to-z pattern makes each byte's position matter, so the tail
                    // comparison below catches a cut taken from the wrong end.
                    logContent[i] = (byte)('a' + i % 26);
                }
                File.WriteAllBytes(Log.LogPath, logContent);
                int before = BackendStandIn.Feedback.Count;

                save.SendFeedback("cards vanish " + logBytes, screenshot);

                Assert.True(WaitFor(() => BackendStandIn.Feedback.Count > before, 20), "no feedback");
                BackendStandIn.Report feedback = BackendStandIn.Feedback[before];
                Assert.Contains("cards vanish " + logBytes, feedback.ContentJson);
                Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2, 3 }, feedback.Files.Single(f => f.FileName == "capture.jpg").Bytes);
                int saveBytes = feedback.Files.Single(f => f.FileName == "save-singlePlayer.json").Bytes.Length;
                Assert.Equal(File.ReadAllBytes(save.ActiveSavePath).Length, saveBytes);
                byte[] sentLog = feedback.Files.Single(f => f.FileName == Path.GetFileName(Log.LogPath)).Bytes;
                // The log's budget is the limit minus the 5-byte screenshot and the save; the
                // feedback text is not counted. For 100 bytes the whole log goes; for limit + 1000
                // bytes the log shrinks to limit - 5 - saveBytes.
                int expected = Math.Min(logBytes, limit - 5 - saveBytes);
                Assert.Equal(expected, sentLog.Length);
                // Skipping the first logBytes - expected bytes leaves the last expected ones, so
                // the trimmed log keeps its end.
                Assert.Equal(logContent.Skip(logBytes - expected), sentLog);
            }
        }

        /// <summary>
        /// A record is kept when its level passes the log level (errors always) and its group is on; kept records go to
        /// the Unity console with their level and to the log file.
        /// </summary>
        [Fact]
        public void RecordsAreFilteredByLevelAndGroup()
        {
            string file = Path.Combine(DataFolder, "logs", "test.log");
            var console = new System.Collections.Generic.List<string>();
            Application.LogCallback listener = (m, st, t) => console.Add(t + " " + m);
            Application.logMessageReceived += listener;
            try
            {
                Log.LogPath = file;
                Log.LogLevel = LogLevel.WarningsAndErrors;
                Log.EnabledGroups = LogGroups.Save;

                // Verbose and Debug fall below WarningsAndErrors and are dropped; the Network
                // warning is dropped for its group, while the Network error is kept because errors
                // pass regardless; a holding assertion logs nothing and a failing one becomes an
                // error with the prefix and its formatted argument.
                Log.Verbose(LogGroups.Save, "verbose save");
                Log.Debug(LogGroups.Save, "debug save");
                Log.Warning(LogGroups.Save, "warning {0}", "save");
                Log.Warning(LogGroups.Network, "warning network");
                Log.Error(LogGroups.Network, "error network");
                Log.Assert(true, LogGroups.Save, "holds");
                Log.Assert(false, LogGroups.Save, "broken {0}", 7);
            }
            finally
            {
                Application.logMessageReceived -= listener;
            }

            Assert.Equal(new[] { "Warning [Save] warning save", "Error [Network] error network", "Error [Save] Assertion failed: broken 7" }, console);
            string[] lines = File.ReadAllLines(file);
            // Each line ends with the upper-case level, group and text; what precedes them is not
            // checked, and the middle line is the Network error.
            Assert.Equal(3, lines.Length);
            Assert.EndsWith("WARNING [Save] warning save", lines[0]);
            Assert.EndsWith("ERROR [Save] Assertion failed: broken 7", lines[2]);
        }
    }
}
