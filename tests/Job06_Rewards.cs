using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Job06_Rewards : GameTest
    {
        static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        [Fact]
        public void BootProbe()
        {
            Boot();
            var save = Find<SaveManager>();
            var scoring = ScriptableObject.CreateInstance<ScoringData>();
            Set(scoring, "scoresPerLevelCompleted", new float[] { 100f });
            Set(scoring, "scoresPerCoinsPerLevelCompleted", new float[] { 0f });
            Set(scoring, "scoresPerCrystalsPerLevelCompleted", new float[] { 0f });
            Set(scoring, "scoreEventData", new List<ScoreEventData>());
            Set(save.GetBalanceData(), "scoreEventData", scoring);
            save.ResetSave(RunType.Class);
            Assert.True(save.HasRun(RunType.Class, "", true));
            int g = save.GetGold();
            Assert.Equal(g + 25, g + save.AdjustGold(23, true));
            var card = ScriptableObject.CreateInstance<CardData>();
            var reward = ScriptableObject.CreateInstance<CardRewardData>();
            Set(reward, "_cardData", card);
            new RewardState(reward, save).GrantReward(save, null, null);
            Assert.Single(save.GetDeckState());
        }
    }
}
