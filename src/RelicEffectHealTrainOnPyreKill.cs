/*
 * Heals the pyre when a Heroes-team character dies with the pyre heart recorded as its attacker.
 * OnCharacterAdded subscribes OnEnemyDeath to the death signal of each Heroes-team character as it
 * is added. The turn-timing interface members do nothing, because TestEffect always returns false.
 * In preview mode the heal is shown as a capped HP preview instead of being applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;

public sealed class RelicEffectHealTrainOnPyreKill : RelicEffectBase, IStartOfPlayerTurnBeforeDrawRelicEffect, ITurnTimingRelicEffect
{
    int healAmount;

    public override bool CanApplyInPreviewMode => true;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        healAmount = relicEffectData.GetParamInt();
    }

    /// <summary>
    /// Always false, so this timing hook never applies; the effect works only through the death
    /// signals.
    /// </summary>
    public bool TestEffect(RelicEffectParams relicEffectParams)
    {
        return false;
    }

    public IEnumerator ApplyEffect(RelicEffectParams relicEffectParams)
    {
        yield break;
    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, 
        SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
    {
        if (character.GetTeamType() == Team.Type.Heroes)
        {
            // Only Heroes-team characters are watched, with one subscription added per character
            // as it is added.
            character.AddDeathSignal(OnEnemyDeath, false);
        }
        yield break;
    }

    public override string GetActivatedDescription()
    {
        // Null means no activation text is shown.
        return null;
    }

    private IEnumerator OnEnemyDeath(CharacterDeathParams deathParams)
    {
        // Missing params are logged as a warning and otherwise ignored rather than thrown.
        if (deathParams == null)
        {
            Log.Warning(LogGroups.Gameplay, "RelicEffectHealTrainOnPyreKill.OnEnemyDeath CharacterDeathParams should not be NULL");
            yield break;
        }

        var characterState = deathParams.attackingCharacter;
        var relicManager = deathParams.relicManager;
        var saveManager = deathParams.saveManager;

        // Only deaths whose attacker is the pyre heart count; any other attacker, or no attacker,
        // gives nothing.
        if (characterState != null && characterState.IsPyreHeart())
        {
            if (!saveManager.PreviewMode)
            {
                characterState.GetCharacterUI().ShowEffectVFX(characterState, _srcRelicEffectData.GetAppliedVfx());
                // The heal is sent through the static healPlayerSignal, and the UI is then
                // refreshed with the same amount.
                PlayerManager.healPlayerSignal.Dispatch(healAmount);
                characterState.GetCharacterUI().ApplyStateToUI(characterState, popupNotificationManager: deathParams.popupNotificationManager, healAmount, false, true, _srcRelicState);
                NotifyRelicTriggered(relicManager, characterState);
            }
            else
            {
                // The preview is capped at max tower HP: with HP 40, heal 5 and max 42, the
                // preview shows 42.
                characterState.PreviewHpOnPyreHeart(Mathf.Min(characterState.GetHP() + healAmount, saveManager.GetMaxTowerHP()));
            }
        }
        yield break;
    }
}
