/*
 * Holds the tuning tables and percentages that turn a finished battle and collected currency into
 * score. Per-distance arrays give the base level score and the per-coin and per-crystal
 * multipliers, and each lookup clamps its index to the array. Percentages adjust the result for
 * health lost, early boss victory and an enabled trial. CalculateBattleScore produces the battle
 * total, while GetBattleScoreEntries builds the matching breakdown lines as flat scores and
 * percentage modifiers. Both follow the same won/lost branches, so a change to one formula needs
 * the same change in the other. Score event data is found through a dictionary built on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Loading;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Hades/ScoringData", order = 2404)]
public sealed class ScoringData : ScriptableObject
{
    /// <summary>
    /// These are localization keys. Tooltip keys append a suffix through TOOLTIP_KEY_FORMAT, so
    /// HEALTH_LOST_KEY becomes "ScoreEvent_HealthLost_Tooltip".
    /// </summary>
    public const string BATTLE_WON_KEY = "ScoreEvent_NormalBattleNoDamage";
    public const string BATTLE_LOST_KEY = "ScoreEvent_NormalBattleLoss";
    public const string HEALTH_LOST_KEY = "ScoreEvent_HealthLost";
    public const string EARLY_VICTORY_KEY = "ScoreEvent_EarlyVictory";
    public const string TRIAL_ENABLED_KEY = "ScoreEvent_TrialEnabled";
    public const string TURNS_SURVIVED_KEY = "ScoreEvent_TurnsSurvived";
    public const string BOSS_DAMAGE_KEY = "ScoreEvent_BossDamage";
    public const string TOOLTIP_KEY_FORMAT = "{0}_Tooltip";
    
    /// <summary>
    /// Each array is indexed by distance (the battle index) and must hold at least one entry, since
    /// lookups clamp to Length - 1 and index the array directly.
    /// </summary>
    [SerializeField] private float[] scoresPerLevelCompleted;
    [SerializeField] private float[] scoresPerCoinsPerLevelCompleted;
    [SerializeField] private float[] scoresPerCrystalsPerLevelCompleted;
	/// <summary>
	/// These caps apply after the currency score is rounded.
	/// </summary>
	[SerializeField] private int maxCoinScore;
	[SerializeField] private int maxCrystalScore;
    /// <summary>
    /// pctTrialEnabled is a total multiplier, so 1 gives no trial bonus and 1.5 gives +50%.
    /// maxPctLoss both caps the HP penalty and, halved, sets the base score of a lost battle.
    /// </summary>
    [SerializeField, Range(0f, 1f), FormerlySerializedAs("percentPerTurnBossDefeatEarly")] private float pctPerTurnBossEarlyWin;
    [SerializeField, Range(0f, 5f), FormerlySerializedAs("percentIfTrialEnabled")] private float pctTrialEnabled;
    [SerializeField, Range(0f, 1f), FormerlySerializedAs("percentLostPerHpInLevel")] private float pctHpLoss;
    [SerializeField, Range(0f, 1f), FormerlySerializedAs("maxCapPercentLostPerHpInLevel")] private float maxPctLoss;

    [SerializeField] private List<ScoreEventData> scoreEventData;
    
    /// <summary>
    /// The dictionary is built once, on first access, from scoreEventData. Dictionary.Add throws on
    /// a duplicate scoreEvent, so each event may appear only once, and later list edits are not
    /// picked up.
    /// </summary>
    private Dictionary<ScoreEvent, ScoreEventData> _scoreEventDataByScoreEvent;
    
    private Dictionary<ScoreEvent, ScoreEventData> ScoreEventDataByScoreEvent
    {
        get
        {
            if (_scoreEventDataByScoreEvent == null)
            {
                _scoreEventDataByScoreEvent = new Dictionary<ScoreEvent, ScoreEventData>();
                foreach (var data in scoreEventData)
                {
                    _scoreEventDataByScoreEvent.Add(data.scoreEvent, data);
                }
            }

            return _scoreEventDataByScoreEvent;
        }
    }
    
    public ScoreEventData GetData(ScoreEvent scoreEvent)
    {
        if (ScoreEventDataByScoreEvent.TryGetValue(scoreEvent, out ScoreEventData scoreEventData))
        {
            return scoreEventData;
        }
        // A missing entry is logged as an error and the method returns null, so callers must
        // handle null.
        LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, $"No data has been set up for ScoreEvent {scoreEvent}");
        return null;
    }
    
    public float GetScoreForCompletedLevel(int distance)
    {
        // With 5 entries, distance 7 reads index 4 and any negative distance reads index 0.
        distance = Mathf.Clamp(distance, 0, scoresPerLevelCompleted.Length - 1);
        return scoresPerLevelCompleted[distance];
    }
	
    public float GetPercentageScoreFromEarlyVictory(int turnsLasted, int totalTurns)
    {
        // For example, 10 total turns, 6 lasted and 0.05 per turn give 4 × 0.05 = 0.2. Lasting
        // past the total gives 0 rather than a negative bonus.
        return Mathf.Max(totalTurns - turnsLasted, 0) * pctPerTurnBossEarlyWin;
    }

    public float GetPercentageScoreFromTrial()
    {
        return pctTrialEnabled;
    }

    public float GetGoldScoreMultiplier(int distance)
    {
        distance = Mathf.Clamp(distance, 0, scoresPerCoinsPerLevelCompleted.Length - 1);
        return scoresPerCoinsPerLevelCompleted[distance];
    }
    
    private float GetScoreForGold(int gold, int distance)
    {
        // For example, 37 gold at a 2.5 multiplier is 92.5, which rounds away from zero to 93 and
        // is then capped at maxCoinScore.
        return Mathf.Min((float)Math.Round(gold * GetGoldScoreMultiplier(distance), MidpointRounding.AwayFromZero), maxCoinScore);
    }
    
    public float GetCrystalScoreMultiplier(int distance)
    {
        distance = Mathf.Clamp(distance, 0, scoresPerCrystalsPerLevelCompleted.Length - 1);
        return scoresPerCrystalsPerLevelCompleted[distance];
    }
    
    private float GetScoreForCrystals(int crystals, int distance)
    {
        return Mathf.Min((float)Math.Round(crystals * GetCrystalScoreMultiplier(distance), MidpointRounding.AwayFromZero), maxCrystalScore);
    }

    public float GetCurrencyScoreMultiplier(MerchantData.Currency currency, int distance)
    {
        // Any currency other than Gold or Crystals gives a multiplier of 0.
        return currency switch
        {
            MerchantData.Currency.Gold => GetGoldScoreMultiplier(distance),
            MerchantData.Currency.Crystals => GetCrystalScoreMultiplier(distance),
            _ => 0
        };
    }

    public float GetScoreForCurrency(MerchantData.Currency currency, int amount, int distance)
    {
        // Any currency other than Gold or Crystals scores 0.
        return currency switch
        {
            MerchantData.Currency.Gold => GetScoreForGold(amount, distance),
            MerchantData.Currency.Crystals => GetScoreForCrystals(amount, distance),
            _ => 0
        };
    }

    private float GetPercentageScoreLostFromHp(int healthLost)
    {
        // Negative loss counts as zero. With pctHpLoss 0.1 and maxPctLoss 0.5, 3 HP lost gives 0.3
        // and 8 HP lost hits the 0.5 cap.
        healthLost = Mathf.Max(0, healthLost);
        return Mathf.Min(healthLost * pctHpLoss, maxPctLoss);
    }

    public float CalculateBattleScore(CompletedBattleRecord battleRecord)
    {
        // The battle index serves as the distance into the per-level table.
        var score = GetScoreForCompletedLevel(battleRecord.battleIndex);
        var total = score;
        if (battleRecord.WonBattle())
        {
            // Calculate everything that is lost
            var lostPct = GetPercentageScoreLostFromHp(battleRecord.healthLost);
            // Every percentage applies to the base score, not to the running total. For example, a
            // base of 100 with 3 HP lost at 0.1 loses 30, leaving 70; an early bonus of 0.2 adds
            // 20 (90); a trial multiplier of 1.5 adds 50, for 140.
            var lostAmount = Mathf.RoundToInt(score * lostPct);
            total -= lostAmount;

            var bonusPct = GetPercentageScoreFromEarlyVictory(battleRecord.turnsLasted, battleRecord.totalTurns);
            if (!Mathf.Approximately(bonusPct, 0f))
            {
                var bonusAmount = Mathf.RoundToInt(score * bonusPct);
                total += bonusAmount;
            }
        }
        else
        {
            // A loss starts from half of maxPctLoss of the base. With a base of 100, maxPctLoss
            // 0.5 and bossHPRemaining 0.4, the score is 25, and 25 × 0.6 = 15 is added for boss
            // damage, giving 40. The trial bonus then uses the reduced 25.
            score = Mathf.RoundToInt(score * maxPctLoss / 2);
            total = score;
            var remainingPct = battleRecord.bossHPRemaining;
            var lostAmount = Mathf.RoundToInt(score * (1f - remainingPct));
            total += lostAmount;
        }
        // One is subtracted because pctTrialEnabled is a total multiplier and only the extra part
        // is added.
        var trialBonusPct = battleRecord.WasTrialEnabled() ? GetPercentageScoreFromTrial() - 1 : 0;
        total += Mathf.RoundToInt(score * trialBonusPct);
        return total;
    }

    public List<ScoreEntryUI.Data> GetBattleScoreEntries(CompletedBattleRecord battleRecord)
    {
        var data = new List<ScoreEntryUI.Data>();
        // A record without a score event yields an empty list.
        if (battleRecord.HasScoreEvent())
        {
            GetData(battleRecord.scoreEvent);
            // The base is rounded to an integer here, whereas CalculateBattleScore keeps the float
            // base for its percentages.
            var score = Mathf.RoundToInt(GetScoreForCompletedLevel(battleRecord.battleIndex));
            if (battleRecord.WonBattle())
            {
                data.Add(new ScoreEntryUI.Data
                {
                    textContent = BATTLE_WON_KEY.Localize(),
                    score = score
                });
                // Add in health lost penalty
                if (battleRecord.healthLost > 0)
                {
                    var healthLostPct = GetPercentageScoreLostFromHp(battleRecord.healthLost);
                    // The penalty is stored as a negative fraction tagged AddPercent rather than
                    // as a flat amount.
                    data.Add(new ScoreEntryUI.Data
                    {
                        textContent = HEALTH_LOST_KEY.Localize(new LocalizedInteger(battleRecord.healthLost)),
                        score = -healthLostPct,
                        function = ScoreModifierData.Function.AddPercent,
                        tooltipKey = string.Format(TOOLTIP_KEY_FORMAT, HEALTH_LOST_KEY)
                    });
                }
                
                // Add in early win bonus
                var earlyWinBonusPct = GetPercentageScoreFromEarlyVictory(battleRecord.turnsLasted, battleRecord.totalTurns);
                if (!Mathf.Approximately(earlyWinBonusPct, 0f))
                {
                    // The localized text is formatted with the number of turns left unused.
                    data.Add(new ScoreEntryUI.Data
                    {
                        textContent = string.Format(EARLY_VICTORY_KEY.Localize(), (battleRecord.totalTurns - battleRecord.turnsLasted)),
                        score = earlyWinBonusPct,
                        function = ScoreModifierData.Function.AddPercent,
                        tooltipKey = string.Format(TOOLTIP_KEY_FORMAT, EARLY_VICTORY_KEY)
                    });
                }
            }
            else
            {
                // This uses the same reduced base as the lost branch of CalculateBattleScore.
                score = Mathf.RoundToInt(score * maxPctLoss / 2);
                data.Add(new ScoreEntryUI.Data
                {
                    textContent = BATTLE_LOST_KEY.Localize(),
                    score = score
                });
                var remainingPct = battleRecord.bossHPRemaining;
                var lostAmount = Mathf.RoundToInt(score * (1f - remainingPct));
                data.Add(new ScoreEntryUI.Data
                {
                    textContent = String.Format(BOSS_DAMAGE_KEY.Localize(), Mathf.RoundToInt((1 - remainingPct) * 100f)),
                    score = lostAmount
                });
                score += lostAmount;
            }
            if (battleRecord.WasTrialEnabled())
            {
                // This uses the same minus-one conversion as CalculateBattleScore, so the entry
                // holds only the extra fraction.
                var trialEnabledBonusPct = GetPercentageScoreFromTrial() - 1;
                data.Add(new ScoreEntryUI.Data
                {
                    textContent = TRIAL_ENABLED_KEY.Localize(),
                    score = trialEnabledBonusPct,
                    function = ScoreModifierData.Function.AddPercent,
                    tooltipKey = string.Format(TOOLTIP_KEY_FORMAT, TRIAL_ENABLED_KEY)
                });
            }
        }
        return data;
    }

    public List<ScoreModifierData> GetScoreModifiers(int gold, int crystals, int distance)
    {
        // The list holds the gold modifier first, then the crystal modifier, both as flat Add
        // values.
        return new List<ScoreModifierData>
        {
            GetGoldScoreModifier(gold, distance),
            GetCrystalScoreModifier(crystals, distance)
        };
    }
    
    public ScoreModifierData GetGoldScoreModifier(int gold, int distance)
    {
        return new ScoreModifierData
        {
            scoreValue = GetScoreForGold(gold, distance),
            function = ScoreModifierData.Function.Add,
        };
    }
    
    public ScoreModifierData GetCrystalScoreModifier(int crystals, int distance)
    {
        return new ScoreModifierData
        {
            scoreValue = GetScoreForCrystals(crystals, distance),
            function = ScoreModifierData.Function.Add,
        };
    }

    public static string GetScoreEventKey(ScoreEventData scoreEventData)
    {
        // Only the victory flag picks the key, so every victory event shares one label and every
        // non-victory event shares the other.
        return scoreEventData.isVictoryEvent ? BATTLE_WON_KEY : BATTLE_LOST_KEY;
    }
}
