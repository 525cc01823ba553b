/*
 * Raises or lowers a room's corruption whenever the played card carries a
 * CardTraitCorruptRestricted trait state. TestCardPlayed only checks the card's trait states.
 * OnCardPlayed then finds a room and passes the current corruption plus the configured change to
 * AdjustCorruption, together with the room's maximum. It prefers the room at the played room index
 * and otherwise uses the room owning the first target that has a spawn point.
 */
using System.Collections;
using UnityEngine;

public sealed class RelicEffectCorruptionOnCorruptRestrictedPlayed : RelicEffectBase, ICardPlayedRelicEffect, IRelicEffect
{
    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        // Signed change added to the current corruption, so a negative value lowers it.
        this.corruptionChange = relicEffectData.GetParamInt();
    }

    public override string GetActivatedDescription()
    {
        string relicActivatedKey = this._srcRelicData.GetRelicActivatedKey();
        if (!LocalizationExtensions.HasTranslation(relicActivatedKey))
        {
            return null;
        }
        // Mathf.Abs makes the localized text show only the size of the change, so a change of -2
        // is shown as 2.
        return string.Format(LocalizationExtensions.Localize(relicActivatedKey, null), Mathf.Abs(this.corruptionChange));
    }

    public bool TestCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        if (relicEffectParams == null || relicEffectParams.cardState == null)
        {
            return false;
        }
        foreach (CardTraitState cardTraitState in relicEffectParams.cardState.GetTraitStates())
        {
			if (cardTraitState is CardTraitCorruptRestricted)
            {
                return true;
            }
        }
        return false;
    }

    public IEnumerator OnCardPlayed(CardPlayedRelicEffectParams relicEffectParams)
    {
        base.NotifyRelicTriggered(relicEffectParams.relicManager, (CharacterUI)null);
        RoomState roomState = relicEffectParams.roomManager.GetRoom(relicEffectParams.roomIndex);
        if (roomState == null)
        {
            // Fallback when no room exists at the index: the loop stops at the first target whose
            // spawn point yields a room owner.
            foreach (CharacterState characterState in relicEffectParams.targets)
            {
                if (characterState.GetSpawnPoint(false) != null)
                {
                    roomState = characterState.GetSpawnPoint(false).GetRoomOwner();
                }
                if (roomState != null)
                {
                    break;
                }
            }
        }
        if (roomState != null)
        {
            // Example: current corruption 3 and a change of -2 give 1, which is handed to
            // AdjustCorruption along with GetMaxCorruption.
            int newCorruption = roomState.GetCurrentCorruption() + this.corruptionChange;
            yield return roomState.AdjustCorruption(relicEffectParams.combatManager, relicEffectParams.relicManager, newCorruption, roomState.GetMaxCorruption());
        }
        yield break;
    }

    private int corruptionChange;
}
