using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Ink.Runtime;
using LansaLix;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Job08_Story : RunTest
    {
        /// <summary>The story event screen's part as IInkReader (StoryEventScreen needs its scene's text and buttons).</summary>
        private sealed class Reader : IInkReader
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<string> Speakers = new List<string>();
            public List<StoryChoiceData> Choices;
            public bool Finished;

            public void OnContentReady(string line, StoryCharacterData speaker, List<string> tags, List<Choice> choices)
            {
                Lines.Add(line);
                Speakers.Add(speaker?.characterId);
                Find<StoryManager>().InkWriter.AdvanceStory();
            }

            public void OnChoicesPresented(List<StoryChoiceData> choices)
            {
                Choices = choices;
            }

            public void OnStoryFinished(List<RewardData> pendingRewards)
            {
                Finished = true;
            }
        }

        private const string Story = @"{
  ""variables"": { ""paid"": false },
  ""knots"": {
    ""Event_Shrine"": {
      ""content"": [ ""GUIDE: Welcome: traveller."", ""The shrine glows."" ],
      ""choices"": [
        { ""text"": ""Pray"", ""divert"": ""Event_Shrine_Pray"" },
        { ""text"": ""Pay"", ""divert"": ""Event_Shrine_Pay"" }
      ]
    },
    ""Event_Shrine_Pray"": { ""content"": [ "">>>GIVE_REWARD: Gold30"", ""Coins fall."" ] },
    ""Event_Shrine_Pay"": { ""content"": [ "">>>TAKE_GOLD: 20"", { ""set"": { ""paid"": true } }, ""You pay."" ] },
    ""Event_Fork"": {
      ""content"": [ ""A fork in the road."" ],
      ""choices"": [ { ""text"": ""Left"", ""divert"": ""Event_Fork_Left"" } ]
    },
    ""Event_Fork_Left"": { ""choices"": [ { ""text"": ""Walk on"", ""divert"": ""Event_Fork_End"" } ] },
    ""Event_Fork_End"": { ""content"": [ ""You arrive."" ] },
    ""Event_Commands"": {
      ""content"": [
        ""Note: the floor is cold."",
        "">>>NO_SUCH_COMMAND: 5"",
        "">>>TAKE_GOLD : 15 , ignored"",
        "">>>TAKE_GOLD: lots"",
        "">>>GIVE_REWARD"",
        "">>>GIVE_REWARD: gold30"",
        "">>>REMOVE_CARD: Card_Torch"",
        "">>>REMOVE_CARD: Card_Unknown"",
        "">>>REMOVE_RELIC: Relic_Lantern"",
        "">>>TRIGGER_ACHIEVEMENT: NotAnAchievement"",
        ""End.""
      ]
    }
  }
}";

        private LanguageSourceData _texts;

        private StoryEventData Event(string knot)
        {
            return Make<StoryEventData>(knot, "storyId", knot, "knotName", knot);
        }

        /// <summary>
        /// Sets up what the story event screen's scene holds: the authored story rewards, the story's characters,
        /// the event screen being open (unless the test opens it as the game does), and the card animator resuming
        /// the story once a reward's card upgrades have played (none here).
        /// </summary>
        private StoryManager OpenStoryEvent(bool screenOpen = true)
        {
            BootRun(Story);
            AllGameData all = Save.GetAllGameData();
            Set(all, "storyRewardList", Make<RewardDataList>("StoryRewards", "Rewards", new List<RewardData> { null, Make<GoldRewardData>("Gold30", "_amount", 30) }));
            Set(all, "storyCharacterDatas", new List<StoryCharacterData> { Make<StoryCharacterData>("Guide", "characterId", "GUIDE") });
            Set(all, "cardDatas", new List<CardData> { Make<CardData>("Card_Torch", "nameKey", "CardName_Torch") });
            _texts = new LanguageSourceData();
            _texts.AddLanguage("English", "en");
            foreach (var (term, text) in new[] {
                ("EventChoice_Event_Shrine_Pray", "Pray at the shrine"), ("EventChoice_Pay", "Pay the keeper"),
                ("EventChoice_Event_Shrine_Pray_Optional", "{Coin:23} and {Card: Card_Torch}{DeckReward:Any}"),
                ("StoryReward_GetCoins", "{[codeint0]} gold"), ("CardName_Torch", "Torch") })
            {
                _texts.AddTerm(term).Languages = new[] { text };
            }
            LocalizationManager.Sources.Add(_texts);
            if (screenOpen)
            {
                Find<ScreenManager>().SetScreenActive(ScreenName.StoryEvent, true);
            }
            CardAnimator.DoRecentCardUpgradeAnimations.AddListener(PlayNoUpgrades);
            return Find<StoryManager>();
        }

        private static void PlayNoUpgrades(Action done, HandUI hand)
        {
            done?.Invoke();
        }

        public override void Dispose()
        {
            CardAnimator.DoRecentCardUpgradeAnimations.RemoveListener(PlayNoUpgrades);
            LocalizationManager.Sources.Remove(_texts);
            base.Dispose();
        }

        /// <summary>
        /// A story event walks its knot on the Ink stand-in: lines with their speaker, then the choices with their
        /// texts and reward previews (gold shown as it will be granted); the chosen choice is recorded as seen in the metagame save, its reward command grants the authored gold
        /// reward into the run, and the story's state is kept in the run save when it finishes.
        /// </summary>
        [Fact]
        public void ChoosingAStoryChoiceGrantsItsReward()
        {
            StoryManager story = OpenStoryEvent();
            var reader = new Reader();
            story.InkWriter.BeginStory(Event("Event_Shrine"), reader);

            Assert.Equal(new[] { "Welcome: traveller.", "The shrine glows." }, reader.Lines);
            Assert.Equal(new[] { "GUIDE", null }, reader.Speakers);
            Assert.Equal(new[] { "Pray at the shrine", "Pay the keeper" }, reader.Choices.Select(c => c.choice.text));
            Assert.Equal("25 gold and Torch", reader.Choices[0].choice.optionalText);
            Assert.Equal(new[] { StoryChoiceData.PreviewType.Coin, StoryChoiceData.PreviewType.Card },
                reader.Choices[0].GetDisplayableRewardsInfo().Select(r => r.previewType));
            Assert.Equal("Card_Torch", reader.Choices[0].GetRewardsInfo()[1].dataKey);
            Assert.False(reader.Choices[0].choiceSeen);

            story.SelectChoice(reader.Choices[0].choice);
            Assert.Equal("Coins fall.", reader.Lines[reader.Lines.Count - 1]);
            Assert.True(reader.Finished);
            Assert.Equal(130, Save.GetGold());
            Assert.True(Save.GetStoryChoiceSeen(reader.Choices[0].choice));
            Assert.Contains("Event_Shrine_Pray", Save.GetStoryState());

            // The next visit of the event shows the choice taken before as seen.
            var again = new Reader();
            story.InkWriter.BeginStory(Event("Event_Shrine"), again);
            Assert.True(again.Choices[0].choiceSeen);
            Assert.False(again.Choices[1].choiceSeen);
            story.SelectChoice(again.Choices[1].choice);
            Assert.Equal(110, Save.GetGold());
            Assert.True(story.InkWriter.GetVariable<bool>("paid"));
        }

        /// <summary>
        /// The story event screen, opened as a map node opens it, plays the looping scribble sound only while text is
        /// written: choices that follow a choice with no text between them are shown without it.
        /// </summary>
        [Fact]
        public void TheScribblePlaysOnlyWhileTextIsWritten()
        {
            OpenStoryEvent(screenOpen: false);
            var scribble = UiKit.Cue("UI_Event_WriteScribble", 1f);
            scribble.Loop = true;
            // The sound manager's object as the scene holds it, with its sound data.
            UiKit.Set(Find<LansaLix.Audio.CoreAudioSystem>(), "AudioSystemData", null);
            UiKit.GiveAudioContent(scribble);
            BattleContent.Content = Save.GetAllGameData();
            var scene = new Dictionary<Type, Component>();
            BattleContent.AddBootManagers(scene, BattleContent.Asset<StatusEffectsData>("StatusEffects"));
            StoryEventScreen screen = null;
            BattleContent.OnScreenSceneLoad(ScreenName.StoryEvent, () =>
            {
                GameObject root = BattleContent.Objects("StoryEvent", new[] { new[] { typeof(StoryEventScreen), typeof(Animator) } }, scene);
                screen = (StoryEventScreen)scene[typeof(StoryEventScreen)];
                // The choice list holds one choice button that the screen copies for each choice.
                var choices = (GameObject)BattleContent.Get(screen, "choiceButtonContainer");
                GameObject choice = BattleContent.NewObject("Choice", choices.transform).gameObject;
                choice.AddComponent<CanvasGroup>();
                choice.AddComponent<GameUISelectableButton>();
                BattleContent.Fill(choice.AddComponent<StoryChoiceItem>(), scene, 1);
                root.SetActive(true);
            });
            InFrame(() => Find<ScreenManager>().ShowScreen(ScreenName.StoryEvent, s => ((StoryEventScreen)s).SetupStory(Event("Event_Fork"))));
            Assert.True(WaitFor(() => screen != null && BattleContent.Get(screen, "initialized") is true), "the story event screen did not open");
            int Scribbling() => UnityEngine.Object.FindObjectsOfType<AudioSource>().Count(a => a.isPlaying && a.clip?.name == "UI_Event_WriteScribble");
            void ChooseTheOnlyChoice()
            {
                StoryChoiceItem item = Assert.Single(screen.GetComponentsInChildren<StoryChoiceItem>());
                InFrame(() => screen.ApplyScreenInput(null, item.GetComponent<GameUISelectableButton>(), InputManager.Controls.Submit));
            }

            // A click skips the arrival; the text is written to the scribble, which stops with it.
            InFrame(() => screen.ApplyScreenInput(null, null, InputManager.Controls.Clicked));
            Assert.Equal(1, Scribbling());
            Assert.True(WaitFor(() => screen.GetComponentsInChildren<StoryChoiceItem>().Any()), "the choices were not shown");
            Frames(120);
            Assert.Equal(0, Scribbling());

            // "Left" leads straight on to the next choice, with no text to write.
            ChooseTheOnlyChoice();
            Frames(120);
            Assert.Equal("Walk on", Assert.Single(screen.GetComponentsInChildren<StoryChoiceItem>()).choice.choiceId);
            Assert.Equal(0, Scribbling());

            ChooseTheOnlyChoice();
            Frames(120);
            Assert.Equal(0, Scribbling());
        }

        /// <summary>
        /// InkWriter's line rules: a speaker prefix is split off only for a known character; ">>>NAME: a, b"
        /// runs command NAME with trimmed arguments; an unknown command, a missing argument, an unknown reward,
        /// card, relic or achievement is logged and skipped, and the story goes on; an amount that is not a
        /// number counts as 0; REMOVE_CARD removes one copy.
        /// </summary>
        [Fact]
        public void StoryCommandsParseAndFallBackAsStated()
        {
            StoryManager story = OpenStoryEvent();
            var torch = Make<CardData>("Card_Torch");
            Set(Save.GetAllGameData(), "cardDatas", new List<CardData> { torch });
            Save.AddCardToDeck(torch);
            Save.AddCardToDeck(torch);
            var reader = new Reader();
            story.InkWriter.BeginStory(Event("Event_Commands"), reader);

            Assert.Equal(new[] { "Note: the floor is cold.", "End." }, reader.Lines);
            Assert.True(reader.Finished);
            Assert.Equal(85, Save.GetGold());
            Assert.Single(Save.GetDeckState());
        }
    }
}
