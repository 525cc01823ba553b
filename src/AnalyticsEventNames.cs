/// <summary>
/// Holds the event names sent to analytics as compile-time string constants, each value spelled
/// exactly like its field name. Callers that log an event use one shared spelling instead of typing
/// the literal. Because these are const, their values are copied into calling assemblies at compile
/// time, so changing a value needs those callers rebuilt.
/// </summary>
public static class AnalyticsEventNames
{
	public const string GameBoot = "GameBoot";

	public const string RunStart = "RunStart";

	public const string RunEnd = "RunEnd";

	public const string BattleStart = "BattleStart";

	public const string BattleEnd = "BattleEnd";

	public const string CardPick = "CardPick";

	public const string ChampionUpgrade = "ChampionUpgrade";

	public const string PurgeCard = "PurgeCard";

	public const string CardDuplication = "CardDuplication";

	public const string HealthPick = "HealthPick";

	public const string BlessingPick = "BlessingPick";

	public const string CardUpgrade = "CardUpgrade";

	public const string MerchantPurchase = "MerchantPurchase";

	public const string MapChoice = "MapChoice";

	public const string StoryEventStart = "StoryEventStart";

	public const string StoryChoice = "StoryChoice";

	public const string CovenantUnlock = "CovenantUnlock";

	public const string ClassUnlock = "ClassUnlock";

	public const string ClassLevelUp = "ClassLevelUp";

	public const string GoldPactPick = "GoldPactPick";

	public const string BlessingPactPick = "BlessingPactPick";

	public const string SynthesisPurgeCard = "SynthesisPurgeCard";
}
