/*
 * Destroy round group holding one room destroy action; it ignores its data and IsValid always
 * reports true.
 */
using System.Collections.Generic;

public class RoomDestroyActionGroup : ActionGroupState
{
    public override bool IsValid()
    {
        return true;
    }

    protected override void SetupActions(ActionGroupData groupData)
    {
        _actions = new List<BossActionState>();
        BossActionState bossAction = new BossActionState();
        bossAction.SetupRoomDestroy();
        _actions.Add(bossAction);
    }
}
