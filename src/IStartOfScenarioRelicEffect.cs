/// <summary>
/// Turn timing hook run once when a scenario (battle) starts.
/// </summary>
public interface IStartOfScenarioRelicEffect : ITurnTimingRelicEffect
{
}
