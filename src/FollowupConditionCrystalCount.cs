/*
 * Passes when the Hellforged DLC save data holds at least paramInt crystals. When that DLC save
 * data is absent, the condition fails.
 */
using LansaLix;

public sealed class FollowupConditionCrystalCount : FollowupConditionBase
{
    private int paramInt;

    public override bool IsConditionMet(ConditionParams conditionParams)
    {
        var dlcSaveData = conditionParams.saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged);

        if (dlcSaveData == null)
        {
            return false;
        }

        return dlcSaveData.GetCrystals() >= paramInt;
    }

    public override void Setup(FollowupConditionData data)
    {
        this.paramInt = data.ParamInt;
    }
}
