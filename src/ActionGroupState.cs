/*
 * Runtime state for one action group, built from its data: one action state per entry, a cursor
 * into that list and a remaining repeat count. Callers decide first, which scans forward from the
 * cursor for an action that can execute, and then perform, which advances the cursor. Each wrap
 * past the end of the list uses up one repeat. Once repeats drop below zero the group reports
 * itself invalid.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

public class ActionGroupState
{
    public ActionGroupState()
    {
    }

    public ActionGroupState(ActionGroupData groupData)
    {
        Setup(groupData);
    }

    public void Setup(ActionGroupData groupData)
    {
        // With null data the repeat count stays at zero, so SetupActions must then ignore the
        // data, as the room destroy subclass does, because the base version reads it.
        if (groupData != null)
        {
            _numRepeats = groupData.GetNumRepeats();
        }

        SetupActions(groupData);
    }

    public int GetNumRepeats() { return _numRepeats; }

    public List<BossActionState> GetActions() { return _actions; }

    public void DecideNextAction(RoomManager roomManager)
    {
        int originalIndex = _currentActionIndex;
        BossActionState nextAction = _actions[_currentActionIndex];
        // The scan stops if it wraps back to the start index, and the previously chosen action is
        // kept. Each step also counts toward repeats, so a scan that wraps consumes one.
        while (!nextAction.CanExecute(roomManager))
        {
            IncrementActionCounter();
            nextAction = _actions[_currentActionIndex];
            if (originalIndex == _currentActionIndex)
            {
                Log.Debug(LogGroups.Gameplay, "Could not find a valid action for the boss");
                return;
            }
        }

        _currentBossAction = nextAction;
    }

    public BossActionState GetNextAction()
    {
        return _currentBossAction;
    }

    public void PerformCurrentAction()
    {
        if (_currentBossAction == null)
        {
            Log.Error(LogGroups.Gameplay, "Current Action is null. Cannot perform action.");
            return;
        }

        // Performing only moves the cursor; the boss state applies the action's effects before
        // calling this.
        IncrementActionCounter();
    }

    public virtual bool IsValid()
    {
        // Example: data with one repeat stays valid through two full passes (1, then 0) and turns
        // invalid on the second wrap (-1).
        return _numRepeats >= 0;
    }

    protected virtual void SetupActions(ActionGroupData groupData)
    {
        _actions = new List<BossActionState>();
        List<BossActionData> actionData = groupData.GetActions();
        for (int i = 0; i < actionData.Count; i++)
        {
            BossActionState bossAction = new BossActionState();
            bossAction.Setup(actionData[i]);
            _actions.Add(bossAction);
        }
    }

    private void IncrementActionCounter()
    {
        _currentActionIndex++;
        if (_currentActionIndex >= _actions.Count)
        {
            _numRepeats--;
            _currentActionIndex = 0;
        }
    }

    private int _numRepeats;
    protected List<BossActionState> _actions;
    private int _currentActionIndex;

    protected BossActionState _currentBossAction;
}
