/*
 * Heals tower HP through the pyre heart. The amount starts at zero and is passed through each
 * parent-card trait's OnApplyingTrainHeal, and then the int param is added. Outside preview, the
 * amount is capped at the missing HP when the heart exists, the heart UI is updated and the tower
 * is healed. In preview, only the projected HP is shown on the heart.
 */
using System.Collections;
using UnityEngine;

public class CardEffectHealTrain : CardEffectBase
{
    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        int healAmount = 0;

        bool previewMode = cardEffectParams.saveManager.PreviewMode;

        // First add heals from the card's trait modifiers.
        CardState parentCardState = cardEffectState.GetParentCardState();
        if (parentCardState != null)
        {
            var applyingTraitEffectParameters = new CardTraitState.ApplyingHealParameters
            {
                combatManager = cardEffectParams.combatManager
            };
            foreach (CardTraitState traitState in parentCardState.GetTraitStates())
            {
                // Each trait receives the total returned by the previous trait, starting from 0.
                applyingTraitEffectParameters.healAmount = healAmount;
                healAmount = traitState.OnApplyingTrainHeal(applyingTraitEffectParameters);
            }
        }

        // Then add the rest.
        healAmount += cardEffectState.GetParamInt();

        PyreRoomState pyreRoom = cardEffectParams.roomManager.GetPyreRoom();
        CharacterState target = pyreRoom?.GetPyreHeart();

        if (!previewMode)
        {
            if (target != null)
            {
                //Make sure that the final heal doesn't show more than can actually be healed.
                healAmount = Mathf.Min(cardEffectParams.saveManager.GetMaxTowerHP() - cardEffectParams.playerManager.GetTowerHP(), healAmount);
                target.GetCharacterUI().ApplyStateToUI(pyreRoom.GetPyreHeart(), cardEffectParams.popupNotificationManager, healAmount, false, true);
            }
            cardEffectParams.playerManager.HealTowerHP(healAmount);
        }
        else
        {
            if (target != null)
            {
                SaveManager saveManager = cardEffectParams.saveManager;
                // The preview is capped at max HP: 95 plus 10 shows 100.
                int projectedHealth = Mathf.Min(saveManager.GetTowerHP() + healAmount, saveManager.GetMaxTowerHP());
                target.PreviewHpOnPyreHeart(projectedHealth);
            }
        }
        yield break;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
    {
        // Passes if any single target passes; an empty target list fails.
        foreach (CharacterState target in cardEffectParams.targets)
        {
            if (TestEffectOnTarget(cardEffectState, cardEffectParams, target))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// In preview mode a target only counts while the pyre room is selected; otherwise any pyre
    /// heart passes.
    /// </summary>
    public override bool TestEffectOnTarget(CardEffectState cardEffectState, CardEffectParams cardEffectParams, CharacterState target)
    {
        if (cardEffectParams.saveManager.PreviewMode)
        {
            if (!cardEffectParams.GetSelectedRoom().GetIsPyreRoom())
            {
                return false;
            }
        }

        return target.IsPyreHeart();
    }
}
