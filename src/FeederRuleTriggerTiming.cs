/// <summary>
/// How many times the feeder rules fire at each point of the turn where they run on their own,
/// passed to CombatFeederRules.RunFoodRules as the trigger count. Cards with a scaling feeder
/// trait decide their own count instead.
/// </summary>
public static class FeederRuleTriggerTiming
{
    /// <summary>
    /// At the end of the player's turn every room with food and a feeder eats once.
    /// </summary>
    public const int EndOfTurn = 1;
}
