/*
 * Serialized configuration for one card trait: a trait state name plus parameters, which
 * CardTraitState.Setup copies into a runtime trait. Copy duplicates the fields one by one and
 * shares reference-type values such as the status effect array. Matches compares two
 * configurations field by field, but compares status effects only by array length. Static helpers
 * build localization keys from a trait state name.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using I2.Loc;

[Serializable]
public sealed class CardTraitData : ICardTraitDataOrState
{
    public enum StackMode
    {
        None = 0,
        ParamInt = 1
    }

    [SerializeField]
    public string traitStateName;

    [SerializeField]
    private CardStatistics.TrackedValueType paramTrackedValue;
    [SerializeField]
    private CardStatistics.CardTypeTarget paramCardType;
    [SerializeField]
    private CardStatistics.EntryDuration paramEntryDuration;
    [SerializeField]
    private string paramStr;
    [SerializeField]
    private int paramInt;
    [SerializeField]
    private string paramSubtype;
    [SerializeField]
    private bool paramUseScalingParams = false;
    [SerializeField]
    private CardData paramCardData;
    [SerializeField]
    private CardUpgradeData paramCardUpgradeData;
    [SerializeField]
    private StatusEffectStackData[] paramStatusEffects;
    /// <summary>
    /// These defaults apply to newly constructed instances; Copy carries over whatever values are
    /// already set.
    /// </summary>
    [SerializeField]
    private Team.Type paramTeamType = Team.Type.Heroes;
    [SerializeField]
    private float paramFloat = 1f;

    [SerializeField]
    private bool traitIsRemovable = true;
    [SerializeField]
    private StackMode stackMode = StackMode.None;

    /// <summary>
    /// A shallow copy: paramStatusEffects is the same array instance, so editing a stack through
    /// the copy also changes the original.
    /// </summary>
    public CardTraitData Copy()
    {
        CardTraitData copy = new CardTraitData()
        {
            traitStateName = traitStateName,
            paramTrackedValue = paramTrackedValue,
            paramCardType = paramCardType,
            paramEntryDuration = paramEntryDuration,
            paramStr = paramStr,
            paramStatusEffects = paramStatusEffects,
            paramTeamType = paramTeamType,
            paramInt = paramInt,
            paramFloat = paramFloat,
            paramSubtype = paramSubtype,
            paramUseScalingParams = paramUseScalingParams,
            traitIsRemovable = traitIsRemovable,
            paramCardData = paramCardData,
            paramCardUpgradeData = paramCardUpgradeData,
            stackMode = stackMode,
        };

        return copy;
    }

    /// <summary>
    /// Two references to the same object, or two nulls, match; exactly one null does not. Status
    /// effects count as equal when their arrays have the same length, even if the contents differ.
    /// </summary>
    public static bool Matches(CardTraitData a, CardTraitData b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (a == null || b == null)
        {
            return false;
        }

        if (a.traitStateName != b.traitStateName)
        {
            return false;
        }
        if (a.paramTrackedValue != b.paramTrackedValue)
        {
            return false;
        }
        if (a.paramCardType != b.paramCardType)
        {
            return false;
        }
        if (a.paramEntryDuration != b.paramEntryDuration)
        {
            return false;
        }
        if (a.paramStr != b.paramStr)
        {
            return false;
        }
        if (a.paramTeamType != b.paramTeamType)
        {
            return false;
        }
        if (a.paramInt != b.paramInt)
        {
            return false;
        }
        if (a.paramFloat != b.paramFloat)
        {
            return false;
        }
        if (a.paramSubtype != b.paramSubtype)
        {
            return false;
        }
        if (a.paramUseScalingParams != b.paramUseScalingParams)
        {
            return false;
        }
        if (a.traitIsRemovable != b.traitIsRemovable)
        {
            return false;
        }
        if (a.paramCardData != b.paramCardData)
        {
            return false;
        }
        if (a.paramCardUpgradeData != b.paramCardUpgradeData)
        {
            return false;
        }
        if (a.paramStatusEffects.Length != b.paramStatusEffects.Length)
        {
            return false;
        }
        if (a.stackMode != b.stackMode)
        {
            return false;
        }
        return true;
    }

    public void Setup( string setTraitStateName)
    {
        traitStateName = setTraitStateName;
    }

    public string GetTraitStateName()
    {
        return traitStateName;
    }

    public string GetParamStr()
    {
        return paramStr;
    }

    public float GetParamFloat()
    {
        return paramFloat;
    }

    public int GetParamInt()
    {
        return paramInt;
    }

    /// <summary>
    /// Ignores saveManager and returns the raw paramInt, so card text built from this data never
    /// reports its trait power as modified.
    /// </summary>
    public int GetModifiedParamInt(SaveManager saveManager)
    {
        return paramInt;
    }

    public void SetParamInt(int setParamInt)
    {
        paramInt = setParamInt;
    }

    public CardStatistics.TrackedValueType GetParamTrackedValue()
    {
        return paramTrackedValue;
    }

    public CardStatistics.CardTypeTarget GetParamCardType()
    {
        return paramCardType;
    }

    public CardStatistics.EntryDuration GetParamEntryDuration()
    {
        return paramEntryDuration;
    }

    public bool GetUseScalingParams()
    {
        return paramUseScalingParams;
    }

    public bool GetTraitIsRemovable()
    {
        return traitIsRemovable;
    }

    public CardData GetCardDataParam()
    {
        return paramCardData;
    }

    public CardUpgradeData GetCardUpgradeDataParam()
    {
        return paramCardUpgradeData;
    }

    public StatusEffectStackData[] GetParamStatusEffects()
    {
        return paramStatusEffects;
    }

    /// <summary>
    /// Returns the count unchanged, so ProcessStatusMultiplier's product is not changed by this
    /// data.
    /// </summary>
    public int GetModifiedStatusEffectStacks(StatusEffectStackData statusEffectStackData)
    {
        return statusEffectStackData.count;
    }

    public Team.Type GetParamTeamType()
    {
        return paramTeamType;
    }

    //////////////// Helper Functions ////////////////
	public SubtypeData GetParamSubtype() {
		// Resolves the stored subtype key through SubtypeManager on every call; CardTraitState
		// resolves it once in Setup and keeps the result.
		return SubtypeManager.GetSubtypeData(paramSubtype);
	}

    /// <summary>
    /// Example: "T" gives "T_CardText"; a null or empty name gives an empty string, not
    /// "_CardText".
    /// </summary>
    public static string GetTraitCardTextLocalizationKey(string traitStateType)
    {
        if (string.IsNullOrEmpty(traitStateType))
        {
            return string.Empty;
        }

        return traitStateType + "_CardText";
    }

    public static string GetTraitTooltipTextLocalizationKey(string traitStateType)
    {
        if (string.IsNullOrEmpty(traitStateType))
        {
            return string.Empty;
        }

        return traitStateType + "_TooltipText";
    }

    /// <summary>
    /// Adds only the card referenced directly by this trait, and nothing when that is null; whether
    /// duplicates are kept depends on the collection passed in.
    /// </summary>
    public void CollectReferencedCards(ICollection<CardData> collected)
    {
        if ( paramCardData != null)
        {
            collected.Add(paramCardData);
        }
    }

    public CardTraitData.StackMode GetStackMode()
    {
        return this.stackMode;
    }
}
