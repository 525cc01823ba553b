/*
 * Applies feeder rules in the room of the first target. It stops early unless the targets include
 * food units and the monsters in that room include feeder units. The trigger count defaults to 1
 * and is replaced by a scaling trait on the parent card when one is present. It then selects that
 * room in the UI and hands the targets, the room's monsters, the count and an optional self target
 * to CombatFeederRules.RunFoodRules.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;

public sealed class CardEffectFeederRules : CardEffectBase
{
    /// <summary>
    /// Both lists are cleared and refilled on every apply, so nothing carries over between plays.
    /// </summary>
    private List<CharacterState> targetsCache = new List<CharacterState>();
    private List<CharacterState> roomMonsterUnits = new List<CharacterState>();

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        return true;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        if (!CombatFeederRules.GetAnyFoodUnits(cardEffectParams.targets))
        {
            yield break;
        }

        // Check for trigger scaling.
        int numTimesToTrigger = 1;
        CardState parentCardState = cardEffectState.GetParentCardState();
        if (parentCardState != null)
        {
            foreach (CardTraitState cardTrait in parentCardState.GetTraitStates())
            {
                if (cardTrait is CardTraitScalingFeederRules)
                {
                    // Only the first scaling trait is used because of the break; its value
                    // replaces the default of 1 rather than adding to it.
                    numTimesToTrigger = (cardTrait as CardTraitScalingFeederRules).GetAdditionalTriggers(cardEffectParams.cardManager.GetCardStatistics());
                    break;
                }
            }
        }

        // The room comes from the first target's spawn point; other targets are not used to choose
        // the room.
        RoomState room = cardEffectParams.targets[0].GetSpawnPoint().GetRoomOwner();

        // Get buff-units.
        targetsCache.Clear();
        targetsCache.AddRange(cardEffectParams.targets);
        roomMonsterUnits.Clear();
        room.AddCharactersToList(roomMonsterUnits, Team.Type.Monsters);
        if (!CombatFeederRules.GetAnyFeederUnits(roomMonsterUnits))
        {
            yield break;
        }

        int roomIndex = cardEffectParams.targets[0].GetSpawnPoint().GetRoomOwner().GetRoomIndex();
        yield return cardEffectParams.roomManager.GetRoomUI().SetSelectedRoom(roomIndex, false);

        CharacterState selfTarget = null;
        // The bool param decides whether the caster is passed on as self target; otherwise
        // RunFoodRules receives null.
        if (cardEffectState.GetParamBool())
            selfTarget = cardEffectParams.selfTarget;

        yield return CombatFeederRules.RunFoodRules(cardEffectParams.combatManager, cardEffectParams.statusEffectManager, targetsCache, roomMonsterUnits, numTimesToTrigger, null, selfTarget);
    }
}
