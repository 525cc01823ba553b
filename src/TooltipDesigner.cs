/*
 * An asset holding tooltip visual designs: design entries keyed by design type, and width rows
 * keyed by width style and UI scale mode. Static tables map status-effect and character-trigger
 * display categories to design types. Unlisted categories fall back to Default with a warning.
 * Design lookup returns the first matching entry, or logs an error and returns null. Width lookup
 * falls back to the first row when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Logging;
using TMPro;

[CreateAssetMenu(fileName = "TooltipDesigner", menuName = "Hades/TooltipDesigner", order=2008)]
public sealed class TooltipDesigner : ScriptableObject
{
    /// <summary>
    /// A width style chosen per design and combined with the UI scale mode in GetWidth to pick a
    /// pixel width.
    /// </summary>
    public enum TooltipWidth
    {
        Default = 0,
        Wide = 1
    }

    /// <summary>
    /// Unity serializes enums by their integer value, so the explicit numbers keep stored assets
    /// pointing at the same design if members are reordered.
    /// </summary>
    public enum TooltipDesignType
    {
        Default = 0,
        LoreHerzal = 1,
        Boss = 2,
        DefaultWide = 3,
        Positive = 4,
        Negative = 5,
        Persistent = 6,
        Trigger = 7,
        Keyword = 8,
        LoreMalicka = 9,
        LoreHeph = 10,
        Synthesis = 11
    }

    /// <summary>
    /// Only these four design types have entries. The indexer throws KeyNotFoundException for any
    /// other type, so callers must test membership first.
    /// </summary>
    public static readonly Dictionary<TooltipDesignType, ColorDisplayData.ColorType> DesignTypeToColorType = new Dictionary<TooltipDesignType, ColorDisplayData.ColorType>()
    {
        { TooltipDesignType.Positive, ColorDisplayData.ColorType.Positive },
        { TooltipDesignType.Negative, ColorDisplayData.ColorType.Negative },
        { TooltipDesignType.Persistent, ColorDisplayData.ColorType.Persistent },
        { TooltipDesignType.Trigger, ColorDisplayData.ColorType.Trigger },
    };

    /// <summary>
    /// One row of the width table: the pixel width for one width style under one UI scale mode.
    /// </summary>
    [System.Serializable]
    public class TooltipWidthSetting
    {
        public PreferencesManager.UIScaleMode scaleMode;
        public TooltipWidth tooltipStyleWidth;
        public int width;
    }

    [System.Serializable]
    public class TooltipDesignData
    {
        [SerializeField] private TooltipDesignType _tooltipDesignType;
        public TooltipDesignType tooltipDesignType => _tooltipDesignType;

        [SerializeField] private Sprite _backgroundSprite;
        public Sprite backgroundSprite => _backgroundSprite;

        [SerializeField] private FontStyles _fontStyle;
        public FontStyles fontStyle => _fontStyle;

        [SerializeField] private Color _fontColor = Color.white;
        public Color fontColor => _fontColor;

        /// <summary>
        /// The inspector limits this to 0..100, and it defaults to 100.
        /// </summary>
        [SerializeField, Range(0, 100)] private uint _additionalTextRelativeSize = 100;
        public uint additionalTextRelativeSize => _additionalTextRelativeSize;

        [SerializeField] private TooltipWidth _width;
        public TooltipWidth width => _width;

        [SerializeField] private Vector2Int _contentPadding;
        public Vector2Int contentPadding => _contentPadding;
    }

    [SerializeField] private Sprite recolorableSprite;
    [SerializeField] private float minimumScale = 0.8f;
    /// <summary>
    /// Read-only access to the inspector value, which defaults to 0.8.
    /// </summary>
    public float MinimumScale => minimumScale;
    [SerializeField] private List<TooltipDesignData> _tooltipDesigns = new List<TooltipDesignData>();

    [SerializeField] private List<TooltipWidthSetting> widthSettings;

    /// <summary>
    /// A linear scan that returns the first entry with the requested type, so any later duplicate
    /// is never reached. A missing entry logs an error and returns null, which callers must handle.
    /// </summary>
    public TooltipDesignData GetTooltipDesignData(TooltipDesignType tooltipDesignType)
    {
        foreach (TooltipDesignData tooltipDesign in _tooltipDesigns)
        {
            if (tooltipDesign.tooltipDesignType == tooltipDesignType)
            {
                return tooltipDesign;
            }
        }

        Log.Error(LogGroups.UI, $"Tooltip design data absent for design type - {tooltipDesignType}");
        return null;
    }

    /// <summary>
    /// Any status category not listed here takes the Default fallback below.
    /// </summary>
    private static readonly Dictionary<StatusEffectData.DisplayCategory, TooltipDesignType> StatusCategoryToTooltipDesign = new Dictionary<StatusEffectData.DisplayCategory, TooltipDesignType>()
    {
        { StatusEffectData.DisplayCategory.Positive, TooltipDesignType.Positive },
        { StatusEffectData.DisplayCategory.Negative, TooltipDesignType.Negative },
        { StatusEffectData.DisplayCategory.Persistent, TooltipDesignType.Persistent }
    };

    /// <summary>
    /// Positive, Negative and Persistent map to styles; any other category falls back to Default
    /// with a warning.
    /// </summary>
    public static TooltipDesignType GetTooltipDesignType(StatusEffectData.DisplayCategory displayCategory)
    {
        if (StatusCategoryToTooltipDesign.TryGetValue(displayCategory, out TooltipDesignType designType))
        {
            return designType;
        }

        Log.Warning(LogGroups.UI, $"Failed to find tooltip design type for status effect display category {displayCategory}, using the default style instead.");
        return TooltipDesignType.Default;
    }
    
    private static readonly Dictionary<CharacterTriggerData.DisplayCategory, TooltipDesignType> TriggerDataCategoryToTooltipDesign = new Dictionary<CharacterTriggerData.DisplayCategory, TooltipDesignType>()
    {
        { CharacterTriggerData.DisplayCategory.Normal, TooltipDesignType.Trigger },
        { CharacterTriggerData.DisplayCategory.Persistent, TooltipDesignType.Persistent }
    };

    /// <summary>
    /// Normal triggers use the Trigger style and Persistent triggers the Persistent style. Any
    /// other category falls back to Default with a warning.
    /// </summary>
    public static TooltipDesignType GetTooltipDesignType(CharacterTriggerData.DisplayCategory displayCategory)
    {
        if(TriggerDataCategoryToTooltipDesign.TryGetValue(displayCategory, out TooltipDesignType designType))
        {
            return designType;
        }

        Log.Warning(LogGroups.UI, $"Failed to find tooltip design type for character trigger display category {displayCategory}, using the default style instead.");
        return TooltipDesignType.Default;
    }

    public int GetWidth(TooltipDesignData tooltipDesignData, PreferencesManager.UIScaleMode? overrideScaleMode = null)
    {
        // An explicit scale mode overrides the player's current preference, for example to measure
        // a tooltip for a mode that is not active.
        var scaleMode = overrideScaleMode ?? PreferencesManager.Instance.GetUIScaleMode();
        
        foreach (TooltipWidthSetting widthSetting in widthSettings)
        {
            // Both the width style and the scale mode must match, and the first matching row wins.
            if (widthSetting.tooltipStyleWidth == tooltipDesignData.width && widthSetting.scaleMode == scaleMode)
            {
                return widthSetting.width;
            }
        }

        // Fallback when nothing matches: the first row is used whatever its style or mode. An
        // empty list throws here, so at least one row must exist.
        return widthSettings[0].width;
    }
}
