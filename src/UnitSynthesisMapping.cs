/*
 * Maps unit characters to the card upgrade each unit synthesizes into. An editor context-menu
 * command rebuilds the serialized list from all game data. At runtime the list is turned into a
 * dictionary lazily, on the first lookup. Looking up a unit that is not in the list logs a warning
 * and returns null.
 */
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

[CreateAssetMenu(fileName = "UnitSynthesisMapping", menuName = "Hades/UnitSynthesisMapping", order = 2114)]
public sealed class UnitSynthesisMapping : GameData
{
    [SerializeField] private AllGameData allGameData;
    [SerializeField] private List<MappingEntry> editorMappings = new List<MappingEntry>();

    private Dictionary<CharacterData, CardUpgradeData> _dictionaryMapping;

    [ContextMenu("Collect Mapping Data")]
    private void CollectMappingData()
    {
        // Rebuilding from scratch discards any hand-edited entries.
        editorMappings.Clear();

        // Generate a blank mapping for each non-archived, Unit spawning card.
        foreach (CardData cardData in allGameData.GetAllCardData())
        {
            if (cardData.IsArchived) continue;
            if (!cardData.IsSpawnerCard()) continue;
            CharacterData unit = cardData.GetSpawnCharacterData();
            // Champion units get no entry.
            if (unit.IsChampion()) continue;
            editorMappings.Add(new MappingEntry(unit, null));
        }

        // Sort the collected mappings to our suggested output, alphabetically by Unit name.
        editorMappings.Sort((a, b) => { return a.character.name.CompareTo(b.character.name); });

        // Populate the card upgrade data of those mappings.
        foreach (CardUpgradeData cardUpgradeData in allGameData.GetAllCardUpgradeData())
        {
            if (!cardUpgradeData.IsUnitSynthesisUpgrade()) continue;
            // Upgrades whose source unit has no entry stay unmatched; if two upgrades share a
            // source unit, the later one wins.
            foreach (MappingEntry mapping in editorMappings)
            {
                if (mapping.character == cardUpgradeData.GetSourceSynthesisUnit())
                {
                    mapping.cardUpgrade = cardUpgradeData;
                }
            }

            // Runs for every synthesis upgrade, whether or not it matched an entry.
            cardUpgradeData.InternalSetLinkedPactDuplicateRarity(CollectableRarity.Rare);
        }
    }

    public bool InitializeDictionary()
    {
        // The dictionary is built once; later calls return true without rechecking for duplicates.
        if (_dictionaryMapping != null) return true;
        _dictionaryMapping = new Dictionary<CharacterData, CardUpgradeData>(editorMappings.Count);
        bool allUnique = true;
        foreach (var mapping in editorMappings)
        {
            var unit = mapping.character;
            var upgrade = mapping.cardUpgrade;
            // A duplicate unit is logged and skipped; the first entry for that unit is kept.
            if (_dictionaryMapping.ContainsKey(unit))
            {
                Log.Error(LogGroups.Tools,
                    "Duplicate unit synthesis data for " + unit + ". Keeping the first entry.");
                allUnique = false;
                continue;
            }

            _dictionaryMapping.Add(unit, upgrade);
        }

        return allUnique;
    }

    public CardUpgradeData GetUpgradeData(CharacterData characterData)
    {
        // Ensures the dictionary exists; the duplicate check's result is not needed here.
        InitializeDictionary();
        CardUpgradeData upgradeData;
        // An entry whose upgrade is null is still found, so it returns null without the warning.
        if (_dictionaryMapping.TryGetValue(characterData, out upgradeData))
        {
            return upgradeData;
        }

        Log.Warning(LogGroups.Tools, "Could not find " + characterData.GetNameEnglish() + " in UnitSynthesisMapping");
        return null;
    }

    [System.Serializable]
    private sealed class MappingEntry
    {
        public CharacterData character;
        public CardUpgradeData cardUpgrade;

        public MappingEntry(CharacterData character, CardUpgradeData cardUpgrade)
        {
            this.character = character;
            this.cardUpgrade = cardUpgrade;
        }
    }
}
