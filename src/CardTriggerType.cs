using System;

/// <summary>
/// Serializable trigger kinds numbered 0 to 12. Serialized data holds these numbers, so the values
/// must stay as they are.
/// </summary>
[Serializable]
public enum CardTriggerType
{
	OnCast = 0,
	OnKill = 1,
	OnDiscard = 2,
	OnMonsterDeath = 3,
	OnAnyMonsterDeathOnFloor = 4,
	OnAnyHeroDeathOnFloor = 5,
	OnHealed = 6,
	OnPlayerDamageTaken = 7,
	OnAnyUnitDeathOnFloor = 8,
	OnTreasure = 9,
	OnUnplayed = 10,
	OnFeed = 11,
	OnExhausted = 12
}
