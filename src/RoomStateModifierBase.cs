/*
 * Shared base for every room modifier. Initialize copies keys and parameters out of a
 * RoomModifierData and takes the icon from the first entry in the room manager's modifier list
 * that has the same class name. Subclasses call base.Initialize before reading their own
 * parameters. The static text-replacement helpers turn the names "paramint" and "paramintabs" into
 * values and are shared with RoomModifierData for localization.
 */
using System;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

public abstract class RoomStateModifierBase : IRoomStateModifier
{
    private UnityEngine.Sprite icon;
    private string descriptionKey;
    private string descriptionKeyInPlay;
    private string extraTooltipTitleKey;
    private string extraTooltipBodyKey;

    private int paramInt;
    private SubtypeData paramSubtype;
    private CardUpgradeData paramCardUpgradeData;

    public Sprite GetIcon()
    {
        return this.icon;
    }

    public string GetDescriptionKey()
    {
        return this.descriptionKey;
    }

    public string GetDescriptionKeyInPlay()
    {
        return this.descriptionKeyInPlay;
    }

    public string GetExtraTooltipTitleKey()
    {
        return this.extraTooltipTitleKey;
    }

    public string GetExtraTooltipBodyKey()
    {
        return this.extraTooltipBodyKey;
    }

    /// <summary>
    /// Default for modifiers with no per-character value; the corruption modifiers override it.
    /// </summary>
    public virtual int GetDynamicInt(CharacterState characterContext)
    {
        return 0;
    }

    public int GetParamInt()
    {
        return paramInt;
    }

    public SubtypeData GetParamSubtype()
    {
        return paramSubtype;
    }

    public CardUpgradeData GetParamCardUpgradeData()
    {
        return paramCardUpgradeData;
    }

    /// <summary>
    /// Null data leaves the strings, subtype and upgrade null and paramInt 0. The icon is set only
    /// when both arguments are non-null and a class-name match is found; otherwise it keeps its
    /// previous value.
    /// </summary>
    virtual public void Initialize(RoomModifierData roomModifierData, RoomManager roomManager)
    {
        this.descriptionKey = roomModifierData?.GetDescriptionKey();
        this.descriptionKeyInPlay = roomModifierData?.GetDescriptionKeyInPlay();
        this.extraTooltipTitleKey = roomModifierData?.GetExtraTooltipTitleKey();
        this.extraTooltipBodyKey = roomModifierData?.GetExtraTooltipBodyKey();

        this.paramInt = roomModifierData != null ? roomModifierData.GetParamInt() : 0;
        this.paramSubtype = roomModifierData?.GetParamSubtype();
        this.paramCardUpgradeData = roomModifierData?.GetParamCardUpgradeData();

        if (roomModifierData != null && roomManager != null)
        {
            Log.Verbose(LogGroups.Gameplay, $"Initializing room state modifier {roomModifierData.GetRoomStateModifierClassName()}");
            foreach (RoomModifierData roomModifier in roomManager.GetRoomStateModifierData())
            {
                if (roomModifier.GetRoomStateModifierClassName() == roomModifierData.GetRoomStateModifierClassName())
                {
                    // First match wins, so a later entry with the same class name cannot change
                    // the icon.
                    this.icon = roomModifier.GetIcon();
                    break;
                }
            }
        }
    }

    public string GetLocalizationParameterValue(string param)
    {
        return GetTextReplacementValue(this, param);
    }

    public int? GetLocalizationParameterPluralAmount(string param)
    {
        return GetTextReplacementIntegerValue(this, param);
    }

    /// <summary>
    /// Returns null for unknown names. Negative values are wrapped in no-break tags so the minus
    /// sign stays with its digits: -3 becomes "&lt;nobr&gt;-3&lt;/nobr&gt;", while 4 stays "4".
    /// </summary>
    public static string GetTextReplacementValue(ILocalizationParamInt roomModifier, string param)
    {
        int? value = GetTextReplacementIntegerValue(roomModifier, param);
        if (!value.HasValue)
        {
            return null;
        }
        
        int val = value.Value;
        var openBracket = val < 0 ? "<nobr>" : string.Empty;
        var closeBracket = val < 0 ? "</nobr>" : string.Empty;

        return $"{openBracket}{val}{closeBracket}";
    }

    public static int? GetTextReplacementIntegerValue(ILocalizationParamInt roomModifier, string param)
    {
        // Lower-casing makes the names case-insensitive, so "ParamIntAbs" selects the
        // absolute-value case; a null name throws here.
        param = param.ToLowerInvariant();
        switch (param)
        {
            case "paramintabs":
            case "paramint":
                int theVal = roomModifier.GetParamInt();
                if(param == "paramintabs")
                {
                    // Math.Abs throws OverflowException for int.MinValue.
                    theVal = Math.Abs(theVal);
                }
                return theVal;

            default:
                // The default of int? is null, which means no replacement for this name.
                return default;
        }
    }
}
