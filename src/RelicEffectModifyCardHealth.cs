/*
 * Adds bonus HP to cards chosen by name, by spawned-unit subtype or by card type, in that order of
 * precedence, and reports whether it applied. The HP goes into the card's temporary modifiers.
 * Unlike the attack modifier, it adds no tooltip, does no text refresh and has no character hook.
 */
using LansaLix;

public sealed class RelicEffectModifyCardHealth : RelicEffectBase, ICardModifierRelicEffect
{
    string characterName;
    SubtypeData characterSubtype;
    int healthModifier;
    CardType cardType;

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        this.characterName = relicEffectData.GetParamString();
        this.characterSubtype = relicEffectData.GetParamCharacterSubtype();
        this.healthModifier = relicEffectData.GetParamInt();
        this.cardType = relicEffectData.GetParamCardType();
    }

    public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
    {
        bool applies = false;
        // A set name decides on its own: if it does not match, no other test is tried and the card
        // is left unchanged.
        if (!string.IsNullOrEmpty(characterName))
        {
            if (characterName == cardState.GetAssetName())
            {
                cardState.GetTemporaryCardStateModifiers().IncrementAdditionalHP(this.healthModifier);
                applies = true;
            }
        }
        else if(!characterSubtype.IsNone)
        {
            // HP is added once per matching spawn effect: with a modifier of 2 and two matching
            // spawn effects, the card gains 4.
            foreach(CardEffectState state in cardState.GetEffectStates())
            {
                if(state.GetCardEffect() is CardEffectSpawnMonster spawnMonster
                    && CardManager.DoesCardEffectPassSubtypeCheck(state, this.characterSubtype, relicManager))
                {
                    cardState.GetTemporaryCardStateModifiers().IncrementAdditionalHP(this.healthModifier);
                    applies = true;
                }
            }
        }
        else if(this.cardType == cardState.GetCardType())
        {
            cardState.GetTemporaryCardStateModifiers().IncrementAdditionalHP(this.healthModifier);
            applies = true;
        }

        return applies;
    }

    public bool GetTooltip(out string title, out string body)
    {
        // Returns false with empty strings, so no tooltip is offered.
        title = string.Empty;
        body = string.Empty;
        return false;
    }
}
