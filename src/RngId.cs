/// <summary>
/// Identifies separate random number streams, 0 to 16. The explicit values keep each ID fixed even
/// if members are reordered.
/// </summary>
public enum RngId
{
    Master = 0,
    NonDeterministic = 1,
    SetupRun = 2,
    Spawning = 3,
    Chatter = 4,
    CardDraw = 5,
    Battle = 6,
    BossActions = 7,
    Merchant = 8,
    StoryEvents = 9,
    Rewards = 10,
    Trials = 11,
    PubSub = 12,
    BossGeneration = 13,
    BattleTest = 14,
    AutoselectTrainPath = 15,
    HellforgedShardEnemy = 16
}
