/*
 * Holds the editor-configured data shared by every map node: its map, UI and minimap icons,
 * tooltip keys, skip-check flags, required DLC, the nodes that make it ignorable, and its
 * selection sound cue. Subclasses override the virtual hooks. The base versions report a node as
 * not collectable, not triggerable and not visited, and triggering it only plays the selection
 * cue.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LansaLix;
using LansaLix.Analytics;

public abstract class MapNodeData : GameData
{
    [Header("Map Node Data")]
    [SerializeField]
    Sprite mapIcon;

    [SerializeField]
    MapNodeIcon mapIconPrefab;

    [SerializeField]
    Sprite minimapIcon;

    /// <summary>
    /// Each value is its own bit, so settings can combine, e.g. Always | IfFullHealth is stored as
    /// 5.
    /// </summary>
    [System.Flags]
    public enum SkipCheckSettings
    {
        Always = 1 << 0,
        InBattleMode = 1 << 1,
        IfFullHealth = 1 << 2,
    }

    [SerializeField]
    SkipCheckSettings skipCheckSettings;

    [SerializeField]
    DLC requiredDlc;

    [Space]
    [SerializeField, LocalizedTextKey(false)]
    string tooltipTitleKey;

    [SerializeField, LocalizedTextKey(false)]
    protected string tooltipBodyKey;

    [SerializeField]
    List<MapNodeData> ignoreIfNodesPresent = new List<MapNodeData>();

    [SerializeField]
    string nodeSelectedSfxCue;

    public Sprite GetUIIcon()
    {
        return mapIcon;
    }

    public MapNodeIcon GetMapIconPrefab()
    {
        return mapIconPrefab;
    }

    public Sprite GetMinimapIcon()
    {
        return minimapIcon;
    }

    /// <summary>
    /// A null key returns null instead of localizing. Overrides may build the text differently.
    /// </summary>
    public virtual string GetTooltipTitle()
    {
        return tooltipTitleKey?.Localize();
    }

    public virtual string GetTooltipBody()
    {
        return tooltipBodyKey?.Localize();
    }

    public string GetNodeSelectedSfxCue()
    {
        return nodeSelectedSfxCue;
    }

    public SkipCheckSettings GetSkipCheckSettings()
    {
        return skipCheckSettings;
    }

    /// <summary>
    /// Returns the serialized list itself, not a copy, so callers that change it change this
    /// asset's data.
    /// </summary>
    public List<MapNodeData> GetIgnorableNodes()
    {
        return ignoreIfNodesPresent;
    }

    public DLC GetRequiredDlc()
    {
        return requiredDlc;
    }

    public virtual bool CanCollectDirectlyFromMap()
    {
        return false;
    }

    public virtual bool CanBeTriggered(RewardState.Location location, SaveManager saveManager)
    {
        return false;
    }

    public virtual bool HasBeenVisited(RewardState.Location location, SaveManager saveManager)
    {
        return false;
    }

    /// <summary>
    /// The base only dispatches the selection cue. The merchant override calls it first, then opens
    /// its own screen.
    /// </summary>
    public virtual void TriggerNode(RewardState.Location identifier, SaveManager saveManager, ScreenManager screenManager, System.Action callback=null)
    {
        SoundManager.PlaySfxSignal.Dispatch(nodeSelectedSfxCue);
    }

    /// <summary>
    /// The default adds nothing to the set.
    /// </summary>
    public virtual void CollectAllPossibleRewardDatas(HashSet<GrantableRewardData> intoSet)
    {
        // nop
    }
}
