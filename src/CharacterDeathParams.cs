/// <summary>
/// Carries the dead character, its attacker, the attacking card and the managers passed along with
/// a death; each field defaults to null.
/// </summary>
public sealed class CharacterDeathParams
{
    public CharacterState		deadCharacter			= null;
    public CharacterState		attackingCharacter		= null;
    public CardState			attackingCard			= null;
    public RelicManager			relicManager			= null;
    public SaveManager			saveManager				= null;
    public PopupNotificationManager
                                popupNotificationManager= null;
}
