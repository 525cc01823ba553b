/*
 * A designer-configured card pull that picks one card for a run and adds it numCopies times to the
 * caller's list. Without a card pool it can yield only the main or sub champion's starter card.
 * With a pool it gathers candidate cards for each flagged class type. Main and sub class cards are
 * capped at the current class level, and class-free cards are added as well. One candidate is then
 * chosen with the run-setup RNG stream.
 */
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

[CreateAssetMenu(fileName = "CardPull", menuName = "Hades/CardPull", order = 2003)]
public sealed class CardPull : ScriptableObject
{
    public bool ShowcaseAtRunStart => showcaseAtRunStart;

    public void CollectCards(List<CardData> collectedCards, SaveManager saveManager)
    {
        List<CardData> availableCards = new List<CardData>();

        if (cardPool == null)
        {
            if (cardRarity == CollectableRarity.Starter)
            {
                // The main class takes precedence: with both flags set, only the main champion's
                // starter card is considered. A missing champion yields null through the
                // null-conditional.
                if (classType.HasFlag(RunState.ClassType.MainClass))
                {
                    availableCards.AddIfNotNull(saveManager.GetMainChampionData()?.starterCardData);
                }
                else if (classType.HasFlag(RunState.ClassType.SubClass))
                {
                    availableCards.AddIfNotNull(saveManager.GetSubChampionData()?.starterCardData);
                }
            }
        }
        else
        {
            if (classType.HasFlag(RunState.ClassType.MainClass))
            {
                // Multiplayer runs take the class level from the run's starting conditions instead
                // of the saved class level.
                int classLevel = saveManager.IsMultiplayerRun()
                    ? saveManager.GetStartingConditionsMainClassLevel()
                    : saveManager.GetMainClassLevel();
                availableCards.AddRange(CardPoolHelper.GetCardsForClass(cardPool, saveManager.GetMainClass(), classLevel,
                    cardRarity, saveManager, testRarityCondition: hasRarityCondition));
            }

            if (classType.HasFlag(RunState.ClassType.SubClass))
            {
                int classLevel = saveManager.IsMultiplayerRun()
                    ? saveManager.GetStartingConditionsSubClassLevel()
                    : saveManager.GetSubClassLevel();

                availableCards.AddRange(CardPoolHelper.GetCardsForClass(cardPool, saveManager.GetSubClass(), classLevel,
                cardRarity, saveManager, testRarityCondition: hasRarityCondition));
            }

            if (classType.HasFlag(RunState.ClassType.NonClass))
            {
                // Class-free cards use the overload without a level, so no unlock-level cap
                // applies to them.
                availableCards.AddRange(CardPoolHelper.GetCardsForClass(cardPool, null, cardRarity,
                    saveManager, testRarityCondition: hasRarityCondition));
            }
        }

        // An empty candidate list logs a warning and leaves collectedCards unchanged.
        if (availableCards.Count == 0)
        {
            Log.Warning(LogGroups.Gameplay, $"Card pull failed at providing cards, no cards collected for pull - '{name}'");
            return;
        }

        CardData card = availableCards[RandomManager.Range(0, availableCards.Count, RngId.SetupRun)];

        // The same chosen card is added every time, so a pull yields copies of one card rather
        // than several different cards.
        for (uint i = 0; i < numCopies; ++i)
        {
            collectedCards.Add(card);
        }
    }

    [SerializeField]
    private CardPool cardPool = null;

    [SerializeField]
    [EnumFlag]
    private RunState.ClassType classType = RunState.ClassType.MainClass;

    [Tooltip("Whether a card of a specific rarity should be acquired from this pull.")]
    [SerializeField]
    private bool hasRarityCondition = false;

    [SerializeField]
    private CollectableRarity cardRarity;

    [SerializeField]
    private uint numCopies = 1;

    [Tooltip("If enabled, will show resulting card at starting screen with this covenant enabled.")]
    [SerializeField]
    private bool showcaseAtRunStart = false;
}
