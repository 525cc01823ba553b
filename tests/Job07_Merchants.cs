using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Job07_Merchants : RunTest
    {
        /// <summary>
        /// Buys a good as MerchantScreen.TryPurchase/GrantGood do (the screen needs its scene's content: goods
        /// container, character, floating rewards): affordable at its Cost, granted, then paid with
        /// SaveManager.PurchaseReward at that cost.
        /// </summary>
        private bool Buy(MerchantGoodState good)
        {
            if (good.Claimed || !Save.CanAfford(good.Cost))
            {
                return false;
            }
            int cost = good.Cost;
            bool paid = false;
            good.GrantReward(Save, null, Find<ScreenManager>(), result =>
            {
                Save.PurchaseReward(good.RewardData, cost, MerchantData.Currency.Gold);
                paid = true;
            }, null, GrantableRewardData.Source.Merchant, cost);
            return paid;
        }

        /// <summary>
        /// A merchant's goods are bought at their computed costs: the next cost entry after each purchase, an
        /// owned relic's discount on all goods, rounded to 5; the gold is taken, the goods reach the run, a
        /// bought relic is sold out and a good the player can't afford is not sold.
        /// </summary>
        [Fact]
        public void GoodsAreBoughtAtTheirComputedCosts()
        {
            BootRun();
            Save.AddRelic(Job06_Rewards.Relic("Discount", nameof(RelicEffectModifyMerchantAllCosts), 0.8f));
            var card = Make<CardData>("Card_Torch");
            var relic = Job06_Rewards.Relic("Relic_Lantern");
            var cardGood = new MerchantGoodState(Make<CardRewardData>("CardTorch", "_cardData", card, "costs", new[] { 50, 75 }), Save, false);
            var relicGood = new MerchantGoodState(Make<RelicRewardData>("RelicLantern", "_relicData", relic, "costs", new[] { 25 }), Save, false);

            Assert.Equal(40, cardGood.Cost);   // 50 * 0.8
            Assert.True(Buy(cardGood));
            Assert.Equal(60, Save.GetGold());
            Assert.Equal(60, cardGood.Cost);   // second entry: 75 * 0.8
            Assert.Equal(20, relicGood.Cost);
            Assert.True(Buy(relicGood));
            Assert.Equal(40, Save.GetGold());
            Assert.True(relicGood.Claimed);
            Assert.False(Buy(relicGood));
            Assert.False(Buy(cardGood));       // 60 > 40
            Assert.Equal(40, Save.GetGold());

            Assert.Equal(new[] { card.GetID() }, Save.GetDeckState().ConvertAll(c => c.GetCardDataID()));
            Assert.Contains(Save.GetCollectedRelics(), r => r.GetRelicDataID() == relic.GetID());
            Assert.Equal(1, cardGood.NumPurchases);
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
                case "purge": return Make<PurgeRewardData>("Purge", "costs", costs);
                case "crystalPurge": return Make<CrystalPurgeRewardData>("CrystalPurge", "costs", costs);
                case "relic": return Make<RelicRewardData>("Relic", "_relicData", Job06_Rewards.Relic("R"), "costs", costs);
                case "rareCard": return Make<CardRewardData>("RareCard", "_cardData", Make<CardData>("C", "rarity", CollectableRarity.Rare));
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
