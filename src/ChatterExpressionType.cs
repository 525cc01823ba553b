/// <summary>
/// Five chatter moments for a character, numbered 0 to 4.
/// </summary>
public enum ChatterExpressionType
{
	CharacterAdded = 0,
	CharacterAttacking = 1,
	CharacterSlayed = 2,
	CharacterIdle = 3,
	CharacterTrigger = 4
}
