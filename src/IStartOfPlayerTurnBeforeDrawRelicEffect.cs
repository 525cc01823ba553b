/// <summary>
/// Turn timing hook run at the start of the player's turn, before the hand is drawn.
/// </summary>
public interface IStartOfPlayerTurnBeforeDrawRelicEffect : ITurnTimingRelicEffect
{
}
