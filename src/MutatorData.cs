/*
 * Mutator relic data plus a static helper that picks three mutators for a run. The helper first
 * filters by DLC availability and, by default, drops mutators disabled in daily challenges. It
 * then repeatedly draws one positive mutator, one negative mutator sharing no tag with it, and a
 * third whose boon value brings the trio's sum into a fixed negative range while sharing no tag
 * with either. If no third option fits by the last attempt, the range and tag rules are dropped
 * for the third pick.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;

public sealed class MutatorData : RelicData, IRewardGiver {
    /// <summary>
    /// Inclusive bounds on the summed boon value of all three chosen mutators.
    /// </summary>
    private const int BoonTotalRangeLow = -5;
    private const int BoonTotalRangeHigh = -2;
    /// <summary>
    /// Attempts before the third pick falls back to ignoring the range and tags.
    /// </summary>
    private const int RandomMutatorRetryMax = 1000;

    [SerializeField] private int boonValue;
    [SerializeField] private bool disableInDailyChallenges;
    [SerializeField] private DLC requiredDLC;
    [SerializeField] private List<string> tags;

    public int GetBoonValue() { return boonValue; }
    public bool GetDisableInDailyChallenges() { return disableInDailyChallenges; }
    public List<string> GetTags() { return tags; }

    public string GetRewardGiverID()
    {
        return GetID();
    }

    public override string RelicTypeKey => @"RelicType_Mutator";

    public DLC GetRequiredDLC() { return requiredDLC; }
    
    public static List<MutatorState> GetRandomMutators(List<MutatorData> mutatorDatas, SaveManager saveManager, bool excludeMutatorsDisabledInDailyChallenges = true)
    {
        List<MutatorState> mutators = new List<MutatorState>();

        // With no save manager the DLC filter is skipped.
        if (saveManager != null)
        {
            mutatorDatas = mutatorDatas.Where(m => saveManager.IsDlcAvailableWhenStartingRun(m.GetRequiredDLC())).ToList();
        }
        if (mutatorDatas != null)
        {
            if (excludeMutatorsDisabledInDailyChallenges)
            {
                mutatorDatas = mutatorDatas.Where(m => !m.GetDisableInDailyChallenges()).ToList();
            }

            var tags = new HashSet<string>();

            for (int i = 1; i <= RandomMutatorRetryMax; i++)
            {
                // Each attempt starts fresh, so a failed attempt leaves no partial picks or tags
                // behind.
                mutators.Clear();
                tags.Clear();

                var positiveCandidates = mutatorDatas.Where(m => m.GetBoonValue() > 0);

                MutatorData positiveMutatorData = positiveCandidates.RandomElement(RngId.NonDeterministic);
                // When no positive mutator is drawn the attempt adds nothing and the loop moves
                // on; if every attempt fails this way the result is empty.
                if (positiveMutatorData != null)
                {
                    tags.UnionWith(positiveMutatorData.GetTags());

                    // A negative candidate sharing any tag with the positive pick is excluded.
                    var negativeCandidates = mutatorDatas.Where(m =>
                        m.GetBoonValue() < 0 && !m.GetTags().Any(t => tags.Contains(t)));

                    MutatorData negativeMutatorData = negativeCandidates.RandomElement(RngId.NonDeterministic);
                    if (negativeMutatorData != null)
                    {
                        tags.UnionWith(negativeMutatorData.GetTags());

                        int boonTotal = positiveMutatorData.GetBoonValue() + negativeMutatorData.GetBoonValue();

                        // Example: positive +3 and negative -4 give boonTotal -1, so a third
                        // mutator with boon -4 through -1 qualifies, putting the sum in -5..-2; it
                        // must also differ by asset key from both picks and share no tag with
                        // them.
                        var thirdCandidates = mutatorDatas.Where(m =>
                            m.GetBoonValue() + boonTotal >= BoonTotalRangeLow
                            && m.GetBoonValue() + boonTotal <= BoonTotalRangeHigh
                            && m.GetAssetKey() != positiveMutatorData.GetAssetKey()
                            && m.GetAssetKey() != negativeMutatorData.GetAssetKey()
                            && !m.GetTags().Any(t => tags.Contains(t)));

                        // With no third option, a new positive/negative pair is drawn unless this
                        // is the final attempt.
                        if (thirdCandidates == null || thirdCandidates.Count() == 0)
                        {
                            if (i < RandomMutatorRetryMax)
                            {
                                continue;
                            }
                            else
                            {
                                Log.Warning(LogGroups.Gameplay, "Random mutator selection was unable to find a third option, picking one at random to go along with these - positive mutator: " + positiveMutatorData.GetAssetKey() + ", negativeMutator: " + negativeMutatorData.GetAssetKey());

                                // Last-resort pool keeps only the check that the third mutator
                                // differs from the first two.
                                thirdCandidates = mutatorDatas.Where(m =>
                                    m.GetAssetKey() != positiveMutatorData.GetAssetKey() &&
                                    m.GetAssetKey() != negativeMutatorData.GetAssetKey());
                            }
                        }

                        // The third pick may be positive, negative or zero, as long as it passed
                        // the filter above.
                        MutatorData positiveThreshold = thirdCandidates.RandomElement(RngId.NonDeterministic);

                        // Result order is positive, negative, then the third pick.
                        mutators.Add(new MutatorState(positiveMutatorData, null));
                        mutators.Add(new MutatorState(negativeMutatorData, null));
                        mutators.Add(new MutatorState(positiveThreshold, null));
                        // Stops retrying once a full trio is built.
                        break;
                    }
                }
            }
        }

        return mutators;
    }
}
