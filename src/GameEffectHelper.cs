/*
 * Runs card effects in two ways. TestEffect asks whether an effect could apply: it collects
 * targets into the caller's CardEffectParams, queries the effect, then restores the lists it
 * found. ApplyEffect is a coroutine that collects targets, waits out timing delays, fires
 * pre-effect visuals and runs the effect. For Pyre-targeted effects it switches the selected room
 * to the target's room and back afterwards if it changed. ApplyCardTriggerEffects yields each
 * trigger effect in list order, using the preview variant when previewMode is set.
 */
using System.Collections.Generic;

public static class GameEffectHelper
{
    /// <summary>
    /// Shared scratch lists hold the caller's targets during TestEffect, so TestEffect calls must
    /// not overlap.
    /// </summary>
    private static List<CharacterState> originalTargetsList = new List<CharacterState>(10);

    private static List<CardState> originalTargetCardsList = new List<CardState>(10);

    public static bool TestEffect(CardEffectState effectState, CardEffectParams cardEffectParams, bool previewMode)
    {
        originalTargetsList.Clear();
        originalTargetsList.AddRange(cardEffectParams.targets);
        // Targets are emptied so the test sees only targets gathered fresh by CollectTargets.
        cardEffectParams.targets.Clear();
        
        originalTargetCardsList.Clear();
        originalTargetCardsList.AddRange(cardEffectParams.targetCards);
        cardEffectParams.targetCards.Clear();

        TargetHelper.CollectTargets(effectState, cardEffectParams, isTesting: true);
        // Target overrides apply unless the card is dropped on a room or the effect reuses the
        // last targeted characters.
        if (!TargetHelper.IsCardDropTargetRoom(cardEffectParams.playedCard) && effectState.GetTargetMode() != TargetMode.LastTargetedCharacters)
        {
            TargetHelper.CheckTargetsOverride(effectState, cardEffectParams.targets, cardEffectParams.dropLocation, effectState.GetTargetCharacterSubtype());
        }

        // The result starts from the effect's own test, and each check below can only turn it
        // false.
        bool result = effectState.GetCardEffect().TestEffect(effectState, cardEffectParams);
        if (previewMode)
        {
            result &= effectState.GetCardEffect().CanApplyInPreviewMode;
        }

        if (cardEffectParams.combatManager.IsBossDead)
        {
            result &= effectState.GetCardEffect().CanPlayAfterBossDead;
        }
        if (cardEffectParams.saveManager.IsBattleMode() && cardEffectParams.saveManager.IsAutoplayMode)
        {
            result &= effectState.GetCardEffect().CanPlayAfterBossDead;
        }

        // Restores the lists as they were on entry and discards the test targets.
        cardEffectParams.targets.Clear();
        cardEffectParams.targets.AddRange(originalTargetsList);

        cardEffectParams.targetCards.Clear();
        cardEffectParams.targetCards.AddRange(originalTargetCardsList);

        return result;
    }

    public static System.Collections.IEnumerator ApplyEffect(CardEffectState effectState, CardEffectParams cardEffectParams, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx, SaveManager saveManager)
    {
        // Unlike TestEffect, the targets collected here stay in cardEffectParams for the effect to
        // use.
        TargetHelper.CollectTargets(effectState, cardEffectParams, saveManager.PreviewMode);
        if (!TargetHelper.IsCardDropTargetRoom(cardEffectParams.playedCard) && effectState.GetTargetMode() != TargetMode.LastTargetedCharacters)
        {
            TargetHelper.CheckTargetsOverride(effectState, cardEffectParams.targets, cardEffectParams.dropLocation, effectState.GetTargetCharacterSubtype());
        }

        cardEffectParams.saveManager.GetActiveTiming();
        if (effectState.GetTargetMode() == TargetMode.Pyre)
        {
            // Pyre mode reads the first target's spawn point, so at least one target must have
            // been collected.
            RoomState roomOwner = cardEffectParams.targets[0].GetSpawnPoint(allowLastKnownSpawnPoint: false).GetRoomOwner();
            yield return cardEffectParams.roomManager.GetRoomUI().SetSelectedRoom(roomOwner.GetRoomIndex());
            yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().CharacterTriggerPostFire);
        }

        // The effect's delay depends on the active game speed.
        yield return CoreUtil.WaitForSecondsOrBreak(effectState.GetTimingDelay(saveManager.GetActiveGameSpeed()));
        
        onPreEffectsFiredVfx?.Invoke(effectState, cardEffectParams);
        yield return effectState.GetCardEffect().ApplyEffect(effectState, cardEffectParams);
        
        // After a Pyre effect, the selection returns to the room chosen for the card, with waits
        // before and after the switch.
        if (effectState.GetTargetMode() == TargetMode.Pyre && cardEffectParams.roomManager.GetSelectedRoom() != cardEffectParams.selectedRoom)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().CharacterTriggerPostFire);
            yield return cardEffectParams.roomManager.GetRoomUI().SetSelectedRoom(cardEffectParams.selectedRoom);
            yield return CoreUtil.WaitForSecondsOrBreak(saveManager.GetActiveTiming().CharacterTriggerPostFire);
        }
    }

    public static System.Collections.IEnumerator ApplyCardTriggerEffects(CardTriggerEffectState triggerEffectState, CardTriggerEventParams triggerParams, BalanceData.TimingData activeTiming, bool previewMode)
    {
        List<CardTriggerState> triggerEffectParams = triggerEffectState.GetTriggerEffectParams();
        // Each yield waits for one trigger effect's coroutine before the next begins.
        foreach (CardTriggerState cardTriggerState in triggerEffectParams)
        {
            ICardTriggerEffect cardTriggerEffect = cardTriggerState.GetCardTriggerEffect();
            if (previewMode == false)
            {
                yield return cardTriggerEffect.ApplyTriggerEffect(cardTriggerState, triggerParams);
            }
            else
            {
                yield return cardTriggerEffect.ApplyTriggerEffectPreviewMode(cardTriggerState, triggerParams);
            }

        }
    }
}
