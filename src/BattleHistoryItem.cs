/*
 * Fills one row of a battle history list from a completed battle record: the battle name, the
 * scenario's hero blessing relics plus the trial's sin when a trial was on, a score view and a
 * connector line. Set shows the row. Clear hides it, and Set calls Clear itself when the record's
 * scenario can't be found.
 */
using LansaLix;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleHistoryItem : MonoBehaviour, IDataView<CompletedBattleRecord, RunData>
{
	public enum Order : int
	{
		First = 0,
		Middle = 1,
		Last = 2,
	}

	[SerializeField] private AllGameData allGameData;
    [SerializeField] private TMP_Text battleNameLabel;
    [SerializeField] private TransformResizer lineResizer;
    [SerializeField] private LayoutGroup battleSinLayout;
    [SerializeField] private BattleScoreUI scoreEventUI;

    private CompletedBattleRecord battleRecord;
    
    public void Set(CompletedBattleRecord data, RunData runData, int index)
    {
        gameObject.SetActive(true);

        battleRecord = data;

        // A null record still shows the row, with an empty name and no relic icons, and the null
        // is still passed on to the score view.
        if (data == null)
        {
            TextMeshProHelper.SetTextSafe(battleNameLabel, "");
            battleSinLayout.gameObject.SetActive(false);
        }
        else
        {
            ScenarioData scenarioData = runData.GetDistanceData(data.battleIndex).GetScenarioData(data.scenarioIndex);
            if (scenarioData == null)
            {
                data = null;
                Clear();
                return;
            }

            TextMeshProHelper.SetTextSafe(battleNameLabel, scenarioData.GetBattleName());

            // The blessing array is copied into a new list, so adding the trial sin below doesn't
            // touch the scenario's own array.
            var scenarioSins = new List<RelicData>(scenarioData.GetHeroBlessingData());
            if (data.WasTrialEnabled())
            {
                TrialData completedTrialData = allGameData.FindTrialData(data.trialID);
                if (completedTrialData?.Sin != null)
                {
                    scenarioSins.Add(completedTrialData.Sin);
                }
            }
            battleSinLayout.gameObject.SetActive(true);
            battleSinLayout.PopulateViewList<RelicData, RelicIconUI>(scenarioSins);
                        
        }
		scoreEventUI.Set(data, 0);
        // Only the row at index 0 gets the First line shape, and every other index gets Middle.
        // The enum value is passed to ApplyDimensions as its int.
        SetLine(index == 0 ? Order.First : Order.Middle);
    }

    public void SetLine(Order order)
    {
        lineResizer.ApplyDimensions((int)order, 0, DG.Tweening.Ease.Unset);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
    }
}
