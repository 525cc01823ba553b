/*
 * Serializable, inspector-edited description of one room modifier: the modifier class name,
 * localization keys, icon and typed parameters that a RoomStateModifierBase subclass reads in
 * Initialize. Matches compares two entries by class name and parameters. The localization methods
 * go through the same static helpers the live modifiers use, so parameter text is formatted the
 * same way in both places.
 */
using System;
using UnityEngine;

[Serializable]
public class RoomModifierData : ILocalizationParamInt 
{
    [SerializeField]
    private string roomStateModifierClassName;

    [SerializeField]
    [LocalizedTextKey(false)]
    private string descriptionKey;

    [SerializeField]
    [LocalizedTextKey(false)]
    [Tooltip("This is the description to use while a tooltip is being displayed while the RoomModifierData is in play")]
    private string descriptionKeyInPlay;

    [SerializeField]
    private UnityEngine.Sprite icon;

    [SerializeField]
    private int paramInt;

    [SerializeField]
    private string paramSubtype;

    [SerializeField]
    private CardUpgradeData paramCardUpgardeData;

    [SerializeField]
    private StatusEffectStackData[] paramStatusEffects;

    [SerializeField]
    private string extraTooltipTitleKey;

    [SerializeField]
    private string extraTooltipBodyKey;

    /// <summary>
    /// Two nulls, or the same instance, match. Otherwise it compares class name, int, subtype
    /// string and upgrade reference. Status effect arrays count as equal when their lengths agree,
    /// and description keys, icon and tooltip keys are not compared.
    /// </summary>
    public static bool Matches(RoomModifierData a, RoomModifierData b)
    {
        if (object.ReferenceEquals(a, b))
        {
            return true;
        }

        if (a == null || b == null)
        {
            return false;
        }

        return a.roomStateModifierClassName == b.roomStateModifierClassName &&
                a.paramInt == b.paramInt &&
                a.paramSubtype == b.paramSubtype &&
                a.paramCardUpgardeData == b.paramCardUpgardeData &&
                a.paramStatusEffects.Length == b.paramStatusEffects.Length;
    }

    public string GetRoomStateModifierClassName()
    {
        return this.roomStateModifierClassName;
    }

    public string GetDescriptionKey()
    {
        return this.descriptionKey;
    }

    public string GetDescriptionKeyInPlay()
    {
        return this.descriptionKeyInPlay;
    }

    public UnityEngine.Sprite GetIcon()
    {
        return GameObjectUtil.OrNull(this.icon);
    }

    public int GetParamInt()
    {
        return this.paramInt;
    }
    public SubtypeData GetParamSubtype()
    {
        return SubtypeManager.GetSubtypeData(this.paramSubtype);
    }

    public CardUpgradeData GetParamCardUpgradeData()
    {
        return this.paramCardUpgardeData;
    }
    
    public StatusEffectStackData[] GetParamStatusEffects()
    {
        return this.paramStatusEffects;
    }

    public string GetExtraTooltipTitleKey()
    {
        return this.extraTooltipTitleKey;
    }

    public string GetExtraTooltipBodyKey()
    {
        return this.extraTooltipBodyKey;
    }

    public string GetLocalizationParameterValue(string param)
    {
        return RoomStateModifierBase.GetTextReplacementValue(this, param);
    }

    public int? GetLocalizationParameterPluralAmount(string param)
    {
        return RoomStateModifierBase.GetTextReplacementIntegerValue(this, param);
    }
}
