/*
 * Keeps the children of this transform ordered by local y, with higher y first among siblings.
 * Obstacles are sorted on Initialize or SortObstacles. Trains registered with AddTrain are moved
 * again in Update whenever their y changes, and all of them are moved after a full obstacle sort.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapObstacleSorter : MonoBehaviour
{
    private Dictionary<Transform, float> lastTrainPositions = new Dictionary<Transform, float>();
    private List<Transform> trainsToSort = new List<Transform>();
    private bool trainResortRequired;

    public void Reset()
    {
        lastTrainPositions.Clear();
    }

    public void Initialize(List<Transform> obstaclesToAdd = null)
    {
        Reset();

        if (!obstaclesToAdd.IsNullOrEmpty())
        {
            foreach (var obstacle in obstaclesToAdd)
            {
                obstacle.SetParent(transform);
            }
        }

        SortObstacles();
    }
    
    public void SortObstacles()
    {
        var children = new List<Transform>();
        foreach (Transform child in transform)
        {
            children.Add(child);
        }
        
        // Sorting ascending and then moving each child to the front reverses the order: for y
        // values 1, 3, 2 the result is 3, 2, 1.
        children.Sort((a, b) => a.localPosition.y.CompareTo(b.localPosition.y));

        foreach (var child in children)
        {
            child.transform.SetAsFirstSibling();
        }

        // A full sort moves trains too, so every tracked train is placed again on the next Update.
        trainResortRequired = true;
    }

    public void AddTrain(Transform train)
    {
        if (!lastTrainPositions.ContainsKey(train))
        {
            lastTrainPositions.Add(train, train.localPosition.y);
            train.SetParent(transform);
            SortTrain(train);
        }
    }

    public void RemoveTrain(Transform train)
    {
        lastTrainPositions.Remove(train);
    }
    
    private void Update()
    {
        trainsToSort.Clear();
        foreach (var pair in lastTrainPositions)
        {
            if (trainResortRequired || pair.Key.localPosition.y != pair.Value)
            {
                trainsToSort.Add(pair.Key);
            }
        }

        foreach (var train in trainsToSort)
        {
            lastTrainPositions[train] = train.localPosition.y;
            SortTrain(train);
        }

        trainResortRequired = false;
    }

    private void SortTrain(Transform train)
    {
        for (int c = 0; c < transform.childCount; c++)
        {
            var child = transform.GetChild(c);
            // The train goes just before the first other child that is lower. When the train sits
            // earlier than that child, taking it out shifts the target down by one, hence c - 1.
            // If no child is lower, the train stays where it is.
            if (child != train && child.localPosition.y < train.localPosition.y)
            {
                train.SetSiblingIndex(train.GetSiblingIndex() < c ? c - 1 : c);
                break;
            }
        }
    }
}
