using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LansaLix;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 3: a new run, from the chosen clans, champion and covenant level (what ClassSelectionScreen hands
    /// GameStateManager.StartRun) to the run set up in SaveManager and the map it opens on.
    /// </summary>
    public class Job03_NewRun : RunTest
    {
        private ClassData _main, _sub;
        private RunData _runData, _ftueRunData;

        private static CardData Card(string id)
        {
            return Make<CardData>(id, "id", id);
        }

        /// <summary>A clan with two champions (their champion and starter cards) and a starter relic.</summary>
        private static ClassData Clan(string id, params object[] fields)
        {
            var champion = Make<ChampionData>(id + "_Champion", "championCardData", Card(id + "_ChampionCard"), "starterCardData", Card(id + "_Strike"));
            var alternate = Make<ChampionData>(id + "_Alternate", "championCardData", Card(id + "_AlternateCard"), "starterCardData", Card(id + "_AltStrike"));
            ClassData clan = Make<ClassData>(id, "id", id, "champions", new List<ChampionData> { champion, alternate },
                "starterRelics", new List<RelicData> { Make<CollectableRelicData>(id + "_Relic", "id", id + "_Relic") });
            for (int i = 0; i < fields.Length; i += 2)
            {
                Set(clan, (string)fields[i], fields[i + 1]);
            }
            return clan;
        }

        private static CardPull Pull(RunState.ClassType classType, uint copies)
        {
            return Make<CardPull>("Pull", "classType", classType, "cardRarity", CollectableRarity.Starter, "numCopies", copies);
        }

        private static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        private static RunData Run(int battles)
        {
            RunData runData = Make<RunData>("RunData" + battles);
            for (int i = 0; i < battles; i++)
            {
                var distance = new NodeDistanceData();
                Start.SerializedDefaults.Fill(distance);
                Set(distance, "battleDatas", new List<ScenarioData> { Make<ScenarioData>("Battle" + i) });
                Field<Malee.ReorderableArray<NodeDistanceData>>(runData, "nodeDistanceData").Add(distance);
            }
            Field<Malee.ReorderableArray<MapNodeBucketList>>(runData, "mapNodeBucketLists").Add(Make<MapNodeBucketList>("MapNodes"));
            var rarity = new CardDraftRarityBucketData();
            Set(rarity, "_rarities", new List<CollectableRarity> { CollectableRarity.Common });
            Field<Malee.ReorderableArray<CardDraftRarityBucketData>>(runData, "cardRarityBucketList").Add(rarity);
            return runData;
        }

        /// <summary>
        /// Boots to a loaded player with the content a new run reads: two clans (and any more given), a starter deck of
        /// three starter cards of the main champion and two of the sub champion, two covenants, the run and FTUE run
        /// maps; and the relic manager of the game scene.
        /// </summary>
        private GameStateManager BootWithClans(params ClassData[] moreClans)
        {
            BootRun();
            BalanceData balance = Save.GetBalanceData();
            AllGameData all = Save.GetAllGameData();
            _main = Clan("Clan_Main");
            _sub = Clan("Clan_Sub");
            var clans = new List<ClassData> { _main, _sub };
            clans.AddRange(moreClans);
            Set(all, "classDatas", clans);
            Set(balance, "classDatas", clans);
            var cards = new List<CardData>();
            var relics = new List<CollectableRelicData>();
            foreach (ClassData clan in clans)
            {
                foreach (ChampionData champion in new[] { clan.GetChampionData(0), clan.GetChampionData(1) })
                {
                    cards.Add(champion.championCardData);
                    cards.Add(champion.starterCardData);
                }
                relics.AddRange(clan.GetStarterRelics().Cast<CollectableRelicData>());
            }
            Set(all, "cardDatas", cards);
            Set(all, "collectableRelicDatas", relics);
            Set(all, "covenantDatas", new List<CovenantData> { Make<CovenantData>("Covenant1", "id", "Covenant1", "ascensionLevel", 1), Make<CovenantData>("Covenant2", "id", "Covenant2", "ascensionLevel", 2) });
            Set(balance, "initialStarterDeck", Make<CardSetBuilder>("StarterDeck", "paramCardPulls", new List<CardPull> { Pull(RunState.ClassType.MainClass, 3), Pull(RunState.ClassType.SubClass, 2) }));
            Set(balance, "startingTowerHP", 30);
            Set(balance, "alternateChampionUnlockLevel", 5);
            _runData = Run(3);
            _ftueRunData = Run(1);
            Set(balance, "primaryRunData", _runData);
            Set(balance, "ftueRunData", _ftueRunData);
            // The asset-loading data of the boot scene (the loading screen reports its totals).
            Set(Find<AssetLoadingManager>(), "_assetLoadingData", Make<AssetLoadingData>("AssetLoadingData", "allGameData", all, "balanceData", balance));
            new GameObject("RelicManager").AddComponent<RelicManager>();
            Frames(1);
            return Find<GameStateManager>();
        }

        private List<string> Deck()
        {
            return Save.GetDeckState().Select(c => c.GetCardDataID()).OrderBy(id => id, System.StringComparer.Ordinal).ToList();
        }

        [Fact]
        public void StartRunSetsUpTheChosenClansDeckRelicsAndMap()
        {
            GameStateManager gameState = BootWithClans();
            var conditions = new StartingConditions();
            conditions.SetMainClass(_main.GetID(), 1, 1);
            conditions.SetSubclass(_sub.GetID(), 1, 0);
            conditions.SetAscensionLevel(1);
            var started = new List<RunType>();
            gameState.runStartedSignal.AddListener(started.Add);

            InFrame(() => gameState.StartRun(RunType.Class, "", conditions, false));
            Assert.True(WaitFor(() => started.Count > 0), "the run did not start");

            Assert.Equal(new[] { RunType.Class }, started);
            Assert.Equal(_main, Save.GetMainClass());
            Assert.Equal(_sub, Save.GetSubClass());
            Assert.Equal(1, Save.GetMainChampionIndex());
            Assert.Equal(new[] { "Clan_Main_AltStrike", "Clan_Main_AltStrike", "Clan_Main_AltStrike", "Clan_Main_AlternateCard", "Clan_Sub_Strike", "Clan_Sub_Strike" }, Deck());
            Assert.Equal(new[] { "Clan_Main_Relic", "Clan_Sub_Relic", "Covenant1" }, Save.GetAllRelics().Select(r => r.GetRelicDataID()).OrderBy(id => id, System.StringComparer.Ordinal));
            Assert.Equal(100, Save.GetGold());
            Assert.Equal(30, Save.GetTowerHP());
            Assert.Equal(3, Save.GetRunLength());
            Assert.Equal(0, Save.GetCurrentDistance());
            Assert.False(Save.IsFtueRun);
            Assert.True(Find<ScreenManager>().GetScreenActive(ScreenName.Map));

            Assert.True(WaitFor(() => BackendStandIn.AnalyticsEvents.Any(e => e.Name == "RunStart")), "no RunStart event");
            JObject props = (JObject)JObject.Parse(BackendStandIn.AnalyticsEvents.Single(e => e.Name == "RunStart").Json)["properties"];
            Assert.Equal("Clan_Main", (string)props["Class"]);
            Assert.Equal("Clan_Sub", (string)props["SubClass"]);
            Assert.Equal(1, (int)props["ClassChampionIndex"]);
            Assert.Equal(1, (int)props["AscensionLevel"]);
        }

        /// <summary>
        /// Two story event nodes on the first stretch: run setup picks a story event for each of them.
        /// </summary>
        [Fact]
        public void EachStoryNodeOnAStretchGetsAStoryEvent()
        {
            GameStateManager gameState = BootWithClans();
            MapNodeBucketList buckets = Field<Malee.ReorderableArray<MapNodeBucketList>>(_runData, "mapNodeBucketLists")[0];
            foreach (string id in new[] { "Event_A", "Event_B" })
            {
                StoryEventPoolData pool = Make<StoryEventPoolData>(id + "_Pool");
                Field<Malee.ReorderableArray<StoryEventData>>(pool, "storyEvents").Add(Make<StoryEventData>(id, "storyId", id, "knotName", id));
                var container = new MapNodeBucketContainer();
                Start.SerializedDefaults.Fill(container);
                Set(container, "mapRange", new Vector2(0f, 0f));
                Field<Malee.ReorderableArray<MapNodeBucketData>>(container, "mapNodeBucketContainerList").Add(new MapNodeBucketData(new List<MapNodeData> { pool }));
                buckets.BucketList.Add(container);
            }
            var conditions = new StartingConditions();
            conditions.SetMainClass(_main.GetID(), 1, 0);
            conditions.SetSubclass(_sub.GetID(), 1, 0);
            var started = new List<RunType>();
            gameState.runStartedSignal.AddListener(started.Add);

            InFrame(() => gameState.StartRun(RunType.Class, "", conditions, false));
            Assert.True(WaitFor(() => started.Count > 0), "the run did not start");

            Assert.Equal(2, Save.GetRunState().EventsAtDistance(0, 0).Count);
            Assert.Equal(new[] { "Event_A", "Event_B" }, new[] { 0, 1 }.Select(i => Save.GetStoryEventAtDistance(0, i)?.StoryEventData?.name).OrderBy(n => n));
        }

        /// <summary>
        /// A random (or unknown) clan is one the player has unlocked, never the other clan of the run; a random clan's
        /// champion is the first while the alternate champion is locked.
        /// </summary>
        [Fact]
        public void RandomClansAreUnlockedAndDistinct()
        {
            BootWithClans(Clan("Clan_Locked", "classUnlockCondition", MetagameSaveData.TrackedValue.PlaySpells, "classUnlockParam", 3),
                Clan("Clan_Dlc", "requiredDlc", DLC.Hellforged));

            for (int i = 0; i < 20; i++)
            {
                var conditions = new StartingConditions();
                if (i % 2 == 0)
                {
                    conditions.SetMainClass("", 1, 1, true);
                    conditions.SetSubclass("", 1, 1, true);
                }
                else
                {
                    conditions.SetMainClass("Clan_Unknown", 1, 1);
                    conditions.SetSubclass(_main.GetID(), 1, 0);
                }
                InFrame(() => Save.ResetSave(RunType.Class));
                Save.LoadClassesFromStartingConditions(conditions);

                Assert.Contains(Save.GetMainClass(), new[] { _main, _sub });
                Assert.Contains(Save.GetSubClass(), new[] { _main, _sub });
                Assert.NotEqual(Save.GetMainClass(), Save.GetSubClass());
                Assert.Equal(0, Save.GetMainChampionIndex());
            }
        }

        /// <summary>
        /// A new run before the first-time-user scenario has been seen skips clan selection: it starts at once with the
        /// FTUE clans on the FTUE map. After it has been seen, a new run opens the clan selection instead.
        /// </summary>
        [Fact]
        public void ANewRunBeforeTheFtueUsesTheFtueClans()
        {
            GameStateManager gameState = BootWithClans();
            Set(gameState, "ftueMainClass", _sub);
            Set(gameState, "ftueSubClass", _main);
            var started = new List<RunType>();
            gameState.runStartedSignal.AddListener(started.Add);

            InFrame(() => gameState.StartNewRun(RunType.Class, autoConfirm: true));
            Assert.True(WaitFor(() => started.Count == 1), "the FTUE run did not start");
            Assert.Equal(_sub, Save.GetMainClass());
            Assert.Equal(_main, Save.GetSubClass());
            Assert.True(Save.IsFtueRun);
            Assert.Equal(1, Save.GetRunLength());
            Assert.False(Find<ScreenManager>().GetScreenActive(ScreenName.ClassSelection));

            Save.GetMetagameSave().SetHasSeenFtueScenario();
            InFrame(() => gameState.StartNewRun(RunType.Class, autoConfirm: true));
            Assert.True(WaitFor(() => Find<ScreenManager>().GetScreenActive(ScreenName.ClassSelection)), "no clan selection");
            Assert.Single(started);
        }
    }
}
