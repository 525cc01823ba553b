using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Networking;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 13, challenges: custom challenges shared by code (GameStateManager.SubmitShareChallenge, the share-code
    /// lookup of ChallengeOverviewScreen), the daily challenge and its leaderboard, all through HadesNetworkCaller to
    /// the backend stand-in; the daily's details screen (yesterday's daily); the random mutators a custom challenge gets.
    /// </summary>
    public class Job13_Challenges : GameTest
    {
        /// <summary>
        /// The Challenge Details scene that ScreenManager loads on request, its objects made as it loads; the status
        /// effects manager of the boot scene, which the screen waits for.
        /// </summary>
        private static void AddChallengeDetailsScene(SaveManager save)
        {
            var scene = new Dictionary<Type, Component>();
            BattleContent.Content = save.GetAllGameData();
            BattleContent.AddBootManagers(scene, BattleContent.Asset<StatusEffectsData>("StatusEffects"));
            BattleContent.OnScreenSceneLoad(ScreenName.ChallengeDetails, () =>
            {
                GameObject root = BattleContent.Objects("ChallengeDetails", new[] { new[] { typeof(ChallengeDetailsScreen) } }, scene);
                // The sharing options' friend invite dialog is closed until opened.
                ((Component)BattleContent.Get(BattleContent.Get(scene[typeof(ChallengeDetailsScreen)], "sharingUI"), "friendInviteDialog")).gameObject.SetActive(false);
                root.SetActive(true);
            });
        }

        private static void BootWithSession()
        {
            Assert.True(WaitFor(() => !string.IsNullOrEmpty(HadesNetworkCaller.AuthorizationToken)), "no backend session");
        }

        /// <summary>Waits for a HadesNetworkCaller reply: the value, or the error.</summary>
        private static (T value, NetworkErrorInformation? error) Call<T>(Action<Action<T>, Action<NetworkErrorInformation>> request)
        {
            bool done = false;
            T value = default(T);
            NetworkErrorInformation? error = null;
            request(v => { value = v; done = true; }, e => { error = e; done = true; });
            Assert.True(WaitFor(() => done), "no reply");
            return (value, error);
        }

        private static StartingConditions Conditions()
        {
            var conditions = new StartingConditions();
            conditions.SetMainClass("ClanA", 3);
            conditions.SetSubclass("ClanB", 2);
            conditions.SetAscensionLevel(7);
            conditions.SetSeed(1234);
            conditions.SetMutatorIds(new List<string> { "MutatorGold", "MutatorFrost" });
            return conditions;
        }

        private static void AssertSameConditions(StartingConditions expected, StartingConditions actual)
        {
            Assert.Equal(expected.Class, actual.Class);
            Assert.Equal(expected.ClassLevel, actual.ClassLevel);
            Assert.Equal(expected.Subclass, actual.Subclass);
            Assert.Equal(expected.SubclassLevel, actual.SubclassLevel);
            Assert.Equal(expected.AscensionLevel, actual.AscensionLevel);
            Assert.Equal(expected.Seed, actual.Seed);
            Assert.Equal(expected.Mutators, actual.Mutators);
        }

        [Fact]
        public void CustomChallengeIsSharedAndDailyChallengeRanksItsRuns()
        {
            Boot();
            SaveManager saveManager = Job02_Saves.BootToLoadedUser();
            BootWithSession();
            string me = saveManager.GetAnalyticsUserId();

            // Create a Challenge: the player's conditions and mutators go to the server, which gives them a share code.
            Find<GameStateManager>().SubmitShareChallenge(Conditions());
            Assert.True(WaitFor(() => BackendStandIn.ShareCodes.Count == 1), "challenge was not shared");
            string code = BackendStandIn.ShareCodes.Keys.Single();
            var shared = Call<ChallengeData>((ok, fail) => HadesNetworkCaller.GetSharedRun(code, ok, fail));
            Assert.Null(shared.error);
            Assert.Equal(code, shared.value.GetSharecodeOrID());
            Assert.Equal(me, shared.value.GetInitiatorData().GetAnalyticsPlayerId());
            AssertSameConditions(Conditions(), shared.value.GetStartingConditions());

            // Today's daily challenge, with its mutators, and its leaderboard once a run is sent; yesterday's came before it.
            DateTime yesterday = DateTime.UtcNow.Date.AddDays(-1);
            BackendStandIn.SeedChallenge(BackendStandIn.SeedKind.Daily, "{\"startTime\":\"" + yesterday.ToString("s") + "Z\",\"endTime\":\"" +
                DateTime.UtcNow.Date.ToString("s") + "Z\",\"startingConditions\":{\"seed\":98,\"mainClassInfo\":{\"className\":\"ClanD\",\"classLevel\":5}}}");
            string dailyId = BackendStandIn.SeedChallenge(BackendStandIn.SeedKind.Daily,
                "{\"startingConditions\":{\"seed\":99,\"ascensionLevel\":4,\"mutators\":[\"MutatorGold\"],\"mainClassInfo\":{\"className\":\"ClanC\",\"classLevel\":5}}}");
            var daily = Call<ChallengeData>((ok, fail) => HadesNetworkCaller.GetCurrentChallenge(ok, fail));
            Assert.Null(daily.error);
            Assert.Equal(dailyId, daily.value.GetSharecodeOrID());
            Assert.Equal(new List<string> { "MutatorGold" }, daily.value.GetStartingConditions().Mutators);
            Assert.Equal("ClanC", daily.value.GetStartingConditions().Class);
            Assert.False(string.IsNullOrEmpty(daily.value.GetPubSubChannel()));
            Assert.True(daily.value.GetEndTime() > daily.value.GetStartTime());

            var run = ScriptableObject.CreateInstance<RunAggregateData>();
            JsonUtility.FromJsonOverwrite("{\"analyticsPlayerId\":\"" + me + "\",\"analyticsPlayerFriendlyName\":\"Me\",\"runType\":\"Daily\",\"challengeId\":\"" +
                dailyId + "\",\"score\":777,\"victory\":true,\"isFull\":true}", run);
            var upload = Call<string>((ok, fail) => HadesNetworkCaller.UploadPlayerSaveFile(run, HadesNetworkCaller.SaveMode.Normal, ok, fail));
            Assert.Null(upload.error);

            var board = Call<ChallengeLeaderboardData>((ok, fail) => HadesNetworkCaller.GetChallengeLeaderboard(RunType.Daily, dailyId, me, null, 1, 10, ok, fail));
            Assert.Null(board.error);
            ChallengeLeaderboardData.LeaderEntry entry = Assert.Single(board.value.GetLeaderboardEntries());
            Assert.Equal(me, entry.GetPlayerId());
            Assert.Equal(run.GetID(), entry.GetRunId());
            Assert.Equal(777, entry.GetScore());
            Assert.Equal(1, entry.GetRank());
            Assert.Equal(1, board.value.GetTargetPlayerInfo().rank);

            // The daily's details screen; its yesterday's button shows yesterday's daily in its place.
            foreach (string clan in new[] { "ClanC", "ClanD" })
            {
                saveManager.GetAllGameData().GetAllClassDatas().Add(BattleContent.Asset<ClassData>(clan, ("id", clan)));
            }
            AddChallengeDetailsScene(saveManager);
            Find<GameStateManager>().ShowDailyChallengeDetails();
            Assert.True(WaitFor(() => Find<ChallengeDetailsScreen>() != null), "the details screen did not load");
            ChallengeDetailsScreen details = Find<ChallengeDetailsScreen>();
            var spinner = (Spinner)BattleContent.Get(details, "loadingSpinner");
            Func<string> shownClass = () => ((ClassLevelInfoUI)BattleContent.Get(BattleContent.Get(details, "detailsUI"), "mainClassInfo")).classData?.GetID();
            Assert.True(WaitFor(() => !spinner.gameObject.activeSelf), "today's daily was not shown");
            Assert.Equal("ClanC", shownClass());
            details.ApplyScreenInput(null, (GameUISelectableButton)BattleContent.Get(details, "yesterdaysChallengeButton"), InputManager.Controls.Submit);
            Assert.True(WaitFor(() => !spinner.gameObject.activeSelf), "yesterday's daily was not shown");
            Assert.Equal("ClanD", shownClass());
            Assert.EndsWith(LocalizationUtil.GetDateTimeFromCultureCalendar(yesterday).ToString("d", LocalizationUtil.CurrentCulture), ((TMPro.TMP_Text)BattleContent.Get(details, "titleLabel")).text);
        }

        /// <summary>
        /// Share code round trip: a ShareCodeData saved gives a challenge whose code, typed bare or as a challenge link
        /// (ChallengeOverviewScreen takes the code out of a link), finds the same challenge again; a code nobody made is
        /// "not found" with no server message, which the screens turn into Message_ChallengeNotFound.
        /// </summary>
        [Fact]
        public void ShareCodeRoundTrip()
        {
            Boot();
            BootWithSession();
            SaveManager saveManager = Find<SaveManager>();
            var shareCodeData = ScriptableObject.CreateInstance<ShareCodeData>();
            shareCodeData.Initialize(saveManager.GetAnalyticsUserId(), "Me", null, Conditions());
            var saved = Call<ChallengeData>((ok, fail) => HadesNetworkCaller.SaveShareCodeData(shareCodeData, ok, fail));
            Assert.Null(saved.error);
            string code = saved.value.GetSharecodeOrID();
            Assert.False(string.IsNullOrEmpty(code));
            Assert.NotEqual(saved.value.GetID(), code);

            foreach (string typed in new[] { code, DeepLinkParser.UriSchemePrefix + "challenge/" + code, DeepLinkParser.UriSchemePrefix + "challenge/" + code + "/" })
            {
                string lookUp = typed;
                if (DeepLinkParser.TryGetDeepLinkData(typed, out DeepLinkData link) && link.LinkType == DeepLinkData.DeepLinkType.Challenge)
                {
                    lookUp = link.Sharecode;
                }
                var found = Call<ChallengeData>((ok, fail) => HadesNetworkCaller.GetSharedRun(lookUp, ok, fail, forceRequest: true));
                Assert.Null(found.error);
                Assert.Equal(saved.value.GetID(), found.value.GetID());
                Assert.Equal(code, found.value.GetSharecodeOrID());
                AssertSameConditions(Conditions(), found.value.GetStartingConditions());
            }

            var missing = Call<ChallengeData>((ok, fail) => HadesNetworkCaller.GetSharedRun("NOSUCHCODE", ok, fail));
            Assert.NotNull(missing.error);
            Assert.True(missing.error.Value.IsDataNotFound());
            Assert.Null(missing.error.Value.GetResponseLocalizationKey());
        }

        /// <summary>
        /// MutatorData.GetRandomMutators (the Randomize button of MutatorSelectionDialog): a helpful mutator, a harmful
        /// one sharing no tag with it, and a third sharing no tag with either that brings the total boon into -5..-2;
        /// mutators disabled in daily challenges, and those of a DLC the player does not own, are left out.
        /// </summary>
        [Fact]
        public void RandomMutatorsAreBalanced()
        {
            Boot();
            SaveManager saveManager = Job02_Saves.BootToLoadedUser();
            List<MutatorData> pool = new List<MutatorData>
            {
                Mutator("Rich", 3, "gold"), Mutator("Sturdy", 1, "hp"), Mutator("Swift", 2, "speed"),
                Mutator("Taxed", -4, "gold"), Mutator("Frail", -3, "hp"), Mutator("Slow", -2, "speed"),
                Mutator("Dim", -1, "light"), Mutator("Cursed", -2, "curse"), Mutator("DailyOff", -1, "off", disabledInDaily: true),
                Mutator("Wurmkin", -1, "wurm", DLC.Hellforged),
            };

            for (int i = 0; i < 200; i++)
            {
                List<MutatorState> picks = MutatorData.GetRandomMutators(pool, saveManager);
                List<MutatorData> chosen = picks.Select(p => pool.Single(m => m.GetID() == p.GetRelicDataID())).ToList();
                Assert.Equal(3, chosen.Distinct().Count());
                Assert.True(chosen[0].GetBoonValue() > 0);
                Assert.True(chosen[1].GetBoonValue() < 0);
                int total = chosen.Sum(m => m.GetBoonValue());
                Assert.InRange(total, -5, -2);
                Assert.Equal(3, chosen.SelectMany(m => m.GetTags()).Distinct().Count());
                Assert.DoesNotContain(chosen, m => m.GetDisableInDailyChallenges());
                Assert.DoesNotContain(chosen, m => m.GetRequiredDLC() != DLC.None);
            }
        }

        private static MutatorData Mutator(string id, int boon, string tag, DLC dlc = DLC.None, bool disabledInDaily = false)
        {
            MutatorData mutator = ScriptableObject.CreateInstance<MutatorData>();
            mutator.name = id;
            AssetFields.Fill(mutator);
            AssetFields.Set(mutator, "id", id);
            AssetFields.Set(mutator, "boonValue", boon);
            AssetFields.Set(mutator, "tags", new List<string> { tag });
            AssetFields.Set(mutator, "disableInDailyChallenges", disabledInDaily);
            AssetFields.Set(mutator, "requiredDLC", dlc);
            return mutator;
        }
    }
}
