/// <summary>
/// Four keyboard start targets, numbered from 1, so a default zero names none of them.
/// </summary>
public enum CardInitialKeyboardTarget
{
	FrontFriendly = 1,
	FrontEnemy = 2,
	BackFriendly = 3,
	BackEnemy = 4
}
