/*
 * Deals a fixed or ranged amount of damage to every target, optionally scaled by the acting unit's
 * stacks of a given status effect. One amount calculation feeds ApplyEffect and the hint text.
 * WillEffectKillTarget previews a hit through the target's own damage rules. Preview application
 * is allowed unless the effect targets the pyre.
 */
using System.Collections;

public sealed class CardEffectDamage : CardEffectBase
{
    private bool canApplyInPreviewMode;

    public override bool CanApplyInPreviewMode
    {
        get { return canApplyInPreviewMode; }
    }

    public override void Setup(CardEffectState cardEffectState)
    {
        base.Setup(cardEffectState);

        // This is set once in Setup, so the preview flag follows the target mode at setup time.
        this.canApplyInPreviewMode = cardEffectState.GetTargetMode() != TargetMode.Pyre;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int damageAmount = cardEffectState.GetIntInRange();
        // When an int range is used, a max of zero or less fails the test.
        bool passedIntRangeTest = !cardEffectState.GetUseIntRange() || cardEffectState.GetParamMaxInt() > 0;
        bool passedTargetTest = true;
        // Only drop-target effects need a target up front; other modes pass with an empty target
        // list.
        if (cardEffectState.GetTargetMode() == TargetMode.DropTargetCharacter)
        {
            passedTargetTest = cardEffectParams.targets.Count > 0;
        }

        return damageAmount >= 0 && passedTargetTest && passedIntRangeTest;
    }

    private int GetDamageAmount(CardEffectState cardEffectState, CharacterState selfTarget)
    {
        int damageAmount = cardEffectState.GetIntInRange();
        // For example, a base of 3 with 4 stacks on the acting unit gives 12, and zero stacks
        // gives 0.
        if (cardEffectState.GetUseStatusEffectStackMultiplier())
        {
            int statusStacks = selfTarget.GetStatusEffectStacks(cardEffectState.GetStatusEffectStackMultiplier());
            damageAmount *= statusStacks;
        }
        return damageAmount;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int damageAmount = GetDamageAmount(cardEffectState, cardEffectParams.selfTarget);

        int soundGateId = SoundManager.INVALID_SOUND_GATE;
        // Only self-targeted damage suppresses duplicate sounds across the hits.
        if (cardEffectState.GetTargetMode() == TargetMode.Self)
        {
            soundGateId = cardEffectParams.combatManager.IgnoreDuplicateSounds(true);
        }

        for (int index = 0; index < cardEffectParams.targets.Count; ++index)
        {
            CharacterState target = cardEffectParams.targets[index];
            yield return cardEffectParams.combatManager.ApplyDamageToTarget(damageAmount, target, new CombatManager.ApplyDamageToTargetParameters
            {
                playedCard = cardEffectParams.playedCard,
                finalEffectInSequence = cardEffectParams.finalEffectInSequence,
                relicState = cardEffectParams.sourceRelic,
                selfTarget = cardEffectParams.selfTarget,
                vfxAtLoc = cardEffectState.GetAppliedVFX(),
                showDamageVfx = cardEffectParams.allowPlayingDamageVfx
            });
        }

        // This is called in every mode; when no gate was taken it receives the invalid gate id.
        cardEffectParams.combatManager.ReleaseIgnoreDuplicateCuesHandle(soundGateId);
    }

    public bool WillEffectKillTarget(CharacterState target, CardState card, CardEffectState cardEffectState, out int resultantDamage)
    {
        // No self target is known here, so a stack multiplier counts as zero stacks.
        int damageAmount = cardEffectState.GetUseStatusEffectStackMultiplier() ? 0 : GetDamageAmount(cardEffectState, null);

        int resultantEH;
        resultantDamage = target.GetDamageToTarget(damageAmount, null, card, out resultantEH, Damage.Type.Default);

        // A hit that exactly equals the target's HP counts as a kill.
        return resultantDamage >= target.GetHP();
    }

    public override string GetHintText(CardEffectState cardEffectState, CharacterState selfTarget)
    {
        int amount = GetDamageAmount(cardEffectState, selfTarget);
        // The hint shows the amount already scaled for the given acting unit.
        return "CardTraitScalingAddDamage_CurrentScaling_CardText".Localize(new LocalizedIntegers(new int[] { amount }));
    }
}
