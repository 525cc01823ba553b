using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

using LansaLix;
using Malee;

#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public sealed class SpawnPatternData
{
    #region Serialized Data
    public enum BossType
    {
        None,
        OuterTrainBoss,
        HellforgedBoss
    }

    public enum SpecialCharacterType
    {
        Treasure,
        Traitor
    }

    [SerializeField] private bool isLoopingScenario;
    [SerializeField] private bool forceCrystalVariant;
    [SerializeField] private BossType bossType = BossType.None;
    [SerializeField, FormerlySerializedAs("finalBossCharacter"), FormerlySerializedAs("outerTrainBossCharacter")] private CharacterData bossCharacter;
    [SerializeField, FormerlySerializedAs("harderOuterTrainBossCharacter")] private CharacterData hardBossCharacter;

    [SerializeField, Reorderable(null, "Spawn Group Wave", null)]
    private SpawnGroupPoolsDataList spawnGroupWaves = new SpawnGroupPoolsDataList();
    [Serializable]
    public class SpawnGroupPoolsDataList : ReorderableArray<SpawnGroupPoolData> { }
    #endregion

    [NonSerialized] private Dictionary<int, SpawnGroupData> groupIndexToGroupData = new Dictionary<int, SpawnGroupData>();

    public void ResetState()
    {
        groupIndexToGroupData.Clear();
        specialCharacters.Clear();
        numSpecialCharactersToSpawn.Clear();
        numSpecialCharactersSpawned.Clear();
    }

    public const int InfiniteLoopingGroupCount = -1;
    public int GetNumGroups(bool getTrueCount = false)
    {
        if (getTrueCount)
        {
            return this.spawnGroupWaves.Length;
        }
        else if (this.isLoopingScenario)
        {
            return SpawnPatternData.InfiniteLoopingGroupCount;
        }

        return this.spawnGroupWaves.Length;
    }

    public SpawnGroupData GetGroup(int groupIndex)
    {
        if (groupIndexToGroupData.ContainsKey(groupIndex) == false)
        {
            groupIndexToGroupData[groupIndex] = this.spawnGroupWaves[groupIndex % GetNumGroups(true)].GetRandomGroup();
        }

        return groupIndexToGroupData[groupIndex];
    }

    [NonSerialized] private Dictionary<SpecialCharacterType, CharacterData[]> specialCharacters = new Dictionary<SpecialCharacterType, CharacterData[]>();
    [NonSerialized] private Dictionary<SpecialCharacterType, int> numSpecialCharactersToSpawn = new Dictionary<SpecialCharacterType, int>();
    [NonSerialized] private Dictionary<SpecialCharacterType, int> numSpecialCharactersSpawned = new Dictionary<SpecialCharacterType, int>();

    public CharacterData GetRandomSpecialCharacter(SpecialCharacterType characterType)
    {
        var characters = specialCharacters[characterType];
        if (characters != null)
        {
            int characterIndex = RandomManager.Range(0, characters.Length, RngId.Spawning);

            numSpecialCharactersSpawned[characterType]++;

            return characters[characterIndex];
        }

        return null;
    }

    public bool HasSpecialCharacter(SpecialCharacterType characterType)
    {
        return specialCharacters[characterType] != null && specialCharacters[characterType].Length > 0 && numSpecialCharactersToSpawn[characterType] > numSpecialCharactersSpawned[characterType];
    }

    public void SetSpecialCharacters(SpecialCharacterType characterType, CharacterData[] setCharacters, int numToSpawn)
    {
        specialCharacters[characterType] = setCharacters;

        if (specialCharacters[characterType] == null || specialCharacters[characterType].Length == 0)
        {
            numToSpawn = 0;
        }

        numSpecialCharactersToSpawn[characterType] = Mathf.Max(0, numToSpawn);
        numSpecialCharactersSpawned[characterType] = 0;
    }

    public bool GetIsLoopingScenario()
    {
        return this.isLoopingScenario;
    }

    public BossType GetBossType()
    {
        return this.bossType;
    }
    public bool IsOuterTrainBoss()
    {
        return this.bossType != BossType.None;
    }

    public CharacterData GetOuterTrainBossCharacter(bool hardBossEnabled = false)
    {
        if (hardBossEnabled && this.hardBossCharacter != null)
        {
            return this.hardBossCharacter;
        }

        return this.bossCharacter;
    }

    public bool GetIncreaseHellforgedVariantSize()
    {
        return !this.forceCrystalVariant;
    }

    [SerializeField]  private List<CharacterData> bossCharactersPerFloor = new List<CharacterData>();
    public List<CharacterData> GetBossCharactersPerFloor()
    {
        return this.bossCharactersPerFloor;
    }


    public void CollectReferencedCharacters(ICollection<CharacterData> collected)
    {
        foreach (var waveData in spawnGroupWaves)
        {
            waveData.CollectReferencedCharacters(collected);
        }

        if (this.bossCharacter != null)
        {
            collected.Add(this.bossCharacter);
        }

        if (this.hardBossCharacter != null)
        {
            collected.Add(this.hardBossCharacter);
        }

        foreach (var bossCharacter in this.bossCharactersPerFloor)
        {
            collected.Add(bossCharacter);
        }

        // hellforged variants
        var collectedNewVariants = new List<CharacterData>();
        foreach (var characterData in collected)
        {
            characterData.AddSpawnedCharacterData(collectedNewVariants);

            // hellforged variants
            if (characterData.GetHellforgedCrystalsVariantStats(out int _, out CharacterData variantData))
            {
                collectedNewVariants.Add(variantData);
            }
        }

        for (int i = 0; i < collectedNewVariants.Count; ++i)
        {
            if (collectedNewVariants[i] != null)
            {
                collected.Add(collectedNewVariants[i]);
            }
        }
    }

    // for hellforged variants
    private List<List<CharacterDataWrapper>> hellforgedWorkingSet = new List<List<CharacterDataWrapper>>();

    private List<CharacterDataWrapper> hellforgedVariantList = new List<CharacterDataWrapper>();
    private int hellforgedVariantIndex;
    public void SetHellforgedVariants(SaveManager saveManager)
    {
        this.hellforgedVariantIndex = 0;

        this.hellforgedVariantList.Clear();
        this.hellforgedWorkingSet.Clear();

        bool useHellforgedVariants = saveManager.IsDlcEnabledForCurrentRun(DLC.Hellforged);

        if (useHellforgedVariants == false)
        {
            return;
        }

        // first sort them into individual buckets
        int availableVariantCount = 0;
        for (int i = 0; i < GetNumGroups(true); ++i)
        {
            this.hellforgedWorkingSet.Add(new List<CharacterDataWrapper>());

            var groupData = GetGroup(i);

            var characterList = groupData.GetCharacters(saveManager.GetCovenants(), null);

            if (groupData.HasBossCharacter())
            {
                continue;
            }

            for (int j = characterList.Count - 1; j >= 0; j--)
            {
                this.hellforgedWorkingSet[i].Add(new CharacterDataWrapper(availableVariantCount, characterList[j]));
                availableVariantCount++;
            }

            this.hellforgedWorkingSet[i].Shuffle(RngId.HellforgedShardEnemy);
        }

        // then pull them out randomly so they alternate the groups for a nice mix
        this.hellforgedVariantIndex = 0;
        this.hellforgedWorkingSet.Shuffle(RngId.HellforgedShardEnemy);
        int index = 0;
        while (availableVariantCount > 0)
        {
            var sortedSet = hellforgedWorkingSet[index % hellforgedWorkingSet.Count];
            if (sortedSet.Count > 0)
            {
                this.hellforgedVariantList.Add(sortedSet[0]);
                sortedSet.RemoveAt(0);
                availableVariantCount--;
            }
            index++;
        }
        this.hellforgedWorkingSet.Clear();
        
        var saveData = saveManager.GetDlcSaveData<HellforgedSaveData>(DLC.Hellforged);
        saveData?.ResetConsumedCrystals();

        // need the variant for each character and then some boss lookups
        foreach (var charWrapper in this.hellforgedVariantList)
        {
            var charData = charWrapper.data;
            if (charData != null)
            {
                if (charData.GetHellforgedCrystalsVariantStats(out int crystalCost, out CharacterData variantData))
                {
                    charWrapper.useVariant = forceCrystalVariant || (saveData?.ConsumeCrystalsIfPossible(crystalCost) == true);
                }
            }
        }

        // sorted back to their original index so they spawn in order and using the forced variant odds
        this.hellforgedVariantList.Sort((a, b) => a.index.CompareTo(b.index));
    }

    public bool GetHellforgedVariant(CharacterData sourceData, out CharacterData variantData)
    {
        variantData = null;

        if (hellforgedVariantIndex >= hellforgedVariantList.Count)
        {
            return false;
        }

        if (this.hellforgedVariantList[this.hellforgedVariantIndex].useVariant)
        {
            sourceData?.GetHellforgedCrystalsVariantStats(out int _, out variantData);
        }

        this.hellforgedVariantIndex++;

        return variantData != null;
    }

    public void ResetLoopingPattern()
    {
        this.hellforgedVariantIndex = 0;
    }

    private sealed class CharacterDataWrapper
    {
        public int index;
        public CharacterData data;

        public bool useVariant = false;

        public CharacterDataWrapper(int index, CharacterData data)
        {
            this.index = index;
            this.data = data;
        }
    }
}
