/*
 * Turns an event name plus a loose AnalyticsProps bag into a typed event object. Generate switches
 * on the name and passes the bag to one builder per event. Each builder creates a fresh properties
 * object and fills the shared run fields through SetCommonProperties, used by every event except
 * GameBoot. The two battle events also get battle fields through SetBattleProperties, and every
 * builder then adds its own keys and wraps the result in the matching event class. Keys read
 * through the indexer are treated as present, keys read through TryGetValue are optional, and
 * string lists are copied with blank entries dropped. The factory keeps no state.
 */
using LansaLix.Analytics;
using System.Collections.Generic;

public class AnalyticsEventFactoryPostHog : IAnalyticsEventFactory
{
	public IAnalyticsEvent Generate(string eventName, AnalyticsProps properties)
	{
		switch (eventName)
		{
			case "GameBoot":
				return GetGameBootEvent(properties);
			case "RunStart":
				return GetRunStartEvent(properties);
			case "RunEnd":
				return GetRunEndEvent(properties);
			case "BattleStart":
				return GetBattleStartEvent(properties);
			case "BattleEnd":
				return GetBattleEndEvent(properties);
			case "CardPick":
				return GetCardPickEvent(properties);
			case "ChampionUpgrade":
				return GetChampionUpgradeEvent(properties);
			case "PurgeCard":
				return GetPurgeCardEvent(properties);
			case "CardDuplication":
				return GetCardDuplicationEvent(properties);
			case "HealthPick":
				return GetHealthPickEvent(properties);
			case "BlessingPick":
				return GetBlessingPickEvent(properties);
			case "CardUpgrade":
				return GetCardUpgradeEvent(properties);
			case "MerchantPurchase":
				return GetMerchantPurchaseEvent(properties);
			case "MapChoice":
				return GetMapChoiceEvent(properties);
			case "StoryEventStart":
				return GetStoryEventStartEvent(properties);
			case "StoryChoice":
				return GetStoryChoiceEvent(properties);
			case "CovenantUnlock":
				return GetCovenantUnlockEvent(properties);
			case "ClassUnlock":
				return GetClassUnlockEvent(properties);
			case "ClassLevelUp":
				return GetClassLevelUpEvent(properties);
			case "GoldPactPick":
				return GetGoldPactPickEvent(properties);
			case "BlessingPactPick":
				return GetBlessingPactPickEvent(properties);
			case "SynthesisPurgeCard":
				return GetSynthesisPurgeCardEvent(properties);
			// An unrecognised name yields null rather than an exception, so a caller that uses the
			// result needs a null check first.
			default:
				return null;
		}
	}

	private AnalyticsEventGameBoot GetGameBootEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesGameBoot analyticsProperties = new AnalyticsPropertiesGameBoot();

		// GameBoot is the only builder that skips SetCommonProperties, so Platform is the only
		// value it takes from the bag.
		properties["Platform"].AsString(out analyticsProperties.Platform);

