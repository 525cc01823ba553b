/*
 * For each target, builds an upgrade from the acting character's unbuffed attack, max HP and
 * status stacks, and applies it to that target. Outside preview mode, a second upgrade carrying
 * only attack and HP is passed to CardEffectAddStatsFromSelf.ApplyCardUpgradeToTarget together
 * with the card manager.
 */
using System.Collections;
using System.Collections.Generic;

  public sealed class CardEffectAddStatsAndStatusEffectsFromSelf : CardEffectBase
  {
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
  {
    foreach (CharacterState target in cardEffectParams.targets)
    {
      // Setup zeroes all stats and creates empty lists, so each target starts from a blank
      // upgrade.
      CardUpgradeState upgradeState = new CardUpgradeState();
      upgradeState.Setup();
      upgradeState.SetAttackDamage(cardEffectParams.selfTarget.GetUnbuffedAttackDamage());
      upgradeState.SetAdditionalHP(cardEffectParams.selfTarget.GetMaxHP());
      List<CharacterState.StatusEffectStack> statusEffects = new List<CharacterState.StatusEffectStack>();
      cardEffectParams.selfTarget.GetStatusEffects(out statusEffects, false);
      // Every status except the "eatmany" id is copied by count. AddStatusEffectUpgradeStacks
      // merges repeated ids into one entry.
      foreach (CharacterState.StatusEffectStack stack in statusEffects)
      {
        if (stack.State.GetStatusId() != "eatmany")
        {
          upgradeState.AddStatusEffectUpgradeStacks(stack.State.GetStatusId(), stack.Count);
        }
      }
      // The first upgrade is applied and waited on before the preview check.
      yield return target.ApplyCardUpgrade(upgradeState, false);
      if (!cardEffectParams.saveManager.PreviewMode)
      {
        // This upgrade has no statuses, so only attack and HP reach the card-level application.
        CardUpgradeState playerCharacterUpgrade = new CardUpgradeState();
        playerCharacterUpgrade.Setup();
        playerCharacterUpgrade.SetAttackDamage(cardEffectParams.selfTarget.GetUnbuffedAttackDamage());
        playerCharacterUpgrade.SetAdditionalHP(cardEffectParams.selfTarget.GetMaxHP());
        CardEffectAddStatsFromSelf.ApplyCardUpgradeToTarget(target, playerCharacterUpgrade, cardEffectParams.cardManager);
      }
    }
  }
}
