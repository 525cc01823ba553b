/*
 * Builds the blessings page of the compendium. It gathers the relics the save can reach and drops
 * hidden ones and those whose DLC is not installed. The rest are sorted into a generic group, one
 * group per clan and a story-event group. Each group becomes a CompendiumRelicCollection.Data with
 * a shared column count. The data list is turned into views, and their summed discovered and total
 * counts fill the header label. Initialize must run before DiscoverAllCheat, which walks the
 * groups built there.
 */
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

public class CompendiumSectionBlessings : CompendiumSection
{
    [SerializeField]
    private TMP_Text countLabel;

    [SerializeField]
    private Sprite genericRelicSprite;

    [SerializeField]
    private Sprite storyEventSprite;

    [SerializeField]
    private int maxColumnCount;

    [SerializeField, Space]
    [LocalizedTextKey(false)]
    private string countFormatKey;

    [SerializeField]
    [LocalizedTextKey(false)]
    private string clanBlessingsFormatKey;

    [SerializeField]
    [LocalizedTextKey(false)]
    private string genericBlessingsKey;

    [SerializeField]
    [LocalizedTextKey(false)]
    private string storyEventBlessingsKey;

    /// <summary>
    /// Views created from collectionDatas by the last Initialize, in the same order as the groups.
    /// </summary>
    private List<CompendiumRelicCollection> collectionUIs;

    private List<CompendiumRelicCollection.Data> collectionDatas = new List<CompendiumRelicCollection.Data>();

    public override void Initialize(CompendiumScreen compendiumScreen, SaveManager saveManager, AssetLoadingManager assetLoadingManager, StatusEffectManager statusEffectManager, SoundManager soundManager)
    {
        base.Initialize(compendiumScreen, saveManager, assetLoadingManager, statusEffectManager, soundManager);
        // Cleared so a second Initialize does not append a second set of groups after the first.
        collectionDatas.Clear();
        List<CollectableRelicData> genericRelics = new List<CollectableRelicData>();
        List<CollectableRelicData> storyEventRelics = new List<CollectableRelicData>();
        Dictionary<ClassData, List<CollectableRelicData>> clanRelicsByClass = new Dictionary<ClassData, List<CollectableRelicData>>();
        foreach (CollectableRelicData relicData in saveManager.GetAllGameData().CollectAllAccessibleRelicDatas(saveManager))
        {
            // The story-event flag wins over a linked class, so a relic with both lands only in
            // the story-event group; a relic with neither that has Champion rarity is left out of
            // every group.
            if (!relicData.GetHideFromCompendium() && saveManager.IsDlcInstalled(relicData.GetRequiredDLC()))
            {
                if (relicData.GetFromStoryEvent())
                {
                    storyEventRelics.Add(relicData);
                }
                else if ((Object)relicData.GetLinkedClass() != null)
                {
                    clanRelicsByClass.Add(relicData.GetLinkedClass(), relicData);
                }
                else if (relicData.GetRarity() != CollectableRarity.Champion)
                {
                    genericRelics.Add(relicData);
                }
            }
        }
        // Picks the largest of maxColumnCount, maxColumnCount - 1 and maxColumnCount - 2 that
        // divides the generic relic count evenly, so the last row is full; if none does, the loop
        // ends at maxColumnCount - 3. With a maximum of 8, 14 relics give 7 and 13 relics give 5.
        // The same value is then used for every group.
        int columnCount = maxColumnCount;
        for (; columnCount > maxColumnCount - 3; columnCount--)
        {
            if (genericRelics.Count % columnCount == 0)
            {
                break;
            }
        }
        collectionDatas.Add(new CompendiumRelicCollection.Data
        {
            relics = genericRelics,
            sprite = genericRelicSprite,
            tooltipContent = genericBlessingsKey.Localize(),
            columnCount = columnCount
        });
        foreach (ClassData cd in saveManager.GetClassDatasWithDlcInstalled())
        {
            collectionDatas.Add(new CompendiumRelicCollection.Data
            {
                relics = clanRelicsByClass.GetValueOrDefault(cd),
                sprite = cd.GetIconMedium(),
                tooltipContent = string.Format(clanBlessingsFormatKey.Localize(), cd.GetTitle()),
                columnCount = columnCount
            });
        }
        collectionDatas.Add(new CompendiumRelicCollection.Data
        {
            relics = storyEventRelics,
            sprite = storyEventSprite,
            tooltipContent = storyEventBlessingsKey.Localize(),
            columnCount = columnCount
        });
        collectionUIs = GameObjectUtil.PopulateViewList<CompendiumRelicCollection.Data, CompendiumRelicCollection>(this, collectionDatas);
        int totalCount = 0;
        int discoveredCount = 0;
        // Totals are read from the views after SetUp, not counted from the raw lists.
        foreach (CompendiumRelicCollection item in collectionUIs)
        {
            item.SetUp(statusEffectManager, saveManager);
            totalCount += item.NumRelicsTotal;
            discoveredCount += item.NumRelicsDiscovered;
        }
        TextMeshProHelper.SetTextSafe(countLabel, string.Format(countFormatKey.Localize(), discoveredCount, totalCount));
    }

    /// <summary>
    /// Marks every relic in every group built by the last Initialize as discovered in the given
    /// save data.
    /// </summary>
    public override void DiscoverAllCheat(MetagameSaveData saveData)
    {
        foreach (var data in collectionDatas)
        {
            foreach (var relic in data.relics)
            {
                saveData.MarkRelicDiscovered(relic);
            }
        }
    }
}
