/*
 * Shows one run stat as a name and a value. The name is tinted differently when the stat has no
 * value, and the background alternates by grid row.
 */
using LansaLix;
using TMPro;
using UnityEngine;

public class RunStatRow : MonoBehaviour, IDataView<RunStat>
{
	[SerializeField]
	private TMP_Text statNameLabel;
	[SerializeField]
	private TMP_Text statValueLabel;
	[SerializeField]
	private ColorSwapper statNameColorSwapper;
	[SerializeField]
	private ColorSwapper bgColorSwapper;
	/// <summary>
	/// Set in the inspector; values below 1 are treated as 1.
	/// </summary>
	[SerializeField]
	private int columnCount = 1;

	private IGameUIComponent _selectableUI;
	/// <summary>
	/// Looked up on this object on first access and cached after that.
	/// </summary>
	public IGameUIComponent SelectableUI => _selectableUI ??= GetComponent<IGameUIComponent>();
	
	public void Set(RunStat data, int index)
	{
		gameObject.SetActive(true);
		TextMeshProHelper.SetTextSafe(statNameLabel, data.GetLocalizedStatType());
		TextMeshProHelper.SetTextSafe(statValueLabel, data.GetLocalizedValue());
		statNameColorSwapper.SetAlternativeColor(!data.HasValue());

		// Rows of a multi-column grid share a color. For example, with 2 columns index 5 gives 5 /
		// 2 = 2, so color 0.
		int section = index / Mathf.Max(columnCount, 1);
		bgColorSwapper.SetColor(section % 2);
	}

	public void Clear()
	{
		gameObject.SetActive(false);
	}
}
