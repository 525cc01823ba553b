/*
 * Player train on the map with a name label; SetLabel hides the label root for a user with an
 * empty name but still writes the user's text.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class MapPlayerTrain : MapTrain
{
    [SerializeField]
    private TMP_Text label;

    [SerializeField]
    private VerticalLayoutGroup labelRoot;

    public void HideLabel()
    {
        labelRoot.gameObject.SetActive(false);
    }

    public void SetLabel(TrainUser trainUser)
    {
        labelRoot.gameObject.SetActive(!string.IsNullOrEmpty(trainUser.Name));
        TextMeshProHelper.SetTextSafe(label, trainUser.ToString());
    }
}
