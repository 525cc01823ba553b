/*
 * Relic data for card upgrades, adding a rarity, a linked class, an unlock level and an optional
 * cap on how many cards the upgrade screen lists.
 */
using UnityEngine;


public sealed class EnhancerData : RelicData, IHasRarity, IUnlockableData
{
    [SerializeField] private int numCardsToShowInUpgradeScreen = ShowAllCards;
    [SerializeField] private CollectableRarity rarity;
    [SerializeField] private ClassData linkedClass;
    [SerializeField, Tooltip("They must have reached at least this level to find this card. 0 or 1 will always be unlocked, 2 will unlock at level 2, etc.")]
    private int unlockLevel;

    /// <summary>
    /// Sentinel meaning no cap; it is also the serialized field's default.
    /// </summary>
    public const int ShowAllCards = -1;

    public CollectableRarity GetRarity() { return rarity; }
    public ClassData GetLinkedClass() { return linkedClass; }
    /// <summary>
    /// Null when no class is linked.
    /// </summary>
    public string GetLinkedClassID() { return linkedClass?.GetID(); }
    public int GetUnlockLevel() { return unlockLevel; }
    /// <summary>
    /// Only a positive value caps the list; the sentinel, zero or any negative value all mean show
    /// every card.
    /// </summary>
    public bool LimitCardsShownInUpgradeScreen => numCardsToShowInUpgradeScreen != ShowAllCards && numCardsToShowInUpgradeScreen > 0;
    public int NumCardsToShowInUpgradeScreen => numCardsToShowInUpgradeScreen;

    public override string RelicTypeKey { get { return "RelicType_CardUpgrade"; } }
}
