/*
 * Shows a boss's health as a number, a fill bar and a glow. Callers pass current and max HP
 * through SetHP or HandleHPChanged, and hovering switches the label between current only and
 * current/max; every setter stores its value and redraws through Refresh.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BossEnemyHpUI : MonoBehaviour, IGameUISubComponent
{
	[SerializeField]
	private TMP_Text countLabel;

	[SerializeField]
	private Image fill;

	[SerializeField]
	private Image glow;

	[SerializeField]
	private bool showTotal;

	private int hpCount;

	private int hpTotal;

	public void SetHP(int setHP, int totalHP)
	{
		hpCount = setHP;
		hpTotal = totalHP;
		Refresh();
	}

	public void HandleHPChanged(CharacterState character, int newHp)
	{
		SetHP(newHp, character.GetMaxHP());
	}

	public void SetHovered(bool hovering)
	{
		showTotal = hovering;
		Refresh();
	}

	protected void Refresh()
	{
		// Clamps HP above the maximum, e.g. 120 of 100 shows "100/100", a full bar and the glow.
		int shownHp = Mathf.Min(hpCount, hpTotal);
		if (showTotal)
		{
			TextMeshProHelper.SetTextSafe(countLabel, "{0}/{1}", shownHp, hpTotal);
		}
		else
		{
			TextMeshProHelper.SetTextSafe(countLabel, "{0}", shownHp);
		}
		// A zero total skips the fill to avoid dividing by zero.
		if ((bool)fill && hpTotal > 0)
		{
			fill.fillAmount = (float)shownHp / (float)hpTotal;
		}
		// The glow is on only at full health.
		glow?.gameObject.SetActive(shownHp >= hpTotal);
	}
}
