/// <summary>
/// Each difficulty has a with-damage and a no-damage win at 0 to 5. Victory is 6, losses are 7 to
/// 9, and NONE is -1.
/// </summary>
public enum ScoreEvent
{
    NONE = -1,
    NormalBattleWithDamage = 0,
    NormalBattleNoDamage = 1,
    HardBattleWithDamage = 2,
    HardBattleNoDamage = 3,
    BossBattleWithDamage = 4,
    BossBattleNoDamage = 5,
    Victory = 6,
    NormalBattleLoss = 7,
    HardBattleLoss = 8,
    BossBattleLoss = 9
}
