/*
 * Picks a mastery frame sprite for a card from an ordered list of containers and applies it
 * through SetSprite. Each container maps mastery frame types to sprites, with one map for ordinary
 * cards and one for champions.
 */
using System;
using RotaryHeart.Lib.SerializableDictionary;
using Malee;
using UnityEngine;

public sealed class MasterySpriteSelector : AbstractSpriteSelector
{
    [Serializable]
    public sealed class MasteryVariant : SerializableDictionaryBase<MasteryFrameType, Sprite>
    {
    }

    [Serializable]
    public sealed class SpriteContainer
    {
        [SerializeField]
        public CardType cardType;
        [SerializeField]
        public MasteryVariant masteredVariants;
        [SerializeField]
        public MasteryVariant masteredChampionVariants;
    }

    [Serializable]
    public sealed class ReorderableSpriteContainerList : ReorderableArray<SpriteContainer> { }

    [SerializeField, Reorderable]
    private ReorderableSpriteContainerList spriteContainers;

    public void SetMastery(CardType cardType, bool isChampion, MasteryFrameType masteryType)
    {
        SetSprite(GetSprite(cardType, isChampion, masteryType));
    }

    private Sprite GetSprite(CardType cardType, bool isChampion, MasteryFrameType masteryType)
    {
        foreach (var sprite in spriteContainers)
        {
            // A container whose card type is Invalid matches any card type; containers are tried
            // in list order.
            if (sprite.cardType == cardType || sprite.cardType == CardType.Invalid)
            {
                //use the champion variants, otherwise fallback to the normal monster variants
                var variants = isChampion && cardType == CardType.Monster ? sprite.masteredChampionVariants : sprite.masteredVariants;
                // Lookup order, for example for a champion monster: first the champion map's entry
                // for the mastery type, then the ordinary map's None entry. If neither exists, the
                // loop moves on to the next matching container.
                if (variants.TryGetValue(masteryType, out Sprite variantSprite))
                {
                    return variantSprite;
                }
                else if(sprite.masteredVariants.TryGetValue(MasteryFrameType.None, out Sprite defaultVariantSprite))
                {
                    return defaultVariantSprite;                    
                }
            }
        }

        // Null when no matching container has either entry.
        return null;
    }    
}
