/// <summary>
/// Identifies messages meant to be shown once. NONE is -1, and the rest count up from 0 to
/// FirstPactShardsPlayed at 22, so inserting a member shifts every later value.
/// </summary>
public enum OneTimeMessage
{
    NONE = -1,
    EndTurnWithoutPlayingChampion,
    PyreIntro,
    EnemyMovementIntro,
    BigBossIntro,
    FirstMonsterPlayed,
    RelentlessIntro,
    ExhaustIntro,
    CombatIntro,
    SpeedUpCombat,
    SkipMerchantUpgrade,
    TriggerUnit,
    EnableBattlePreview,
    BattlePreviewIntro,
    Welcome,
    TrialIntro,
    CovenantIntro,
    HellRushWarning,
    FullRoomSituation,
    Capacity,
    Credits,
    ChargedEchoesCapacity,
    FirstWurmkinPlayed,
    FirstPactShardsPlayed
}
