using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LansaLix.Loading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Shared by jobs 6-10: a booted game with the Loading scene's content (the loading screen that runs
    /// SaveManager's file tasks, the story manager), the few content objects a run reads, and a fresh
    /// class run in SaveManager.
    /// </summary>
    public abstract class RunTest : GameTest
    {
        protected SaveManager Save;

        protected static void Set(object target, string field, object value)
        {
            Start.SerializedDefaults.Set(target, field, value);
        }

        /// <summary>A content object as Unity's serializer leaves an asset with no values, then the given fields.</summary>
        protected static T Make<T>(string name, params object[] fields) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            Start.SerializedDefaults.Fill(asset);
            for (int i = 0; i < fields.Length; i += 2)
            {
                Set(asset, (string)fields[i], fields[i + 1]);
            }
            return asset;
        }

        /// <summary>Boots, adds the Loading scene, waits for the player's saves to load and starts a class run.</summary>
        protected SaveManager BootRun(string storyJson = "{}")
        {
            Boot();
            Save = Find<SaveManager>();
            // The audio system's mixer, which the scene would hold: the loaded preferences set its volumes.
            var audio = ScriptableObject.CreateInstance<LansaLix.Audio.CoreAudioSystemData>();
            audio.MainMixer = new UnityEngine.Audio.AudioMixer();
            Set(Find<LansaLix.Audio.CoreAudioSystem>(), "AudioSystemData", audio);
            BalanceData balance = Save.GetBalanceData();
            Set(balance, "scoreEventData", Make<ScoringData>("ScoringData",
                "scoresPerLevelCompleted", new[] { 100f },
                "scoresPerCoinsPerLevelCompleted", new[] { 0f },
                "scoresPerCrystalsPerLevelCompleted", new[] { 0f }));
            Set(balance, "masterStoryFile", new TextAsset(storyJson));
            Set(balance, "startingGold", 100);
            // The player signs in to the platform, then the saves load behind the loading screen.
            Assert.True(WaitFor(() => !LansaLix.AppManager.PlatformServices.GetPlayerUniquePlatformID().StartsWith(LansaLix.GogClientHades.GOG_SIGNED_OUT_ID_PREFIX)));
            InFrame(AddLoadingScene);
            Assert.True(WaitFor(() => Save.UserState == SaveManager.SaveManagerUserState.UserLoaded && !LoadingScreen.IsWorking()));
            InFrame(() => Save.ResetSave(RunType.Class));
            return Save;
        }

        /// <summary>
        /// Runs the action inside a frame, on the main thread's context as Unity's scripts run, so that the awaits
        /// it begins (the save-file tasks) resume in later frames.
        /// </summary>
        protected static void InFrame(Action action)
        {
            Action hook = null;
            hook = () => { UnityEngine.StandIn.EngineLoop.OnFrame -= hook; action(); };
            UnityEngine.StandIn.EngineLoop.OnFrame += hook;
            Frames(1);
        }

        private void AddLoadingScene()
        {
            AllGameData allGameData = Save.GetAllGameData();
            var story = new GameObject("StoryManager");
            story.SetActive(false);
            Set(story.AddComponent<InkWriter>(), "allGameData", allGameData);
            Set(story.AddComponent<StoryManager>(), "_allGameData", allGameData);
            story.SetActive(true);

            var go = new GameObject("LoadingScreen");
            go.SetActive(false);
            LoadingScreen screen = go.AddComponent<LoadingScreen>();
            Set(screen, "fader", Child<Image>(go, "Fader"));
            Set(screen, "screenArt", Child<Transform>(go, "Art").gameObject);
            foreach (string name in new[] { "spinnerCenter", "spinnerBackground" })
            {
                Spinner spinner = Child<Spinner>(go, name);
                Set(spinner, "image", spinner.gameObject.AddComponent<Image>());
                Set(screen, name, spinner);
            }
            Set(screen, "sceneCamera", Child<Camera>(go, "Camera"));
            go.SetActive(true);
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            T component = go.GetComponent<T>();
            return component != null ? component : go.AddComponent<T>();
        }

        /// <summary>The run save as written to disk.</summary>
        protected string SavedRunJson()
        {
            Assert.True(WaitFor(() => !LoadingScreen.IsWorking()));
            return File.ReadAllText(Save.ActiveSavePath);
        }
    }

    public class Job06_Rewards : RunTest
    {
        /// <summary>A relic with one effect, as the relic assets hold them.</summary>
        internal static CollectableRelicData Relic(string name, string effectClass = null, float paramFloat = 0f)
        {
            var effects = new List<RelicEffectData>();
            if (effectClass != null)
            {
                var effect = new RelicEffectData();
                Start.SerializedDefaults.Fill(effect);
                Set(effect, "relicEffectClassName", effectClass);
                Set(effect, "paramFloat", paramFloat);
                effects.Add(effect);
            }
            return Make<CollectableRelicData>(name, "effects", effects);
        }

        /// <summary>
        /// The reward screen's job without its scene: each reward is granted through its RewardState, as
        /// RewardScreen does when the player collects it, and what it grants is in the run save written to disk.
        /// </summary>
        [Fact]
        public void RewardsReachTheRunSave()
        {
            BootRun();
            var card = Make<CardData>("Card_Torch");
            var relic = Relic("Relic_Lantern");
            var rewards = new List<RewardState>
            {
                new RewardState(Make<GoldRewardData>("Gold23", "_amount", 23), Save),
                new RewardState(Make<CardRewardData>("CardTorch", "_cardData", card), Save),
                new RewardState(Make<RelicRewardData>("RelicLantern", "_relicData", relic), Save),
            };
            var granted = new List<string>();
            int completed = 0;
            foreach (RewardState reward in rewards)
            {
                reward.GrantReward(Save, null, Find<ScreenManager>(), r => granted.Add(r.typeAnalyticsName), () => completed++, GrantableRewardData.Source.Battle);
                Assert.True(reward.Claimed);
            }
            Assert.Equal(new[] { "Gold", "CardReward", "Blessing" }, granted);
            Assert.Equal(3, completed);
            Assert.True(Save.GetMetagameSave().HasDiscoveredCard(card));
            Assert.True(Save.GetMetagameSave().HasDiscoveredRelic(relic));

            InFrame(() => Save.Save());
            SaveData saved = ScriptableObject.CreateInstance<SaveData>();
            JsonUtility.FromJsonOverwrite(SavedRunJson(), saved);
            Assert.Equal(125, saved.GetGold()); // 100 starting gold + 23 rounded to 25
            Assert.Equal(new[] { card.GetID() }, saved.GetDeckState().ConvertAll(c => c.GetCardDataID()));
            Assert.Equal(new[] { relic.GetID() }, saved.GetBlessings().ConvertAll(r => r.GetRelicDataID()));
        }

        /// <summary>An enhancer that needs no card choice spends its one use when granted, so its reward is claimed.</summary>
        [Fact]
        public void EnhancerWithoutCardChoiceIsClaimed()
        {
            BootRun();
            new GameObject("RelicManager").AddComponent<RelicManager>();
            Frames(1);
            var reward = new RewardState(Make<EnhancerRewardData>("EnhancerShard", "_enhancerData", Make<EnhancerData>("Enhancer_Shard")), Save);
            reward.GrantReward(Save, null, Find<ScreenManager>(), null, null, GrantableRewardData.Source.Battle);
            Assert.True(reward.Claimed);
        }

        /// <summary>
        /// SaveManager.GetAdjustedGoldAmount: positive rewards are multiplied by the gold-reward rule (a relic
        /// changing gold rewards), floored, rounded to a multiple of 5 (banker's rounding at midpoints) and
        /// raised to at least 5; costs, penalties and non-reward amounts pass through unchanged.
        /// </summary>
        [Fact]
        public void GoldRewardsAreScaledAndRoundedToFives()
        {
            BootRun();
            var cases = new (float multiplier, int amount, bool isReward, int expected)[]
            {
                (1f, -12, true, -12), (1.5f, 23, true, 35), (0f, 40, true, 5),
            };
            foreach (var c in cases)
            {
                InFrame(() => Save.ResetSave(RunType.Class));
                if (c.multiplier != 1f)
                {
                    Save.AddRelic(Relic("GoldRelic", nameof(RelicEffectChangeGoldReward), c.multiplier));
                }
                Assert.True(c.expected == Save.GetAdjustedGoldAmount(c.amount, c.isReward), $"x{c.multiplier} {c.amount} reward={c.isReward}: expected {c.expected}, got {Save.GetAdjustedGoldAmount(c.amount, c.isReward)}");
            }
        }

        /// <summary>
        /// Each champion upgrade reward hands its screen the tree of the champion in the deck at that time: after the
        /// run's champion changes, the screen (still loaded from the first upgrade) offers the new champion's tree.
        /// </summary>
        [Fact]
        public void ChampionUpgradeScreenOffersTheCurrentChampionsTree()
        {
            BootRun();
            AllGameData all = Save.GetAllGameData();
            BattleContent.Content = all;
            var scene = new Dictionary<Type, Component>();
            BattleContent.AddBootManagers(scene, BattleContent.Asset<StatusEffectsData>("StatusEffects"));
            Set(Find<AssetLoadingManager>(), "_assetLoadingData", Make<AssetLoadingData>("AssetLoadingData", "allGameData", all, "balanceData", Save.GetBalanceData()));
            // The champion subtype, as the subtype asset lists it (the list is read once a process, as a new game
            // process would read it).
            var subtype = new SubtypeData();
            Set(subtype, "_subtype", "SubtypesData_Champion");
            Set(subtype, "_isChampion", true);
            ((IList<SubtypeData>)BattleContent.Get(Save.GetBalanceData().GetSubtypesData(), "subtypeDataList")).Add(subtype);
            typeof(SubtypeManager).GetField("_allData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var champions = new List<ChampionData>();
            (CardData card, CardUpgradeData upgrade) Champion(string name)
            {
                var spawn = new CardEffectData();
                Start.SerializedDefaults.Fill(spawn);
                Set(spawn, "effectStateName", "CardEffectSpawnMonster");
                Set(spawn, "paramCharacterData", Make<CharacterData>(name, "subtypeKeys", new List<string> { "SubtypesData_Champion" }));
                var card = Make<CardData>("Card_" + name, "cardType", CardType.Monster, "effects", new List<CardEffectData> { spawn });
                ((List<CardData>)BattleContent.Get(all, "cardDatas")).Add(card);
                var path = new CardUpgradeTreeData.UpgradeTree();
                path.GetCardUpgrades().Add(Make<CardUpgradeData>(name + "_Upgrade"));
                var tree = Make<CardUpgradeTreeData>(name + "Tree", "upgradeTrees", new List<CardUpgradeTreeData.UpgradeTree> { path });
                champions.Add(Make<ChampionData>(name, "championCardData", card, "upgradeTree", tree));
                return (card, path.GetCardUpgrades()[0]);
            }
            var (first, firstUpgrade) = Champion("Hero");
            var (second, secondUpgrade) = Champion("Heir");
            ((List<ClassData>)BattleContent.Get(Save.GetBalanceData(), "classDatas")).Add(Make<ClassData>("Clan", "champions", champions));

            ChampionUpgradeScreen screen = null;
            BattleContent.OnScreenSceneLoad(ScreenName.ChampionUpgrade, () =>
            {
                GameObject root = BattleContent.Objects("ChampionUpgrade", new[] { new[] { typeof(ChampionUpgradeScreen) } }, scene);
                screen = (ChampionUpgradeScreen)scene[typeof(ChampionUpgradeScreen)];
                var smith = BattleContent.NewObject("Smith", root.transform).gameObject.AddComponent<MerchantCharacterUI>();
                BattleContent.Fill(smith, null, 1);
                BattleContent.Set(screen, "characterUI", smith);
                BattleContent.Set(screen, "characterData", Make<MerchantCharacterData>("Smith"));
                // The options row holds one choice item, which the screen copies for each option.
                var options = (Component)BattleContent.Get(screen, "optionsLayoutGroup");
                BattleContent.Fill(BattleContent.NewObject("Option", options.transform).gameObject.AddComponent<UpgradeCardChoiceItem>(), scene, 0);
                root.SetActive(true);
            });
            string[] Offered() => UnityEngine.Object.FindObjectsOfType<UpgradeCardChoiceItem>().Where(o => o.upgradeData != null)
                .Select(o => o.upgradeData.upgradeState.GetCardUpgradeDataId()).ToArray();
            void Upgrade()
            {
                var reward = new RewardState(Make<ChampionUpgradeRewardData>("ChampionUpgrade"), Save);
                InFrame(() => reward.GrantReward(Save, null, Find<ScreenManager>(), null, null, GrantableRewardData.Source.Map));
                Assert.True(WaitFor(() => screen != null && Find<ScreenManager>().GetScreenActive(ScreenName.ChampionUpgrade) && !LoadingScreen.IsWorking() && screen.GetDefaultGameUISelectable() != null));
            }

            CardState hero = Save.AddCardToDeck(first);
            Upgrade();
            Assert.Equal(new[] { firstUpgrade.GetID() }, Offered());
            // The player takes the upgrade and the screen closes.
            InFrame(() => screen.ApplyScreenInput(null, UnityEngine.Object.FindObjectOfType<UpgradeCardChoiceItem>().SelectableUI, InputManager.Controls.Submit));
            Assert.True(WaitFor(() => !Find<ScreenManager>().GetScreenActive(ScreenName.ChampionUpgrade) && !LoadingScreen.IsWorking()));

            // The champion is purged and another one joins the deck; the next upgrade is from its tree.
            Save.RemoveCardFromDeck(hero);
            Save.AddCardToDeck(second);
            Upgrade();
            Assert.Equal(new[] { secondUpgrade.GetID() }, Offered());
        }

        /// <summary>
        /// DraftRewardData.SelectCardRarity: a weighted roll over the tickets at or above the rarity floor, so
        /// no draft option falls below the floor and a rarity with no tickets never comes up; with no ticket
        /// at or above the floor it falls back to Common.
        /// </summary>
        [Fact]
        public void DraftRarityRollsStayAtOrAboveTheFloor()
        {
            BootRun();
            var tickets = new List<RarityTicket>
            {
                new RarityTicket { rarityType = CollectableRarity.Common, ticketValue = 60 },
                new RarityTicket { rarityType = CollectableRarity.Uncommon, ticketValue = 30 },
                new RarityTicket { rarityType = CollectableRarity.Rare, ticketValue = 0 },
            };
            var seen = new HashSet<CollectableRarity>();
            for (int i = 0; i < 200; i++)
            {
                CollectableRarity rolled = DraftRewardData.SelectCardRarity(tickets, CollectableRarity.Common);
                Assert.NotEqual(CollectableRarity.Rare, rolled);
                seen.Add(rolled);
                Assert.Equal(CollectableRarity.Uncommon, DraftRewardData.SelectCardRarity(tickets, CollectableRarity.Uncommon));
            }
            Assert.Equal(2, seen.Count);
            Assert.Equal(CollectableRarity.Common, DraftRewardData.SelectCardRarity(tickets, CollectableRarity.Rare));
        }
    }
}
