/*
 * Defines a collectable relic asset, with serialized rarity, linked class, unlock level, required
 * DLC and behaviour flags exposed through getters.
 */
using LansaLix;
using UnityEngine;

public sealed class CollectableRelicData : RelicData, IHasRarity, IUnlockableData {
    [SerializeField]        private CollectableRarity rarity;
    [SerializeField]        private ClassData         linkedClass;
    [SerializeField, Tooltip("They must have reached at least this level to find this card. 0 or 1 will always be unlocked, 2 will unlock at level 2, etc.")] 
    private int                       unlockLevel;
    [SerializeField]        private bool              fromStoryEvent;
    [SerializeField]        private bool              isBossGivenRelic;
    [SerializeField]        private bool              ignoreForNoRelicAchievement;
    [SerializeField]        private DLC               requiredDLC;

    public CollectableRarity    GetRarity()                      { return rarity; }
    public ClassData            GetLinkedClass()                 { return linkedClass; }
    /// <summary>
    /// Returns null instead of throwing when no class is linked.
    /// </summary>
    public string               GetLinkedClassID()               { return this.linkedClass?.GetID(); }
    public int                  GetUnlockLevel()                 { return unlockLevel; }

    public bool GetFromStoryEvent() {
        return this.fromStoryEvent;
    }

    /// <summary>
    /// Compendium visibility depends only on the base class's divine-variant check.
    /// </summary>
    public bool GetHideFromCompendium() {
        // Hide all divine variant relics
        return IsDivineVariant();
    }

    /// <summary>
    /// Boss-given relics report the boss relic type key, and all others report the collectable
    /// relic key.
    /// </summary>
    public override string RelicTypeKey     => this.isBossGivenRelic ? "RelicType_BossRelic" : "RelicType_CollectableRelic";
    public bool IsBossGivenRelic()          => this.isBossGivenRelic;
    /// <summary>
    /// A boss-given relic is ignored for the no-relic achievement whatever the ignore flag says.
    /// </summary>
    public bool IgnoreForNoRelicAchievement() => this.ignoreForNoRelicAchievement || this.isBossGivenRelic;
    public DLC  GetRequiredDLC()            => this.requiredDLC;
}
