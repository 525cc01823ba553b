/*
 * One row in a presence train's user list: Set shows it with the name and highlight flag, and
 * Clear hides it.
 */
using TMPro;
using UnityEngine;

public class MapPresenceTrainEntry : MonoBehaviour, IDataView<TrainUser>, IDataViewBase
{
	[SerializeField]
	private TMP_Text label;

	[SerializeField]
	private GameObject multiplayerHighlightRoot;

	public void Clear()
	{
		base.gameObject.SetActive(value: false);
	}

	public void Set(TrainUser data, int index)
	{
		base.gameObject.SetActive(value: true);
		TextMeshProHelper.SetTextSafe(label, data.Name, true);
		multiplayerHighlightRoot.SetActive(data.ShowMultiplayerHighlight);
	}
}
