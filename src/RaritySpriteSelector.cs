/*
 * Picks a frame sprite by card type and rarity from a list of per-card-type containers and applies
 * it through SetSprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class RaritySpriteSelector : AbstractSpriteSelector
{
    [Serializable]
    public sealed class SpriteContainer
    {
        [SerializeField]
        public CardType cardType;
        [SerializeField]
        public Sprite common;
        [SerializeField]
        public Sprite uncommon;
        [SerializeField]
        public Sprite rare;
        [SerializeField]
        public Sprite champion;
    }

    [SerializeField]
    private List<SpriteContainer> spriteContainers = new List<SpriteContainer>();

    public void SetRarity(CardType cardType, CollectableRarity rarity)
    {
        SetSprite(GetSprite(cardType, rarity));
    }

    private Sprite GetSprite(CardType cardType, CollectableRarity rarity)
    {
        // The first container with a matching card type decides the result; a card type with no
        // container gives null.
        foreach (var sprite in spriteContainers)
        {
            if (sprite.cardType == cardType)
            {
                switch (rarity)
                {
                    // Starter cards share the common sprite, since the containers hold no starter
                    // sprite.
                    case CollectableRarity.Starter:
                    case CollectableRarity.Common:
                        return sprite.common;
                    case CollectableRarity.Uncommon:
                        return sprite.uncommon;
                    case CollectableRarity.Rare:
                        return sprite.rare;
                    case CollectableRarity.Champion:
                        return sprite.champion;
                    // Any other rarity gives null even though a container matched.
                    default:
                        return null;
                }
            }
        }

        return null;
    }
}
