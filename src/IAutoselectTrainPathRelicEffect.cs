/// <summary>
/// Relic effect that picks a random map branch, given how many branches exist.
/// </summary>
public interface IAutoselectTrainPathRelicEffect : IRelicEffect
{
	MapScreen.BranchSelection GetRandomPathSelection(int numBranches);
}
