/*
 * Tests the three ways a deep link reaches the game. The start program is run as a separate dotnet
 * process, and its reported link is read from standard output. The parser is called directly, one
 * case per row. The watcher takes *.mtdl files out of a folder while frames advance. The
 * command-line and parser tests build their expected strings from the same RunId and parser
 * constants as their inputs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LansaLix;
using UnityEngine;
using Xunit;
using static LansaLix.DeepLinkParser;

namespace Game.Tests
{
    /// <summary>Job 25: deep links from the command line (AppManager.ParseCommandLine), link files (DeepLinkWatcher), DeepLinkParser.</summary>
    public class Job25_DeepLinks : GameTest
    {
        /// <summary>
        /// Run id used in both links and expected results; the parser accepts it as a run id, while
        /// "not-a-guid" is rejected.
        /// </summary>
        private const string RunId = "6f9619ff-8b86-d011-b42d-00cf4fc964ff";

        /// <summary>
        /// Runs the start in its own process (AppManager reads the process's own command line) and returns the deep
        /// link it reports after AppManager.Awake.
        /// </summary>
        private string DeepLinkOfStart(bool optionsFirst, params string[] args)
        {
            // The start's assembly runs with its own runtime config, or else with the tests' (same runtime).
            string entry = typeof(Start.Program).Assembly.Location;
            // dotnet exec needs a runtime config; the one beside the start's own assembly is
            // preferred.
            string config = Path.ChangeExtension(entry, ".runtimeconfig.json");
            if (!File.Exists(config))
            {
                config = Path.ChangeExtension(typeof(Job25_DeepLinks).Assembly.Location, ".runtimeconfig.json");
            }
            // DOTNET_HOST_PATH, when set, names the dotnet host to use; otherwise "dotnet" is
            // found on PATH. Redirecting output requires UseShellExecute to be false.
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // ArgumentList quotes each item itself, so paths with spaces pass intact.
            foreach (string arg in new[] { "exec", "--runtimeconfig", config, entry })
            {
                info.ArgumentList.Add(arg);
            }
            // A new data folder, named with a fresh GUID in N form, keeps each start's data apart
            // from the others.
            string[] options = { "--seconds", "0", "--data", Path.Combine(DataFolder, "start-" + Guid.NewGuid().ToString("N")) };
            // The first argument is tried as a link, so putting the options first ensures no test
            // argument sits in that position.
            foreach (string arg in optionsFirst ? options.Concat(args) : args.Concat(options))
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end; reading both pipes synchronously could block if the child filled the unread
                // one.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                // WaitForExit returns false after 60 s, which fails the test instead of hanging
                // it.
                Assert.True(process.WaitForExit(60000), "the start did not end");
                const string marker = "[start] deep link after Awake: ";
                // Only the first marked line counts. Trim also drops a trailing '\r' left by
                // Windows line ends.
                string line = output.Split('\n').FirstOrDefault(l => l.StartsWith(marker));
                // error.Result waits for the stderr read, so both outputs appear in the failure
                // message.
                Assert.True(line != null, "no deep link reported:\n" + output + error.Result);
                return line.Substring(marker.Length).Trim();
            }
        }

        [Fact]
        public void TheCommandLineGivesTheDeepLink()
        {
            // The first argument is tried as a link; else "-sharecode CODE" anywhere, the last one winning; a
            // "-sharecode" without a code is ignored.
            Assert.Equal("RunResult, run " + RunId, DeepLinkOfStart(false, UriSchemePrefix + UriSchemeHostRunResult + "/" + RunId, "-sharecode", "IGNORED"));
            // The link's host is unknown, so it yields nothing and the share codes decide. The
            // flag also matches in upper case, so FIRST is replaced by SECOND.
            Assert.Equal("Challenge, share code SECOND", DeepLinkOfStart(false, UriSchemePrefix + "nowhere/1", "-sharecode", "FIRST", "-SHARECODE", "SECOND"));
            Assert.Equal("Challenge, share code ONLY", DeepLinkOfStart(true, "-sharecode", "ONLY"));
            // A lone -sharecode with no usable first argument leaves the link Invalid.
            Assert.Equal("Invalid", DeepLinkOfStart(true, "-sharecode"));
        }

        /// <summary>
        /// The rows show the accepted forms. The challenge host takes a share code, the run-result
        /// host needs a GUID-form id, the daily host needs no path and the hell-rush host ignores
        /// its path. Other hosts and schemes are rejected.
        /// </summary>
        [Theory]
        [InlineData(UriSchemePrefix + UriSchemeHostChallenge + "/ABC123", true, "Challenge", "ABC123", "")]
        [InlineData(UriSchemePrefix + UriSchemeHostRunResult + "/" + RunId, true, "RunResult", "", RunId)]
        [InlineData(UriSchemePrefix + UriSchemeHostDaily, true, "Daily", "", "")]
        [InlineData(UriSchemePrefix + UriSchemeHostHellRush + "/anything", true, "HellRush", "", "")]
        [InlineData(UriSchemePrefix + UriSchemeHostChallenge + "/", false, "Invalid", "", "")]
        [InlineData(UriSchemePrefix + UriSchemeHostRunResult + "/not-a-guid", false, "Invalid", "", "")]
        [InlineData(UriSchemePrefix + "shop/ABC", false, "Invalid", "", "")]
        [InlineData("https://" + UriSchemeHostChallenge + "/ABC", false, "Invalid", "", "")]
        public void TheParserTakesOnlyTheLinkFormsItSupports(string link, bool valid, string type, string sharecode, string runId)
        {
            // data is filled even when parsing fails: the type reads Invalid, the share code is
            // empty and the original link is still kept.
            Assert.Equal(valid, DeepLinkParser.TryGetDeepLinkData(link, out DeepLinkData data));
            Assert.Equal(type, data.LinkType.ToString());
            Assert.Equal(sharecode, data.Sharecode);
            if (valid)
            {
                // The run id is asserted only for valid links; its value after a failed parse is
                // left unchecked.
                Assert.Equal(runId, data.RunId);
            }
            Assert.Equal(link, data.OriginalLink);
        }

        /// <summary>
        /// Empty component whose only use is as the MonoBehaviour the watcher is given.
        /// </summary>
        private sealed class Host : MonoBehaviour
        {
        }

        /// <summary>
        /// A link file (*.mtdl) in the watched folder is read and deleted, one a poll, every quarter second; a valid
        /// link raises the event, an invalid one is dropped; other files stay.
        /// </summary>
        [Fact]
        public void TheWatcherTakesLinkFilesFromItsFolder()
        {
            string folder = Path.Combine(DataFolder, "links");
            Directory.CreateDirectory(folder);
            // Polling a folder that does not exist returns null rather than throwing.
            Assert.Null(DeepLinkWatcher.PollDeepLinkFileOnce(Path.Combine(DataFolder, "absent")));

            var received = new System.Collections.Generic.List<DeepLinkData>();
            var watcher = new DeepLinkWatcher(folder, new GameObject("Host").AddComponent<Host>());
            watcher.DeepLinkRequestedEvent += received.Add;
            File.WriteAllText(Path.Combine(folder, "a.mtdl"), UriSchemePrefix + UriSchemeHostChallenge + "/FIRST");
            // Unknown host, so this file is dropped without raising the event; the .txt file below
            // holds a valid link but has the wrong extension.
            File.WriteAllText(Path.Combine(folder, "b.mtdl"), UriSchemePrefix + "nowhere");
            File.WriteAllText(Path.Combine(folder, "c.mtdl"), UriSchemePrefix + UriSchemeHostDaily);
            File.WriteAllText(Path.Combine(folder, "note.txt"), UriSchemePrefix + UriSchemeHostDaily);

            // After ten frames no event has been raised. After twenty, at most one has, and two
            // .mtdl files remain, which shows that only one file is taken per poll.
            Frames(10);
            Assert.Empty(received);
            Frames(10);
            Assert.True(received.Count <= 1);
            Assert.Equal(2, Directory.GetFiles(folder, "*.mtdl").Length);
            // Sixty more frames leave time for the remaining polls.
            Frames(60);

            // The order in which files are taken isn't asserted, so the results are sorted. The
            // daily link's share code is empty, hence "Daily " with a trailing space.
            Assert.Equal(new[] { "Challenge FIRST", "Daily " }, received.Select(d => d.LinkType + " " + d.Sharecode).OrderBy(x => x));
            // The invalid link's file is deleted as well; only the .txt file stays.
            Assert.Equal(new[] { "note.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        }
    }
}
