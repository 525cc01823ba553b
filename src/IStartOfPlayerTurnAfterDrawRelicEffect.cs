/// <summary>
/// Turn timing hook run at the start of the player's turn, once the hand is drawn.
/// </summary>
public interface IStartOfPlayerTurnAfterDrawRelicEffect : ITurnTimingRelicEffect
{
}
