using System.Collections;

public sealed class CardEffectAdjustEnergy : CardEffectBase {
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;
    /// <summary>
    /// Adjusts player energy by a value from the effect's range. During the monster turn it changes
    /// current energy at once; in any other phase the change is saved for the next turn. It can
    /// only be played while combat runs and the tower has HP.
    /// </summary>
    private const CombatManager.Phase instantApplyPhase = CombatManager.Phase.MonsterTurn;
    
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        if (cardEffectState != null && cardEffectParams != null && cardEffectParams.playerManager != null && cardEffectParams.combatManager != null) {
            int energyChange = cardEffectState.GetIntInRange();
            // Energy changes in any phase other than the monster turn are deferred to the next
            // turn.
            if (cardEffectParams.combatManager.GetCombatPhase() == CombatManager.Phase.MonsterTurn) {
                UpdateEnergy(energyChange, cardEffectParams.playerManager);
            } else {
                cardEffectParams.combatManager.ModifyEnergyForNextTurn(energyChange);
            }
            yield break;
        }
    }

    private void UpdateEnergy(int energyChange, PlayerManager playerManager) {
        // Positive values add energy; zero or negative values remove the magnitude, and zero
        // removes nothing.
        if (energyChange > 0) {
            playerManager.AddEnergy(energyChange);
            return;
        }
        
        playerManager.RemoveEnergy(-energyChange);
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        bool alive = false;
        bool combatActive = false;
        if (cardEffectParams != null) {
            // The playerManager test uses Unity's object-to-bool conversion, so a destroyed
            // manager also counts as missing.
            alive = cardEffectParams.playerManager && (cardEffectParams.playerManager.GetTowerHP() > 0);
            combatActive = cardEffectParams.combatManager != null && cardEffectParams.combatManager.GetIsRunningCombat();
        }

        return alive && combatActive;
    }
}
