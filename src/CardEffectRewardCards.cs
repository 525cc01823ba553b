/*
 * Grants card draws: during the monster turn it draws the rolled amount immediately, otherwise it
 * changes the draw count modifier by that amount. It is disabled after the boss dies and in
 * preview mode. It is playable only while the tower has HP and combat is running.
 */
using System.Collections;

public sealed class CardEffectRewardCards : CardEffectBase
{
    /// <summary>
    /// The only combat phase in which cards are drawn immediately instead of being added to a
    /// modifier.
    /// </summary>
    private const CombatManager.Phase instantApplyPhase = CombatManager.Phase.MonsterTurn;

    public override bool CanPlayAfterBossDead
    {
        get
        {
            return false;
        }
    }

    public override bool CanApplyInPreviewMode
    {
        get
        {
            return false;
        }
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        if (cardEffectParams != null && cardEffectState != null && cardEffectParams.cardManager != null && cardEffectParams.combatManager != null)
        {
            CardManager cardManager = cardEffectParams.cardManager;
            bool doInstantDraw = cardEffectParams.combatManager.GetCombatPhase() == instantApplyPhase;

            // The amount is rolled once from the effect's integer range and used by whichever
            // branch runs.
            int paramIntInRange = cardEffectState.GetIntInRange();

            if (doInstantDraw)
            {
                cardManager?.DrawCards(paramIntInRange, cardEffectParams.playedCard);
            }
            else
            {
                // Outside the monster turn, the amount goes into the draw count modifier rather
                // than into an immediate draw.
                cardManager?.AdjustDrawCountModifier(paramIntInRange);
            }
        }
        else
        {
            // Missing params or managers are logged and no cards are granted.
            LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.Gameplay, "Reward Card Effect cardEffectParams could not be found!");
        }

        yield break;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        bool towerIsAlive = false;
        bool combatCheck = false;
        if (cardEffectParams != null)
        {
            // The player manager is tested as a Unity object, so a destroyed manager counts as
            // missing. Tower HP must be above zero.
            towerIsAlive = cardEffectParams.playerManager && cardEffectParams.playerManager.GetTowerHP() > 0;
            combatCheck = cardEffectParams.combatManager != null && cardEffectParams.combatManager.GetIsRunningCombat();
        }

        // Both checks must pass, so null params make the card unplayable.
        return towerIsAlive && combatCheck;
    }
}
