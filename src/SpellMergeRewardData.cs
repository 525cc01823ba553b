/*
 * Runs a two-pick deck selection that merges two chosen spells into a new card added to the deck.
 * ShowDeckSelection opens the deck screen once per pick, collecting choices in cardsChosen; the
 * first pick's target mode selects which MergeCardData entry narrows the second pick and which
 * card data is granted. After both picks MergeCards builds source-merge modifiers and adds the
 * card, then the granted callback runs and the reward's claim check runs. LoadFromFile and
 * SetIdFromData map each entry's cardData to and from its saved cardDataId.
 */
using LansaLix;
using LansaLix.Logging;
using LansaLix.Loading;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class SpellMergeRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
    [Serializable]
    public class MergeCardData
    {
        [SerializeField]
        public CardTargetMode cardTargetMode;
        [SerializeField]
        public CardData cardData;
        [HideInInspector] [SerializeField]
        public string cardDataId;
        [SerializeField]
        public CardUpgradeMaskData selectionMaskFilter;
    }

    [Header("SpellMergeRewardData CardReward")]
    [SerializeField]
    private CardUpgradeMaskData baseFilterData;
    [SerializeField]
    private CardPool cardsToIgnore;

    /// <summary>
    /// Fixed number of picks, and also the minimum count of matching deck cards a target-mode
    /// filter needs to be offered.
    /// </summary>
    public readonly int numCardsToMerge = 2;
    [SerializeField]
    private List<MergeCardData> mergeCardDatas = new List<MergeCardData>();
    /// <summary>
    /// Shared by the whole flow and cleared at its start; GetChosenTargetMode reads its first
    /// entry.
    /// </summary>
    private List<CardState> cardsChosen = new List<CardState>();
    private const string _firstPassInstructionKey = "MergeSpell_FirstInstruction";
    private const string _nextPassInstructionKey = "MergeSpell_NextInstruction";

    public override InteractionType interactionType => InteractionType.Targeted;

    public override void GrantReward(GrantParams grantParams)
    {
        grantParams.screenManager.StartCoroutine(ShowDeckSelection(grantParams));
    }

    private IEnumerator ShowDeckSelection(GrantParams grantParams)
    {
        // Drops picks left over from an earlier or abandoned run of this reward.
        cardsChosen.Clear();

        CardUpgradeMaskData currentMaskData = CreateInitialFilter(grantParams.saveManager, grantParams.saveManager.RelicManager);

        for (int i = 0; i < numCardsToMerge; i++)
        {
            string instructionContent = _firstPassInstructionKey.Localize();
            if (i > 0)
            {
                // Later passes name the previously chosen card in the instruction text.
                instructionContent = string.Format(_nextPassInstructionKey.Localize(), cardsChosen[i-1].GetTitle());
            }

            bool cardChosen = false;
            bool deckClosed = false;

            DoUIScreenConfirmationFlow(ScreenName.Deck, grantParams, (screen, screenSetupConfirmation) =>
            {
                (screen as DeckScreen).Setup(new DeckScreen.Params
                {
                    mode = DeckScreen.Mode.SpellMergeSelection,
                    showCancel = true,
                    rewardSource = grantParams.source,
                    cardUpgradeMaskData = currentMaskData,
                    totalUses = grantParams.correspondingReward.TotalUses,
                    sourceRewardState = grantParams.correspondingReward,
                    forceExcludeCard = i > 0 ? cardsChosen[i - 1] : null,
                    titleKey = _rewardTitleKey,
                    overrideInstructionContent = instructionContent
                });
                // Lets the wait below end when the deck screen closes without a pick, as on
                // cancel.
                grantParams.screenManager.OnScreenCompleted(ScreenName.Deck, _ => deckClosed = true);

                (screen as DeckScreen).AddDeckScreenCardStateChosenDelegate((CardState returnCardState)=> 
                {
                    if(returnCardState != null)
                    {
                        SpellTargetChosen(returnCardState, grantParams);
                        cardChosen = true;

                        // The coroutine does not advance i until this pass ends, so the captured i
                        // still identifies the current pass when the delegate runs.
                        if(i == 0)
                        {
                            MergeCardData cardMergeData = GetMergeCardData(returnCardState.GetCardTargetMode());
                            if(cardMergeData != null)
                            {
                                // The filter is rebuilt from the base filter and only the first
                                // pick's target-mode filter, so the second pick must share that
                                // card's target mode.
                                currentMaskData = CardUpgradeMaskData.MergeFilters(new List<CardUpgradeMaskData> { baseFilterData, cardMergeData.selectionMaskFilter });
                                currentMaskData.AddDisallowedCardPool(cardsToIgnore);
                            }
                            else
                                Log.Error(LogGroups.StoryEvents, "Trying to Merge Spell with incorrect TargetType");
                        }
                    }
                });
            }, RewardGrantedCallbackTiming.OnItemChosen);
            // Cancelling closes the deck screen without a card, which ends the flow ungranted.
            yield return new WaitWhile(() => !cardChosen && !deckClosed);
            if (!cardChosen)
            {
                yield break;
            }
        }
        
        // Merging and the callback run only after every pick succeeded; ClaimReward(false) then
        // re-checks claimed without counting a purchase.
        MergeCards(grantParams);
        grantParams.rewardGrantedCallback?.Invoke(default(GrantResult));
        grantParams.correspondingReward.ClaimReward(false);

        Log.Verbose(LogGroups.Gameplay, $"Granted SpellMergeRewardData reward {GetCardData().GetAssetKey()}");
    }

    public CardUpgradeMaskData CreateInitialFilter(SaveManager saveManager, RelicManager relicManager)
    {
        List<CardUpgradeMaskData> maskDatas = new List<CardUpgradeMaskData>();
        maskDatas.Add(baseFilterData);

        foreach(var data in mergeCardDatas)
        {
            // Since the second pick excludes the first card, a target mode is offered only when
            // its filter matches at least two deck cards.
            if(GetFilteredCardCount(data.selectionMaskFilter, saveManager, relicManager) >= numCardsToMerge)
                maskDatas.Add(data.selectionMaskFilter);
        }

        CardUpgradeMaskData finalMaskData = CardUpgradeMaskData.MergeFilters(maskDatas);
        // Cards in cardsToIgnore stay barred whichever filters were merged.
        finalMaskData.AddDisallowedCardPool(cardsToIgnore);

        return finalMaskData;
    }

    private int GetFilteredCardCount(CardUpgradeMaskData maskData, SaveManager saveManager, RelicManager relicManager)
    {
        int count = 0;

        foreach (var cardState in saveManager.GetDeckState())
        {
            if (maskData.FilterCard(cardState, relicManager))
                count++;
        }

        return count;
    }

    private void MergeCards(GrantParams grantParams)
    {
        var cardStateModifiers = new CardStateModifiers();

        foreach (var card in cardsChosen)
        {
            // Each merge source is a fresh state built from the chosen card's data with starting
            // upgrades, not the deck instance itself.
            CardState cardState = new CardState();
            var cardData = saveManager.GetAllGameData().FindCardData(card.GetCardDataID());
            cardState.Setup(cardData, grantParams.saveManager.RelicManager, saveManager, setupStartingUpgrades: true);
            cardStateModifiers.AddSourceMergeCard(cardState, grantParams.saveManager);
        }

        // Adds the card data mapped to the first pick's target mode, with the chosen spells
        // recorded as its merge sources.
        grantParams.saveManager.AddCardToDeck(GetCardData(), cardStateModifiers, applyExistingRelicModifiers: true, applyExtraCopiesMutator: false, showAnimation: ShowRewardAnimationInEvent, setupStartingUpgrades: true, notifyDeckCount: true);
    }

    private MergeCardData GetMergeCardData(CardTargetMode targetMode)
    {
        foreach(var data in mergeCardDatas)
        {
            if (data.cardTargetMode == targetMode)
                return data;
        }

        return null;
    }

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        bool success = true;

        foreach(var data in mergeCardDatas)
        {
            // Resolves every entry even after a failure, returning false if any id is unknown.
            data.cardData = allGameData.FindCardData(data.cardDataId);

            success &= (data.cardData != null);
        }

        return success;
    }

    public void SetIdFromData()
    {
        foreach(var data in mergeCardDatas)
        {
            data.cardDataId = data.cardData.GetID();
        }
    }

    public List<CardData> GetAllCardData()
    {
        var cardDatas = new List<CardData>();

        foreach(var data in mergeCardDatas)
        {
            cardDatas.Add(data.cardData);
        }

        return cardDatas;
    }

    private CardData GetCardData()
    {
        MergeCardData cardData = GetMergeCardData(GetChosenTargetMode());

        if(cardData == null)
        {
            // Reached when no entry has the chosen target mode, including the All value used when
            // nothing was chosen.
            Log.Error(LogGroups.StoryEvents, "Trying to Get Card Data for unsupported CardTargetMode: {0}", GetChosenTargetMode());
            return null;
        }

        return cardData.cardData;
    }

    private CardTargetMode GetChosenTargetMode()
    {
        //All is the default but it's an encoding we're using for 'no selection'.
        return (cardsChosen == null || cardsChosen.Count == 0) ? CardTargetMode.All : cardsChosen[0].GetCardTargetMode();
    }

    private void SpellTargetChosen(CardState chosenCard, GrantParams grantParams)
    {
        cardsChosen.Add(chosenCard);
    }
}
