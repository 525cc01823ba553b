/*
 * An asset naming a list of trials. TrialDataBucket.Setup copies its trials into a bucket and
 * takes its ListName.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TrialDataList", menuName = "Hades/TrialDataList", order = 2211)]
public sealed class TrialDataList : ScriptableObject, IBucketNode<TrialData>
{
    [SerializeField] private string listName;
    public string ListName => listName;

    [SerializeField] private TrialData[] trialDatas;
    public TrialData[] TrialsData => trialDatas;
}
