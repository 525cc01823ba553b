/*
 * Drives a HUD wave counter with two labels: a localized caption and a number. Set chooses between
 * showing the current wave number and a countdown of waves left. In countdown mode the whole
 * object is hidden when there is nothing to count.
 */
using System; using TMPro;
using UnityEngine;

public sealed class BattleTurnCounter : MonoBehaviour
{
	public void Set(int currentWave, int totalWaves, bool showCurrentWaveOnly)
	{
		if (showCurrentWaveOnly)
		{
			SetCurrentWaveTotal(currentWave);
		}
		else
		{
			SetCountdown(currentWave, totalWaves);
		}
	}

	private void SetCurrentWaveTotal(int currentWave)
	{ gameObject.SetActive(true);
		TextMeshProHelper.SetTextSafe(textLabel, currentWaveTotalKey.Localize());
		TextMeshProHelper.SetTextSafe(countLabel, LocalizationUtil.FormatNumber(currentWave)); }

	private void SetCountdown(int currentWave, int totalWaves)
	{ int wavesRemaining=totalWaves-currentWave; bool showCountdown=wavesRemaining>0&&totalWaves!=-1; gameObject.SetActive(showCountdown); if(!showCountdown) return;
		TextMeshProHelper.SetTextSafe(textLabel, wavesRemainingKey.Localize());
		TextMeshProHelper.SetTextSafe(countLabel, LocalizationUtil.FormatNumber(wavesRemaining)); }


	[SerializeField]
	[LocalizedTextKey(false)]
	private string wavesRemainingKey="Hud_WavesRemaining";

	[SerializeField]
	[LocalizedTextKey(false)]
	private string currentWaveTotalKey="Hud_CurrentWaveTotal";

	[SerializeField] private TMP_Text textLabel;
	[SerializeField] private TMP_Text countLabel;
}
