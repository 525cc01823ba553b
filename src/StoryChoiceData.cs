/*
 * Turns an Ink story choice into display text. Set stores the choice, localizes its main and
 * optional text, and then fills reward placeholders in the optional text. Placeholders take the
 * form {Type: key}, where Type names a PreviewType. GetRewardsInfo parses them once and caches the
 * list, and both the name replacement and GetDisplayableRewardsInfo reuse it. Every type except
 * None maps through rewardNameGetters to a static lookup against game data, and a failed lookup
 * logs an error and falls back to the raw key.
 */
using System;
using System.Collections.Generic;
using Ink.Runtime;
using LansaLix.Logging;
using UnityEngine;

[Serializable]
public class StoryChoiceData
{
	/// <summary>
	/// One parsed placeholder: previewType comes from the text before the colon, dataKey is the
	/// trimmed text after it, and sourceString is the exact braced text that gets replaced.
	/// </summary>
	public class RewardInfo
	{
		public PreviewType previewType;

		public string dataKey;

		public string sourceString;
	}

	/// <summary>
	/// Shared signature that lets rewardNameGetters dispatch by type; each getter returns the
	/// string that replaces a placeholder.
	/// </summary>
	private delegate string GetRewardName(RewardInfo rewardInfo, SaveManager saveManager, StatusEffectManager statusEffectManager);

	public enum PreviewType
	{
		None,
		Card,
		Relic,
		Upgrade,
		Reward,
		Coin,
		DeckReward,
		Relic_Name
	}

	private static readonly string CHOICE_TEXT_PREFIX = "EventChoice_";

	private static readonly string OPTIONAL_CHOICE_TEXT_SUFFIX = "_Optional";

	private static readonly string STORY_REWARD_GETGOLD_TEMPLATE_ID = "StoryReward_GetCoins";

	public bool choiceSeen;

	private string currentKnotName;

	/// <summary>
	/// Filled once by GetRewardsInfo and not cleared by Set, so later calls on the same instance
	/// reuse the first parse.
	/// </summary>
	private List<RewardInfo> rewards;

	/// <summary>
	/// Copy of rewards without DeckReward entries, cached by GetDisplayableRewardsInfo.
	/// </summary>
	private List<RewardInfo> displayableRewards;

	private readonly char[] REWARD_INFO_DELIMETERS = new char[2] { '{', '}' };

	private readonly char REWARD_TYPE_DELIMETER = ':';

	/// <summary>
	/// None has no entry, so a placeholder typed None reaches the error log in ReplaceRewardName
	/// and stays in the text. Relic and Relic_Name share one getter.
	/// </summary>
	private readonly Dictionary<PreviewType, GetRewardName> rewardNameGetters = new Dictionary<PreviewType, GetRewardName>
	{
		{
			PreviewType.Relic,
			GetRelicName
		},
		{
			PreviewType.Relic_Name,
			GetRelicName
		},
		{
			PreviewType.Card,
			GetCardName
		},
		{
			PreviewType.Upgrade,
			GetUpgradeName
		},
		{
			PreviewType.Reward,
			GetSpecificRewardName
		},
		{
			PreviewType.Coin,
			GetCoinCount
		},
		{
			PreviewType.DeckReward,
			GetEmptyString
		}
	};

	public Choice choice { get; private set; }

	public void Set(Choice choice, string currentKnot, SaveManager saveManager, StatusEffectManager statusEffectManager)
	{
		this.choice = choice;
		currentKnotName = currentKnot;
		choiceSeen = saveManager.GetStoryChoiceSeen(choice);
		// Localization must run before reward replacement, because placeholders are read from the
		// localized optional text, not from the Ink source.
		PopulateChoiceText();
		ReplaceRewardName(saveManager, statusEffectManager);
	}

