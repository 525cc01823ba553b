using System.Linq;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 24, cheats: the developer console's commands change the run; the rules under them (how the commands read
    /// their numbers, the cheat screen's DLC panel leaving the ownership check alone, the save manipulation dialog).
    /// </summary>
    public class Job24_Cheats : GameTest
    {
        private SaveManager BootWithRun()
        {
            Boot();
            UiKit.BootWithPreferences();
            SaveManager save = Find<SaveManager>();
            save.ResetSave(RunType.Class);
            return save;
        }

        [Fact]
        public void ConsoleCommandsChangeTheRunAsTyped()
        {
            SaveManager save = BootWithRun();
            save.SetGold(100);

            // "+N" adds, "-N" takes away, "N" sets; anything else changes nothing.
            var gold = new[] { ("+30", 130), ("-10", 120), ("50", 50), ("lots", 50), ("", 50), ("-80", 0) };
            foreach (var (typed, expected) in gold)
            {
                CheatManager.Command_AdjustGold(typed);
                Assert.True(expected == save.GetGold(), "gold " + typed + ": " + save.GetGold());
            }

            // Scroll sensitivity is a percentage that may not be negative.
            var scroll = new[] { ("250", 2.5f), ("-40", 2.5f), ("+120", 1.2f), ("log", 1.2f), ("fast", 1.2f) };
            foreach (var (typed, expected) in scroll)
            {
                CheatManager.Command_ScrollSensitivity(typed);
                Assert.True(Mathf.Approximately(expected, InputManager.ScrollSensitivity), "scroll " + typed + ": " + InputManager.ScrollSensitivity);
            }
        }

        [Fact]
        public void TheCheatScreensDlcPanelDoesNotMakeTheDlcOwned()
        {
            SaveManager save = BootWithRun();
            ScreenManager screens = Find<ScreenManager>();
            screens.SetScreenActive(ScreenName.Cheat, false);
            CheatScreen cheats = UiKit.Build<CheatScreen>("CheatScreen");
            DlcCheatUI dlcPanel = UiKit.Get<DlcCheatUI>(cheats, "_dlcCheatUI");
            UiKit.Set(dlcPanel, "dlc", DLC.Hellforged);
            UiKit.Set(UiKit.Get<SaveDataManipulationScreenDialog>(cheats, "_saveDataManipulationDialog"), "_allGameData", save.GetAllGameData());
            UiKit.Set(UiKit.Get<EventCheatScreenDialog>(cheats, "_eventCheatDialog"), "_eventData", ScriptableObject.CreateInstance<StoryEventPoolData>());
            cheats.gameObject.SetActive(true);
            Frames(2);
            screens.ShowScreen(ScreenName.Cheat);
            Assert.True(screens.GetScreenActive(ScreenName.Cheat));

            TMP_Text status = UiKit.Get<TMP_Text>(dlcPanel, "statusLabel");
            Assert.Equal("Off", status.text);
            var forceOn = UiKit.Get<GameUISelectableButton>(dlcPanel, "forceOnButton");
            Assert.True(cheats.ApplyScreenInput(new CoreInputControlMapping(), forceOn, InputManager.Controls.Clicked));
            Assert.Equal("On*", status.text);
            Assert.False(forceOn.interactable);

            // Its own action is listed as a button, and Submit on that button runs it.
            var saveDialog = UiKit.Get<SaveDataManipulationScreenDialog>(cheats, "_saveDataManipulationDialog");
            object action = ((System.Collections.IEnumerable)UiKit.Get<object>(cheats, "cheats")).Cast<object>().Single(c => UiKit.Get<string>(c, "label") == "Manipulate Save");
            var manipulateSave = UiKit.Get<GameUISelectableButton>(action, "button");
            Assert.NotEqual(UiKit.Get<GameUISelectableButton>(cheats, "cheatButton"), manipulateSave);
            cheats.ApplyScreenInput(new CoreInputControlMapping(), manipulateSave, InputManager.Controls.Submit);
            Assert.True(saveDialog.gameObject.activeSelf);

            // Forcing the panel on is only a label: the game still asks the platform.
            Assert.False(save.IsDlcInstalled(DLC.Hellforged));
            Assert.False(AppManager.PlatformServices.IsDlcInstalled(DLC.Hellforged));

            // Its close keys close it.
            cheats.ApplyScreenInput(new CoreInputControlMapping(), null, InputManager.Controls.Cheat);
            Assert.False(screens.GetScreenActive(ScreenName.Cheat));
            var forceOff = UiKit.Get<GameUISelectableButton>(dlcPanel, "forceOffButton");
            cheats.ApplyScreenInput(new CoreInputControlMapping(), forceOff, InputManager.Controls.Clicked);
            Assert.Equal("Off*", status.text);
            Assert.False(save.IsDlcInstalled(DLC.Hellforged));
        }

        public override void Dispose()
        {
            // The panel's forced state is static: put it back to the platform's answer.
            System.Reflection.PropertyInfo forced = typeof(DlcCheatUI).GetProperty("status", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            forced.SetValue(null, System.Enum.ToObject(forced.PropertyType, 0));
            base.Dispose();
        }

        /// <summary>A card asset as Unity loads one: its serialized fields hold their defaults.</summary>
        private static CardData Card(string name)
        {
            CardData card = ScriptableObject.CreateInstance<CardData>();
            card.name = name;
            Start.SerializedDefaults.Fill(card);
            return card;
        }

        [Fact]
        public void TheSaveDialogsAddAllCardsLeavesOneOfEachCard()
        {
            SaveManager save = BootWithRun();
            CardData strike = Card("Strike");
            CardData guard = Card("Guard");
            save.AddCardToDeck(strike);
            save.AddCardToDeck(strike);
            UiKit.Set(save.GetAllGameData(), "cardDatas", new List<CardData> { guard, null, strike });

            // The game scene's relic manager applies the run's relics to each card added.
            RelicManager relics = UiKit.Build<RelicManager>("RelicManager");
            UiKit.Set(relics, "allGameData", save.GetAllGameData());
            relics.gameObject.SetActive(true);
            SaveDataManipulationScreenDialog dialog = UiKit.Build<SaveDataManipulationScreenDialog>("SaveDialog");
            UiKit.Set(dialog, "_allGameData", save.GetAllGameData());
            dialog.gameObject.SetActive(true);
            Frames(2);
            dialog.ActionAddAllCards();

            var names = save.GetDeckState().ConvertAll(c => c.GetAssetName());
            names.Sort();
            Assert.Equal(new[] { "Guard", "Strike" }, names.ToArray());
        }
    }
}
