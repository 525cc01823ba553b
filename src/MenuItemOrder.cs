/// <summary>
/// Integer ordering values for menu items, with one enum per menu. Each group opens with a Divider
/// at a round value, and each group's divider is 100 above the previous one. Members after a
/// divider count up by one from it: CardData is 2001 and CardPool is 2002. A group keeps its values
/// apart from the next group only while it has fewer than 100 members after its divider.
/// </summary>
public static class MenuItemOrder
{
    public enum CreateHades
    {
        /// <summary>
        /// Ten card entries, 2001 to 2010.
        /// </summary>
        Divider1 = 2000,
        CardData,
        CardPool,
        CardPull,
        CardUpgrade,
        CardUpgradeTree,
        CardDesigner,
        CardSetBuilder,
        TooltipDesigner,
        CardSound,
        RandomChampionPool,

        /// <summary>
        /// Fourteen entries, 2101 to 2114.
        /// </summary>
        Divider2 = 2100,
        ClassData,
        CharacterData,
        ChampionData,
        RewardNodeData,
        MerchantData,
        MerchantCharacterData,
        StoryEventData,
        StoryEventPoolData,
        StoryCharacterData,
        RandomMapDataContainer,
        CharacterChatter,
        CharacterSound,
        SubtypeManager,
        UnitSynthesisMapping,

        /// <summary>
        /// Twelve entries, 2201 to 2212.
        /// </summary>
        Divider3 = 2200,
        RelicData,
        CollectableRelicData,
        SinsData,
        CovenantData,
        MutatorData,
        EnhancerData,
        RelicDataList,
        RelicPool,
        EnhancerPool,
        TrialData,
        TrialDataList,
        SpChallengeData,

        /// <summary>
        /// Eight entries, 2301 to 2308.
        /// </summary>
        Divider4 = 2300,
        Scenario,
        RunData,
        MapNodeBucketList,
        MapDisplayData,
        RoomData,
        RoomAbilitiesStaticData,
        RoomStateModifiersData,
        BossVariantSpawnData,

        /// <summary>
        /// Nine entries, 2401 to 2409.
        /// </summary>
        Divider5 = 2400,
        HandUITransformData,
        StatusEffectsData,
        StatusEffectsDisplayData,
        ScoringData,
        ProgressionData,
        ChallengeCovenantDisplayData,
        RunStatDisplayData,
        ColorDisplayData,
        BackgroundData,

        /// <summary>
        /// Twelve entries, 2501 to 2512.
        /// </summary>
        Divider6 = 2500,
        AllGameData,
        BalanceData,
        MutatorBalanceData,
        CrossScenePrefabList,
        ReplacementStringsData,
        FallbackData,
        AssetLoadingData,
        CharacterOutlineSettings,
        CharacterOutlines,
        SubtitlesData,
        MultiplayerEmotes,
        CharacterShaderVariantData
    }

    /// <summary>
    /// Uses the same scheme, with dividers from 2000 to 2900. Its numbers overlap CreateHades but
    /// belong to a separate enum.
    /// </summary>
    public enum ToolsLansaLix
    {
        Divider1 = 2000,
        CardSearch,
        LogSettingsWindow,

        Divider2 = 2100,
        InkLocalizationWindow,
        OpenInkLocalizationAsset,
        LocalizationExportWindow,

        Divider3 = 2200,
        EtlValidateData,
        EtlCardImages,
        EtlDataUpload,

        Divider4 = 2300,
        BakePrefabLightmaps,

        Divider5 = 2400,
        CopySceneLighting,

        Divider6 = 2500,
        ToggleRimLighting,

        Divider7 = 2600,
        GenerateOutline,
        MigrateCharacterOutlines,
        RegenerateAllCharacterOutlines,

        /// <summary>
        /// TestSlack is 2701.
        /// </summary>
        Divider8 = 2700,
        TestSlack,

        Divider9 = 2800,
        MutatorCombinationGeneration,

        Divider10 = 2900,
        ClearCardEffectShaderKeywords
    }
}