		return new AnalyticsEventGameBoot(analyticsProperties);
	}
	private AnalyticsEventRunStart GetRunStartEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesRunStart analyticsProperties = new AnalyticsPropertiesRunStart();
		// Passing each builder's properties object here compiles only because every such type is
		// assignable to AnalyticsPropertiesCommon.
		SetCommonProperties(properties, analyticsProperties);
		// This empty list is only a placeholder: AsList assigns through its out parameter, so what
		// the local holds afterwards comes from the bag entry.
		List<AnalyticsValue> analyticsValues = new List<AnalyticsValue>();
		properties["Covenants"].AsList(out analyticsValues);
		// Covenants gets a new list of its own, filled value by value, so it shares no storage
		// with the bag's list.
		analyticsProperties.Covenants = new List<string>();
		foreach (AnalyticsValue analyticValue in analyticsValues)
		{
			string valueAsString;
			analyticValue.AsString(out valueAsString);
			// Null, empty and whitespace-only strings are dropped while the rest keep their order,
			// so bag values "A", " ", "B" give Covenants ["A", "B"].
			if (!string.IsNullOrWhiteSpace(valueAsString))
			{
				analyticsProperties.Covenants.Add(valueAsString);
			}
		}
		// The same local is reused for the second list; AsList overwrites it, and Covenants is
		// unaffected because it already holds its copied strings.
		properties["Mutators"].AsList(out analyticsValues);
		analyticsProperties.Mutators = new List<string>();
		foreach (AnalyticsValue analyticValue in analyticsValues)
		{
			string valueAsString;
			analyticValue.AsString(out valueAsString);
			if (!string.IsNullOrWhiteSpace(valueAsString))
			{
				analyticsProperties.Mutators.Add(valueAsString);
			}
		}
		return new AnalyticsEventRunStart(analyticsProperties);
	}
	private AnalyticsEventRunEnd GetRunEndEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesRunEnd analyticsProperties = new AnalyticsPropertiesRunEnd();
		SetCommonProperties(properties, analyticsProperties);

		// These scalar keys are read through the indexer with no presence check; what happens for
		// a missing key is up to the AnalyticsProps indexer.
		properties["HP"].AsInt(out analyticsProperties.HP);
		properties["Score"].AsInt(out analyticsProperties.Score);
		properties["ReasonEnded"].AsString(out analyticsProperties.ReasonEnded);
		properties["BattleName"].AsString(out analyticsProperties.BattleName);
		properties["RunTime"].AsDouble(out analyticsProperties.RunTime);
		properties["InBattle"].AsBool(out analyticsProperties.InBattle);
		properties["CrystalCount"].AsInt(out analyticsProperties.CrystalCount);

		List<AnalyticsValue> analyticsValues = new List<AnalyticsValue>();
		// Deck and Blessings use the same copy-and-filter pattern as the lists in
		// GetRunStartEvent, each into a fresh list.
		properties["Deck"].AsList(out analyticsValues);
		analyticsProperties.Deck = new List<string>();
		foreach (AnalyticsValue analyticValue in analyticsValues)
		{
			string valueAsString;
			analyticValue.AsString(out valueAsString);
			if (!string.IsNullOrWhiteSpace(valueAsString))
			{
				analyticsProperties.Deck.Add(valueAsString);
			}
		}
		properties["Blessings"].AsList(out analyticsValues);
		analyticsProperties.Blessings = new List<string>();
		foreach (AnalyticsValue analyticValue in analyticsValues)
		{
			string valueAsString;
			analyticValue.AsString(out valueAsString);
			if (!string.IsNullOrWhiteSpace(valueAsString))
			{
				analyticsProperties.Blessings.Add(valueAsString);
			}
		}

		return new AnalyticsEventRunEnd(analyticsProperties);
	}
	private AnalyticsEventBattleStart GetBattleStartEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesBattle analyticsProperties = new AnalyticsPropertiesBattle();
		SetCommonProperties(properties, analyticsProperties);
		// SetBattleProperties runs after SetCommonProperties; the two write disjoint fields, so
		// swapping their order would not change the result.
		SetBattleProperties(properties, analyticsProperties);

		return new AnalyticsEventBattleStart(analyticsProperties);
	}
	private AnalyticsEventBattleEnd GetBattleEndEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesBattleEnd analyticsProperties = new AnalyticsPropertiesBattleEnd();
		SetCommonProperties(properties, analyticsProperties);
		SetBattleProperties(properties, analyticsProperties);

		// Handing an AnalyticsPropertiesBattleEnd to SetBattleProperties compiles only because it
		// is assignable to AnalyticsPropertiesBattle; ReasonEnded and BattleTime are the end-only
		// additions.
		properties["ReasonEnded"].AsString(out analyticsProperties.ReasonEnded);
		properties["BattleTime"].AsDouble(out analyticsProperties.BattleTime);

		return new AnalyticsEventBattleEnd(analyticsProperties);
	}
	private AnalyticsEventCardPick GetCardPickEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesCardPick analyticsProperties = new AnalyticsPropertiesCardPick();
		SetCommonProperties(properties, analyticsProperties);

		properties["CardChosen"].AsString(out analyticsProperties.CardChosen);
		AnalyticsValue analyticsValue;
		// The offered cards are optional: each one is assigned only when its key exists. If only
		// Card1 and Card2 are supplied, Card3 keeps the value the new properties object started
		// with. CardChosen, above, is read unconditionally.
		if (properties.TryGetValue("Card1", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.Card1);
		}
		if (properties.TryGetValue("Card2", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.Card2);
		}
		if (properties.TryGetValue("Card3", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.Card3);
		}

		return new AnalyticsEventCardPick(analyticsProperties);
	}
	private AnalyticsEventChampionUpgrade GetChampionUpgradeEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesChampionUpgrade analyticsProperties = new AnalyticsPropertiesChampionUpgrade();
		SetCommonProperties(properties, analyticsProperties);

		// UpgradeChosen is required, while Upgrade1 and Upgrade2 are optional and follow the same
		// TryGetValue pattern as the card picks.
		properties["UpgradeChosen"].AsString(out analyticsProperties.UpgradeChosen);
		AnalyticsValue analyticsValue;
		if (properties.TryGetValue("Upgrade1", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.Upgrade1);
		}
		if (properties.TryGetValue("Upgrade2", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.Upgrade2);
		}

		return new AnalyticsEventChampionUpgrade(analyticsProperties);
	}
	private AnalyticsEventPurgeCard GetPurgeCardEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesPurgeCard analyticsProperties = new AnalyticsPropertiesPurgeCard();
		SetCommonProperties(properties, analyticsProperties);

		// Reads the same key as GetSynthesisPurgeCardEvent; the two builders differ only in which
		// properties and event classes they produce.
		properties["CardPurged"].AsString(out analyticsProperties.CardPurged);

		return new AnalyticsEventPurgeCard(analyticsProperties);
	}
	private AnalyticsEventCardDuplication GetCardDuplicationEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesCardDuplication analyticsProperties = new AnalyticsPropertiesCardDuplication();
		SetCommonProperties(properties, analyticsProperties);

		properties["CardDuplicated"].AsString(out analyticsProperties.CardDuplicated);

		return new AnalyticsEventCardDuplication(analyticsProperties);
	}
	private AnalyticsEventHealthPick GetHealthPickEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesHealthPick analyticsProperties = new AnalyticsPropertiesHealthPick();
		SetCommonProperties(properties, analyticsProperties);

		properties["HealthRewardDetail"].AsString(out analyticsProperties.HealthRewardDetail);

		return new AnalyticsEventHealthPick(analyticsProperties);
	}
	private AnalyticsEventBlessingPick GetBlessingPickEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesBlessingPick analyticsProperties = new AnalyticsPropertiesBlessingPick();
		SetCommonProperties(properties, analyticsProperties);

		properties["BlessingChosen"].AsString(out analyticsProperties.BlessingChosen);
		AnalyticsValue analyticsValue;
		if (properties.TryGetValue("Blessing1", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.Blessing1);
		}
		if (properties.TryGetValue("Blessing2", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.Blessing2);
		}
		if (properties.TryGetValue("Blessing3", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.Blessing3);
		}

		return new AnalyticsEventBlessingPick(analyticsProperties);
	}
	private AnalyticsEventCardUpgrade GetCardUpgradeEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesCardUpgrade analyticsProperties = new AnalyticsPropertiesCardUpgrade();
		SetCommonProperties(properties, analyticsProperties);

		properties["CardUpgraded"].AsString(out analyticsProperties.CardUpgraded);
		properties["Upgrade"].AsString(out analyticsProperties.Upgrade);

		return new AnalyticsEventCardUpgrade(analyticsProperties);
	}
	private AnalyticsEventMerchantPurchase GetMerchantPurchaseEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesMerchantPurchase analyticsProperties = new AnalyticsPropertiesMerchantPurchase();
		SetCommonProperties(properties, analyticsProperties);

		// Required and optional keys are interleaved here: TypeBought, NumTimesBought and
		// ItemBought go through the indexer, while PricePayed, ObtainedCrystals and CardUpgraded
		// are read only when present.
		properties["TypeBought"].AsString(out analyticsProperties.TypeBought);
		AnalyticsValue analyticsValue;
		// The lookup uses the exact string "PricePayed", so the sender must supply that same key
		// or the field is skipped.
		if (properties.TryGetValue("PricePayed", out analyticsValue))
		{
			analyticsValue.AsInt(out analyticsProperties.PricePayed);
		}
		if (properties.TryGetValue("ObtainedCrystals", out analyticsValue))
		{
			analyticsValue.AsInt(out analyticsProperties.ObtainedCrystals);
		}
		properties["NumTimesBought"].AsInt(out analyticsProperties.NumTimesBought);
		properties["ItemBought"].AsString(out analyticsProperties.ItemBought);
		if (properties.TryGetValue("CardUpgraded", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.CardUpgraded);
		}

		return new AnalyticsEventMerchantPurchase(analyticsProperties);
	}
	private AnalyticsEventMapChoice GetMapChoiceEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesMapChoice analyticsProperties = new AnalyticsPropertiesMapChoice();
		SetCommonProperties(properties, analyticsProperties);

		properties["MapChoiceChosen"].AsString(out analyticsProperties.MapChoiceChosen);
		AnalyticsValue analyticsValue;
		// Up to four rewards per side are read, left side first. Each slot is optional and
		// independent, so if Reward2 is missing while Reward3 is present, the gap is left in
		// place.
		if (properties.TryGetValue("LeftMapChoiceReward1", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.LeftMapChoiceReward1);
		}
		if (properties.TryGetValue("LeftMapChoiceReward2", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.LeftMapChoiceReward2);
		}
		if (properties.TryGetValue("LeftMapChoiceReward3", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.LeftMapChoiceReward3);
		}
		if (properties.TryGetValue("LeftMapChoiceReward4", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.LeftMapChoiceReward4);
		}

		if (properties.TryGetValue("RightMapChoiceReward1", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.RightMapChoiceReward1);
		}
		if (properties.TryGetValue("RightMapChoiceReward2", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.RightMapChoiceReward2);
		}
		if (properties.TryGetValue("RightMapChoiceReward3", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.RightMapChoiceReward3);
		}
		if (properties.TryGetValue("RightMapChoiceReward4", out analyticsValue))
		{
			analyticsValue.AsString(out analyticsProperties.RightMapChoiceReward4);
		}

		return new AnalyticsEventMapChoice(analyticsProperties);
	}
	private AnalyticsEventStoryEventStart GetStoryEventStartEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesStoryEventStart analyticsProperties = new AnalyticsPropertiesStoryEventStart();
		SetCommonProperties(properties, analyticsProperties);

		properties["StoryEvent"].AsString(out analyticsProperties.StoryEvent);

		return new AnalyticsEventStoryEventStart(analyticsProperties);
	}
	private AnalyticsEventStoryChoice GetStoryChoiceEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesStoryChoice analyticsProperties = new AnalyticsPropertiesStoryChoice();
		SetCommonProperties(properties, analyticsProperties);

		// Reads the same StoryEvent key as GetStoryEventStartEvent, plus ChoiceText.
		properties["StoryEvent"].AsString(out analyticsProperties.StoryEvent);
		properties["ChoiceText"].AsString(out analyticsProperties.ChoiceText);

		return new AnalyticsEventStoryChoice(analyticsProperties);
	}
	private AnalyticsEventCovenantUnlock GetCovenantUnlockEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesCovenantUnlock analyticsProperties = new AnalyticsPropertiesCovenantUnlock();
		SetCommonProperties(properties, analyticsProperties);

		// CovenantUnlocked is read as an int, unlike ClassUnlocked in the next builder, which is
		// read as a string.
		properties["CovenantUnlocked"].AsInt(out analyticsProperties.CovenantUnlocked);

		return new AnalyticsEventCovenantUnlock(analyticsProperties);
	}
	private AnalyticsEventClassUnlock GetClassUnlockEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesClassUnlock analyticsProperties = new AnalyticsPropertiesClassUnlock();
		SetCommonProperties(properties, analyticsProperties);

		properties["ClassUnlocked"].AsString(out analyticsProperties.ClassUnlocked);

		return new AnalyticsEventClassUnlock(analyticsProperties);
	}
	private AnalyticsEventClassLevelUp GetClassLevelUpEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesClassLevelUp analyticsProperties = new AnalyticsPropertiesClassLevelUp();
		SetCommonProperties(properties, analyticsProperties);

		// NewClassLevel comes from its own key and is separate from the ClassLevel that
		// SetCommonProperties has already read.
		properties["ClassLeveled"].AsString(out analyticsProperties.ClassLeveled);
		properties["NewClassLevel"].AsInt(out analyticsProperties.NewClassLevel);

		return new AnalyticsEventClassLevelUp(analyticsProperties);
	}
	private AnalyticsEventGoldPactPick GetGoldPactPickEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesGoldPactPick analyticsProperties = new AnalyticsPropertiesGoldPactPick();
		SetCommonProperties(properties, analyticsProperties);

		// ObtainedCrystals is required here, whereas GetMerchantPurchaseEvent reads it only when
		// present.
		properties["Amount"].AsInt(out analyticsProperties.Amount);
		properties["ObtainedCrystals"].AsInt(out analyticsProperties.ObtainedCrystals);

		return new AnalyticsEventGoldPactPick(analyticsProperties);
	}
	private AnalyticsEventBlessingPactPick GetBlessingPactPickEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesBlessingPactPick analyticsProperties = new AnalyticsPropertiesBlessingPactPick();
		SetCommonProperties(properties, analyticsProperties);

		properties["ObtainedCrystals"].AsInt(out analyticsProperties.ObtainedCrystals);

		return new AnalyticsEventBlessingPactPick(analyticsProperties);
	}
	private AnalyticsEventSynthesisPurgeCard GetSynthesisPurgeCardEvent(AnalyticsProps properties)
	{
		AnalyticsPropertiesSynthesisPurgeCard analyticsProperties = new AnalyticsPropertiesSynthesisPurgeCard();
		SetCommonProperties(properties, analyticsProperties);

		properties["CardPurged"].AsString(out analyticsProperties.CardPurged);

		return new AnalyticsEventSynthesisPurgeCard(analyticsProperties);
	}

	/// <summary>
	/// Fills the run-wide fields that every builder except GameBoot needs. Its ten scalar keys are
	/// read through the indexer without presence checks, and then EnabledDlcs is copied with blank
	/// entries dropped.
	/// </summary>
	private void SetCommonProperties(AnalyticsProps properties, AnalyticsPropertiesCommon commonProperties)
	{
		properties["RunID"].AsString(out commonProperties.RunID);
		properties["RunType"].AsString(out commonProperties.RunType);
		properties["Class"].AsString(out commonProperties.Class);
		properties["SubClass"].AsString(out commonProperties.SubClass);
		properties["ClassLevel"].AsInt(out commonProperties.ClassLevel);
		properties["SubClassLevel"].AsInt(out commonProperties.SubClassLevel);
		// The bag keys end in Id but the fields end in Index; renaming either side has to keep
		// this pairing, because only these two lines link them.
		properties["ClassChampionId"].AsInt(out commonProperties.ClassChampionIndex);
		properties["SubClassChampionId"].AsInt(out commonProperties.SubClassChampionIndex);
		properties["BattleIndex"].AsInt(out commonProperties.BattleIndex);
		properties["AscensionLevel"].AsInt(out commonProperties.AscensionLevel);
		// As in the run builders, AsList replaces the placeholder, and EnabledDlcs is always a new
		// list, left empty when no non-blank value survives.
		List<AnalyticsValue> analyticsValues = new List<AnalyticsValue>();
		properties["EnabledDlcs"].AsList(out analyticsValues);
		commonProperties.EnabledDlcs = new List<string>();
		foreach (AnalyticsValue analyticValue in analyticsValues)
		{
			string valueAsString;
			analyticValue.AsString(out valueAsString);
			if (!string.IsNullOrWhiteSpace(valueAsString))
			{
				commonProperties.EnabledDlcs.Add(valueAsString);
			}
		}
	}
	/// <summary>
	/// Fills the battle fields for BattleStart and BattleEnd, the only two builders that call it.
	/// </summary>
	private void SetBattleProperties(AnalyticsProps properties, AnalyticsPropertiesBattle battleProperties)
	{
		properties["HP"].AsInt(out battleProperties.HP);
		properties["BattleName"].AsString(out battleProperties.BattleName);
		properties["BattleBossVariant"].AsString(out battleProperties.BattleBossVariant);
		properties["TrialName"].AsString(out battleProperties.TrialName);
		properties["TrialEnabled"].AsBool(out battleProperties.TrialEnabled);
		AnalyticsValue analyticsValue;
		// CrystalCount is optional for battle events, whereas GetRunEndEvent reads the same key
		// unconditionally.
		if (properties.TryGetValue("CrystalCount", out analyticsValue))
		{
			analyticsValue.AsInt(out battleProperties.CrystalCount);
		}
	}
}
