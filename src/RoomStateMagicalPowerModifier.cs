/*
 * Room modifier that gives spell cards in hand a temporary upgrade, built from the data's card
 * upgrade, while its room is selected. Room selection and spawn-point moves add the upgrade to the
 * whole hand or strip it from all tracked cards, while draw and discard handle single cards.
 * ModifiedCardTracker records which card holds which upgrade instance, so each card is upgraded
 * once and removal takes out exactly that instance.
 */
using LansaLix;
using System.Collections.Generic;

public sealed class RoomStateMagicalPowerModifier : RoomStateModifierBase, IRoomStateRoomSelectedModifier, IRoomStateSpawnPointsChangedModifier, IRoomStateCardManagerModifier
{
    /// <summary>
    /// One tracker per modifier instance, so its GUID tags only the upgrades this modifier added.
    /// </summary>
    private ModifiedCardTracker _cardsWeHaveModified = new ModifiedCardTracker();

    /// <summary>
    /// Reports that this modifier is not to be applied in preview mode.
    /// </summary>
    public bool CanApplyInPreviewMode => false;

    public void RoomSelectionChanged(bool roomSelected, CardManager cardManager)
    {
        if (roomSelected)
        {
            AddMagicPowerModifierToCardsInHand(cardManager);
        }
        else
        {
            _cardsWeHaveModified.ClearTrackingAndResetAllMagicPower();
        }
    }

    public void SpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint, CardManager cardManager)
    {
        // A missing spawn point counts as not selected.
        bool isSelected = newPoint != null ? newPoint.GetRoomOwner().GetSelected() : false;
        bool wasSelected = prevPoint != null ? prevPoint.GetRoomOwner().GetSelected() : false;

        //If the new position is selected
        if (isSelected)
        {
            AddMagicPowerModifierToCardsInHand(cardManager);
        }
        else if (wasSelected || characterState?.IsDead == true)
        {
            _cardsWeHaveModified.ClearTrackingAndResetAllMagicPower();
        }
    }

    public void CardDiscarded(CardState cardState)
    {
        // Cards that this tracker never upgraded are left alone.
        _cardsWeHaveModified.ClearMagicPower(cardState);
    }

    public void CardDrawn(CardState cardState)
    {
        // Drawn cards are upgraded without the RefreshCardInHand call used for the whole-hand
        // pass.
        ApplyMagicPower(cardState);
    }

    private void AddMagicPowerModifierToCardsInHand(CardManager cardManager)
    {
        IReadOnlyList<CardState> cardsInHand = cardManager.GetHand(false);
        // Cards already tracked are skipped so the upgrade does not stack; the refresh runs for
        // every untracked card, including non-spells that ApplyMagicPower leaves unchanged.
        foreach (CardState cardState in cardsInHand)
        {
            if (!_cardsWeHaveModified.HaveWeAddedMagicPowerToThisCardAlready(cardState))
            {
                ApplyMagicPower(cardState);

                cardManager?.RefreshCardInHand(cardState, true);
            }
        }
    }

    private void ApplyMagicPower(CardState cardState)
    {
        // Only spells get the upgrade; other card types stay untracked.
        if (cardState.GetCardType() == CardType.Spell)
        {
            _cardsWeHaveModified.AddUpgradeToCard(cardState, GetParamCardUpgradeData());
        }
    }

    private class ModifiedCardTracker
    {
        /// <summary>
        /// Maps each upgraded card to the exact upgrade instance added to it; 20 is only the
        /// starting capacity.
        /// </summary>
        private Dictionary<CardState, CardUpgradeState> _modifiedCardMagicPower = new Dictionary<CardState, CardUpgradeState>(20);
        /// <summary>
        /// Written into each upgrade's data id, so this tracker can recognise its own upgrades
        /// among a card's temporary modifiers.
        /// </summary>
        private string trackerId = System.Guid.NewGuid().ToString();

        public void AddUpgradeToCard(CardState cardState, CardUpgradeData cardUpgradeData)
        {
            // This guard keeps the Add further down from ever seeing a duplicate key; the card
            // text is refreshed either way.
            if (!HaveWeAddedMagicPowerToThisCardAlready(cardState))
            {
                //See if the card already has an upgrade from this tracker
                CardUpgradeState initialCardUpgrade = null;
                foreach (CardUpgradeState cardUpgrade in cardState.GetTemporaryCardStateModifiers().GetCardUpgrades())
                {
                    if (cardUpgrade.GetCardUpgradeDataId() == trackerId)
                    {
                        initialCardUpgrade = cardUpgrade;
                        break;
                    }
                }

                //This is first time seeding this card with a modification add a new one
                if (initialCardUpgrade == null)
                {
                    // Add the upgrade that will be applied as a temporary effect
                    initialCardUpgrade = new CardUpgradeState();
                    initialCardUpgrade.Setup(cardUpgradeData, false);
                    initialCardUpgrade.SetCardUpgradeDataId(trackerId);

                    //Apply Magic Power Trait if weve got it
                    int magicPowerMultipler = cardState.GetMagicPowerMultiplierFromTraits();
                    // A multiplier of 1 or less leaves the upgrade as set up.
                    if (magicPowerMultipler > 1)
                    {
                        //only apply mutliplier if the upgrade was for damage
                        if (cardUpgradeData.GetBonusDamage() == initialCardUpgrade.GetAttackDamage())
                        {
                            // Bonus damage 5 with a multiplier of 2 makes attack damage 10;
                            // additional heal is scaled by the same factor.
                            initialCardUpgrade.SetAttackDamage(initialCardUpgrade.GetAttackDamage() * magicPowerMultipler);
                            initialCardUpgrade.SetAdditionalHeal(initialCardUpgrade.GetAdditionalHeal() * magicPowerMultipler);
                        }
                    }


                    // Add with no callback as these are auto removed when changing rooms
                    cardState.GetTemporaryCardStateModifiers().AddUpgrade(initialCardUpgrade, null);
                }

                // The card is tracked whether the upgrade was found or newly added, so a later
                // clear removes it in both cases.
                _modifiedCardMagicPower.Add(cardState, initialCardUpgrade);
            }

            cardState.UpdateDamageText();
            cardState.UpdateCardBodyText();
        }

        public void ClearTrackingAndResetAllMagicPower()
        {
            // Each tracked upgrade is removed from its card and the card text is refreshed before
            // the map is emptied.
            foreach(KeyValuePair<CardState,CardUpgradeState> kvp in _modifiedCardMagicPower)
            {
                CardState card = kvp.Key;
                card.GetTemporaryCardStateModifiers().RemoveUpgrade(kvp.Value);
                card.UpdateDamageText();
                card.UpdateCardBodyText();
            }
            _modifiedCardMagicPower.Clear();
        }

        public void ClearMagicPower(CardState cardState)
        {
            if (_modifiedCardMagicPower.ContainsKey(cardState))
            {
                cardState.GetTemporaryCardStateModifiers().RemoveUpgrade(_modifiedCardMagicPower[cardState]);
                cardState.UpdateDamageText();
                cardState.UpdateCardBodyText();
                _modifiedCardMagicPower.Remove(cardState);
            }
        }

        public bool HaveWeAddedMagicPowerToThisCardAlready(CardState card)
        {
            return _modifiedCardMagicPower.ContainsKey(card);
        }

        public CardUpgradeState GetCardUpgradeState(CardState card)
        {
            // Returns null for a card this tracker has not upgraded.
            if (_modifiedCardMagicPower.ContainsKey(card))
            {
                return _modifiedCardMagicPower[card];
            }
            return null;
        }

    }
}
