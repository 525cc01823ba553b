/*
 * Offers a draft of relics from a configured pool and grants the one the player picks. When an id
 * is given and exactly draftOptionsCount saved entries resolve, those are the options. Otherwise
 * options are built from the pool according to the enabled class flags, with reserved relics
 * removed, then shuffled and trimmed. PregenerateRelicRewards runs the same selection with no id
 * and records each option in the save, and GrantReward later asks for them by the reward's pregen
 * id. Granting opens the relic choice screen, then a deck screen for relics that need one, and
 * only then grants and closes.
 */
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

public sealed class RelicDraftRewardData : GrantableRewardData
{
	[Header("Relic Draft Reward Data")]
	[SerializeField] private RelicPool draftPool;
	/// <summary>
	/// Flags choose which candidate lists feed the draft: main class, sub class and non-class
	/// relics; several may be set, and their lists are concatenated in that order.
	/// </summary>
	[SerializeField] [EnumFlag] private RunState.ClassType classType;
	[SerializeField] private bool randomizeOrder = true;
	/// <summary>
	/// Also the exact number a pregenerated lookup must resolve, or the saved options are discarded
	/// and fresh ones drawn.
	/// </summary>
	[SerializeField] [Range(1, 3)] private uint draftOptionsCount = 3;

	// ==============================--==============================-- //
	public override InteractionType interactionType => InteractionType.Draft;

