/*
 * Holds a boss character's state for one combat: its attack phase, its action controller and a
 * record of turns since each room was last visited. The controller decides what to do, while this
 * class applies the chosen action's effects through the combat manager and then advances the
 * controller. The visit record starts empty and is filled only by DecideInitialAction, so that
 * call must come before any room update can count anything. Entering the relentless phase makes
 * later decisions use the room destroy group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;

public sealed class BossState
{
    /// <summary>
    /// The values are distinct bits, but the phase field holds one value at a time and is compared
    /// by equality.
    /// </summary>
    [Flags]
    public enum AttackPhase
    {
        Casting = 1 << 0,
        Relentless = 1 << 1
    }

    public BossState(CharacterState character, List<ActionGroupData> bossActionData)
    {
        _characterState = character;
        _bossActionController = new BossActionController(bossActionData);
        _currentAttackPhase = AttackPhase.Casting;
        _turnsSinceRoomLastVisit = new List<int>();
    }

    public AttackPhase GetCurrentAttackPhase() { return _currentAttackPhase; }

    public void AdvanceToAttackPhase(AttackPhase attackPhase)
    {
        // Re-entering the current phase does nothing, so the relentless stack and transition sound
        // are applied once per switch.
        if (attackPhase != _currentAttackPhase)
        {
            _currentAttackPhase = attackPhase;
            
            //add the first stack of relentless when switching phases
            if(attackPhase == AttackPhase.Relentless)
            {
                CharacterState.AddStatusEffectParams addStatusEffectParams = new CharacterState.AddStatusEffectParams
                {
                    sourceIsHero = _characterState.GetTeamType() == Team.Type.Heroes
                };
                _characterState.PlayCharacterSound("Combat_BossTransition");
                _characterState.AddStatusEffect("relentless", 1, addStatusEffectParams);


                // remove triggers when showing up in relentless phase.
                if (_characterState.GetSourceCharacterData().GetRemoveTriggersOnRelentlessChange())
                {
                    _characterState.RemoveAllTriggers();
                }
                _characterState.GetCharacterUI().DoIdleAnimation();
            }
        }
    }
    
    public IEnumerator PerformBossAction(CharacterState bossCharacter, CombatManager combatManager, CardState spawnerCard)
    {
        BossActionState action = GetNextBossAction();
        // Empty actions skip the effect step but still play the cast sound and advance the
        // controller.
        if (!action.IsEmptyAction())
        {
            Log.Verbose(LogGroups.Determinism, $"Boss Action [{action.GetTooltipDescription()}]");
            // The boss's current room index is what gets passed to ApplyEffects here.
            yield return combatManager.ApplyEffects(action.GetEffects(), bossCharacter.GetCurrentRoomIndex(), spawnerCard, false, null, _characterState);
        }
        
        _characterState.PlayCharacterSound("Combat_BossSpellCast");

        _bossActionController.PerformCurrentAction();
    }

    public BossActionState GetNextBossAction()
    {
        return _bossActionController.GetNextBossAction();
    }

    public List<int> GetVisitedRoomRecord() { return _turnsSinceRoomLastVisit; }

    public void UpdateVisitedRoomRecord(int chosenRoomIndex)
    {
        // Example with three entries and chosenRoomIndex 1: [2, 0, 5] becomes [3, 0, 6]. An index
        // outside the list, such as -1, only ages every entry.
        for (int i = 0; i < _turnsSinceRoomLastVisit.Count; i++)
        {
            if (i == chosenRoomIndex)
            {
                _turnsSinceRoomLastVisit[i] = 0;
            }
            else
            {
                _turnsSinceRoomLastVisit[i]++;
            }
        }
    }
    
    public void DecideNextAction(RoomManager roomManager)
    {
        _bossActionController.DecideNextAction(roomManager, _turnsSinceRoomLastVisit, GetCurrentAttackPhase() == AttackPhase.Relentless);
    }

    public void DecideInitialAction(RoomManager roomManager)
    {
        _bossActionController.DecideInitialAction(roomManager);
        
        // There is one entry per room except the last, matching the rooms the behaviors pick from,
        // and all start at zero.
        for (int i = 0; i < roomManager.GetNumRooms() - 1; i++)
        {
            _turnsSinceRoomLastVisit.Add(0);
        }
    }

    private CharacterState _characterState;    
    private BossActionController _bossActionController;
    private AttackPhase _currentAttackPhase;
    private List<int> _turnsSinceRoomLastVisit;
}
