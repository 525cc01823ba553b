/*
 * Builds a card draft reward. GrantReward picks a rarity floor, and GetCardsFromClasses gathers
 * class-specific and classless cards at or above that floor. AddNonDuplicateRandom then fills the
 * pick list with up to draftOptionsCount distinct cards, each at a rarity rolled by
 * SelectCardRarity. The chosen cards go to a loading-screen task together with an action that
 * either adds the first card straight to the deck or opens the draft screen through the base
 * confirmation flow. grantSingleCard decides both whether the reward is instant and whether it can
 * be skipped.
 */
using JetBrains.Annotations;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

#nullable enable
public sealed class DraftRewardData : GrantableRewardData
{
  [Header("Draft Reward Data")]
  [SerializeField]
  private CardPool draftPool;
  /// <summary>
  /// Flag enum: MainClass and SubClass can both be set, which draws cards from both classes and
  /// keeps the override rarity floor instead of a run bucket.
  /// </summary>
  [SerializeField]
  [EnumFlag]
  private RunState.ClassType classType;
  [SerializeField]
  [Tooltip("When enabled, picks a rarity floor randomly from the RunData defined rarity buckets. If not enabled, uses rarity floor defined below.")]
  private bool useRunRarityFloors;
  [SerializeField]
  [Tooltip("CardRarityType rarity floor to be used when useRunRarityFloors is false.")]
  private CollectableRarity rarityFloorOverride;
  [SerializeField]
  [Tooltip("Used to grant a single card instantly instead of a draft choice format, currently being used for story rewards.")]
  private bool grantSingleCard;
  [SerializeField]
  [Range(1, 3)]
  private uint draftOptionsCount = 3;
  [SerializeField]
  private bool classTypeOverride;
  [SerializeField]
  [CanBeNull]
  private ClassData classDataOverride;

  public override GrantableRewardData.InteractionType interactionType => this.grantSingleCard ? GrantableRewardData.InteractionType.Instant : GrantableRewardData.InteractionType.Draft;

  public override bool CanBeSkipped => this.grantSingleCard;

