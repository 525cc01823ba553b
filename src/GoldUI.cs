/*
 * Feeds gold-change signals into the shared HUD counter and plays a particle burst at the gold
 * icon when the displayed count rises.
 */
using UnityEngine;

public class GoldUI : HudCountUI 
{
    [SerializeField] private GameObject goldIcon;
    [SerializeField] private ParticleSystem goldAddedVFX;

    private bool lastChangeDueToReset;

    public override RewardType rewardType => RewardType.Gold;

    public void HandleGoldChanged(SaveManager.GoldChangedSignalData data)
    {
        trueCount = data.newGold;
        lastChangeDueToReset = data.IsTotalReset;
        Refresh();
    }

    protected override void OnChangeAnimationBegin(int prevCount, int newCount)
    {
        // No burst plays for decreases, for total resets, or while the object is inactive in the
        // hierarchy.
        if(newCount > prevCount && !lastChangeDueToReset && gameObject.activeInHierarchy)
        {
            goldAddedVFX.transform.position = goldIcon.transform.position;
            GameObjectUtil.OrNull(goldAddedVFX)?.Play();
        }
    }
}
