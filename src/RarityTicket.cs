/*
 * Serializable pairing of a collectable rarity with an integer ticket value.
 */
using System;
using UnityEngine;

[Serializable]
public struct RarityTicket
{
    [SerializeField]
    public CollectableRarity rarityType;
    [SerializeField]
    public int ticketValue;
}
