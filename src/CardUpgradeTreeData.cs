/*
 * An asset listing upgrade chains, each an ordered list in which every upgrade follows the one
 * before it. GetRandomChoices checks a champion card's current upgrades against every chain. For
 * each chain, it offers the step after the owned one, or the chain's first step if none is owned.
 * Next steps come before first steps, each group is shuffled with the rewards stream, and the
 * result is cut to the requested count. GetIdsOfPreviousUpgrades gathers the ids that come before
 * an owned step across all chains.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CardUpgradeTreeData", menuName = "Hades/CardUpgradeTree", order = 2005)]
public sealed class CardUpgradeTreeData : ScriptableObject
{
    #region Sub Classes

    [System.Serializable]
    public sealed class UpgradeTree
    {
        [SerializeField] private List<CardUpgradeData> cardUpgrades = new List<CardUpgradeData>();

        public List<CardUpgradeData> GetCardUpgrades()
        {
            return cardUpgrades;
        }

        public CardUpgradeData GetFirstUpgrade()
        {
            // An empty chain yields null, which GetRandomChoices later drops.
            if (cardUpgrades.Count <= 0)
            {
                return null;
            }
            return cardUpgrades[0];
        }

        /// <summary>
        /// Walks from the end of the chain; once the owned id is met, it adds every earlier id in
        /// reverse order. For example, with chain A, B, C and C owned, it returns B then A. If the
        /// id is absent, it returns an empty list.
        /// </summary>
        public List<string> GetPreviousUpgradesIfHasUpgrade(CardUpgradeState upgradeState)
        {
            List<string> previousUpgrades = new List<string>();
            bool found = false;
            string cardUpgradeId = upgradeState.GetCardUpgradeDataId();
            for (int i = (cardUpgrades.Count - 1); i >= 0; i--)
            {
                CardUpgradeData cardUpgradeData = cardUpgrades[i];
                if (found)
                {
                    previousUpgrades.Add(cardUpgradeData.GetID());
                }
                else if (cardUpgradeData.GetID() == cardUpgradeId)
                {
                    found = true;
                }
            }
            return previousUpgrades;
        }

        /// <summary>
        /// Returns true when the owned id is in this chain, and the out value is the following step
        /// or null at the last one. For example, with chain A, B, C, owning B gives true and C,
        /// while owning C gives true and null.
        /// </summary>
        public bool GetNextUpgradeIfHasUpgrade(CardUpgradeState upgradeState, out CardUpgradeData nextUpgrade)
        {
            string cardUpgradeId = upgradeState.GetCardUpgradeDataId();
            for (int i = 0; i < cardUpgrades.Count; i++)
            {
                if (cardUpgrades[i].GetID() == cardUpgradeId)
                {
                    nextUpgrade = (i + 1) < cardUpgrades.Count ? cardUpgrades[i + 1] : null;
                    return true;
                }
            }
            nextUpgrade = null;
            return false;
        }
    }
    #endregion // Sub Classes

    [SerializeField] private List<UpgradeTree> upgradeTrees = new List<UpgradeTree>();

    [SerializeField] private CharacterData champion;

    public List<UpgradeTree> GetUpgradeTrees()
    {
        return upgradeTrees;
    }

    /// <summary>
    /// Returns the first step of the first chain, or null when there are no chains or the first
    /// chain is empty.
    /// </summary>
    public CardUpgradeData GetFtueStartingUpgrade()
    {
        if (upgradeTrees.Count <= 0)
        {
            return null;
        }
        return upgradeTrees[0].GetFirstUpgrade();
    }

    public List<string> GetIdsOfPreviousUpgrades(CardUpgradeState upgradeState)
    {
        List<string> previousUpgradeIds = new List<string>();
        foreach (UpgradeTree tree in upgradeTrees)
        {
            previousUpgradeIds.AddRange(tree.GetPreviousUpgradesIfHasUpgrade(upgradeState));
        }
        return previousUpgradeIds;
    }

    public List<CardUpgradeData> GetRandomChoices(int numOptionsDisplayed, CardState championCard)
    {
        List<CardUpgradeData> nextOptions = new List<CardUpgradeData>();
        List<CardUpgradeData> firstOptions = new List<CardUpgradeData>();

        List<CardUpgradeState> currentUpgrades = championCard.GetCardStateModifiers().GetCardUpgrades();

        foreach (UpgradeTree tree in upgradeTrees)
        {
            bool shouldAddFirst = true;
            foreach (CardUpgradeState upgradeState in currentUpgrades)
            {
                CardUpgradeData nextUpgrade;
                // Only the first owned upgrade found in this chain counts, because of the break.
                if (tree.GetNextUpgradeIfHasUpgrade(upgradeState, out nextUpgrade))
                {
                    shouldAddFirst = false;
                    // A chain whose last step is owned adds null here and skips its first step, so
                    // a completed chain offers nothing once the nulls are removed.
                    nextOptions.Add(nextUpgrade);
                    break;
                }
            }
            if (shouldAddFirst)
            {
                firstOptions.Add(tree.GetFirstUpgrade());
            }
        }

        RemoveNullEntries(ref nextOptions);
        RemoveNullEntries(ref firstOptions);

        nextOptions.Shuffle(RngId.Rewards);
        firstOptions.Shuffle(RngId.Rewards);

        List<CardUpgradeData> merged = new List<CardUpgradeData>();
        merged.AddRange(nextOptions);
        merged.AddRange(firstOptions);

        // Trimming from the end keeps next steps ahead of first steps. For example, with 2 next
        // and 3 first steps and 3 displayed, both next steps and one first step remain.
        if (merged.Count > numOptionsDisplayed)
        {
            merged.RemoveRange(numOptionsDisplayed, (merged.Count - numOptionsDisplayed));
        }

        return merged;
    }

    private void RemoveNullEntries(ref List<CardUpgradeData> list)
    {
        // Iterating backwards keeps removals from skipping entries.
        for (int i = (list.Count - 1); i >= 0; i--)
        {
            if (list[i] == null)
            {
                list.RemoveAt(i);
            }
        }
    }
}
