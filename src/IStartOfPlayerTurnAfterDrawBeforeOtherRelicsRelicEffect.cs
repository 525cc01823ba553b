/// <summary>
/// Turn timing hook run once the hand is drawn, ahead of the other after-draw relic effects.
/// </summary>
public interface IStartOfPlayerTurnAfterDrawBeforeOtherRelicsRelicEffect : ITurnTimingRelicEffect
{
}
