/*
 * Extends the win streak display with the previous streak, which is shown as one less than the
 * current streak. It also adds the same scale-in animation as the other result widgets.
 */
using System.Collections;
using DG.Tweening;
using LansaLix;
using TMPro;
using UnityEngine;


public class WinStreakIncreaseUI : WinStreakUI
{
	[SerializeField] private TMP_Text previousWinStreakLabel;

	protected override void Set(int winStreak, int lowestAscensionLevel)
	{
		base.Set(winStreak, lowestAscensionLevel);
		
		// A current streak of 1 shows 0 as the previous streak.
		int previousWinStreak = winStreak - 1;
		TextMeshProHelper.SetTextSafe(previousWinStreakLabel, LocalizationUtil.FormatNumber(previousWinStreak));
	}

	public IEnumerator AnimateInCoroutine(float duration) 
	{
		yield return transform.DOScale(1f, duration).SetEase(Ease.OutBack).WaitForCompletion();
	}

	public void ResetAnimation()
	{
		GameObjectUtil.SetScale(transform, 0f, 0.5f);
	}
}
