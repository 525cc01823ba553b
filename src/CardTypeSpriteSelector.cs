/*
 * Picks one of four configured sprites by card type and applies it through the base selector's
 * SetSprite.
 */
using UnityEngine;

public sealed class CardTypeSpriteSelector : AbstractSpriteSelector
{
    [SerializeField]
    private Sprite spell;

    [SerializeField]
    private Sprite monster;

    [SerializeField]
    private Sprite blight;

    [SerializeField]
    private Sprite junk;

    public void SetCardType(CardType cardType)
    {
        SetSprite(GetSprite(cardType));
    }

    private Sprite GetSprite(CardType cardType)
    {
        switch (cardType)
        {
            case CardType.Spell:
                return spell;
            case CardType.Monster:
                return monster;
            case CardType.Blight:
                return blight;
            case CardType.Junk:
                return junk;
            // Any other card type yields null, which is passed on to SetSprite as is.
            default:
                return null;
        }
    }
}
