using System;
using System.Collections.Generic;
using System.Text;
using LansaLix;

/// <summary>
/// Runtime form of one boss action: its room-selection behavior, its effects, its tooltip text and
/// the rooms it targets.
/// </summary>
public class BossActionState
{
    private const string ROOM_DESTROY_TOOLTIP_KEY = "Tooltip_BossRoomDestroy";

    public BossActionState()
    {
    }

    public BossActionState(BossActionData actionData)
    {
        Reset();
        Setup(actionData);
    }

    /// <summary>
    /// The behavior name must be a type name that Type.GetType can resolve, and the type needs a
    /// parameterless constructor. Otherwise type is null, and CreateInstance throws.
    /// </summary>
    public void Setup(BossActionData actionData)
    {
        Type type = Type.GetType(actionData.GetActionBehaviorName());
        _actionBehavior = (IBossActionBehavior)Activator.CreateInstance(type);
        _actionBehavior.Setup(actionData);

        _tooltipOverrideKey = actionData.GetTooltipOverrideKey();
        
        _destroyRoomAction = false;
        SetupEffects(actionData);
        SetupTooltipDescription();
    }

    /// <summary>
    /// Builds the destroy action with no effect list, so IsEmptyAction must special-case it.
    /// </summary>
    public void SetupRoomDestroy()
    {
        _actionBehavior = new RoomDestroyActionBehavior();
        _destroyRoomAction = true;
        stringBuilder.Clear();
        stringBuilder.Append(ROOM_DESTROY_TOOLTIP_KEY.Localize());
    }

    public List<CardEffectState> GetEffects() { return _actionEffects; }

    /// <summary>
    /// Destroy actions keep their targets, since the room-destroy setup has no data to rebuild them
    /// from.
    /// </summary>
    public void Reset()
    {
        if (_destroyRoomAction)
        {
            return;
        }
        
        _targetedRoomIndex = 0;
        _postActionRoomIndex = 0;
        _destroyRoomAction = false;
        _setupAsInitialAction = false;
    }

    public void TriggerSetup(CharacterState bossCharacter, RoomManager roomManager, int currentRoomIndex)
    {
        // Some boss actions are "super actions" and are performed after an event such as the boss being destroyed,
        // taking max hp damage, etc. These always occur relative to the current boss room, so they  don't need to be
        // set up before the boss's turn like normal actions. We check that here.
        if (_setupAsInitialAction)
        {
            return;
        }
        
        // Room index selection
        List<int> visitedRoomRecord = bossCharacter.GetBossState().GetVisitedRoomRecord();
        _targetedRoomIndex = _actionBehavior.SelectRoom(roomManager, visitedRoomRecord, currentRoomIndex);
        _postActionRoomIndex = _targetedRoomIndex;
        
        // This is kind of a weird situation, but some boss actions will have the boss move around the heist board.
        // If the boss moves around, we might want to have the boss actually change the targeted room for the next
        // boss action. There's some other situation logic that we want to sidestep for now and only treat the boss
        // as moving around if it has a movementSpeed characterStat above 0.
        // TL;DR: Certain boss actions that drive boss movement override the target room index for certain actions.
        int movementSpeed = bossCharacter.GetMovementSpeed();
        // A stationary boss acts on its own room. The selected room only feeds the post-action
        // room in that case, so the recorded visit is the current room.
        if (movementSpeed <= 0)
        {
            _targetedRoomIndex = currentRoomIndex;
        }
        else if (movementSpeed > 0 && currentRoomIndex == _targetedRoomIndex)
        {
            // A moving boss that picked its own room moves to a different random room afterwards,
            // because the current room is excluded from that pick.
            _postActionRoomIndex = RandomBossActionBehavior.SelectRandomRoom(roomManager, visitedRoomRecord, currentRoomIndex);
        }

        bossCharacter.GetBossState().UpdateVisitedRoomRecord(_targetedRoomIndex);
    }

    /// <summary>
    /// No visit record and no current room are passed, so the pick is plain random with no room
    /// excluded. The flag makes TriggerSetup keep this target.
    /// </summary>
    public void InitialSetup(CharacterState bossCharacter, RoomManager roomManager)
    {
        _targetedRoomIndex = _actionBehavior.SelectRoom(roomManager, null, -1);
        _postActionRoomIndex = _targetedRoomIndex;
        _setupAsInitialAction = true;
        
        bossCharacter.GetBossState().UpdateVisitedRoomRecord(_targetedRoomIndex);
    }
    
    public int GetTargetedRoomIndex() { return _targetedRoomIndex; }

    public int GetPostActionRoomIndex() { return _postActionRoomIndex; }
    
    public bool IsRoomDestroyAction() { return _destroyRoomAction; }

    public string GetTooltipDescription()
    {
        return stringBuilder.ToString().Trim();
    }

    public bool CanExecute(RoomManager roomManager)
    {
        return _actionBehavior.CanExecute(roomManager);
    }

    public bool IsEmptyAction()
    {
        if (IsRoomDestroyAction())
        {
            return false;
        }

        if (_actionEffects.Count == 0)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Effects are appended, not replaced, so calling Setup twice duplicates them.
    /// </summary>
    private void SetupEffects(BossActionData actionData)
    {
        List<CardEffectData> effectData = actionData.GetActionEffectData();
        for (int i = 0; i < effectData.Count; i++)
        {
            CardEffectState effectState = new CardEffectState();
            effectState.Setup(effectData[i], Team.Type.Monsters, null);
            _actionEffects.Add(effectState);
        }
    }

    /// <summary>
    /// A translated override key replaces the text built from the effects. Otherwise the non-blank
    /// card texts are joined one per line.
    /// </summary>
    private void SetupTooltipDescription()
    {
        stringBuilder.Clear();
        if (_tooltipOverrideKey.HasTranslation())
        {
            stringBuilder.Append(_tooltipOverrideKey.Localize());
            return;
        }
        
        foreach (CardEffectState effect in _actionEffects)
        {
            string cardText = effect.GetCardText().Trim();
            if (!string.IsNullOrEmpty(cardText))
            {
                stringBuilder.Append(cardText);
                stringBuilder.Append(Environment.NewLine);
            }
        }
    }

    private IBossActionBehavior _actionBehavior;
    private List<CardEffectState> _actionEffects = new List<CardEffectState>();
    private string _tooltipOverrideKey;
    
    private int _targetedRoomIndex;
    private int _postActionRoomIndex;
    private bool _destroyRoomAction;
    private bool _setupAsInitialAction;

    private StringBuilder stringBuilder = new StringBuilder(200);
}
