/*
 * Sacrifices qualifying friendly units, then hits each enemy target for the number sacrificed
 * times a multiplier. Setup reads the multiplier and resolves a subtype by its key. One shared
 * list is first filtered to eligible monster-team units, whose count sets the damage. After a
 * timed wait, the list is refilled with hero-team targets from the same target list. TestEffect
 * and ApplyEffect each rebuild the list, so ApplyEffect does not depend on an earlier test.
 */
using System.Collections;
using System.Collections.Generic;

public sealed class CardEffectDamageByUnitsKilled : CardEffectBase
{
    private const Team.Type sourceTeam = Team.Type.Monsters;
    private const Team.Type targetTeam = Team.Type.Heroes;

    private int damageMultiplier;
    private SubtypeData subtypeData;
    /// <summary>
    /// This scratch list is reused, and its contents hold only right after one of the Collect
    /// methods runs.
    /// </summary>
    private List<CharacterState> toProcessCharacters = new List<CharacterState>();

    public override void Setup(CardEffectState cardEffectState)
    {
        base.Setup(cardEffectState);

        this.damageMultiplier = cardEffectState.GetIntInRange();
        string subtypeKey = cardEffectState.GetParamStr();
        // The first subtype with a matching key is taken; with no match, subtypeData keeps its
        // prior value.
        foreach (SubtypeData data in SubtypeManager.AllData)
        {
            if (data.Key == subtypeKey)
            {
                this.subtypeData = data;
                break;
            }
        }
    }

    private void CollectSourceTargets(CardEffectParams cardEffectParams)
    {
        this.toProcessCharacters.Clear();
        this.toProcessCharacters.AddRange(cardEffectParams.targets);
        // Walking backwards lets RemoveAt drop entries without skipping the next one.
        for (int index = this.toProcessCharacters.Count - 1; index >= 0; --index)
        {
            CharacterState candidateCharacter = this.toProcessCharacters[index];
            if (candidateCharacter.GetTeamType() != CardEffectDamageByUnitsKilled.sourceTeam)
            {
                this.toProcessCharacters.RemoveAt(index);
            }
            else if (!candidateCharacter.GetCharacterManager().DoesCharacterPassSubtypeCheck(candidateCharacter, this.subtypeData))
            {
                this.toProcessCharacters.RemoveAt(index);
            }
            else if (candidateCharacter.IsChampion() || candidateCharacter.IsMiniboss() || candidateCharacter.IsOuterTrainBoss() || candidateCharacter.IsPyreHeart())
            {
                this.toProcessCharacters.RemoveAt(index);
            }
        }
    }

    private void CollectTargetTargets(CardEffectParams cardEffectParams)
    {
        this.toProcessCharacters.Clear();
        this.toProcessCharacters.AddRange(cardEffectParams.targets);
        for (int index = this.toProcessCharacters.Count - 1; index >= 0; --index)
        {
            CharacterState candidateCharacter = this.toProcessCharacters[index];
            if (candidateCharacter.GetTeamType() != CardEffectDamageByUnitsKilled.targetTeam)
            {
                this.toProcessCharacters.RemoveAt(index);
            }
        }
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        CollectSourceTargets(cardEffectParams);
        return this.toProcessCharacters.Count > 0;
    }

    private int GetDamageAmount(CardEffectState cardEffectState, CharacterState selfTarget)
    {
        int damageAmount = cardEffectState.GetIntInRange();
        if (cardEffectState.GetUseStatusEffectStackMultiplier())
        {
            int statusStacks = selfTarget.GetStatusEffectStacks(cardEffectState.GetStatusEffectStackMultiplier());
            damageAmount *= statusStacks;
        }
        return damageAmount;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        CollectSourceTargets(cardEffectParams);

        // The damage is fixed before any sacrifice. For example, 3 eligible units with a
        // multiplier of 5 deal 15 to each hero target.
        int damage = toProcessCharacters.Count * damageMultiplier;
        foreach (CharacterState sourceTarget in toProcessCharacters)
        {
            yield return sourceTarget.Sacrifice(null, false, false);
        }

        // This pauses for the post-fire trigger timing between the sacrifices and the damage.
        yield return CoreUtil.WaitForSecondsOrBreak(cardEffectParams.saveManager.GetActiveTiming().CharacterTriggerPostFire);

        // This overwrites the sacrificed list, so the damage loop sees only hero-team targets.
        CollectTargetTargets(cardEffectParams);

        foreach (CharacterState targetTarget in toProcessCharacters)
        {
            yield return cardEffectParams.combatManager.ApplyDamageToTarget(damage, targetTarget, new CombatManager.ApplyDamageToTargetParameters
            {
                vfxAtLoc = cardEffectState.GetAppliedVFX(),
                showDamageVfx = cardEffectParams.allowPlayingDamageVfx
            });
        }
    }
}
