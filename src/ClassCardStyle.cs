/// <summary>
/// Card style for each class: None at 0, plus six named styles.
/// </summary>
public enum ClassCardStyle
{
	None = 0,
	Hellhorned = 1,
	Awoken = 2,
	Remnant = 3,
	Stygian = 4,
	Umbra = 5,
	Wurmkin = 6
}
