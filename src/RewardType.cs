/// <summary>
/// Reward categories with explicit values 0 to 7, so reordering members keeps each number.
/// </summary>
public enum RewardType
{
    Gold = 0,
    Health = 1,
    Card = 2,
    Relic = 3,
    Generic = 4,
    Enhancer = 5,
    EnemyRelic = 6,
    Mutator = 7
}
