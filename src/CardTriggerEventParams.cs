using UnityEngine;

/// <summary>
/// Collection of managers meant to be passed into card trigger effect execution.
/// </summary>
public sealed class CardTriggerEventParams
{
    public CardState playedCard;
    public MonsterManager monsterManager;
    public HeroManager heroManager;
    public RoomManager roomManager;
    public CombatManager combatManager;
    public CardManager cardManager;
    public PlayerManager playerManager;
    public SaveManager saveManager;
    public PopupNotificationManager popupNotificationManager;
}
