/*
 * Shows one section of run stats by populating its own child rows from a list of stats. Its first
 * row serves as the section's default selection.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public class RunStatRowSection : MonoBehaviour, IDataView<List<RunStat>>
{
	private List<RunStatRow> rows;

	public IGameUIComponent GetDefaultGameUISelectable()
	{
		// Rows exist only after Set has run.
		return rows.GetValueOrDefault(0)?.SelectableUI;
	}

	public void Set(List<RunStat> data, int index)
	{
		gameObject.SetActive(true);
		rows = GameObjectUtil.PopulateViewList<RunStat, RunStatRow>(this, data);
	}

	public void Clear()
	{
		gameObject.SetActive(false);
	}
}
