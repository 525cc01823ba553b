/*
 * Holds the visual-effect objects for card stat upgrades and hides all of them in Start. It
 * exposes them so other code can activate the one for a given stat or capacity.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardStatUpgradeVFX : MonoBehaviour
{
    [SerializeField]
    private GameObject emberCostUpgradeVFX;

    [SerializeField]
    private GameObject healthStatUpgradeVFX;

    [SerializeField]
    private GameObject attackStatUpgradeVFX;

    [SerializeField]
    private GameObject healStatUpgradeVFX;

    [SerializeField]
    private GameObject cardTextUpgradeVFX;

    [SerializeField]
    private List<GameObject> capacityUpgradeVFX;

    public GameObject EmberCostUpgradeVFX => emberCostUpgradeVFX;
    public GameObject HealthStatUpgradeVFX => healthStatUpgradeVFX;
    public GameObject AttackStatUpgradeVFX => attackStatUpgradeVFX;
    public GameObject HealHStatUpgradeVFX => healStatUpgradeVFX;
    public GameObject CardTextUpgradeVFX => cardTextUpgradeVFX;

    public GameObject GetCapacityUpgradeVFX(int capacity)
    {
        // Capacity is clamped to the list's range and turned into a zero-based index: with three
        // entries, capacity 0 gives the first effect and capacity 5 gives the third.
        capacity = Mathf.Clamp(capacity, 1, capacityUpgradeVFX.Count);
        return capacityUpgradeVFX[capacity - 1];
    }

    private void Start()
    {
        emberCostUpgradeVFX.SetActive(false);
        healthStatUpgradeVFX.SetActive(false);
        attackStatUpgradeVFX.SetActive(false);
        healStatUpgradeVFX.SetActive(false);
        cardTextUpgradeVFX.SetActive(false);

        foreach (var vfx in capacityUpgradeVFX)
        {
            vfx.SetActive(false);
        }
    }
}
