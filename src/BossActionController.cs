/*
 * Chooses which action group and action the boss uses next and forwards performing to that group.
 * Ordinary groups are visited in list order, moving on only when the current one has used up its
 * repeats, and the last group is reused once reached. A destroy round instead switches to a
 * private room destroy group. An initial action, chosen once before the first turn, blocks every
 * decision and is returned until PerformCurrentAction clears it.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

public class BossActionController
{
    public BossActionController(List<ActionGroupData> actionGroups)
    {
        SetupGroups(actionGroups);
        _currentGroupIndex = 0;
    }

    public void DecideInitialAction(RoomManager roomManager)
    {
        // This runs the normal decision before _initialAction is set, so the guard in
        // DecideNextAction does not skip it.
        DecideNextAction(roomManager, null, false);
        _initialAction = GetNextBossAction();
    }

    public void DecideNextAction(RoomManager roomManager, List<int> roomVisitedCount, bool destroyRound)
    {
        // While an initial action is pending, decisions are skipped so the boss performs that
        // action first.
        if (_initialAction != null)
        {
            return;
        }
        
        if (destroyRound)
        {
            _currentActionGroup = _roomDestroyActionGroup;
            _currentActionGroup.DecideNextAction(roomManager);
            return;
        }

        // With no ordinary groups nothing can be chosen, and GetNextBossAction then returns null.
        if (_actionGroups.Count == 0)
        {
            _currentActionGroup = null;
            return;
        }

        DecideNextActionGroup(roomManager);
        _currentActionGroup.DecideNextAction(roomManager);
    }

    public BossActionState GetNextBossAction()
    {
        // This is checked before the initial action, so a boss with no groups returns null even in
        // a destroy round.
        if (_actionGroups.Count == 0)
        {
            return null;
        }

        if (_initialAction != null)
        {
            return _initialAction;
        }
        
        return _currentActionGroup.GetNextAction();
    }

    public void PerformCurrentAction()
    {
        if (_currentActionGroup == null)
        {
            Log.Error(LogGroups.Gameplay, $"Current Action Group is null. Cannot perform action.");
            return;
        }

        // Clearing here lets the next DecideNextAction call run normally.
        _initialAction = null;
        _currentActionGroup.PerformCurrentAction();
    }

    private void SetupGroups(List<ActionGroupData> groupData)
    {
        _actionGroups = new List<ActionGroupState>();
        for (int i = 0; i < groupData.Count; i++)
        {
            ActionGroupState bossGroup = new ActionGroupState();
            bossGroup.Setup(groupData[i]);
            _actionGroups.Add(bossGroup);
        }
        
        _roomDestroyActionGroup = new RoomDestroyActionGroup();
        _roomDestroyActionGroup.Setup(null);
    }

    private void DecideNextActionGroup(RoomManager roomManager)
    {
        // Example with three groups: once the index reaches 2, the last group is returned without
        // checking IsValid.
        if (_currentGroupIndex >= _actionGroups.Count - 1)
        {
            _currentActionGroup = _actionGroups[_actionGroups.Count - 1];
            return;
        }

        // A group that has used up its repeats is skipped. The index only moves forward and clamps
        // at the last group, never wrapping to the start.
        for (int i = 0; i < _actionGroups.Count; i++)
        {
            ActionGroupState nextGroup = _actionGroups[_currentGroupIndex];
            if (nextGroup.IsValid())
            {
                _currentActionGroup = nextGroup;
                return;
            }

            IncrementCurrentGroup();
        }
        Log.Error(LogGroups.Gameplay, "Could not find a valid action group for the boss");
    }

    private void IncrementCurrentGroup()
    {
        _currentGroupIndex++;
        if (_currentGroupIndex >= _actionGroups.Count)
        {
            _currentGroupIndex = _actionGroups.Count - 1;
        }
    }

    private List<ActionGroupState> _actionGroups;
    private RoomDestroyActionGroup _roomDestroyActionGroup;
    private int _currentGroupIndex;
    private ActionGroupState _currentActionGroup;
    private BossActionState _initialAction;
}
