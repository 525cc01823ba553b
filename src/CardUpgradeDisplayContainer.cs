/*
 * Lists a card's permanent and temporary upgrades that should show an icon in a layout group of
 * CardUpgradeDisplayElement views. The list is padded with empty slots up to a minimum count.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(VerticalLayoutGroup))]
public sealed class CardUpgradeDisplayContainer : MonoBehaviour
{
   /// <summary>
   /// Reused between calls so repeated displays don't allocate a new list.
   /// </summary>
   private List<CardUpgradeState> toProcessUpgrades;

    public CardType cardType
    {
        get;
        set;
    }

    public void DisplayUpgrades(List<CardUpgradeState> upgrades, List<CardUpgradeState> temporaryUpgrades, int minimumSlotCount = 0)
    {
        toProcessUpgrades = toProcessUpgrades ?? new List<CardUpgradeState>(upgrades.Count);
        toProcessUpgrades.Clear();
        toProcessUpgrades.AddRange(upgrades);
        toProcessUpgrades.AddRange(temporaryUpgrades);
        toProcessUpgrades.RemoveAll(upgrade => !upgrade.ShouldShowIcon());
        // Null entries stand for empty slots; with two visible upgrades and a minimum of four, two
        // nulls are appended.
        while (toProcessUpgrades.Count < minimumSlotCount)
        {
            toProcessUpgrades.Add(null);
        }

        // The layout group is looked up once and cached; RequireComponent guarantees a
        // VerticalLayoutGroup, which is a LayoutGroup.
        layoutGroup = layoutGroup ?? GetComponent<LayoutGroup>();
        GameObjectUtil.PopulateViewList<CardUpgradeState, CardUpgradeDisplayElement, CardType>(layoutGroup, toProcessUpgrades, cardType);
    }

    UnityEngine.UI.LayoutGroup layoutGroup;
}
