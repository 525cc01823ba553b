using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 5: the map. After a battle the map screen offers the branches of the next stretch, the train travels the
    /// chosen one, its nodes give their rewards, and the next battle's node departs. A map section lays out the nodes
    /// the run generated for its distance: the left and right branches' own nodes, the nodes both branches share,
    /// and the pact (Hellforged) nodes.
    /// </summary>
    public class Job05_Map : GameTest
    {
        private readonly ErrorLog errors;

        public Job05_Map(Xunit.Abstractions.ITestOutputHelper output)
        {
            errors = new ErrorLog(output);
        }

        public override void Dispose()
        {
            errors.Dispose();
            base.Dispose();
        }

        /// <summary>Adds to a serialized list (a List or a reorderable array).</summary>
        private static void AddTo(object list, object item)
        {
            list.GetType().GetMethod("Add").Invoke(list, new[] { item });
        }

        /// <summary>The map of a run: the save, the map screen and its sections.</summary>
        private sealed class MapRun
        {
            public SaveManager Save;
            public MapScreen Screen;
            public List<MapSection> Sections;

            /// <summary>The page-turn zones of a section that a pointer clicks to take the left or right branch.</summary>
            public List<PageTurnZone> Zones(int section)
            {
                return (List<PageTurnZone>)BattleContent.Get(Sections[section], "branchChoiceZones");
            }

            public MapNodeUI SharedNode(int section)
            {
                return ((List<MapNodeUI>)BattleContent.Get(Sections[section], "sharedMapNodes"))[0];
            }

            /// <summary>A click (Submit) on a map element, as the input manager hands it to the map screen.</summary>
            public bool Click(IGameUIComponent element)
            {
                return BattleContent.InFrame(() => Screen.ApplyScreenInput(null, element, InputManager.Controls.Submit));
            }
        }

        /// <summary>
        /// Boots to a loaded player, starts a two-battle run whose second stretch branches, with a node giving 25
        /// gold on the way, wins the first battle and opens the map as the battle is left: the Map scene's content
        /// (the map screen, its sections with their node slots, paths and page-turn zones) and the screens the map
        /// preloads.
        /// </summary>
        private MapRun OpenMapAfterFirstBattle()
        {
            Boot();
            SaveManager save = Job02_Saves.BootToLoadedUser();
            errors.Start();
            AllGameData all = save.GetAllGameData();
            BattleContent.Content = all;
            BalanceData balance = all.GetBalanceData();
            var scene = new Dictionary<Type, Component>();

            CardData champion = BattleContent.Asset<CardData>("Champion", ("cardType", CardType.Spell));
            ChampionData championData = ScriptableObject.CreateInstance<ChampionData>();
            championData.championCardData = champion;
            ClassData clan = BattleContent.Asset<ClassData>("Clan", ("champions", new List<ChampionData> { championData }));
            ((List<ClassData>)BattleContent.Get(all, "classDatas")).Add(clan);
            ((List<ClassData>)BattleContent.Get(balance, "classDatas")).Add(clan);
            BattleContent.Set(balance, "initialStarterDeck", BattleContent.Asset<CardSetBuilder>("StarterDeck"));
            BattleContent.Set(balance.GetScoringData(), "scoresPerLevelCompleted", new[] { 0f });

            GoldRewardData gold = BattleContent.Asset<GoldRewardData>("Gold", ("_amount", 25));
            ((List<GrantableRewardData>)BattleContent.Get(all, "rewardDatas")).Add(gold);
            MapNodeData goldNode = BattleContent.Asset<RewardNodeData>("GoldNode", ("rewards", new List<RewardData> { gold }), ("grantImmediately", true));
            var bucket = new MapNodeBucketContainer();
            BattleContent.Fill(bucket, null, 0);
            BattleContent.Set(bucket, "mapRange", new Vector2(1f, 1f));
            AddTo(BattleContent.Get(bucket, "mapNodeBucketContainerList"), new MapNodeBucketData(new List<MapNodeData> { goldNode }));
            MapNodeBucketList buckets = BattleContent.Asset<MapNodeBucketList>("MapNodes");
            buckets.BucketList.Add(bucket);
            RunData run = BattleContent.Asset<RunData>("Run");
            for (int i = 0; i < 2; i++)
            {
                var distance = new NodeDistanceData();
                BattleContent.Fill(distance, null, 0);
                BattleContent.Set(distance, "willBranch", i == 1);
                BattleContent.Set(distance, "battleDatas", new List<ScenarioData> { BattleContent.Asset<ScenarioData>("Battle" + i) });
                AddTo(BattleContent.Get(run, "nodeDistanceData"), distance);
            }
            AddTo(BattleContent.Get(run, "mapNodeBucketLists"), buckets);
            var rarity = new CardDraftRarityBucketData();
            BattleContent.Fill(rarity, null, 0);
            BattleContent.Set(rarity, "_rarities", new List<CollectableRarity> { CollectableRarity.Common });
            AddTo(BattleContent.Get(run, "cardRarityBucketList"), rarity);
            BattleContent.Set(balance, "primaryRunData", run);
            BattleContent.Set(Find<AssetLoadingManager>(), "_assetLoadingData", BattleContent.Asset<AssetLoadingData>("AssetLoading", ("allGameData", all), ("balanceData", balance)));
            BattleContent.AddBootManagers(scene, BattleContent.Asset<StatusEffectsData>("StatusEffects"));
            var conditions = new StartingConditions();
            conditions.SetMainClass(clan.GetID(), 0);
            conditions.SetSubclass(clan.GetID(), 0);
            BattleContent.InFrame(() =>
            {
                foreach (OneTimeMessage message in Enum.GetValues(typeof(OneTimeMessage)))
                {
                    save.MarkOneTimeMessageComplete(message);
                }
                Find<GameStateManager>().StartRun(RunType.Class, "", conditions, false);
            });
            Assert.True(WaitFor(() => Find<ScreenManager>().GetScreenActive(ScreenName.Map)), "the map was not shown");
            // The first battle won: the run moves on to the next stretch, and the map opens as the battle is left.
            BattleContent.InFrame(() =>
            {
                save.BattleComplete();
                save.SetGameSequence(SaveData.GameSequence.LeavingBattle);
            });

            GameObject screens = BattleContent.Objects("Screens", new[] { typeof(MinimapScreen), typeof(DialogScreen), typeof(RewardScreen), typeof(CardDraftScreen),
                typeof(DeckScreen), typeof(RelicDraftScreen), typeof(FloatingRewardManager) }.Select(t => new[] { t }).ToArray(), scene);
            // The dialog screen's one dialog (its template, of the normal style).
            BattleContent.Fill(BattleContent.NewObject("Dialog", scene[typeof(DialogScreen)].transform).gameObject.AddComponent<Dialog>(), scene, 1);
            screens.SetActive(true);
            Frames(2);
            GameObject mapRoot = BattleContent.Objects("Map", new[] { new[] { typeof(MapScreen) } }, scene);
            new GameObject("MainCamera", typeof(Camera)) { tag = "MainCamera" }.transform.SetParent(mapRoot.transform);
            var mapScreen = (MapScreen)scene[typeof(MapScreen)];
            // The player's train runs along the map's path.
            var train = (MapPlayerTrain)BattleContent.Get(mapScreen, "playerTrain");
            train.SetMapPath((MapPath)BattleContent.Get(mapScreen, "mapPath"));
            BattleContent.Set(train, "balanceData", balance);
            // A section a distance (and the destination): one node slot on each branch and one shared, a path for
            // each branch, the page-turn zones that choose a branch.
            Transform sectionsRoot = (Transform)BattleContent.Get(mapScreen, "sectionsRoot");
            for (int i = 0; i < 3; i++)
            {
                MapSection section = BattleContent.NewObject("Section" + i, sectionsRoot).gameObject.AddComponent<MapSection>();
                BattleContent.Fill(section, scene, 0);
                foreach (string slots in new[] { "leftMapNodes", "rightMapNodes", "sharedMapNodes" })
                {
                    GameObject nodeObject = BattleContent.NewObject(slots, section.transform).gameObject;
                    BattleContent.Prepare(nodeObject, typeof(MapNodeUI));
                    MapNodeUI node = nodeObject.AddComponent<MapNodeUI>();
                    BattleContent.Fill(node, scene, 1);
                    ((List<MapNodeUI>)BattleContent.Get(section, slots)).Add(node);
                }
                foreach (PageTurnZone.TurnDir dir in new[] { PageTurnZone.TurnDir.Left, PageTurnZone.TurnDir.Right })
                {
                    var zone = BattleContent.NewObject("Zone" + dir, section.transform).gameObject.AddComponent<PageTurnZone>();
                    BattleContent.Fill(zone, scene, 1);
                    BattleContent.Set(zone, "_direction", dir);
                    ((List<PageTurnZone>)BattleContent.Get(section, "branchChoiceZones")).Add(zone);
                    ((List<PathCreation.PathCreator>)BattleContent.Get(section, "trainPaths")).Add(BattleContent.NewObject("Path" + dir, section.transform).gameObject.AddComponent<PathCreation.PathCreator>());
                }
            }
            mapRoot.SetActive(true);

            var map = new MapRun { Save = save, Screen = mapScreen };
            Assert.True(WaitFor(() => ((List<MapSection>)BattleContent.Get(mapScreen, "sections")).Count == 3), "the map did not open");
            map.Sections = (List<MapSection>)BattleContent.Get(mapScreen, "sections");
            return map;
        }

        /// <summary>
        /// Job 5: after a battle the map offers the branches of the next stretch; the player takes the right one and
        /// the train travels it; the node there gives its reward (25 gold) once and counts as visited; the next battle's
        /// node then departs for the battle.
        /// </summary>
        [Fact]
        public void TheChosenBranchIsTravelledItsNodeRewardsAndTheNextBattleDeparts()
        {
            MapRun map = OpenMapAfterFirstBattle();
            Assert.Equal(1, map.Save.GetCurrentDistance());
            Assert.True(WaitFor(() => map.Zones(1)[1].enabled), "no branch choice was offered");

            Assert.True(map.Click(map.Zones(1)[1]));
            Assert.Equal((int)MapScreen.BranchSelection.RightBranch, map.Save.GetCurrentBranch());
            Assert.True(WaitFor(() => map.Save.GetGameSequence() == SaveData.GameSequence.DestinationReached), "the train did not arrive: " + map.Save.GetGameSequence());

            MapNodeUI node = map.SharedNode(1);
            Assert.Equal("GoldNode", node.GetData().name);
            Assert.True(node.ActiveAndUnvisited);
            int gold = map.Save.GetGold();
            Assert.True(map.Click(node.button));
            Assert.Equal(gold + 25, map.Save.GetGold());
            Assert.False(node.ActiveAndUnvisited);
            Assert.True(WaitFor(() => !Find<ScreenManager>().GetScreenActive(ScreenName.Reward)), "the reward screen did not close");
            // The collected node pays no more.
            map.Click(node.button);
            Frames(2);
            Assert.Equal(gold + 25, map.Save.GetGold());

            Assert.True(map.Click(map.Sections[2].PreviousBattleNode.button));
            Assert.Equal(SaveData.GameSequence.BattleIntro, map.Save.GetGameSequence());
        }

        /// <summary>Departing for the next battle with a node left unvisited asks the player first; the train stays.</summary>
        [Fact]
        public void DepartingWithAnUnvisitedNodeAsksFirst()
        {
            MapRun map = OpenMapAfterFirstBattle();
            Assert.True(WaitFor(() => map.Zones(1)[0].enabled), "no branch choice was offered");
            Assert.True(map.Click(map.Zones(1)[0]));
            Assert.True(WaitFor(() => map.Save.GetGameSequence() == SaveData.GameSequence.DestinationReached), "the train did not arrive: " + map.Save.GetGameSequence());

            Assert.True(map.Click(map.Sections[2].PreviousBattleNode.button));
            Frames(5);

            Assert.Equal(SaveData.GameSequence.DestinationReached, map.Save.GetGameSequence());
            Assert.True(map.SharedNode(1).ActiveAndUnvisited);
            Assert.True(Find<ScreenManager>().GetScreenActive(ScreenName.Dialog), "no warning was shown");
        }

        private static readonly Dictionary<string, MapNodeData> Nodes = new Dictionary<string, MapNodeData>();

        /// <summary>A map node asset; names starting with "P" are pact nodes (they need the Hellforged DLC).</summary>
        private static MapNodeData Node(string name)
        {
            if (!Nodes.TryGetValue(name, out MapNodeData node))
            {
                node = BattleContent.Asset<RewardNodeData>(name, ("requiredDlc", name.StartsWith("P") ? DLC.Hellforged : DLC.None));
                Nodes[name] = node;
            }
            return node;
        }

        /// <summary>"A B" on branch 0 at distance 2: nodes A and B at locations (2, 0, 0) and (2, 0, 1).</summary>
        private static List<MapSection.NodeDataAtLocation> Branch(string names, int branch)
        {
            return names.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select((name, i) => new MapSection.NodeDataAtLocation { data = Node(name), location = new RewardState.Location(2, branch, i) })
                .ToList();
        }

        private static string Names(List<MapSection.NodeDataAtLocation> nodes)
        {
            return string.Join(" ", nodes.Select(n => n.data.name));
        }

        /// <summary>
        /// The nodes on both branches (the same node asset) go to the shared slots, as many as there are slots, and
        /// leave both branches; each keeps its place on the left branch. With no shared slot, every node stays on
        /// its branch.
        /// </summary>
        [Theory]
        [InlineData("A B", "B C", 1, "B", "A", "C")]
        [InlineData("A B", "A B", 2, "B A", "", "")]
        [InlineData("A B", "B", 0, "", "A B", "B")]
        public void NodesOnBothBranchesFillTheSharedSlots(string left, string right, int slots, string shared, string leftAfter, string rightAfter)
        {
            List<MapSection.NodeDataAtLocation> leftNodes = Branch(left, 0), rightNodes = Branch(right, 1);

            List<MapSection.NodeDataAtLocation> found = MapSection.ExtractSharedMapNodeData(leftNodes, rightNodes, slots);

            Assert.Equal(shared, Names(found));
            Assert.All(found, n => Assert.Equal(0, n.location.Branch));
            Assert.Equal(leftAfter, Names(leftNodes));
            Assert.Equal(rightAfter, Names(rightNodes));
        }

        /// <summary>
        /// Pact nodes are taken off every list they are on (left, right, shared), and as many as there are pact
        /// slots are shown; the rest are dropped.
        /// </summary>
        [Theory]
        [InlineData("A P1", "P2", "P3", 2, "P1 P2")]
        public void PactNodesLeaveEveryBranchForThePactSlots(string left, string right, string shared, int slots, string pact)
        {
            List<MapSection.NodeDataAtLocation> leftNodes = Branch(left, 0), rightNodes = Branch(right, 1), sharedNodes = Branch(shared, 0);

            List<MapSection.NodeDataAtLocation> found = MapSection.ExtractPactMapNodeData(slots, leftNodes, rightNodes, sharedNodes);

            Assert.Equal(pact, Names(found));
            Assert.DoesNotContain(leftNodes.Concat(rightNodes).Concat(sharedNodes), n => n.data.GetRequiredDlc() == DLC.Hellforged);
        }
    }
}
