using System;
using System.Linq;
using System.Threading.Tasks;
using LansaLix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 11, run history: the SQLite run history (src/RunHistory/ through the Mono.Data.Sqlite stand-in) that the
    /// platform services make for RunHistoryManager, as RunHistoryManager.InitUserAsync opens it.
    /// </summary>
    public class Job11_RunHistory : GameTest
    {
        /// <summary>A run summary as the game reads one (the server's reply or the saved JSON).</summary>
        private static RunAggregateData Run(string id, string user, int score, string saveDate, bool full, int ascension = 0)
        {
            var run = ScriptableObject.CreateInstance<RunAggregateData>();
            JsonUtility.FromJsonOverwrite("{\"id\":\"" + id + "\",\"analyticsPlayerId\":\"" + user + "\",\"score\":" + score +
                ",\"saveDate\":\"" + saveDate + "\",\"isFull\":" + (full ? "true" : "false") + ",\"runType\":\"Class\"" +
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

        [Fact]
        public void FinishedRunIsStoredAndListedBack()
        {
            Boot();
            string player = AppManager.PlatformServices.GetPlayerUniquePlatformID();
            IRunHistoryData history = Open(player);
            Assert.True(history.HasData());

            Assert.True(history.AddRun(Run("run-1", player, 420, Date(1), full: true, ascension: 3)));

            // The next launch opens the same files.
            IRunHistoryData reopened = Open(player);
            RunAggregateDatas page = reopened.GetGameRunsLocal(null, 1, 10, HadesNetworkCaller.SortFieldName.SaveDate, HadesNetworkCaller.SortDirection.Desc);
            RunAggregateData listed = Assert.Single(page.GetRuns());
            Assert.Equal("run-1", listed.GetID());
            Assert.Equal(420, listed.GetScore());
            Assert.Equal(3, listed.GetAscensionLevel());
            Assert.False(listed.IsFull());
            Assert.Equal(1, page.GetTotalPageCount());

            RunAggregateData full = reopened.GetFullRunLocal("run-1");
            Assert.True(full.IsFull());
            Assert.Equal(player, full.GetAnalyticsPlayerId());
        }

        /// <summary>
        /// RunMinDbEntry.GetSortedPage: the player's runs (own id or alternate id) in this environment, ordered in SQL by the
        /// column named by the sort field, cut into 1-based pages with the page count rounded up.
        /// </summary>
        [Theory]
        [InlineData(HadesNetworkCaller.SortFieldName.Score, HadesNetworkCaller.SortDirection.Desc, 1, 2, "e,b", 3)]
        [InlineData(HadesNetworkCaller.SortFieldName.Score, HadesNetworkCaller.SortDirection.Asc, 2, 2, "f,d", 3)]
        [InlineData(HadesNetworkCaller.SortFieldName.SaveDate, HadesNetworkCaller.SortDirection.Desc, 3, 2, "b,a", 3)]
        [InlineData(HadesNetworkCaller.SortFieldName.SaveDate, HadesNetworkCaller.SortDirection.Asc, 2, 4, "e,f", 2)]
        [InlineData(HadesNetworkCaller.SortFieldName.SaveDate, HadesNetworkCaller.SortDirection.Asc, 2, 3, "d,e,f", 2)]
        [InlineData(HadesNetworkCaller.SortFieldName.Score, HadesNetworkCaller.SortDirection.Desc, 4, 2, "", 3)]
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
    }
}
