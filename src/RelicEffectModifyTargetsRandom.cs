/*
 * Relic effect that, when a card enters the hand, switches its room-wide effects to random-in-room
 * targeting and marks the card targetless, leaving spawner cards alone.
 */
using System.Collections.Generic;

public sealed class RelicEffectModifyTargetsRandom : RelicEffectBase, IOnCardAddedToHandRelicEffect
{
    /// <summary>
    /// RandomInRoom maps to itself, so cards already using it still count as changed and get
    /// flagged.
    /// </summary>
    private static readonly Dictionary<TargetMode, TargetMode> targetModeRemapping = new Dictionary<TargetMode, TargetMode>()
    {
        { TargetMode.Room, TargetMode.RandomInRoom },
        { TargetMode.RandomInRoom, TargetMode.RandomInRoom },
    };

    public bool OnCardAdded(CardAddedToHandRelicEffectParams relicEffectParams)
    {
        bool result = false;

        CardState cardState = relicEffectParams.cardState;
        if (cardState.IsSpawnerCard())
        {
            // Spawner cards are left untouched and report no change.
            return false;
        }

        foreach (CardEffectState effectState in cardState.GetEffectStates())
        {
            if (targetModeRemapping.TryGetValue(effectState.GetTargetMode(), out TargetMode remappedTargetMode))
            {
                effectState.SetTargetMode(remappedTargetMode);
                result = true;
            }
        }

        // The card is flagged targetless only when at least one effect matched the table.
        if (result)
        {
            cardState.SetTargetlessFromMutator();
        }

        return result;
    }
}
