/*
 * Decides how many times a shard upgrade applies for a given shard total, and whether it applies
 * at all: by shard count, or by covenant level for covenant upgrades.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class CharacterShardUpgradeData
{
    [SerializeField]
    private bool isRepeatable = true;

    [SerializeField]
    private int requiredCovenantLevel = 10;
    
    [SerializeField]
    private bool covenantUpgrade;
    
    [SerializeField]
    private CardUpgradeData upgradeData;

    [SerializeField]
    private int crystalsCount = 10;

    public CardUpgradeData GetUpgradeData()
    {
        return upgradeData;
    }
    
    public int GetNumUpgrades(int totalShards)
    {
        // Integer division: 25 shards at 10 each gives 2 (or 1 when not repeatable), and 9 shards
        // give 0.
        var numUpgrades = totalShards / crystalsCount;
        if( numUpgrades == 0 )
        {
            return 0;
        }
        
        return isRepeatable ? numUpgrades : 1;
    }
    
    public bool WillUpgrade(int totalShards, int covenantLevel)
    {
        // Covenant upgrades ignore the shard total entirely.
        if(covenantUpgrade)
            return covenantLevel >= requiredCovenantLevel;
        return GetNumUpgrades(totalShards) > 0;
    }
}
