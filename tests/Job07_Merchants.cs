using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Job07_Merchants : RunTest
    {
        /// <summary>
        /// The merchant's screen content as its prefab holds it: the character, the goods container with one good
        /// (its reward view with the card frame, its buy button) that the screen copies for each good.
        /// </summary>
        private static GameObject ContentPrefab()
        {
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var content = BattleContent.NewObject("MerchantContent", prefabs.transform).gameObject.AddComponent<MerchantScreenContent>();
            var character = BattleContent.NewObject("Character", content.transform).gameObject.AddComponent<MerchantCharacterUI>();
            BattleContent.Fill(character, null, 1);
            BattleContent.Set(content, "character", character);
            BattleContent.Fill(content, null, 0);
            BattleContent.Fill(BattleContent.NewObject("Good", content.GoodsContainer.transform).gameObject.AddComponent<MerchantGoodDetailsUI>(), null, 0);
            return content.gameObject;
        }

        /// <summary>
        /// A merchant's goods are bought through its screen at their computed costs: the next cost entry after each
        /// purchase, an owned relic's discount on all goods, rounded to 5; the gold is taken, the goods reach the
        /// run, a bought relic is sold out and a good the player can't afford is not sold.
        /// </summary>
        [Fact]
        public void GoodsAreBoughtAtTheirComputedCosts()
        {
            BootRun();
            BattleContent.Content = Save.GetAllGameData();
            var scene = new Dictionary<Type, Component>();
            BattleContent.AddBootManagers(scene, BattleContent.Asset<StatusEffectsData>("StatusEffects"));
            Save.AddRelic(Job06_Rewards.Relic("Discount", nameof(RelicEffectModifyMerchantAllCosts), 0.8f));
            var card = Make<CardData>("Card_Torch");
            var relic = Job06_Rewards.Relic("Relic_Lantern");
            var cardGood = Make<CardRewardData>("CardTorch", "_cardData", card, "costs", new[] { 50, 75 });
            var relicGood = Make<RelicRewardData>("RelicLantern", "_relicData", relic, "costs", new[] { 25 });
            var merchant = Make<MerchantData>("Merchant", "merchantScreenContentPrefab", ContentPrefab(), "characterData", Make<MerchantCharacterData>("Vendor"));
            foreach (GrantableRewardData good in new GrantableRewardData[] { cardGood, relicGood })
            {
                ((IList<MerchantRewardData>)BattleContent.Get(merchant, "rewards")).Add(BattleContent.Set(new MerchantRewardData(), "rewardData", good));
            }
            // The run moves on to the stretch with the merchant, whose goods it stocks.
            var stretch = new NodeState();
            stretch.mapNodes.Add(new NodeState.BranchGroup());
            stretch.mapNodes[0].Add(merchant);
            Set(Save.GetRunState(), "nodes", new List<NodeState> { stretch });
            Save.AdvanceToNextNode();

            MerchantScreen screen = null;
            BattleContent.OnScreenSceneLoad(ScreenName.Merchant, () =>
            {
                GameObject root = BattleContent.Objects("Merchant", new[] { new[] { typeof(MerchantScreen) } }, scene);
                screen = (MerchantScreen)scene[typeof(MerchantScreen)];
                root.SetActive(true);
            });
            // The player clicks the merchant's node on the map.
            InFrame(() => merchant.TriggerNode(new RewardState.Location(0, 0, 0), Save, Find<ScreenManager>()));
            Assert.True(WaitFor(() => Goods().Length == 2), "the merchant's goods were not shown");
            MerchantGoodUIBase Good(GrantableRewardData data) => Goods().Single(g => g.GoodState.RewardData == data);
            void Submit(GrantableRewardData data) => InFrame(() => screen.ApplyScreenInput(null, Good(data).SelectableUI, InputManager.Controls.Submit));

            Assert.Equal(40, Good(cardGood).GoodState.Cost);   // 50 * 0.8
            Submit(cardGood);
            Assert.Equal(60, Save.GetGold());
            Assert.Equal(60, Good(cardGood).GoodState.Cost);   // second entry: 75 * 0.8
            Assert.Equal(20, Good(relicGood).GoodState.Cost);
            Submit(relicGood);
            Assert.Equal(40, Save.GetGold());
            Assert.True(Good(relicGood).Claimed);
            Submit(relicGood);
            Submit(cardGood);                                  // 60 > 40
            Assert.Equal(40, Save.GetGold());

            Assert.Equal(new[] { card.GetID() }, Save.GetDeckState().ConvertAll(c => c.GetCardDataID()));
            Assert.Contains(Save.GetCollectedRelics(), r => r.GetRelicDataID() == relic.GetID());
            Assert.Equal(1, Good(cardGood).GoodState.NumPurchases);
        }

        private static MerchantGoodUIBase[] Goods()
        {
            return UnityEngine.Object.FindObjectsOfType<MerchantGoodDetailsUI>().Where(g => g.GoodState != null).ToArray<MerchantGoodUIBase>();
        }

        /// <summary>
        /// MerchantGoodState.Cost: the cost entry for the purchase count (the last one once they run out), times
        /// the multipliers of the merchant relic effects whose reward type is the good's type or a base class of it
        /// (none: every good), rounded up, floored at 0 and rounded to a multiple of 5; a card good without a cost
        /// entry takes the rarity's draft cost range, rounded to 5.
        /// </summary>
        [Fact]
        public void MerchantCostsFollowPurchasesDiscountsAndRounding()
        {
            BootRun();
            Set(Save.GetBalanceData(), "draftCosts", new[] { DraftCost(RewardType.Card, CollectableRarity.Rare, 47), DraftCost(RewardType.Card, CollectableRarity.Uncommon, 48) });
            var cases = new (string good, int[] costs, int purchases, (string effect, float value)[] relics, int expected)[]
            {
                ("card", new[] { 50, 75 }, 3, new (string, float)[0], 75),
                ("card", new int[0], 0, new (string, float)[0], 0),
                ("card", new[] { 45 }, 0, new[] { ("RelicEffectModifyMerchantAllCosts", 0.9f) }, 40),          // 40.5 -> 41 -> 40
                ("crystalPurge", new[] { 80 }, 0, new[] { ("RelicEffectModifyMerchantPurgeCosts", 0.5f) }, 40),
                ("relic", new[] { 100 }, 0, new[] { ("RelicEffectModifyMerchantBlessingCosts", 1.5f), ("RelicEffectModifyMerchantPurgeCosts", 0.5f) }, 150),
                ("uncommonCard", null, 0, new (string, float)[0], 50),
            };
            foreach (var c in cases)
            {
                InFrame(() => Save.ResetSave(RunType.Class));
                foreach (var (effect, value) in c.relics)
                {
                    Save.AddRelic(Job06_Rewards.Relic(effect, effect, value));
                }
                var good = new MerchantGoodState(Good(c.good, c.costs), Save, false);
                for (int i = 0; i < c.purchases; i++)
                {
                    good.ClaimReward();
                }
                Assert.True(c.expected == good.Cost, $"{c.good} [{string.Join(",", c.costs ?? new int[0])}] after {c.purchases} with {c.relics.Length} relics: expected {c.expected}, got {good.Cost}");
            }
        }

        private static GrantableRewardData Good(string kind, int[] costs)
        {
            switch (kind)
            {
                case "crystalPurge": return Make<CrystalPurgeRewardData>("CrystalPurge", "costs", costs);
                case "relic": return Make<RelicRewardData>("Relic", "_relicData", Job06_Rewards.Relic("R"), "costs", costs);
                case "uncommonCard": return Make<CardRewardData>("UncommonCard", "_cardData", Make<CardData>("C", "rarity", CollectableRarity.Uncommon));
                default: return Make<CardRewardData>("Card", "_cardData", Make<CardData>("C"), "costs", costs);
            }
        }

        private static BalanceData.DraftCost DraftCost(RewardType type, CollectableRarity rarity, int cost)
        {
            var draftCost = new BalanceData.DraftCost();
            Set(draftCost, "rewardType", type);
            Set(draftCost, "rarity", rarity);
            Set(draftCost, "costRange", new Vector2Int(cost, cost));
            Set(draftCost, "crystalsRange", new Vector2Int(cost, cost));
            return draftCost;
        }
    }
}
