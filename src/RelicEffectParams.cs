/// <summary>
/// Bundles the eight managers that relic effects draw on. The copy constructor copies each
/// reference, so every derived parameter class takes an existing instance and then sets only its
/// own event fields.
/// </summary>
public class RelicEffectParams
{
	public RelicManager relicManager;

	public CardManager cardManager;

	public MonsterManager monsterManager;

	public HeroManager heroManager;

	public RoomManager roomManager;

	public PlayerManager playerManager;

	public CombatManager combatManager;

	public SaveManager saveManager;

	public RelicEffectParams()
	{
	}

	public RelicEffectParams(RelicEffectParams relicParams)
	{
		relicManager = relicParams.relicManager;
		cardManager = relicParams.cardManager;
		monsterManager = relicParams.monsterManager;
		heroManager = relicParams.heroManager;
		roomManager = relicParams.roomManager;
		playerManager = relicParams.playerManager;
		combatManager = relicParams.combatManager;
		saveManager = relicParams.saveManager;
	}
}
