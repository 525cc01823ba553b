/// <summary>
/// Holds the property keys attached to analytics events as string constants whose values match
/// their field names. Some keys describe the run and player context, such as version, platform,
/// run, class, ascension, covenants and DLCs. Others describe a single choice. Numbered keys give
/// fixed slots for the options offered, beside one key for the option chosen.
/// </summary>
public static class AnalyticsPropertyNames
{
	public const string GameVersion = "GameVersion";

	public const string Platform = "Platform";

	public const string RunID = "RunID";

	public const string RunType = "RunType";

	public const string Class = "Class";

	public const string SubClass = "SubClass";

	public const string ClassLevel = "ClassLevel";

	public const string SubClassLevel = "SubClassLevel";

	public const string ClassChampionId = "ClassChampionId";

	public const string SubClassChampionId = "SubClassChampionId";

	public const string BattleIndex = "BattleIndex";

	public const string AscensionLevel = "AscensionLevel";

	public const string Covenants = "Covenants";

	public const string Mutators = "Mutators";

	public const string EnabledDlcs = "EnabledDlcs";

	public const string HP = "HP";

	public const string Score = "Score";

	public const string ReasonEnded = "ReasonEnded";

	public const string BattleName = "BattleName";

	public const string RunTime = "RunTime";

	public const string InBattle = "InBattle";

	public const string BattleBossVariant = "BattleBossVariant";

	public const string TrialName = "TrialName";

	public const string TrialEnabled = "TrialEnabled";

	public const string CrystalCount = "CrystalCount";

	public const string BattleTime = "BattleTime";

	public const string CardChosen = "CardChosen";

	/// <summary>
	/// Card1 to Card3 give three fixed slots for offered cards, recorded next to CardChosen.
	/// </summary>
	public const string Card1 = "Card1";

	public const string Card2 = "Card2";

	public const string Card3 = "Card3";

	public const string UpgradeChosen = "UpgradeChosen";

	/// <summary>
	/// Two fixed slots for offered upgrades, next to UpgradeChosen.
	/// </summary>
	public const string Upgrade1 = "Upgrade1";

	public const string Upgrade2 = "Upgrade2";

	public const string CardPurged = "CardPurged";

	public const string CardDuplicated = "CardDuplicated";

	public const string HealthRewardDetail = "HealthRewardDetail";

	public const string BlessingChosen = "BlessingChosen";

	/// <summary>
	/// Three fixed slots for offered blessings, next to BlessingChosen.
	/// </summary>
	public const string Blessing1 = "Blessing1";

	public const string Blessing2 = "Blessing2";

	public const string Blessing3 = "Blessing3";

	public const string CardUpgraded = "CardUpgraded";

	public const string Upgrade = "Upgrade";

	public const string TypeBought = "TypeBought";

	public const string PricePayed = "PricePayed";

	public const string ObtainedCrystals = "ObtainedCrystals";

	public const string NumTimesBought = "NumTimesBought";

	public const string ItemBought = "ItemBought";

	public const string MapChoiceChosen = "MapChoiceChosen";

	/// <summary>
	/// Each map branch, left and right, gets four reward slots, eight keys in all, next to
	/// MapChoiceChosen.
	/// </summary>
	public const string LeftMapChoiceReward1 = "LeftMapChoiceReward1";

	public const string LeftMapChoiceReward2 = "LeftMapChoiceReward2";

	public const string LeftMapChoiceReward3 = "LeftMapChoiceReward3";

	public const string LeftMapChoiceReward4 = "LeftMapChoiceReward4";

	public const string RightMapChoiceReward1 = "RightMapChoiceReward1";

	public const string RightMapChoiceReward2 = "RightMapChoiceReward2";

	public const string RightMapChoiceReward3 = "RightMapChoiceReward3";

	public const string RightMapChoiceReward4 = "RightMapChoiceReward4";

	public const string StoryEvent = "StoryEvent";

	public const string ChoiceText = "ChoiceText";

	public const string Deck = "Deck";

	public const string Blessings = "Blessings";

	public const string CovenantUnlocked = "CovenantUnlocked";

	public const string ClassUnlocked = "ClassUnlocked";

	public const string ClassLeveled = "ClassLeveled";

	public const string NewClassLevel = "NewClassLevel";

	public const string Amount = "Amount";
}
