using System.Collections.Generic;

/// <summary>
/// Convenience wrapper around various inputs (dependencies) to CardEffect.TestExecute and CardEffect.Execute.
/// 
/// A bit awkward, but it gives us the ability to add more inputs without breaking previous implementations.
/// </summary>
public sealed class CardEffectParams
{
	// hand cards only
	public CardState playedCard;
	public CharacterState selfTarget;
	public CharacterState cardTriggeredCharacter; // relic is not always an 'owner' of the card(s). Equipped Full Suit relic casts cards on the equipped character.
	
	// room card specific dependencies
	public MonsterManager monsterManager;
	public HeroManager heroManager;
	public RoomManager roomManager;
	public CombatManager combatManager;
	public CardManager cardManager;
	public PlayerManager playerManager;
	public StatusEffectManager statusEffectManager;
	public ScreenManager screenManager;
	public SaveManager saveManager;
	public RelicManager relicManager;
	public PopupNotificationManager popupNotificationManager;
	
	public int selectedRoom;
	public SpawnPoint dropLocation; // room card spawn points
	public List<CharacterState> targets;
	public List<CardState> targetCards;
	public AllGameData allGameData;

	public RelicState sourceRelic;
    public bool ignoreDeadInTargeting;
    public bool allowPlayingDamageVfx;
    public CharacterState overrideTargetCharacter;
    public bool fromTrigger;

    public CardTriggerType triggerType;
    public bool finalEffectInSequence;
    
    /// <summary>
    /// Starts at 1, so an effect fires once unless a caller raises it.
    /// </summary>
    public int fireCount = 1;

	/// <summary>
	/// The lists start empty so effects can add targets without null checks. Dead characters are
	/// skipped in targeting and damage VFX are allowed by default.
	/// </summary>
	public CardEffectParams()
	{
		targets = new List<CharacterState>();
		targetCards = new List<CardState>();
        ignoreDeadInTargeting = true;
        allowPlayingDamageVfx = true;
	}

	/// <summary>
	/// Needs roomManager to be set; selectedRoom is passed straight to GetRoom.
	/// </summary>
	public RoomState GetSelectedRoom()
	{
		return roomManager.GetRoom(selectedRoom);
	}
}