	// ==============================--==============================-- //
	public override int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data)
	{
		return data.blessingDraft;
	}

	// ==============================--==============================-- //
	public override bool CanBeSkipped => draftPool.GetAllChoices().IsNullOrEmpty() || !draftPool.GetAllChoices()[0].IsBossGivenRelic();

	// ============================== Reward Granting ============================== //
	public override void GrantReward(GrantParams grantParams)
	{
		var selectedRelics = new List<CollectableRelicData>();
		// Passing the reward's pregen id lets the options match those stored by
		// PregenerateRelicRewards; if they can't all be resolved, fresh random options are drawn
		// instead.
		GetRelicsFromClasses(saveManager, selectedRelics, grantParams.pregenRewardId);
		
		DoUIScreenConfirmationFlow(
			ScreenName.RelicChoice,
			grantParams,
			(screen, relicScreenSetupConfirmation) => 
			{
				var relicScreen = screen as RelicDraftScreen;

				// The title prefers the source node's tooltip title and falls back to RewardTitle;
				// with no corresponding reward the draft is treated as skippable.
				var relicScreenTitle = grantParams.correspondingReward?.FromRewardNode?.GetTooltipTitle() ?? RewardTitle;
				var canBeSkipped = grantParams.correspondingReward?.CanBeSkipped ?? true;
				
				relicScreen.Setup(selectedRelics, relicScreenTitle, canBeSkipped, relicData =>
				{
					// Confirmed before any deck screen opens; a null relicData yields a result
					// with a null asset key and never opens the deck screen.
					relicScreenSetupConfirmation(new GrantResult(relicData?.GetAssetKey(), "Blessing"));

					if (relicData != null && ShouldOpenDeckScreen(relicData, out var deckScreenMode))
					{
						DoUIScreenConfirmationFlow(ScreenName.Deck,
							grantParams,
							(innerScreen, deckScreenSetupConfirmation) =>
							{
								var deckScreen = innerScreen as DeckScreen;
								(innerScreen as DeckScreen).Setup(new DeckScreen.Params
								{
									mode = deckScreenMode,
									relicData = relicData,
									showCancel = grantParams.source != Source.Event || _showCancelOverride,
									rewardSource = grantParams.source,
									confirmCost = grantParams.displayedCost,
									sourceRewardState = grantParams.correspondingReward
								});

								// The relic screen stays open behind the deck screen and is only
								// granted and closed once a card is picked, after the deck screen
								// is hidden.
								void OnDeckScreenCardStateChosen(CardState _)
								{
									grantParams.screenManager.SetScreenActive(ScreenName.Deck, false);
									relicScreen.GrantRelicAndClose();
								}
								deckScreen.AddDeckScreenCardStateChosenDelegate(OnDeckScreenCardStateChosen);
							},
							RewardGrantedCallbackTiming.OnItemChosen);
					}
					else
					{
						relicScreen.GrantRelicAndClose();
					}
				});
			},
			RewardGrantedCallbackTiming.OnItemChosen);
	}

	// ============================== Prepayment ============================== //
	public override void PregenerateRelicRewards(IRewardGiver giver, RewardState.Location location, SaveManager saveManager, bool fromReroll = false)
	{
		var draftRelics = new List<CollectableRelicData>();
		
		// A null id skips the saved lookup, so options are always drawn fresh here.
		GetRelicsFromClasses(saveManager, draftRelics, null);
		foreach (var draftRelic in draftRelics)
		{
			saveManager.AddPregeneratedRelicReward(giver, location, draftRelic);
		}
	}
	
	// ============================== Helper Methods ============================== //
	private bool GatherPregeneratedRelics(List<CollectableRelicData> outList, SaveManager saveManager, PregeneratedRewardID pregenId)
	{
		// With no id there is nothing to match, and the caller generates options itself.
		if (pregenId == null)
		{
			return false;
		}

		// We normally use 3 options per draft but multiple may exist at a single location (differing by last digit, from 1 - 3)
		// Reward opportunities at one location must be contiguous
		// Set last digit to 0 when trying to get first option so we can fetch 3 of them
		if (draftOptionsCount == 3)
		{
			// Changes the passed id object itself, zeroing the middle location component, e.g. (4,
			// 2, 1) becomes (4, 0, 1), so only entries stored with 0 there match.
			pregenId.location = new RewardState.Location(pregenId.location.Distance, 0, pregenId.location.Index);
		}

		Log.Verbose(LogGroups.Gameplay, $"Attempting to get relics at {pregenId}");

		var pregenRelics = saveManager.GetPregeneratedRelicRewards();
		for (var index = 0; index < pregenRelics.Count; index++)
		{
			var relicReward = pregenRelics[index];
			if (relicReward.id.Equals(pregenId))
			{
				// Entries whose relic isn't in this draft's pool are dropped, which can then trip
				// the count check below.
				var relic = draftPool.FindRelic(relicReward.relicDataID);
				if (relic != null)
				{
					outList.Add(relic);
				}
			}
		}

		// Make sure we got the correct number of relics
		if (outList.Count != draftOptionsCount)
		{
			Log.Error(LogGroups.Gameplay, $"RelicDraftRewardData.GatherPregeneratedReward: Should have gathered {draftOptionsCount} relics, but gathered {outList.Count} instead.");
			outList.Clear();
			return false;
		}
		
		return true;
	}

	private void GetRelicsFromClasses(SaveManager saveManager, List<CollectableRelicData> outList, PregeneratedRewardID pregenId)
	{
		if (GatherPregeneratedRelics(outList, saveManager, pregenId))
		{
			return;
		}
		
		var relicChoices = new List<CollectableRelicData>();

		// Ids of relics the player already holds are handed to each pool helper.
		var collectedRelicIds = GetRelicDataIds(saveManager.GetCollectedRelics());

		if (classType.HasFlag(RunState.ClassType.MainClass))
		{
			relicChoices.AddRange(RelicPoolHelper.GetNonStartingRelicsForClass(draftPool, saveManager, saveManager.GetMainClass(), collectedRelicIds));
		}

		if (classType.HasFlag(RunState.ClassType.SubClass))
		{
			relicChoices.AddRange(RelicPoolHelper.GetNonStartingRelicsForClass(draftPool, saveManager, saveManager.GetSubClass(), collectedRelicIds));
		}

		if (classType.HasFlag(RunState.ClassType.NonClass))
		{
			relicChoices.AddRange(RelicPoolHelper.GetNonClassRelics(draftPool, saveManager, collectedRelicIds));
		}

		// With no candidates at all, outList stays empty and the draft has no options.
		if (relicChoices.Count == 0)
		{
			Log.Warning(LogGroups.Gameplay, $"Insufficient options on relic reward '{name}', no relic rewards provided.");
			return;
		}

		// remove relics that can't be granted
		for (var index = relicChoices.Count - 1; index >= 0; index--)
		{
			var relicChoice = relicChoices[index];
			if (saveManager.IsRelicReserved(relicChoice.GetID()))
			{
				relicChoices.RemoveAt(index);
			}
		}
		AddNonDuplicateRandom(relicChoices, outList, draftOptionsCount);
	}
	
	/// <summary>
	/// Copies the options before shuffling so the caller's list keeps its order, then takes the
	/// first count entries, or all of them if fewer exist, e.g. 2 candidates with count 3 gives 2.
	/// </summary>
	private void AddNonDuplicateRandom<T>(List<T> optionsList, List<T> outList, uint count) where T : class
	{
		var relics = new List<T>(optionsList);
		if (randomizeOrder)
		{
			relics.Shuffle(RngId.Rewards);
		}
		for (var index = 0u; index < count && index < relics.Count; index++)
		{
			outList.Add(relics[(int)index]);
		}
	}

	// ==============================--==============================-- //
	private List<string> GetRelicDataIds(List<RelicState> relics)
	{
		var outList = new List<string>(relics.Count);
		foreach (var relicState in relics)
		{
			outList.Add(relicState.GetRelicDataID());
		}
		return outList;
	}
	
	// ==============================--==============================-- //
	public void CollectAllRelics(HashSet<CollectableRelicData> relicDatas)
	{
		if (draftPool)
		{
			// UnionWith skips relics already in the set.
			relicDatas.UnionWith(draftPool.GetAllChoices());
		}
	}
}
