/// <summary>
/// Checklist feature kinds, with None at 0 as the default value.
/// </summary>
public enum ChecklistFeature
{
	None = 0,
	CovenantRank = 1,
	ClassUnlock = 2,
	ClassLevel = 3,
	ClanComboVictory = 4,
	CardsMastered = 5,
	BestWinStreak = 6,
	ClanComboDivineVictory = 7,
	CardsDivineMastered = 8
}
