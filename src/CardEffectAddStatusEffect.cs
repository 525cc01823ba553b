/*
 * Adds a configured status effect to targets. GetStatusEffectStack turns the effect data into the
 * single stack to apply, and TestEffect, ApplyEffect and subclasses all share it. TestEffect
 * decides whether the card can be played against the current targets. ApplyEffect rolls an
 * optional percent chance for each target before adding the stacks. The tooltip helpers list every
 * status id the data names.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public class CardEffectAddStatusEffect : CardEffectBase {
    /// <summary>
    /// Returns null and logs an error when the data lists no status effects, and every caller
    /// treats null as "do nothing".
    /// </summary>
    public static StatusEffectStackData GetStatusEffectStack(CardEffectData cardEffectData, CardEffectState cardEffectState, CharacterState selfTarget, bool isTest = false) {
        StatusEffectStackData[] paramStatusEffects = cardEffectData.GetParamStatusEffects();
        var paramBool = cardEffectData.GetParamBool();

        if (paramStatusEffects == null || paramStatusEffects.Length == 0) {
            Log.Error(LogGroups.Gameplay, "cardEffectData.GetParamStatusEffects() yielded no results.");
            return null;
        }
        // A single entry is used as it is; with several, one is picked at random, and test calls
        // draw from the BattleTest stream instead of Battle.
        StatusEffectStackData statusEffectStackData = paramStatusEffects[0];
        if (paramStatusEffects.Length > 1) {
            var rngId = isTest ? RngId.BattleTest : RngId.Battle;
            statusEffectStackData = paramStatusEffects.RandomElement(rngId);
        }
        // When the multiplier option is on, the count is scaled by how many stacks of the named
        // multiplier status the caster carries.
        if (cardEffectState != null && cardEffectState.GetUseStatusEffectStackMultiplier() && selfTarget != null) {
            // The stack is copied first so that the multiplication does not change the stack held
            // in the effect data.
            statusEffectStackData = statusEffectStackData.Copy();
            int statusEffectStacks = selfTarget.GetStatusEffectStacks(cardEffectState.GetStatusEffectStackMultiplier());
            // Example: a count of 2 with a caster holding 3 multiplier stacks gives 6, and a
            // caster holding none gives 0.
            statusEffectStackData.count *= statusEffectStacks;
        }
        return statusEffectStackData;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        StatusEffectStackData statusEffectStack = GetStatusEffectStack(cardEffectState.GetSourceCardEffectData(), cardEffectState, cardEffectParams.selfTarget, isTest: true);

        if (statusEffectStack == null) {
            return false;
        }
        
        // Only drop-on-character targeting needs the per-target checks below; any other mode
        // passes once a stack resolves.
        if (cardEffectState.GetTargetMode() != TargetMode.DropTargetCharacter) {
            return true;
        }

        if (cardEffectParams.targets.Count <= 0) {
            return false;
        }
        
        // A stackable status can go on any target, so having a target is enough.
        if (cardEffectParams.statusEffectManager.GetStatusEffectDataById(statusEffectStack.statusId).IsStackable()) {
            return true;
        }
        
        // For a status that does not stack, at least one target must both lack it and pass
        // IsTargetValid.
        var valid = false;
        foreach (var target in cardEffectParams.targets) {
            if (!target.HasStatusEffect(statusEffectStack.statusId) && IsTargetValid(cardEffectState, target, true) == true) {
                valid = true;
                break;
            }
        }

        return valid;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams) {
        StatusEffectStackData statusEffectStack = GetStatusEffectStack(cardEffectState.GetSourceCardEffectData(), cardEffectState, cardEffectParams.selfTarget);
        if (statusEffectStack == null) {
            yield break;
        }

        // A chance of 0 means the status is always applied; any other value is a percent roll made
        // per target.
        int chance = cardEffectState.GetIntInRange();
        var options = new CharacterState.AddStatusEffectParams {
            sourceRelicState = cardEffectParams.sourceRelic,
            sourceCardState = cardEffectParams.playedCard,
            cardManager = cardEffectParams.cardManager,
            sourceIsHero = (cardEffectState.GetSourceTeamType() == Team.Type.Heroes)
        };

        for (int i = cardEffectParams.targets.Count - 1; i >= 0; i--) {
            CharacterState target = cardEffectParams.targets[i];
            // Preview runs roll on BattleTest, so previews draw from a separate stream from real
            // battle rolls.
            var rngId = cardEffectParams.saveManager.PreviewMode ? RngId.BattleTest : RngId.Battle;
            // Example: a chance of 30 applies the status only when the roll falls below 30.
            if (chance == 0 || RandomManager.Range(0, 100, rngId) < chance) {
                int stacks = statusEffectStack.count;
                target.AddStatusEffect(statusEffectStack.statusId, stacks, options);
            }
        }
    }

    public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList) {
        GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
    }

    /// <summary>
    /// Lists every configured status, not only the one a random pick would choose, so all possible
    /// outcomes get tooltips.
    /// </summary>
    public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList) {
        foreach (StatusEffectStackData item in cardEffectData.GetParamStatusEffects()) {
            outStatusIdList.Add(item.statusId);
        }
    }
}
