using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Job09_Deck : RunTest
    {
        private LanguageSourceData _titles;

        /// <summary>A booted run with the game scene's RelicManager, the deck screen's card titles and the cards in the game data.</summary>
        private void BootDeck(params CardData[] cards)
        {
            BootRun();
            var relics = new GameObject("RelicManager");
            relics.AddComponent<RelicManager>();
            Frames(1);
            Set(Save.GetAllGameData(), "cardDatas", new List<CardData>(cards));
            _titles = new LanguageSourceData();
            _titles.AddLanguage("English", "en");
            foreach (CardData card in cards)
            {
                _titles.AddTerm(card.GetNameKey()).Languages = new[] { card.name };
            }
            LocalizationManager.Sources.Add(_titles);
        }

        public override void Dispose()
        {
            LocalizationManager.Sources.Remove(_titles);
            base.Dispose();
        }

        private static CardData Spell(string name)
        {
            return Make<CardData>(name, "nameKey", "CardName_" + name, "cardType", CardType.Spell);
        }

        private static CardUpgradeData Upgrade(string name)
        {
            var icon = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            return Make<CardUpgradeData>(name, "upgradeIcon", icon);
        }

        private static void ApplyUpgrade(CardState card, CardUpgradeData upgrade, SaveManager save)
        {
            var state = new CardUpgradeState();
            state.Setup(upgrade);
            card.Upgrade(state, save, true);
        }

        /// <summary>
        /// Choosing cards on the deck screen, through what DeckScreen.DoCardRemoval, DoCardUpgrade and
        /// DoCardDuplication call (the screen itself needs its scene's card prefab, grid and labels): the purged
        /// card leaves the deck, the upgraded card keeps its upgrade, the duplicate is a copy with the original's
        /// upgrades, and the run save on disk holds the deck that results.
        /// </summary>
        [Fact]
        public void ChosenCardsAreRemovedUpgradedAndDuplicated()
        {
            CardData torch = Spell("Torch"), spark = Spell("Spark");
            BootDeck(torch, spark);
            CardState torchState = Save.AddCardToDeck(torch);
            CardState sparkState = Save.AddCardToDeck(spark);

            Save.RemoveCardFromDeck(sparkState);
            ApplyUpgrade(torchState, Upgrade("Upgrade_Heat"), Save);
            CardData data = Save.GetAllGameData().FindCardData(torchState.GetCardDataID());
            CardState copy = Save.AddCardToDeck(data, torchState.GetCardStateModifiers(), true, false, false, false, false);
            Save.ShowCardAddedAnimation(copy);

            Assert.Equal(2, Save.GetDeckState().Count);
            Assert.All(Save.GetDeckState(), c => Assert.Equal(torch.GetID(), c.GetCardDataID()));
            Assert.All(Save.GetDeckState(), c => Assert.Equal(new[] { "Upgrade_Heat" }, c.GetCardStateModifiers().GetCardUpgrades().Select(u => u.GetAssetName())));

            InFrame(() => Save.Save());
            SaveData saved = ScriptableObject.CreateInstance<SaveData>();
            JsonUtility.FromJsonOverwrite(SavedRunJson(), saved);
            Assert.Equal(2, saved.GetDeckState().Count);
            Assert.All(saved.GetDeckState(), c => Assert.Equal(torch.GetID(), c.GetCardDataID()));
            Assert.All(saved.GetDeckState(), c => Assert.Single(c.GetCardStateModifiers().GetCardUpgrades()));
        }

        /// <summary>
        /// The list the deck screen shows for its mode (DeckScreen.GetCardsSorted, reached by reflection since the
        /// screen can't initialize without its scene): enabled cards first, then by title, then more upgrades
        /// first; when applying an upgrade that is not from an event, a card whose upgrade slots are full stays
        /// listed but disabled (NoSlots) and goes last.
        /// </summary>
        [Fact]
        public void DeckScreenSortsAndFiltersForItsMode()
        {
            CardData axe = Spell("Axe"), bolt = Spell("Bolt"), cure = Spell("Cure");
            BootDeck(axe, bolt, cure);
            CardUpgradeData up1 = Upgrade("Up1"), up2 = Upgrade("Up2");
            Save.AddCardToDeck(cure);
            Save.AddCardToDeck(bolt);
            CardState axeOne = Save.AddCardToDeck(axe);
            CardState axeTwo = Save.AddCardToDeck(axe);
            Save.AddCardToDeck(axe);
            ApplyUpgrade(axeOne, up1, Save);
            ApplyUpgrade(axeTwo, up1, Save);
            ApplyUpgrade(axeTwo, up2, Save);

            var cases = new (DeckScreen.Mode mode, GrantableRewardData.Source source, string[] expected)[]
            {
                (DeckScreen.Mode.Deck, GrantableRewardData.Source.Map, new[] { "Axe 2", "Axe 1", "Axe 0", "Bolt 0", "Cure 0" }),
                (DeckScreen.Mode.ApplyUpgrade, GrantableRewardData.Source.Map, new[] { "Axe 1", "Axe 0", "Bolt 0", "Cure 0", "Axe 2 NoSlots" }),
                (DeckScreen.Mode.ApplyUpgrade, GrantableRewardData.Source.Event, new[] { "Axe 2", "Axe 1", "Axe 0", "Bolt 0", "Cure 0" }),
            };
            foreach (var c in cases)
            {
                var go = new GameObject("DeckScreen");
                go.SetActive(false);
                DeckScreen screen = go.AddComponent<DeckScreen>();
                Start.SerializedDefaults.Fill(screen);
                Set(screen, "mode", c.mode);
                Set(screen, "rewardSource", c.source);
                Set(screen, "cardTypeFilter", CardType.Invalid);
                Set(screen, "saveManager", Save);
                Set(screen, "relicManager", Find<RelicManager>());
                Set(screen, "screenManager", Find<ScreenManager>());
                Set(screen, "allGameData", Save.GetAllGameData());
                var sorted = (List<CardState>)typeof(DeckScreen).GetMethod("GetCardsSorted", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, null);
                string[] shown = sorted.Select(s => s.GetTitle() + " " + s.GetCardStateModifiers().GetCardUpgrades().Count
                    + (s.IsCurrentlyDisabled() ? " " + s.CurrentDisabledReason : "")).ToArray();
                Assert.True(c.expected.SequenceEqual(shown), c.mode + " from " + c.source + ": " + string.Join(", ", shown));
            }
        }
    }
}
