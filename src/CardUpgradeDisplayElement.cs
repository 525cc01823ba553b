/*
 * Shows one upgrade slot in the container's list: Clear hides it, and Set shows it with the
 * upgrade's icon and a slot frame matching the card type.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class CardUpgradeDisplayElement : MonoBehaviour, IDataView<CardUpgradeState, CardType>
{
    [SerializeField]
    private Image unitSlot;
    [SerializeField]
    private Image spellSlot;
    [SerializeField]
    private Image upgradeIcon;

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    public void Set(CardUpgradeState data, CardType cardType, int index)
    {
        gameObject.SetActive(true);

        // Null data, as used for padding slots, leaves the icon hidden but still shows the slot
        // frame.
        Sprite upgradeIconSprite = data?.GetUpgradeIcon();
        upgradeIcon.enabled = upgradeIconSprite != null;

        if (upgradeIconSprite != null)
        {
            upgradeIcon.sprite = upgradeIconSprite;
            transform.localPosition = Vector3.zero;
        }

        // For card types other than Monster and Spell, both slot frames are off.
        unitSlot.enabled = cardType == CardType.Monster;
        spellSlot.enabled = cardType == CardType.Spell;
    }
}
