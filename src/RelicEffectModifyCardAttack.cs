/*
 * Adds bonus damage to matching cards, and directly buffs characters that are added with the
 * "cardless" status. ApplyCardStateModifiers matches by name first, then by spawned-unit subtype,
 * then by card type. On a match it adds the damage and a tooltip to the card's temporary modifiers
 * and refreshes the card's text. OnCharacterAdded applies the same modifier to characters that
 * pass the subtype check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

public sealed class RelicEffectModifyCardAttack : RelicEffectBase, ICardModifierRelicEffect
{
    string _characterName;
    SubtypeData _characterSubtype;
    int _attackModifier;
    CardType _cardType;

    public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, srcRelicData, relicEffectData);
        this._characterName = relicEffectData.GetParamString();
        this._characterSubtype = relicEffectData.GetParamCharacterSubtype();
        this._attackModifier = relicEffectData.GetParamInt();
        this._cardType = relicEffectData.GetParamCardType();
    }

    public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
    {
        bool applies = false;
        // If a name is set but does not match, the subtype branch is still tried. The card type is
        // compared only when no subtype is set.
        if (!string.IsNullOrEmpty(_characterName) && _characterName == cardState.GetAssetName())
        {
            applies = true;
        }
        else if (!_characterSubtype.IsNone)
        {
            // Every effect is scanned, but applies is only a flag, so two matching spawn effects
            // still add the damage once.
            foreach (CardEffectState state in cardState.GetEffectStates())
            {
                if (state.GetCardEffect() is CardEffectSpawnMonster spawnMonster
                    && CardManager.DoesCardEffectPassSubtypeCheck(state, _characterSubtype, relicManager))
                {
                    applies = true;
                }
            }
        }
        else if (_cardType == cardState.GetCardType())
        {
            applies = true;
        }

        if (applies)
        {
            // Damage and tooltip go into the temporary modifiers, then the damage and body text
            // are rebuilt so the card shows the new value.
            cardState.GetTemporaryCardStateModifiers().IncrementAdditionalDamage(_attackModifier);
            cardState.GetTemporaryCardStateModifiers().AddAdditionalStatTooltip(_srcRelicEffectData.GetTooltipTitle(), _srcRelicEffectData.GetTooltipBody());
            cardState.UpdateDamageText();
            cardState.UpdateCardBodyText();
            // if cardManager is available (only available when modifying a card during combat) we should refresh the card display
            cardManager?.RefreshCardInHand(cardState, true);
        }

        return applies;
    }

    public bool GetTooltip(out string title, out string body)
    {
        // Returns false with empty strings; the tooltip is added in ApplyCardStateModifiers
        // instead.
        title = string.Empty;
        body = string.Empty;
        return false;
    }

    public override IEnumerator OnCharacterAdded(CharacterState character, CardState fromCard, RelicManager relicManager, SaveManager saveManager, PlayerManager playerManager, RoomManager roomManager, CombatManager combatManager, CardManager cardManager)
    {
        // Both the status check and the subtype check must pass; the PostFire timing yield follows
        // only after a buff.
        if (character.HasStatusEffect("cardless") 
            && character.GetCharacterManager().DoesCharacterPassSubtypeCheck(character, _characterSubtype))
        {
            character.BuffDamage(this._attackModifier, _srcRelicState, false);
            NotifyRelicTriggered(relicManager, character);
            yield return TimingYieldIfNonCovenant(TimingContext.PostFire, saveManager);
        }
    }
}