  public override int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data) => data.individualCard;

  public RunState.ClassType ClassType => this.classType;

  public override void GrantReward(GrantableRewardData.GrantParams grantParams)
  {
    // With no class set, an error is logged and nothing is granted; none of the grant callbacks
    // fire.
    if (this.classType == RunState.ClassType.None)
    {
      Log.Error(LogGroups.Gameplay, "Draft reward must be of a valid class type, currently none selected for - " + this.RewardTitle + ".");
    }
    else
    {
      List<CardData> chosenCards = new List<CardData>();
      CollectableRarity cardRarityFloor = this.rarityFloorOverride;
      // Run buckets apply only when exactly one class flag is set; with both flags, or with
      // useRunRarityFloors off, rarityFloorOverride stays in effect.
      if (this.useRunRarityFloors && this.classType != (RunState.ClassType.MainClass | RunState.ClassType.SubClass))
      {
        if (this.classType == RunState.ClassType.MainClass)
          cardRarityFloor = grantParams.saveManager.GetRunState().GetMainClassCardRarityBucket().Pop();
        else if (this.classType == RunState.ClassType.SubClass)
          cardRarityFloor = grantParams.saveManager.GetRunState().GetSubclassCardRarityBucket().Pop();
      }
      // Picks are made synchronously here, and the filled list is then captured by takeAction.
      this.GetCardsFromClasses(grantParams.saveManager, chosenCards, cardRarityFloor);
      Action takeAction = () =>
      {
        if (this.grantSingleCard)
        {
          // In single-card mode only the first pick is granted, even when draftOptionsCount is
          // above 1.
          grantParams.saveManager.AddCardToDeck(chosenCards[0], null, true, true, true, true, true);
          if (grantParams.rewardGrantedCallback != null)
            grantParams.rewardGrantedCallback(new GrantResult(chosenCards[0].GetAssetKey(), "CardDraft"));
          if (grantParams.interactionCompleteCallback == null)
            return;
          grantParams.interactionCompleteCallback();
        }
        else
        {
          // When a reward node is present, its tooltip title replaces the reward's own title, and
          // its presence is passed to the draft screen as a flag.
          RewardNodeData rewardNode = grantParams.correspondingReward?.FromRewardNode;
          string rewardTitle = rewardNode?.GetTooltipTitle() ?? this.RewardTitle;
          // The draft screen reports the picked card through screenSetupConfirmation; with
          // OnItemChosen timing, rewardGrantedCallback fires once a non-empty result comes back.
          this.DoUIScreenConfirmationFlow(ScreenName.Draft, grantParams, (screen, screenSetupConfirmation) => (screen as CardDraftScreen).Setup(chosenCards, rewardTitle, rewardNode != null, new Action<GrantResult>(returnGrantedResult => screenSetupConfirmation(returnGrantedResult))), GrantableRewardData.RewardGrantedCallbackTiming.OnItemChosen);
        }
      };
      // Granting is deferred: takeAction is handed to a loading-screen task built from the chosen
      // cards instead of being run here.
      LoadingScreen.AddTask(new LoadAdditionalCards(chosenCards, true, LoadingScreen.DisplayStyle.Spinner, takeAction));
    }
  }

  private void GetCardsFromClasses(
    SaveManager saveManager,
    List<CardData> addToList,
    CollectableRarity rarityFloor)
  {
    List<CardData> exclusiveCardsData = new List<CardData>();
    // The override path ignores classType and uses classDataOverride's saved class level; the
    // comparer keeps cards whose rarity is at or above the floor.
    if (this.classTypeOverride)
      exclusiveCardsData.AddRange(CardPoolHelper.GetCardsForClass(this.draftPool, this.classDataOverride, saveManager.GetClassLevel(this.classDataOverride.GetID()), rarityFloor, saveManager, (paramRarity, cardRarity) => paramRarity <= cardRarity));
    else
    {
      // Main and subclass cards use the starting-conditions class levels, not the saved class
      // level used on the override path.
      if (this.classType.HasFlag(RunState.ClassType.MainClass))
        exclusiveCardsData.AddRange(CardPoolHelper.GetCardsForClass(this.draftPool, saveManager.GetMainClass(), saveManager.GetStartingConditionsMainClassLevel(), rarityFloor, saveManager, (paramRarity, cardRarity) => paramRarity <= cardRarity));
      if (this.classType.HasFlag(RunState.ClassType.SubClass))
        exclusiveCardsData.AddRange(CardPoolHelper.GetCardsForClass(this.draftPool, saveManager.GetSubClass(), saveManager.GetStartingConditionsSubClassLevel(), rarityFloor, saveManager, (paramRarity, cardRarity) => paramRarity <= cardRarity));
    }
    // A null class selects the classless cards of the same pool, filtered by the same floor.
    List<CardData> classlessCardsData = CardPoolHelper.GetCardsForClass(this.draftPool, null, rarityFloor, saveManager, (paramRarity, cardRarity) => paramRarity <= cardRarity);
    // Each option rolls its own rarity, so one draft can mix rarities, such as one rarer card and
    // two at the floor.
    for (int index = 0; index < this.draftOptionsCount; ++index)
      this.AddNonDuplicateRandom(exclusiveCardsData, classlessCardsData, addToList, DraftRewardData.SelectCardRarity(saveManager.GetAllGameData().GetBalanceData().GetCardRarityTicketValues(), rarityFloor));
  }

  /// <summary>
  /// Reads list1 and then list2 as one combined sequence without copying them. Starting at the
  /// requested rarity, it moves down the enum values toward 0 and stops at the first rarity that
  /// has any unpicked card. If no rarity has one, nothing is added.
  /// </summary>
  private void AddNonDuplicateRandom(
    List<CardData> list1,
    List<CardData> list2,
    List<CardData> existingPicks,
    CollectableRarity rarity)
  {
    List<CardData> candidates = new List<CardData>();
    int combinedCount = list1.Count;
    // list2 may be null; its index is only reached when combinedCount is greater than list1.Count,
    // which needs list2.
    if (list2 != null)
      combinedCount += list2.Count;
    for (int rarityIndex = (int) rarity; rarityIndex >= 0; --rarityIndex)
    {
      bool foundCandidate = false;
      for (int combinedIndex = 0; combinedIndex < combinedCount; ++combinedIndex)
      {
        CardData cardData = combinedIndex < list1.Count ? list1[combinedIndex] : list2[combinedIndex - list1.Count];
        // A card present in both lists is added to candidates twice, which doubles its chance of
        // being picked.
        if (cardData.GetRarity() == (CollectableRarity) rarityIndex && !existingPicks.Contains(cardData))
        {
          candidates.Add(cardData);
          foundCandidate = true;
        }
      }
      if (foundCandidate)
        break;
    }
    if (candidates.Count <= 0)
      return;
    // Both the random retries and the shuffled scan check existingPicks again before adding a
    // card.
    for (int index = 0; index < 20; ++index)
    {
      int pickIndex = RandomManager.Range(0, candidates.Count, RngId.Rewards);
      if (!existingPicks.Contains(candidates[pickIndex]))
      {
        existingPicks.Add(candidates[pickIndex]);
        return;
      }
    }
    List<CardData> shuffledCandidates = new List<CardData>(candidates);
    shuffledCandidates.Shuffle<CardData>(RngId.Rewards);
    for (int index = 0; index < shuffledCandidates.Count; ++index)
    {
      CardData cardData = shuffledCandidates[index];
      if (!existingPicks.Contains(cardData))
      {
        existingPicks.Add(cardData);
        break;
      }
    }
  }

  /// <summary>
  /// Weighted roll over the tickets whose rarity is at or above the floor, consumed in list order.
  /// Example with tickets Common 60, Uncommon 30, Rare 10 and an Uncommon floor: the total is 40. A
  /// roll of 25 returns Uncommon (25 ≤ 30). A roll of 35 drops to 5 after Uncommon and returns
  /// Rare.
  /// </summary>
  public static CollectableRarity SelectCardRarity(
    List<RarityTicket> ticketValues,
    CollectableRarity rarityFloor)
  {
    int totalTickets = 0;
    for (int index = 0; index < ticketValues.Count; ++index)
    {
      if (ticketValues[index].rarityType >= rarityFloor)
        totalTickets += ticketValues[index].ticketValue;
    }
    int roll = RandomManager.Range(0, totalTickets, RngId.Rewards) + 1;
    for (int index = 0; index < ticketValues.Count; ++index)
    {
      if (ticketValues[index].rarityType >= rarityFloor)
      {
        if (roll <= ticketValues[index].ticketValue)
          return ticketValues[index].rarityType;
        roll -= ticketValues[index].ticketValue;
      }
    }
    // Reached when no ticket meets the floor or the roll exceeds the summed tickets; the result is
    // then Common whatever the floor.
    Log.Error(LogGroups.Gameplay, "Could not randomly select a card rarity.");
    return CollectableRarity.Common;
  }

  public CardPool GetDraftPool() => this.draftPool;
}