	/// <summary>
	/// Checks only the first {...} pair at or after startingIndex. Its content must be non-empty
	/// and contain a colon, and the text before the colon must parse as a PreviewType. "Gain
	/// {Relic: Foo}" passes with type Relic, while "{}" or "{Gold 5}" fail.
	/// </summary>
	private bool HasRewardInfo(int startingIndex = 0)
	{
		if (string.IsNullOrEmpty(choice.optionalText))
		{
			return false;
		}
		string remainingText = choice.optionalText.Substring(startingIndex);
		int contentStart = remainingText.IndexOf(REWARD_INFO_DELIMETERS[0]) + 1;
		int closeIndex = remainingText.IndexOf(REWARD_INFO_DELIMETERS[1]);
		// Covers a missing '}' (index -1) and a '}' that sits right after the '{' or before it.
		if (closeIndex <= contentStart)
		{
			return false;
		}
		string placeholder = remainingText.Substring(contentStart, closeIndex - contentStart);
		int typeDelimiterIndex = placeholder.IndexOf(REWARD_TYPE_DELIMETER);
		if (typeDelimiterIndex == -1)
		{
			return false;
		}
		string typeName = placeholder.Substring(0, typeDelimiterIndex);
		PreviewType result = PreviewType.None;
		if (!Enum.TryParse<PreviewType>(typeName, out result))
		{
			return false;
		}
		return true;
	}

	private void PopulateChoiceText()
	{
		string choiceText = "CANNOT FIND LOCALIZATION";
		string optionalText = "";
		// Knot-specific keys are tried first, then the knot-free fallback. For knot Shop and text
		// Buy that is EventChoice_Shop_Buy, then EventChoice_Buy, and the same pair with _Optional
		// for the optional text.
		string choiceKey = CHOICE_TEXT_PREFIX + currentKnotName + "_" + choice.text;
		string key = choiceKey + OPTIONAL_CHOICE_TEXT_SUFFIX;
		if (!choiceKey.HasTranslation())
		{
			choiceKey = CHOICE_TEXT_PREFIX + choice.text;
		}
		if (choiceKey.HasTranslation())
		{
			choiceText = choiceKey.Localize();
		}
		if (!key.HasTranslation())
		{
			key = CHOICE_TEXT_PREFIX + choice.text + OPTIONAL_CHOICE_TEXT_SUFFIX;
		}
		if (key.HasTranslation())
		{
			optionalText = key.Localize();
		}
		// choice.text is overwritten only here, after every key was built from the original Ink
		// text. If no key has a translation, the choice shows the fallback message and the
		// optional text becomes empty.
		choice.text = choiceText;
		choice.optionalText = optionalText;
	}

	private void ReplaceRewardName(SaveManager saveManager, StatusEffectManager statusEffectManager)
	{
		if (!HasRewardInfo())
		{
			return;
		}
		List<RewardInfo> rewardsInfo = GetRewardsInfo();
		if (rewards == null)
		{
			return;
		}
		foreach (RewardInfo item in rewardsInfo)
		{
			if (item != null && rewardNameGetters.ContainsKey(item.previewType))
			{
				string rewardName = rewardNameGetters[item.previewType](item, saveManager, statusEffectManager);
				// Replace swaps every occurrence of the braced text, so a repeated placeholder is
				// already filled by its first matching item.
				choice.optionalText = choice.optionalText.Replace(item.sourceString, rewardName);
			}
			else
			{
				Log.Error(LogGroups.Ink, "Could not find reward name for Reward Type \"{0}\" in {1}", item.previewType, currentKnotName);
			}
		}
	}

	public List<RewardInfo> GetRewardsInfo()
	{
		if (rewards != null)
		{
			return rewards;
		}
		List<RewardInfo> list = new List<RewardInfo>();
		int searchStart = 0;
		// Stops at the first brace pair that fails HasRewardInfo, so valid placeholders after a
		// malformed one are not parsed.
		while (HasRewardInfo(searchStart))
		{
			string remainingText = choice.optionalText.Substring(searchStart);
			int contentStart = remainingText.IndexOf(REWARD_INFO_DELIMETERS[0]) + 1;
			int closeIndex = remainingText.IndexOf(REWARD_INFO_DELIMETERS[1]);
			string placeholder = remainingText.Substring(contentStart, closeIndex - contentStart);
			// Indices are relative to remainingText, so adding closeIndex + 1 moves searchStart
			// just past this '}'. For "{Card: A} {Coin: 5}", the first pass leaves searchStart at
			// 9 and the second pass finds "Coin: 5".
			searchStart += closeIndex + 1;
			int typeDelimiterIndex = placeholder.IndexOf(REWARD_TYPE_DELIMETER);
			string typeName = placeholder.Substring(0, typeDelimiterIndex);
			typeDelimiterIndex++;
			// Only the key is trimmed, so "Card: A" yields the key A; the type name keeps any
			// spaces that come before the colon.
			string dataKey = placeholder.Substring(typeDelimiterIndex, placeholder.Length - typeDelimiterIndex).Trim();
			RewardInfo rewardInfo = new RewardInfo();
			Enum.TryParse<PreviewType>(typeName, out rewardInfo.previewType);
			rewardInfo.dataKey = dataKey;
			// Rebuilt from the raw placeholder, so it matches the original text exactly for
			// Replace.
			rewardInfo.sourceString = REWARD_INFO_DELIMETERS[0] + placeholder + REWARD_INFO_DELIMETERS[1];
			list.Add(rewardInfo);
		}
		rewards = list;
		return list;
	}

