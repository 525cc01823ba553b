/*
 * Picks a card frame sprite for a card type and class style from a list of per-card-type
 * containers and applies it through the base selector's SetSprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class ClassSpriteSelector : AbstractSpriteSelector
{
    /// <summary>
    /// One sprite per class style for a single card type; FormerlySerializedAs lets values saved
    /// under the names class1 to class5 load into the renamed fields.
    /// </summary>
    [Serializable]
    public sealed class SpriteContainer
    {
        [SerializeField] public CardType cardType;
        [SerializeField] public Sprite noClass;
        [FormerlySerializedAs("class1")] [SerializeField] public Sprite hellhornedSprite;
        [FormerlySerializedAs("class2")] [SerializeField] public Sprite awokenSprite;
        [FormerlySerializedAs("class3")] [SerializeField] public Sprite remnantSprite;
        [FormerlySerializedAs("class4")] [SerializeField] public Sprite stygianSprite;
        [FormerlySerializedAs("class5")] [SerializeField] public Sprite umbraSprite;
        [SerializeField] public Sprite wurmkinSprite;
    }

    [SerializeField]
    private List<SpriteContainer> spriteContainers = new List<SpriteContainer>();

    public void SetStyle(CardType cardType, ClassCardStyle classCardStyle)
    {
        SetSprite(GetSprite(cardType, classCardStyle));
    }

    private Sprite GetSprite(CardType cardType, ClassCardStyle classCardStyle)
    {
        // The first container whose card type matches decides the result; later containers of the
        // same type are never read.
        foreach (var sprite in spriteContainers)
        {
            if (sprite.cardType == cardType)
            {
                switch (classCardStyle)
                {
                    case ClassCardStyle.Hellhorned:
                        return sprite.hellhornedSprite;
                    case ClassCardStyle.Awoken:
                        return sprite.awokenSprite;
                    case ClassCardStyle.Remnant:
                        return sprite.remnantSprite;
                    case ClassCardStyle.Stygian:
                        return sprite.stygianSprite;
                    case ClassCardStyle.Umbra:
                        return sprite.umbraSprite;
                    case ClassCardStyle.Wurmkin:
                        return sprite.wurmkinSprite;
                    // Any style not listed above, including having no class, uses the container's
                    // noClass sprite.
                    default:
                        return sprite.noClass;
                }
            }
        }

        // A card type with no container gives a null sprite.
        return null;
    }
}
