/*
 * Relic collection view that can keep its newest relics hidden until floating rewards arrive for
 * them. HideRelics marks every current relic as hidden, each PrepareToReceiveFloatingReward call
 * reveals as many as the reward's count, and Refresh shows only the base display count minus the
 * hidden ones.
 */
using UnityEngine;

public class DelayedDisplayRelicCollectionUI : RelicCollectionUI
{
    private int hiddenRelicsCount;

    public void HideRelics() {
        hiddenRelicsCount = relics.Count;
        Refresh();
    }

    protected override void Refresh()
    {
        base.Refresh();

        int showRelicsLeft = GetVisibleRelicCount();
        foreach (RelicIconUI icon in relicIcons) {
            // Icons with no relic state, and every icon past the visible budget, are hidden;
            // earlier icons are shown first.
            if (icon.GetRelicState() == null || showRelicsLeft <= 0) {
                icon.SetHidden(true);
            } else {
                icon.SetHidden(false);
                showRelicsLeft--;
            }
        }
    }

    protected override int GetAdjustedDisplayCount(int count) {
        return count;
    }

    public override Vector3 PrepareToReceiveFloatingReward(FloatingRewardUI rewardUI) {
        hiddenRelicsCount -= rewardUI.count;
        return base.PrepareToReceiveFloatingReward(rewardUI);
    }

    protected override int GetFinalIndexInGrid() {
        // Example: 5 relics with 2 still hidden gives 2, the index of the last visible slot.
        return relics.Count - hiddenRelicsCount - 1;
    }

    protected override int GetVisibleRelicCount() {
        // Uses the base class's adjustment, not this class's pass-through override, before
        // subtracting hidden relics.
        return base.GetAdjustedDisplayCount(relics.Count) - hiddenRelicsCount;
    }
}
