/*
 * Serializable data for one card trigger, with public fields and no behaviour.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class CardTriggerData
{
    public PersistenceMode persistenceMode;
	public string cardTriggerEffect;
	public string buffEffectType;
	public int paramInt;
	public CardUpgradeData paramUpgrade;
}
