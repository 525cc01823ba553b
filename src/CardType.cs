/// <summary>
/// Card kinds. The values skip 2 and 3, going from Monster at 1 to Invalid at 4.
/// </summary>
public enum CardType
{
	Spell = 0,
	Monster = 1,
	Invalid = 4,
	Blight = 5,
	Junk = 6
}
