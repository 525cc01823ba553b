/*
 * Holds the authored data for one battle scenario as a Unity asset: spawn pattern, boss variant,
 * starting energy, treasure and traitor unit settings, trials and battle-intro content. Most
 * members are plain getters. A few mix asset fields with runtime save state, such as the displayed
 * enemy list, which puts the save's generated boss first. CollectReferencedCharacters and
 * CollectBattleIntroCharacters walk the nested data and add the CharacterData they find to a
 * collection the caller supplies.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

[CreateAssetMenu(fileName = "Scenario", menuName = "Hades/Scenario", order = 2301)]
public sealed class ScenarioData : GameData
{
	[Header("FTUE Card Draw Data")]
	[SerializeField]
	[Reorderable(null, "Card")]
	private FtueCardDrawDataList ftueCardDrawData = new FtueCardDrawDataList();

	[SerializeField]
	private SpawnPatternData spawnPattern;

	[Header("In-Train Boss Fields")]
	[SerializeField]
	private BossVariantSpawnData bossVariant;

	[Header("General Fields")]
	[SerializeField]
	private int startingEnergy;

	[SerializeField]
	private ScenarioDifficulty difficulty;

	[SerializeField]
	private Sprite bossIcon;

	[SerializeField]
	private Sprite bossPortrait;

	[SerializeField]
	private GameObject mapNodePrefab;

	/// <summary>
	/// Exposed as GetHeroBlessingData. ScenarioState copies it into the heroes' blessing list at
	/// scenario start.
	/// </summary>
	[SerializeField]
	private RelicData[] enemyBlessingData;

	[SerializeField]
	private string battleTrackNameData;

	[Header("Treasure Units")]
	[SerializeField]
	private int minTreasureUnits;

	[SerializeField]
	private int maxTreasureUnits;

	[SerializeField]
	private CharacterData[] treasureCharacterPool;

	[Header("Traitor Units")]
	[SerializeField]
	private int minTraitorUnits;

	[SerializeField]
	private int maxTraitorUnits;

	[SerializeField]
	private CharacterData[] traitorUnitsPool;

	[Header("Trial Data")]
	[SerializeField]
	private TrialDataList trials;

	[Header("Battle Info Content")]
	[SerializeField]
	[LocalizedTextKey(false)]
	private string battleNameKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string battleDescriptionKey;

	[SerializeField]
	private List<CharacterData> displayedEnemies;

	/// <summary>
	/// Returned as authored. GetDisplayedEnemies may put a generated boss in front of the enemy
	/// list, while this list is left unchanged.
	/// </summary>
	[SerializeField]
	private List<Vector2> displayedEnemyOffsets;

	[SerializeField]
	private string bossSpawnSFXCue;

	[SerializeField]
	private BackgroundData backgroundData;

	public SpawnPatternData GetSpawnPattern() => spawnPattern;

	public int GetStartingEnergy() => startingEnergy;

	public ScenarioDifficulty GetDifficulty() => difficulty;

	public Sprite GetBossIcon() => bossIcon;

	public Sprite GetBossPortrait() => bossPortrait;

	public GameObject GetMapNodePrefab() => mapNodePrefab;

	public string GetBattleTrackNameData() => battleTrackNameData;

	/// <summary>
	/// The key is localized on every call, so the text follows the current language.
	/// </summary>
	public string GetBattleName() => battleNameKey.Localize();

	public string GetBattleDescription() => battleDescriptionKey.Localize();

	/// <summary>
	/// Returns null unless the spawn pattern is an outer-train boss pattern. spawnPattern must be
	/// assigned, because it is dereferenced without a null check.
	/// </summary>
	public CharacterData GetOuterTrainBoss(bool hardBossEnabled) {
		if (!spawnPattern.IsOuterTrainBoss()) {
			return null;
		}

		return spawnPattern.GetOuterTrainBossCharacter(hardBossEnabled);
	}

	/// <summary>
	/// Builds a new list on each call, sized for one extra entry. Example: with three authored
	/// enemies and a generated boss in the save, the result has four entries, with the boss at
	/// index 0.
	/// </summary>
	public List<CharacterData> GetDisplayedEnemies(SaveManager saveManager) {
		List<CharacterData> displayedEnemies = new List<CharacterData>(this.displayedEnemies.Count + 1);

		CharacterData generatedBoss = saveManager.GetGeneratedBoss();
		if (generatedBoss != null) {
			displayedEnemies.Add(generatedBoss);
		}

		displayedEnemies.AddRange(this.displayedEnemies);

		return displayedEnemies;
	}

	public List<Vector2> GetDisplayedEnemyOffsets() => displayedEnemyOffsets;

	public string GetBossSpawnSFXCue() => bossSpawnSFXCue;

	public BackgroundData GetBackgroundData() => backgroundData;

	public RelicData[] GetHeroBlessingData() => enemyBlessingData;

	public int GetMinTreasureUnits() => minTreasureUnits;

	public int GetMaxTreasureUnits() => maxTreasureUnits;

	public CharacterData[] GetTreasureCharacterPool() => treasureCharacterPool;

	public int GetMinTraitorUnits() => minTraitorUnits;

	public int GetMaxTraitorUnits() => maxTraitorUnits;

	public CharacterData[] GetTraitorUnitsPool() => traitorUnitsPool;

	public TrialDataList GetTrialDataList() => trials;

	/// <summary>
	/// Returns a copy, so callers can change it without altering the asset.
	/// </summary>
	public List<CardData> GetFtueCardDrawData() => new List<CardData>(ftueCardDrawData);

	/// <summary>
	/// Null when no boss variant is assigned.
	/// </summary>
	public CharacterData GetBossAtIndex(int index) => bossVariant?.GetBossAtIndex(index);

	public CharacterData GenerateRandomBoss() => bossVariant?.GenerateRandomBoss(RngId.BossGeneration);

	/// <summary>
	/// Arrays and nested data are null-checked, but their elements and displayedEnemies are not.
	/// Whether duplicates collapse depends on the collection passed in: a HashSet keeps one of
	/// each, a List keeps every add.
	/// </summary>
	public void CollectReferencedCharacters(ICollection<CharacterData> collected) {
		spawnPattern?.CollectReferencedCharacters(collected);

		if (treasureCharacterPool != null) {
			foreach (CharacterData pooledCharacter in treasureCharacterPool) {
				collected.Add(pooledCharacter);
			}
		}

		if (traitorUnitsPool != null) {
			foreach (CharacterData pooledTraitor in traitorUnitsPool) {
				collected.Add(pooledTraitor);
			}
		}

		if (enemyBlessingData != null) {
			foreach (RelicData bless in enemyBlessingData) {
				bless.CollectReferencedCharacters(collected);
			}
		}

		if (trials != null) {
			foreach (TrialData trial in trials.TrialsData) {
				// Each trial contributes the characters referenced by its Sin relic.
				trial.Sin.CollectReferencedCharacters(collected);
			}
		}

		if (bossVariant != null) {
			bossVariant.CollectReferencedCharacters(collected);
		}

		foreach (CharacterData character in displayedEnemies) {
			collected.Add(character);
		}
	}

	/// <summary>
	/// Uses the save's generated boss through GetDisplayedEnemies. The save's harder-boss flag
	/// chooses which outer-train boss variant is added.
	/// </summary>
	public void CollectBattleIntroCharacters(ICollection<CharacterData> collected, SaveManager saveManager) {
		foreach (CharacterData character in GetDisplayedEnemies(saveManager)) {
			collected.Add(character);
		}

		var outerBoss = GetOuterTrainBoss(saveManager.GetSpecialCharacterEnabled(SpecialCharacterType.HarderOuterTrainBossCharacter));
		if (outerBoss != null) {
			collected.Add(outerBoss);
		}
	}

	/// <summary>
	/// Concrete subclass so that Unity can serialize the generic reorderable array.
	/// </summary>
	[System.Serializable]
    public class FtueCardDrawDataList : ReorderableArray<CardData>
    {
    }
}
