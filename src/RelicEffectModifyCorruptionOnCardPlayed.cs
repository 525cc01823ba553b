/*
 * When a played card has every required trait, this shifts one room's corruption by a fixed
 * amount. The room comes from the params' roomIndex. If that finds nothing, it comes from the room
 * owner of the first target that has a spawn point whose room resolves. The new value is passed to
 * AdjustCorruption along with the room's max corruption. The effect may also apply in preview
 * mode.
 */
using System.Collections;
using System.Collections.Generic;

public class RelicEffectModifyCorruptionOnCardPlayed : RelicEffectBase, ICardPlayedRelicEffect, IRelicEffect
{
    private int corruptionModifier;
    private List<string> requiredTraits;
    
    public override bool CanApplyInPreviewMode => true;

    public override string GetActivatedDescription()
    {
        // The base activated description is used as a format string, filled with
        // corruptionModifier.
        return string.Format(base.GetActivatedDescription(), corruptionModifier);
    }
    
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.corruptionModifier = relicEffectData.GetParamInt();
        // A zero value only logs a warning; the trait list is still built.
        if (corruptionModifier == 0)
        {
            LansaLix.Logging.Log.Warning(LansaLix.Logging.LogGroups.Gameplay, $"Corruption modifier must be non-zero for RelicEffectModifyCorruptionOnCardPlayed on relic '{relicData.name}'");
        }

        requiredTraits = new List<string>();
        foreach (CardTraitData trait in relicEffectData.GetTraits())
        {
            requiredTraits.Add(trait.GetTraitStateName());
        }
    }
    
    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        // An empty trait list lets every played card pass.
        foreach (string requiredTrait in requiredTraits)
        {
            bool found = false;
            foreach (CardTraitData traitData in relicEffectParams.cardState.GetTraits())
            {
                if (requiredTrait == traitData.GetTraitStateName())
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                return false;
            }
        }

        return true;
    }
    
    public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        // The notification fires before the room lookup, so it happens even when no room is found.
        this.NotifyRoomRelicTriggered(relicEffectParams);

        RoomState room = relicEffectParams.roomManager.GetRoom(relicEffectParams.roomIndex);
        if (room == null)
        {
            foreach (CharacterState target in relicEffectParams.targets)
            {
                // Targets without a spawn point are skipped, and the loop stops at the first room
                // it resolves.
                if (target.GetSpawnPoint() != null)
                {
                    room = target.GetSpawnPoint().GetRoomOwner();
                }

                if (room != null)
                {
                    break;
                }
            }
        }

        if (room != null)
        {
            // For example, current corruption 3 with modifier -2 asks for 1.
            int newCorruption = room.GetCurrentCorruption() + corruptionModifier;
            yield return room.AdjustCorruption(relicEffectParams.combatManager, relicEffectParams.relicManager, newCorruption, room.GetMaxCorruption());
        }
    }
}
