/*
 * Relic effect that picks a map branch by drawing an index in the range 0 to numBranches from the
 * train-path RNG stream and casting it to a branch selection; at least one branch is expected.
 */
using UnityEngine;

using LansaLix.Logging;


public sealed class RelicEffectAutoselectTrainPath : RelicEffectBase, IAutoselectTrainPathRelicEffect
{
    public MapScreen.BranchSelection GetRandomPathSelection(int numBranches) {
        Log.Assert(numBranches > 0, LogGroups.Gameplay, "We expect the number of branches used by IAutoselectTrainPathRelicEffect to be at minimum 1.");
        return (MapScreen.BranchSelection)(RandomManager.Range(0, numBranches, RngId.AutoselectTrainPath));
    }
}
