using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Job10_RunEnd : RunTest
    {
        private ClassData _main, _sub;
        private int _nodes;

        /// <summary>The run save SaveManager works on (to record the battles a played run would have).</summary>
        private SaveData RunSave => (SaveData)typeof(SaveManager).GetProperty("ActiveSaveData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Save);

        private static ClassData Clan(string name, MetagameSaveData.TrackedValue unlockCondition = MetagameSaveData.TrackedValue.None, int unlockParam = 0, LansaLix.DLC dlc = LansaLix.DLC.None)
        {
            var champion = Make<ChampionData>(name + "_Champion", "championCardData", Make<CardData>(name + "_ChampionCard"));
            var alternate = Make<ChampionData>(name + "_Alternate", "championCardData", Make<CardData>(name + "_AlternateCard"),
                "championIcon", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
            return Make<ClassData>(name, "champions", new List<ChampionData> { champion, alternate },
                "classUnlockCondition", unlockCondition, "classUnlockParam", unlockParam, "requiredDlc", dlc);
        }

        /// <summary>
        /// A class run of the given number of battles, each scored 100 more than the one before: a main and a sub
        /// clan, levels 2 and 3 costing 200 and 300 XP, the sub clan earning half the XP, a covenant for
        /// challenge level 1.
        /// </summary>
        private void BootClassRun(int battles, params ClassData[] moreClans)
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
            Set(all, "covenantDatas", new List<CovenantData> { Make<CovenantData>("Covenant1", "ascensionLevel", 1) });
            Set(all, "challengeCovenantDisplayData", Make<ChallengeCovenantDisplayData>("CovenantDisplay"));
            Set(balance, "xpRequiredPerClassLevel", new List<int> { 0, 0, 200, 300 });
            Set(balance, "subClanXpFactor", 0.5f);
            Set(balance, "initialStarterDeck", Make<CardSetBuilder>("StarterDeck"));
            Set(balance.GetScoringData(), "scoresPerLevelCompleted", Enumerable.Range(1, Math.Max(battles, 1)).Select(i => 100f * i).ToArray());

            var runData = Make<RunData>("RunData");
            var distances = (Malee.ReorderableArray<NodeDistanceData>)typeof(RunData).GetField("nodeDistanceData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(runData);
            for (int i = 0; i < battles; i++)
            {
                var distance = new NodeDistanceData();
                Start.SerializedDefaults.Fill(distance);
                Set(distance, "battleDatas", new List<ScenarioData> { Make<ScenarioData>("Battle" + i) });
                distances.Add(distance);
            }
            Set(balance, "primaryRunData", runData);
            Set(balance, "ftueRunData", runData);
            _nodes = battles;
            NewClassRun();
        }

        /// <summary>A new run of the two clans on the run data set up by BootClassRun.</summary>
        private void NewClassRun()
        {
            var nodes = new List<NodeState>();
            for (int i = 0; i < _nodes; i++)
            {
                nodes.Add(new NodeState { scenarioIndex = 0 });
            }
            InFrame(() => Save.ResetSave(RunType.Class));
            var conditions = new StartingConditions();
            conditions.SetMainClass(_main.GetID(), 1);
            conditions.SetSubclass(_sub.GetID(), 1);
            Save.LoadClassesFromStartingConditions(conditions);
            Set(RunSave.GetRunState(), "nodes", nodes);
            Save.SetGameSequence(SaveData.GameSequence.BattlePostCombatRewards);
        }

        private void WinBattles(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunSave.RecordBattleComplete(i, 0, 5, 5, ScenarioDifficulty.Normal, Save.GetAllGameData());
            }
        }

        private MetagameSaveData SavedMetagame()
        {
            Assert.True(WaitFor(() => !LansaLix.Loading.LoadingScreen.IsWorking()));
            var metagame = new MetagameSaveData();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(SaveManager.GetMetagameSavePath("metagameSave")), metagame);
            return metagame;
        }

        /// <summary>
        /// A won run ends as GameStateManager.EndGame and the game over screen's finish (GameStateManager.FinishRun)
        /// end it (the screens need their scenes): the score of the battles becomes class XP (half for the sub
        /// clan) and class levels, the win and the next covenant rank are tracked, the new covenant waits as an
        /// unlock to show, the metagame save on disk holds it all and a fresh run replaces the ended one.
        /// </summary>
        [Fact]
        public void AWonRunBringsXpLevelsAndCovenantRankToTheMetagameSave()
        {
            BootClassRun(2);
            WinBattles(2);
            Assert.Equal(300, Save.GetScore()); // 100 + 200
            Assert.Equal(SaveManager.VictoryType.Standard, Save.GetVictoryType());

            var gameState = Find<GameStateManager>();
            InFrame(() => gameState.EndGame());
            Assert.Equal(SaveData.GameSequence.GameOver, Save.GetGameSequence());
            List<MetagameSaveData.UnlockedFeatureData> unlocks = Save.GetMetagameSave().GetAndClearPendingUnlocks();
            Assert.Equal(new[] { MetagameSaveData.UnlockedFeature.Covenant }, unlocks.Select(u => u.feature));
            Assert.Single(UnlockScreen.GetFeatureUnlockItems(Save.GetAllGameData(), unlocks));

            InFrame(() => gameState.FinishRun());
            Assert.False(Save.HasMainClass());
            MetagameSaveData saved = SavedMetagame();
            Assert.Equal(2, saved.GetLevel(_main.GetID()));   // level 1 + 300 XP: level 2 costs 200
            Assert.Equal(100, saved.GetXP(_main.GetID()));
            Assert.Equal(1, saved.GetLevel(_sub.GetID()));    // 150 XP, short of 200
            Assert.Equal(150, saved.GetXP(_sub.GetID()));
            Assert.Equal(1, saved.GetMainClassWins(_main.GetID()));
            Assert.Equal(1, saved.GetMaxAscensionLevel());
        }

        /// <summary>
        /// Score events and battle scores: SaveData.RecordBattleComplete picks the event from the difficulty and
        /// whether the pyre lost HP between the battle's checkpoints (RecordBattleLost: the loss event);
        /// ScoringData.CalculateBattleScore takes the distance's score (the last one past the table), loses the
        /// HP percentage (capped, never negative), gains the early-victory percentage and the trial bonus; a loss
        /// scores half the capped loss percentage plus the share of the boss's HP taken; SaveData.GetScore adds
        /// the gold score (multiplier of the distance, capped).
        /// </summary>
        [Fact]
        public void BattleScoresFollowTheScoreEvents()
        {
            BootRun();
            ScoringData scoring = Make<ScoringData>("Scoring", "scoresPerLevelCompleted", new[] { 100f, 200f },
                "scoresPerCoinsPerLevelCompleted", new[] { 0.5f, 1f }, "scoresPerCrystalsPerLevelCompleted", new[] { 0f },
                "maxCoinScore", 40, "pctPerTurnBossEarlyWin", 0.05f, "pctTrialEnabled", 1.5f, "pctHpLoss", 0.05f, "maxPctLoss", 0.3f);

            var events = new (ScenarioDifficulty difficulty, int hpBefore, int hpAfter, bool won, ScoreEvent expected, int healthLost)[]
            {
                (ScenarioDifficulty.Normal, 40, 40, true, ScoreEvent.NormalBattleNoDamage, 0),
                (ScenarioDifficulty.Hard, 40, 32, true, ScoreEvent.HardBattleWithDamage, 8),
                (ScenarioDifficulty.Boss, 40, 39, true, ScoreEvent.BossBattleWithDamage, 1),
                (ScenarioDifficulty.Boss, 40, 40, true, ScoreEvent.BossBattleNoDamage, 0),
                (ScenarioDifficulty.Hard, 40, 30, false, ScoreEvent.HardBattleLoss, 0),
            };
            foreach (var e in events)
            {
                SaveData run = ScriptableObject.CreateInstance<SaveData>();
                run.SetMaxTowerHP(50);
                run.SetTowerHP(e.hpBefore);
                run.SetGameSequence(SaveData.GameSequence.BattleIntro);
                run.SetTowerHP(e.hpAfter);
                run.SetGameSequence(SaveData.GameSequence.BattlePostCombatRewards);
                if (e.won)
                {
                    run.RecordBattleComplete(0, 0, 3, 5, e.difficulty, Save.GetAllGameData());
                }
                else
                {
                    run.RecordBattleLost(0, 0, 3, 5, 0.5f, e.difficulty, Save.GetAllGameData());
                }
                CompletedBattleRecord record = run.GetBattleRecord(0);
                Assert.True(e.expected == record.scoreEvent && e.healthLost == record.healthLost, $"{e.difficulty} {e.hpBefore}->{e.hpAfter}: {record.scoreEvent}, lost {record.healthLost}");
                Assert.Equal(e.won, record.WonBattle());
            }

            var scores = new (CompletedBattleRecord record, int expected)[]
            {
                (Won(0, 0, 5, 5), 100),
                (Won(0, 4, 5, 5), 80),      // 4 HP at 5% = 20% lost
                (Won(0, 10, 5, 5), 70),     // 50% capped at 30%
                (Won(0, -3, 5, 5), 100),
                (Won(0, 0, 6, 10), 120),    // 4 turns early at 5%
                (Won(7, 0, 5, 5), 200),     // past the table: its last score
                (Won(0, 0, 5, 5, "Trial"), 150),
                (Lost(1, 0.5f), 45),        // 200 * 0.3 / 2 = 30, + 50% of 30
                (Lost(1, 0.5f, "Trial"), 60),
                (Lost(1, 1f), 30),
            };
            foreach (var c in scores)
            {
                Assert.Equal(c.expected, Mathf.RoundToInt(scoring.CalculateBattleScore(c.record)));
            }

            Set(Save.GetBalanceData(), "scoreEventData", scoring);
            var cases = new (int gold, int distance, int expected)[] { (30, 0, 100 + 15), (30, 1, 100 + 30), (90, 1, 100 + 40), (30, 9, 100 + 30) };
            foreach (var c in cases)
            {
                SaveData run = ScriptableObject.CreateInstance<SaveData>();
                Start.SerializedDefaults.Fill(run);
                Set(run.GetRunState(), "nodes", new List<NodeState> { new NodeState(), new NodeState() });
                run.GetRunState().SetDistance(c.distance);
                run.SetGold(c.gold);
                run.RecordBattleComplete(0, 0, 5, 5, ScenarioDifficulty.Normal, Save.GetAllGameData());
                Assert.True(c.expected == run.GetScore(Save.GetBalanceData()), $"{c.gold} gold at {c.distance}: {run.GetScore(Save.GetBalanceData())}");
            }
        }

        private static CompletedBattleRecord Won(int index, int healthLost, int turnsLasted, int totalTurns, string trial = null)
        {
            return new CompletedBattleRecord { battleIndex = index, scoreEvent = ScoreEvent.NormalBattleWithDamage, healthLost = healthLost, turnsLasted = turnsLasted, totalTurns = totalTurns, trialID = trial };
        }

        private static CompletedBattleRecord Lost(int index, float bossHPRemaining, string trial = null)
        {
            return new CompletedBattleRecord { battleIndex = index, scoreEvent = ScoreEvent.BossBattleLoss, bossHPRemaining = bossHPRemaining, trialID = trial };
        }

        /// <summary>
        /// SaveManager.AddXPToClass with BalanceData's level table (index N: the XP from level N-1 to N): XP is
        /// scaled by the clan's factor and rounded, spent level by level while it covers the next level's cost,
        /// and dropped at the maximum level; the XP still needed for the next and the maximum level follow.
        /// </summary>
        [Fact]
        public void ClassXpRaisesLevelsAtTheThresholds()
        {
            BootClassRun(1);
            BalanceData balance = Save.GetBalanceData();
            Set(balance, "xpRequiredPerClassLevel", new List<int> { 0, 100, 200, 300 });
            Set(balance, "subClanXpFactor", 0.5f);
            var cases = new (int level, int xp, int add, bool main, int expectedLevel, int expectedXp)[]
            {
                (1, 0, 150, true, 1, 150), (1, 150, 100, true, 2, 50), (1, 0, 500, true, 3, 0), (1, 0, 1000, true, 3, 0),
                (1, 0, 450, false, 2, 25), (1, 0, 6, false, 1, 3), (3, 0, 100, true, 3, 0), (0, 0, 100, true, 1, 0),
                (0, 50, 260, true, 2, 10),
            };
            foreach (var c in cases)
            {
                Save.GetMetagameSave().SetLevelAndXP("Clan", c.level, c.xp);
                Save.AddXPToClass("Clan", c.add, c.main);
                Assert.True(c.expectedLevel == Save.GetClassLevel("Clan") && c.expectedXp == Save.GetClassXP("Clan"),
                    $"level {c.level} {c.xp} XP + {c.add} ({(c.main ? "main" : "sub")}): level {Save.GetClassLevel("Clan")} {Save.GetClassXP("Clan")} XP");
            }
            Assert.Equal(450, balance.GetXPRequiredForMaxClassLevel(1, 50));
            Assert.Equal(0, balance.GetXPRequiredForMaxClassLevel(2, 400));
            Assert.Equal(200, balance.GetXPRequiredForNextClassLevel(1));
            Assert.Equal(0, balance.GetXPRequiredForNextClassLevel(3));
            Assert.Equal(3, balance.GetMaximumClassLevel());
        }

        /// <summary>
        /// Unlock rules: a locked clan unlocks once its tracked value (counted only in runs that give XP) or the
        /// covenant rank reaches its parameter, once, with a pending unlock to show, and never while its DLC is
        /// missing; a clan level-up shows the clan's cards and relics unlocking above the old level up to the new one, and
        /// the alternate champion at its level; a card is unlocked once its clan's level reaches its unlock level.
        /// </summary>
        [Fact]
        public void ClansAndCardsUnlockByTheirRules()
        {
            ClassData spells = Clan("Clan_Spells", MetagameSaveData.TrackedValue.PlaySpells, 3);
            ClassData covenant = Clan("Clan_Covenant", MetagameSaveData.TrackedValue.CovenantLevel, 2);
            ClassData dlc = Clan("Clan_Dlc", MetagameSaveData.TrackedValue.PlaySpells, 1, LansaLix.DLC.Hellforged);
            BootClassRun(1, spells, covenant, dlc);
            MetagameSaveData metagame = Save.GetMetagameSave();
            Save.GetMetagameSave().GetAndClearPendingUnlocks();

            var steps = new (Action act, string[] unlocked)[]
            {
                (() => metagame.IncrementTrackedValue(RunType.Class, MetagameSaveData.TrackedValue.PlaySpells), new string[0]),
                (() => metagame.IncrementTrackedValue(RunType.Daily, MetagameSaveData.TrackedValue.PlaySpells), new string[0]),
                (() => metagame.IncrementTrackedValue(RunType.Class, MetagameSaveData.TrackedValue.PlaySpells), new string[0]),
                (() => metagame.IncrementTrackedValue(RunType.Class, MetagameSaveData.TrackedValue.PlaySpells), new[] { "Clan_Spells" }),
                (() => metagame.IncrementTrackedValue(RunType.Class, MetagameSaveData.TrackedValue.PlaySpells), new string[0]),
                (() => metagame.IncreaseMaxAscensionLevel(), new string[0]),
                (() => metagame.IncreaseMaxAscensionLevel(), new[] { "Clan_Covenant" }),
            };
            foreach (var step in steps)
            {
                step.act();
                Save.CheckForNewlyUnlockedClasses();
                string[] unlocked = Save.GetAndClearPendingUnlocks().Where(u => u.feature == MetagameSaveData.UnlockedFeature.Class)
                    .Select(u => Save.GetAllGameData().FindClassData(u.dataId).name).ToArray();
                Assert.Equal(step.unlocked, unlocked);
            }
            Assert.True(Save.IsUnlocked(spells) && Save.IsUnlocked(covenant) && Save.IsUnlocked(_main));
            Assert.False(Save.IsUnlocked(dlc));

            var cards = new List<CardData>();
            foreach (int level in new[] { 1, 2, 3, 4 })
            {
                cards.Add(Make<CardData>("Card_Level" + level, "linkedClass", _main, "unlockLevel", level));
            }
            cards.Add(Make<CardData>("Card_OtherClan", "linkedClass", _sub, "unlockLevel", 3));
            Set(Save.GetAllGameData(), "cardDatas", cards);
            Set(Save.GetAllGameData(), "collectableRelicDatas", new List<CollectableRelicData> { Make<CollectableRelicData>("Relic_Level3", "linkedClass", _main, "unlockLevel", 3) });
            var levelUps = new (int level, string[] unlocks)[]
            {
                (2, new[] { "Card_Level2" }), (3, new[] { "Card_Level3", "Relic_Level3" }), (4, new[] { "Card_Level4" }), (5, new[] { "Alternate champion" }),
            };
            foreach (var up in levelUps)
            {
                string[] shown = UnlockScreen.GetClanLevelUpUnlockItems(Save, _main, up.level)
                    .Select(u => u.unlockedCardData != null ? u.unlockedCardData.name : u.unlockedRelicData != null ? u.unlockedRelicData.name : u.unlockedFeatureData.sprite == _main.GetChampionData(1).championIcon ? "Alternate champion" : "?").ToArray();
                Assert.Equal(up.unlocks, shown);
            }
            metagame.SetLevelAndXP(_main.GetID(), 3, 0);
            Assert.Equal(new[] { true, true, true, false }, cards.Take(4).Select(c => Save.IsUnlocked(c)));
        }

        /// <summary>
        /// Covenant rank and win streaks as SaveManager.TrackRunResults keeps them: a win at the highest
        /// covenant rank reached raises it by one (a new covenant to show), a win at any other rank does not;
        /// the rank stops at 25, a win there is stored as 26 and unlocks the single-player challenges once; wins
        /// extend the streak of their rank's bucket (1, 10, 20, 25) and keep the best, a loss resets the streak.
        /// </summary>
        [Fact]
        public void CovenantRankAndWinStreaksFollowTheRunsPlayed()
        {
            BootClassRun(1);
            MetagameSaveData metagame = Save.GetMetagameSave();
            var runs = new (int level, bool won, int maxRank, int streak10, int best10, string unlock)[]
            {
                (0, true, 1, 0, 0, "Covenant"),
                (0, true, 1, 0, 0, null),
                (1, true, 2, 0, 0, null),
                (14, true, 2, 1, 1, null),
                (12, true, 2, 2, 2, null),
                (11, false, 2, 0, 2, null),
                (10, true, 2, 1, 2, null),
            };
            foreach (var run in runs)
            {
                NewClassRun();
                Save.SetAscensionLevel(run.level);
                if (run.won)
                {
                    WinBattles(1);
                }
                Save.TrackRunResults();
                string unlock = RankUnlocks();
                string got = $"rank {metagame.GetMaxAscensionLevel()}, streak {metagame.GetCurrentWinStreakForLevel(10)?.length ?? 0}, best {metagame.GetBestWinStreakForLevel(10)?.length ?? 0}, unlock {unlock}";
                Assert.True($"rank {run.maxRank}, streak {run.streak10}, best {run.best10}, unlock {run.unlock}" == got, $"level {run.level} won {run.won}: {got}");
            }

            while (metagame.GetMaxAscensionLevel() < MetagameSaveData.MAX_ASCENSION_LEVEL)
            {
                metagame.IncreaseMaxAscensionLevel();
            }
            foreach (string expectedUnlock in new[] { "SpChallenges", "" })
            {
                NewClassRun();
                Save.SetAscensionLevel(25);
                WinBattles(1);
                Save.TrackRunResults();
                Assert.Equal(25, metagame.GetMaxAscensionLevel());
                Assert.Equal(26, metagame.GetMaxAscensionLevel(true));
                Assert.Equal(expectedUnlock, RankUnlocks());
            }
        }

        private string RankUnlocks()
        {
            return string.Join(",", Save.GetAndClearPendingUnlocks().Select(u => u.feature)
                .Where(f => f == MetagameSaveData.UnlockedFeature.Covenant || f == MetagameSaveData.UnlockedFeature.SpChallenges));
        }
    }
}
