/*
 * A serializable shuffle bag of trials. Setup copies a TrialDataList into an original list and a
 * working bucket. Pop removes a random node from the working bucket and refills it from the
 * original once it is empty, so each entry is drawn once per cycle. Nodes keep the trial ID so the
 * bag survives serialization, and they resolve TrialData lazily through AllGameData.
 * SetAllGameData must therefore be called before popping nodes restored from a save.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using LansaLix;

[System.Serializable]
public sealed class TrialDataBucketNode : IBucketNode<TrialData>
{
    /// <summary>
    /// Only the ID is serialized. The TrialData reference below is rebuilt from it after loading.
    /// </summary>
    [SerializeField] private string id;
    TrialData _trialData;
    /// <summary>
    /// The first call resolves the trial by ID and caches it. A failed lookup leaves the cache
    /// null, so it is tried again on the next call.
    /// </summary>
    public TrialData GetTrialData(AllGameData allGameData) => _trialData ?? (_trialData = allGameData.FindTrialData(id));
    public TrialDataBucketNode(TrialData data)
    {
        _trialData = data;
        id = data.GetID();
    }
}

[System.Serializable]
public sealed class TrialDataBucket : IBucketState<TrialDataList, TrialData>
{
    [SerializeField] private string listName;
    public string ListName => listName;

    /// <summary>
    /// Working list holding the draws still left in the current cycle.
    /// </summary>
    [SerializeField] private List<TrialDataBucketNode> _bucket;

    // We are storing state to get a random value each time it is popped
    [SerializeField] private List<TrialDataBucketNode> _originalBucket;
    
    private AllGameData allGameData;

    /// <summary>
    /// A null bucket counts as empty, so Pop refills it instead of failing.
    /// </summary>
    public bool IsEmpty => _bucket == null || _bucket.Count <= 0;

    public void Setup(TrialDataList bucketData)
    {
        listName = bucketData.ListName;
        _originalBucket = new List<TrialDataBucketNode>(bucketData.TrialsData.Length);
        foreach(var reward in bucketData.TrialsData)
        {
            _originalBucket.Add(new TrialDataBucketNode(reward));
        }
        _bucket = new List<TrialDataBucketNode>(_originalBucket);
    }

    public void SetAllGameData(AllGameData allGameData)
    {
        this.allGameData = allGameData;
    }

    public TrialData Pop()
    {
        if(IsEmpty)
        {
            // A fresh copy, so removing nodes from the working bucket never shrinks the original.
            _bucket = new List<TrialDataBucketNode>(_originalBucket); 
        }

        int index = RandomManager.Range(0, _bucket.Count, RngId.Trials);
        var reward = _bucket[index].GetTrialData(allGameData);
        // Removing the drawn node prevents repeats until the next refill.
        _bucket.RemoveAt(index);
        return reward;
    }
}
