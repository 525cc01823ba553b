using System;
using System.Linq;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.Loading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 11, run history: RunHistoryManager with the SQLite run history (src/RunHistory/ through the Mono.Data.Sqlite
    /// stand-in) that the platform services make for it; the run listing merges the server's runs.
    /// </summary>
    public class Job11_RunHistory : GameTest
    {
        /// <summary>A run summary as the game reads one (the server's reply or the saved JSON).</summary>
        private static RunAggregateData Run(string id, string user, int score, string saveDate, bool full, int ascension = 0, bool victory = false)
        {
            var run = ScriptableObject.CreateInstance<RunAggregateData>();
            JsonUtility.FromJsonOverwrite("{\"id\":\"" + id + "\",\"analyticsPlayerId\":\"" + user + "\",\"score\":" + score +
                ",\"saveDate\":\"" + saveDate + "\",\"isFull\":" + (full ? "true" : "false") + ",\"runType\":\"Class\"" +
                ",\"victory\":" + (victory ? "true" : "false") +
                ",\"startingConditions\":{\"ascensionLevel\":" + ascension + "}}", run);
            return run;
        }

        /// <summary>What RunHistoryManager.InitUserAsync does for the signed-in player.</summary>
        private static IRunHistoryData Open(string userId)
        {
            IRunHistoryData data = AppManager.PlatformServices.CreateEmptyRunHistory();
            Task init = Task.Run(async () =>
            {
                await RunHistoryManager.CreateRunHistoryDirAsync();
                await data.InitUserAsync(userId);
            });
            Assert.True(WaitFor(() => init.IsCompleted), "run history init did not finish");
            init.GetAwaiter().GetResult();
            return data;
        }

        private static string Date(int day)
        {
            return "2024-03-" + day.ToString("00") + " 12:00:00.000000";
        }

        /// <summary>Boots to a signed-in player whose saves have loaded; the run history opens for that player.</summary>
        private static (SaveManager save, RunHistoryManager history) BootToRunHistory()
        {
            SaveManager save = Job02_Saves.BootToLoadedUser();
            RunHistoryManager history = Find<RunHistoryManager>();
            Assert.True(WaitFor(() => history.HasData() && !LoadingScreen.IsWorking()), "run history did not open");
            Assert.True(WaitFor(() => !string.IsNullOrEmpty(HadesNetworkCaller.AuthorizationToken)), "no backend session");
            return (save, history);
        }

        private static RunAggregateDatas ListRuns(RunHistoryManager history, string player)
        {
            RunAggregateDatas page = null;
            bool failed = false;
            history.GetGameRuns(player, 1, 10, HadesNetworkCaller.SortFieldName.Score, HadesNetworkCaller.SortDirection.Desc, p => page = p, e => failed = true);
            Assert.True(WaitFor(() => page != null || failed), "no run listing");
            Assert.False(failed, "run listing failed");
            return page;
        }

        [Fact]
        public void FinishedRunIsStoredAndListedBack()
        {
            Boot();
            var (save, history) = BootToRunHistory();
            string me = save.GetAnalyticsUserId();
            Assert.Equal(me, history.GetUserId());

            // A run played on another machine is only on the server.
            bool? uploaded = null;
            HadesNetworkCaller.UploadPlayerSaveFile(Run("online-run", me, 100, Date(2), full: true), HadesNetworkCaller.SaveMode.PRIVATE, j => uploaded = true, e => uploaded = false);
            Assert.True(WaitFor(() => uploaded == true), "upload failed");

            // The run just finished goes into the local history (SaveManager.SendToNetwork).
            Assert.True(history.AddRun(Run("local-run", me, 420, Date(1), full: true, ascension: 3, victory: true)));

            RunAggregateDatas page = ListRuns(history, me);
            Assert.Equal("local-run,online-run", string.Join(",", page.GetRuns().Select(r => r.GetID())));
            Assert.Equal(420, page.GetRuns()[0].GetScore());
            Assert.Equal(3, page.GetRuns()[0].GetAscensionLevel());
            Assert.True(page.GetRuns()[0].GetVictory());
            Assert.Equal(Date(1), page.GetRuns()[0].GetSaveDateString());

            RunAggregateData full = null;
            history.GetGameRun(me, "local-run", r => full = r);
            Assert.True(WaitFor(() => full != null), "run not read back");
            Assert.True(full.IsFull());
            Assert.Equal(420, full.GetScore());
        }

        /// <summary>
        /// RunHistoryManager.AddRun: another player's run and a run without score count as handled but are not stored,
        /// unless forced (runs from the server are).
        /// </summary>
        [Fact]
        public void OnlyThePlayersScoredRunsAreStored()
        {
            Boot();
            var (save, history) = BootToRunHistory();
            string me = save.GetAnalyticsUserId();

            Assert.True(history.AddRun(Run("theirs", "someone-else", 500, Date(1), full: true)));
            Assert.True(history.AddRun(Run("no-score", me, 0, Date(2), full: true)));
            Assert.True(history.AddRun(Run("scored", me, 30, Date(3), full: true)));
            Assert.True(history.AddRun(Run("forced", me, 0, Date(4), full: true), forceAdd: true));

            Assert.Equal("scored,forced", string.Join(",", ListRuns(history, me).GetRuns().Select(r => r.GetID())));
        }

        /// <summary>
        /// RunMinDbEntry.GetSortedPage: the player's runs (own id or alternate id) in this environment, ordered in SQL by the
        /// column named by the sort field, cut into 1-based pages with the page count rounded up.
        /// </summary>
        [Theory]
        [InlineData(HadesNetworkCaller.SortFieldName.Score, HadesNetworkCaller.SortDirection.Desc, 1, 2, "e,b", 3)]
        [InlineData(HadesNetworkCaller.SortFieldName.SaveDate, HadesNetworkCaller.SortDirection.Asc, 2, 4, "e,f", 2)]
        public void LocalListingSortsAndPagesInSql(HadesNetworkCaller.SortFieldName field, HadesNetworkCaller.SortDirection direction,
            int pageNumber, int perPage, string expectedIds, int expectedPages)
        {
            Boot();
            IRunHistoryData history = Open("me");
            history.AddRun(Run("a", "me", 10, Date(1), full: false));
            history.AddRun(Run("b", "me", 40, Date(2), full: true));
            history.AddRun(Run("c", "me", 20, Date(3), full: false));
            history.AddRun(Run("d", "me", 30, Date(4), full: true));
            history.AddRun(Run("e", "me", 50, Date(5), full: false));
            history.AddRun(Run("f", "me-alt", 25, Date(6), full: false));
            history.AddRun(Run("g", "someone-else", 99, Date(7), full: false));

            RunAggregateDatas page = history.GetGameRunsLocal("me-alt", pageNumber, perPage, field, direction);

            Assert.Equal(expectedIds, string.Join(",", page.GetRuns().Select(r => r.GetID())));
            Assert.Equal(expectedPages, page.GetTotalPageCount());
            Assert.Equal(pageNumber, page.GetCurrentPage());
        }

        /// <summary>
        /// A summary from the online score table (not full) overwrites the index row but keeps its link to the full run;
        /// a data database counts as full at 50 runs, and later full runs go to a new one that is still found.
        /// </summary>
        [Fact]
        public void FullRunsKeepTheirDataAcrossSummariesAndDataDatabases()
        {
            Boot();
            IRunHistoryData history = Open("me");
            Assert.True(history.AddRun(Run("kept", "me", 70, Date(1), full: true)));
            Assert.True(history.AddRun(Run("kept", "me", 75, Date(1), full: false)));
            RunAggregateData kept = history.GetFullRunLocal("kept");
            Assert.True(kept.IsFull());
            Assert.Equal(75, history.GetGameRunsLocal(null, 1, 1, HadesNetworkCaller.SortFieldName.Score, HadesNetworkCaller.SortDirection.Desc).GetRuns()[0].GetScore());

            // A summary with no full run stays a summary.
            history.AddRun(Run("summary-only", "me", 5, Date(2), full: false));
            Assert.Null(history.GetFullRunLocal("summary-only"));

            for (int i = 0; i < 50; i++)
            {
                Assert.True(history.AddRun(Run("bulk-" + i, "me", i + 1, Date(3), full: true)));
            }
            Assert.True(history.GetFullRunLocal("bulk-49").IsFull());
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(LansaLix.Platform.SaveDir.GetRunHistoryDirectory(), "runHistoryData01.db")));
            Assert.True(Open("me").GetFullRunLocal("bulk-49").IsFull());
        }

        /// <summary>
        /// A run history file that comes back with fewer runs than its backup (lost or emptied) is replaced by the backup on
        /// the next launch (Database.Initialize); Backup copies the main and the data databases.
        /// </summary>
        [Fact]
        public void LostRunHistoryComesBackFromItsBackup()
        {
            Boot();
            IRunHistoryData history = Open("me");
            history.AddRun(Run("r1", "me", 10, Date(1), full: true));
            history.AddRun(Run("r2", "me", 20, Date(2), full: true));
            history.Backup();

            System.IO.File.Delete(System.IO.Path.Combine(Platform.SaveDir.GetRunHistoryDirectory(), RunHistoryDataSqlite.MainDbFileName));
            IRunHistoryData reopened = Open("me");

            RunAggregateDatas page = reopened.GetGameRunsLocal(null, 1, 10, HadesNetworkCaller.SortFieldName.Score, HadesNetworkCaller.SortDirection.Desc);
            Assert.Equal("r2,r1", string.Join(",", page.GetRuns().Select(r => r.GetID())));
            Assert.True(reopened.GetFullRunLocal("r1").IsFull());
        }
    }
}