	public List<RewardInfo> GetDisplayableRewardsInfo()
	{
		if (displayableRewards != null)
		{
			return displayableRewards;
		}
		displayableRewards = new List<RewardInfo>(GetRewardsInfo());
		// DeckReward entries are filtered out here and emptied in the text by GetEmptyString, so
		// they are never shown.
		displayableRewards.RemoveAll((RewardInfo reward) => reward.previewType == PreviewType.DeckReward);
		return displayableRewards;
	}

	/// <summary>
	/// The lookup getters log an error and return the raw key when game data has no match, so the
	/// text stays readable instead of the call failing.
	/// </summary>
	private static string GetRelicName(RewardInfo rewardInfo, SaveManager saveManager, StatusEffectManager statusEffectManager)
	{
		RelicData relicData = saveManager.GetAllGameData().FindCollectableRelicDataByName(rewardInfo.dataKey);
		if (relicData == null)
		{
			Log.Error(LogGroups.Ink, "Could not find RelicData for {0}", rewardInfo.dataKey);
			return rewardInfo.dataKey;
		}
		return relicData.GetName();
	}

	private static string GetCardName(RewardInfo rewardInfo, SaveManager saveManager, StatusEffectManager statusEffectManager)
	{
		CardData cardData = saveManager.GetAllGameData().FindCardDataByName(rewardInfo.dataKey);
		if (cardData == null)
		{
			Log.Error(LogGroups.Ink, "Could not find CardData for {0}", rewardInfo.dataKey);
			return rewardInfo.dataKey;
		}
		return cardData.GetName();
	}

	private static string GetUpgradeName(RewardInfo rewardInfo, SaveManager saveManager, StatusEffectManager statusEffectManager)
	{
		EnhancerData enhancerData = saveManager.GetAllGameData().FindEnhancerDataByName(rewardInfo.dataKey);
		if (enhancerData == null)
		{
			Log.Error(LogGroups.Ink, "Could not find EnhancerData for {0}", rewardInfo.dataKey);
			return rewardInfo.dataKey;
		}
		return enhancerData.GetName();
	}

	private static string GetSpecificRewardName(RewardInfo rewardInfo, SaveManager saveManager, StatusEffectManager statusEffectManager)
	{
		GrantableRewardData grantableRewardData = saveManager.GetAllGameData().FindRewardDataByName(rewardInfo.dataKey);
		if (grantableRewardData == null)
		{
			Log.Error(LogGroups.Ink, "Could not find RewardData for {0}", rewardInfo.dataKey);
			return rewardInfo.dataKey;
		}
		// Only these two reward subclasses supply a name; any other reward type logs an error and
		// falls back to the key.
		if (grantableRewardData is GrantUpgradedCachedCardRewardData grantUpgradedCachedCardRewardData)
		{
			return grantUpgradedCachedCardRewardData.GetCardState(saveManager).GetTitle();
		}
		if (grantableRewardData is BuildCardRewardData buildCardRewardData)
		{
			return buildCardRewardData.GetCardData().GetName();
		}
		Log.Error(LogGroups.Ink, "Could not supported name replacement for RewardData {0}", rewardInfo.dataKey);
		return rewardInfo.dataKey;
	}

	private static string GetCoinCount(RewardInfo rewardInfo, SaveManager saveManager, StatusEffectManager statusEffectManager)
	{
		// int.Parse throws on a non-integer key. The amount passes through GetAdjustedGoldAmount
		// before the localized coin template formats it.
		int value = int.Parse(rewardInfo.dataKey);
		value = saveManager.GetAdjustedGoldAmount(value, true);
		return STORY_REWARD_GETGOLD_TEMPLATE_ID.Localize(new LocalizedInteger(value));
	}

	private static string GetEmptyString(RewardInfo rewardInfo, SaveManager saveManager, StatusEffectManager statusEffectManager)
	{
		// An empty replacement deletes DeckReward placeholders from the shown text.
		return string.Empty;
	}
}
