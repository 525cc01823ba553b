/*
 * Ensures one instance of each configured prefab exists and survives scene loads, reusing any
 * object already carrying the prefab's name.
 */
#pragma warning disable 0649, 0114
using System.Collections.Generic;
using UnityEngine;

public class CrossSceneObjects : MonoBehaviour
{
    [SerializeField]
    private GameObject[] prefabs;

    private List<GameObject> prefabInstances = new List<GameObject>();

    private void Awake()
    {
        for (int i = 0; i < prefabs.Length; i++)
        {
            GameObject prefab = prefabs[i];
            // A name lookup lets a later copy of this component reuse instances made earlier
            // instead of duplicating them; GameObject.Find only sees active objects.
            GameObject instance = GameObject.Find(prefab.name);
            if (instance == null)
            {
                instance = Instantiate(prefab);
                // Dropping Unity's "(Clone)" suffix lets later Find calls match this instance.
                instance.name = prefab.name;
                DontDestroyOnLoad(instance);
            }

            prefabInstances.Add(instance);
        }
    }
}
