/*
 * Shows a coin count by enabling its canvas and writing the number into its text.
 */
using UnityEngine;
using TMPro;

public class CoinUI : MonoBehaviour
{
    [SerializeField]
    private TMP_Text text;
    [SerializeField]
    private Canvas canvas;

    public void ShowCount(int count)
    {
        canvas.gameObject.SetActive(true);
        text.SetTextSafe(count.ToString(), true);
    }
}
