/*
 * Shows one draft pool entry: Item1 becomes the title text and Item2 its color.
 */
using LansaLix;
using LansaLix.Core;
using UnityEngine;
using TMPro;

public class DraftPoolItemUI : MonoBehaviour, IDataView<Tuple<string, UnityEngine.Color>>
{
    [SerializeField]
    private TMP_Text cardTitleText;

    public void Set(Tuple<string, Color> data, int index)
    {
        // Null data returns before SetActive, so the item keeps whatever visibility it had.
        if (data == null)
        {
            return;
        }

        gameObject.SetActive(true);
        cardTitleText.SetTextSafe(data.Item1);
        cardTitleText.color = data.Item2;
    }
    
	public void Clear()
	{
        gameObject.SetActive(false);
    }
}
