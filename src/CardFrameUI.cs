/*
 * Configures a card frame's visuals and text from a card's state. SetUpFrame passes the card type,
 * rarity, class style, capacity and mastery to each attached sprite selector, toggles the
 * divine-mastery stamps, sets up the capacity highlighter and shows a synthesis nameplate when a
 * synthesis source unit is found. SetTextContent fills the name, body and faction labels, choosing
 * the monster or non-monster name label through GetNameLabel. It keeps the last text written to
 * each label so unchanged strings are not set again. A name change calls ForceCurvedTextRedraw,
 * which other code can also call on its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExtendedTMPro;
using TMPro;

public sealed class CardFrameUI : MonoBehaviour
{
    [Space]
    [SerializeField]
    private List<AbstractSpriteSelector> spriteSelectors = new List<AbstractSpriteSelector>();
    [SerializeField][LocalizedTextKey]
    private string synthesisTextFormatKey;
    [SerializeField]
    private GameObject synthesisMonsterRoot;
    [SerializeField]
    private Transform nameplatesTransform;
    [SerializeField]
    private ExtendedTextMeshProUGUI nameLabelMonster;
    [SerializeField]
    private ExtendedTextMeshProUGUI nameLabelSynthesisMonster;
    [SerializeField]
    private ExtendedTextMeshProUGUI nameLabelNonMonster;
    [SerializeField]
    private GameObject cardTextBacking;
    [SerializeField]
    private TMP_Text cardTextLabel;
    [SerializeField]
    private TMP_Text factionLabel;
    [SerializeField]
    private List<GameObject> divineMasteredStamps;
    [SerializeField]
    private CapacityChangeHighlighter capacityChangeHighlighter;
    
    private string _cardNameLabelText;
    private string _cardTextLabelText;
    private string _factionLabelText;

    public void SetUpFrame(CardState cardState, bool isChampion, CardUI.MasteryType masteryType, MasteryFrameType masteryFrameType, CardUpgradeState synthesisUpgradeState = null)
    {
        var cardType = cardState.GetCardType();
        // Each selector is matched by its runtime type; a selector of any other subclass is left
        // unchanged.
        foreach (var selector in spriteSelectors)
        {
            switch (selector)
            {
                case RaritySpriteSelector spriteSelector:
                    spriteSelector.SetRarity(cardType, cardState.GetRarityType());
                    break;
                case MasterySpriteSelector spriteSelector:
                    spriteSelector.SetMastery(cardType, isChampion, masteryFrameType);
                    break;
                case ClassSpriteSelector spriteSelector:
                    spriteSelector.SetStyle(cardType, cardState.GetClassStyle());
                    break;
                case CapacityMasterySpriteSelector spriteSelector:
                    // The capacity selector only learns whether any mastery frame applies, not
                    // which one.
                    spriteSelector.SetCapacityMastery(cardState.GetSize(), masteryFrameType != MasteryFrameType.None);
                    break;
                case CardTypeSpriteSelector spriteSelector:
                    spriteSelector.SetCardType(cardType);
                    break;
            }
        }
        
        divineMasteredStamps.ForEach(s => s.SetActive(masteryType == CardUI.MasteryType.DivineMastered));
        capacityChangeHighlighter.SetUp(cardState);

        // An explicitly passed upgrade state takes precedence; otherwise the first unit-synthesis
        // upgrade found on the card supplies the source unit, and none found hides the synthesis
        // nameplate.
        CharacterData synthesisCharacter = synthesisUpgradeState?.GetSourceSynthesisUnit();
        if (synthesisCharacter == null)
        {
            var cardUpgrades = cardState.GetCardStateModifiers().GetCardUpgrades();
            foreach (var cardUpgrade in cardUpgrades)
            {
                if (cardUpgrade.IsUnitSynthesisUpgrade())
                {
                    synthesisCharacter = cardUpgrade.GetSourceSynthesisUnit();
                    break;
                }
            }
        }
        synthesisMonsterRoot.SetActive(synthesisCharacter != null);
        if (synthesisCharacter != null)
        {
            // The localized format string receives the source unit's name as its first argument.
            nameLabelSynthesisMonster.text = string.Format(synthesisTextFormatKey.Localize(), synthesisCharacter.GetName());
        }
    }

    private ExtendedTextMeshProUGUI GetNameLabel(CardType cardType)
    {
        if (cardType == CardType.Monster)
        {
            return nameLabelMonster;
        }

        return nameLabelNonMonster;
    }

    public void SetTextContent(CardType cardType, string name, string cardText, string faction = null)
    {
        var nameLabel = GetNameLabel(cardType);
        // Only the name label matching the card type is left enabled; the other one is turned off.
        if (nameLabelMonster && nameLabel != nameLabelMonster) nameLabelMonster.enabled = false;
        if (nameLabelNonMonster && nameLabel != nameLabelNonMonster) nameLabelNonMonster.enabled = false;
        
        if (nameLabel)
        {
            // The text is rewritten when the label was disabled, for example by an earlier call
            // for the other card type, even if the cached name matches, because one cache serves
            // both labels.
            if (!nameLabel.enabled || !String.Equals(_cardNameLabelText, name))
            {
                TextMeshProHelper.SetTextSafe(nameLabel, name);
                _cardNameLabelText = name;
                ForceCurvedTextRedraw(cardType);
            }
        }

        bool hasText = !String.IsNullOrWhiteSpace(cardText);
        if (cardTextLabel)
        {
            // Empty or whitespace text hides the label and backing but keeps the cached text, so
            // showing that same text again later does not rewrite it.
            if (hasText && !String.Equals(_cardTextLabelText, cardText))
            {
                TextMeshProHelper.SetTextSafe(cardTextLabel, cardText, true);
                _cardTextLabelText = cardText;
            }

            cardTextLabel.gameObject.SetActive(hasText);
        }

        if (cardTextBacking)
        {
            cardTextBacking.SetActive(hasText);
        }

        // Faction is written only when it differs from the cached value; the label is activated
        // here and never deactivated, even for a null faction.
        if (factionLabel && !String.Equals(_factionLabelText, faction))
        {
            TextMeshProHelper.SetTextSafe(factionLabel, faction);
            factionLabel.gameObject.SetActive(true);
            _factionLabelText = faction;
        }
    }

    public void ForceCurvedTextRedraw(CardType cardType)
    {
        var nameLabel = GetNameLabel(cardType);
        if (nameLabel)
        {
            // Turning the component off and on runs its OnDisable and OnEnable, so the label is
            // rebuilt with its current text.
            nameLabel.enabled = false;
            nameLabel.enabled = true;
            nameLabel.gameObject.SetActive(true);
        }
    }
}
