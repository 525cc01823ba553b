/*
 * Holds the parameters set for one relic effect: the name of the effect class plus a set of
 * general-purpose typed fields, which each effect class reads as it needs. Effect classes copy
 * values out of it in their Initialize, as the draw and ember effects below do with GetParamInt,
 * GetParamTrigger and similar getters. Most getters return the stored value or reference as it is,
 * so any list or array they return is the live serialized one. A few getters work out their result
 * on the way out: subtype ids go through SubtypeManager, tooltip keys through localization, and
 * GetIntInRange through a random roll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public sealed class RelicEffectData : ICardEffectDataOrState
{
    /// <summary>
    /// Name of the effect class this data configures, as returned by GetEffectClassName; the editor
    /// lookup table is keyed by strings of the same form.
    /// </summary>
    [SerializeField]
    private string relicEffectClassName;
    [SerializeField]
    private List<CardEffectData> paramCardEffects = new List<CardEffectData>();
    [SerializeField]
    private Team.Type paramSourceTeam;
    [SerializeField]
    private int paramInt;
    [SerializeField]
    private float paramFloat;
    /// <summary>
    /// Chooses between paramInt and the paramMinInt to paramMaxInt range inside GetIntInRange;
    /// GetParamInt ignores this flag and always returns paramInt.
    /// </summary>
    [SerializeField]
    private bool paramUseIntRange;
    [SerializeField]
    private int paramMinInt;
    [SerializeField]
    private int paramMaxInt;
    [SerializeField]
    private string paramString;
    /// <summary>
    /// FormerlySerializedAs lets Unity load a value saved under the older field name into this
    /// field, so existing assets keep their subtype. The field holds a subtype id string, which
    /// GetParamCharacterSubtype resolves.
    /// </summary>
    [FormerlySerializedAs("paramCharacterSubtypeNew")]
    [SerializeField]
    private string paramCharacterSubtype;
    /// <summary>
    /// Subtype id strings. GetParamExcludeCharacterSubtypes reads Length on this array, so it must
    /// not be null when that getter is called.
    /// </summary>
    [SerializeField]
    private string[] paramExcludeCharacterSubtypes;
    [SerializeField]
    private SpecialCharacterType paramSpecialCharacterType;
    [SerializeField]
    private bool paramBool;
    [SerializeField]
    private StatusEffectStackData[] paramStatusEffects;
    [SerializeField]
    private CharacterTriggerData.Trigger paramTrigger;
    /// <summary>
    /// New data starts out with FrontInRoom as its target mode.
    /// </summary>
    [SerializeField]
    private TargetMode paramTargetMode = TargetMode.FrontInRoom;
    [SerializeField]
    private RoomData paramRoomData;
    [SerializeField]
    private CardType paramCardType;
    [SerializeField]
    private CardPool paramCardPool;
    [SerializeField]
    private RandomChampionPool paramRandomChampionPool;
    [SerializeField]
    private EnhancerPool paramEnhancerPool;
    [SerializeField]
    private CardUpgradeMaskData paramCardFilter;
    [SerializeField]
    private CardSetBuilder paramCardSetBuilder;
    [SerializeField]
    private CollectableRelicData paramRelic;
    [SerializeField]
    private RewardData paramReward;
    [SerializeField]
    [VfxAtLoc(VfxAtLoc.LocAttr.All)]
    private VfxAtLoc appliedVfx;
    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    [SerializeField]
    [Tooltip("Enter the localization keys for additional tooltips to display for this effect")]
    private AdditionalTooltipData[] additionalTooltips = new AdditionalTooltipData[0];
    [SerializeField]
    [LocalizedTextKey(false)]
    private string tooltipTitleKey;
    [SerializeField]
    [LocalizedTextKey(false)]
    private string tooltipBodyKey;
    [SerializeField]
    [Tooltip("RelicEffects that implement ITriggerRelicEffect will show those triggers as tooltips. In some cases, we don't want to show those tooltips.")]
    private bool triggerTooltipsSuppressed;
    [SerializeField]
    private List<CharacterData> paramCharacters;
    [SerializeField]
    private List<RelicEffectCondition> effectConditions;
    [SerializeField]
    private string sourceCardTraitParam;
    [SerializeField]
    private string targetCardTraitParam;
    [SerializeField]
    private List<CardTraitData> traits = new List<CardTraitData>();
    [SerializeField]
    private List<CardTraitData> excludedTraits = new List<CardTraitData>();
    [SerializeField]
    private List<CharacterTriggerData> triggers = new List<CharacterTriggerData>();
    [SerializeField]
    private List<CardTriggerType> cardTriggers = new List<CardTriggerType>();
    [SerializeField]
    private CardUpgradeData paramCardUpgradeData;

    public string GetEffectClassName()
    {
        return this.relicEffectClassName;
    }

    public Team.Type GetParamSourceTeam()
    {
        return this.paramSourceTeam;
    }

    public int GetParamInt()
    {
        return this.paramInt;
    }

    public float GetParamFloat()
    {
        return this.paramFloat;
    }

    public bool GetUseIntRange()
    {
        return this.paramUseIntRange;
    }

    /// <summary>
    /// With paramUseIntRange false and paramInt 3, this returns 3. With it true, min 1 and max 4,
    /// it returns RandomManager.Range(1, 4) on the Rewards RNG id and ignores paramInt, so the
    /// result can differ between calls.
    /// </summary>
    public int GetIntInRange()
    {
        if (this.paramUseIntRange)
        {
            return RandomManager.Range(this.paramMinInt, this.paramMaxInt, RngId.Rewards);
        }
        return this.paramInt;
    }

    public int GetParamMinInt()
    {
        return this.paramMinInt;
    }

    public int GetParamMaxInt()
    {
        return this.paramMaxInt;
    }

    public string GetParamString()
    {
        return this.paramString;
    }

    public bool GetParamBool()
    {
        return this.paramBool;
    }

    public SubtypeData GetParamCharacterSubtype()
    {
        return SubtypeManager.GetSubtypeData(this.paramCharacterSubtype);
    }

    public SubtypeData[] GetParamExcludeCharacterSubtypes()
    {
        // Builds a new array of the same length and order on every call, so writing to it leaves
        // the stored ids alone. For ids {"a","b"} it returns {GetSubtypeData("a"),
        // GetSubtypeData("b")}.
        SubtypeData[] subtypeDatas = new SubtypeData[this.paramExcludeCharacterSubtypes.Length];
        for (int i = 0; i < this.paramExcludeCharacterSubtypes.Length; i++)
        {
            string subtypeId = this.paramExcludeCharacterSubtypes[i];
            subtypeDatas[i] = SubtypeManager.GetSubtypeData(subtypeId);
        }
        return subtypeDatas;
    }

    public SpecialCharacterType GetParamSpecialCharacterType()
    {
        return this.paramSpecialCharacterType;
    }

    public StatusEffectStackData[] GetParamStatusEffects()
    {
        return this.paramStatusEffects;
    }

    /// <summary>
    /// Returns the same stored array as GetParamStatusEffects; the relic manager, character and
    /// includeAdders arguments do not change the result here.
    /// </summary>
    public StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, bool includeAdders = true)
    {
        return this.paramStatusEffects;
    }

    public List<CardEffectData> GetParamCardEffectData()
    {
        return paramCardEffects;
    }

    public CharacterTriggerData.Trigger GetParamTrigger()
    {
        return this.paramTrigger;
    }

    public TargetMode GetTargetMode()
    {
        return this.paramTargetMode;
    }

    public RoomData GetParamRoomData()
    {
        return this.paramRoomData;
    }

    public CardType GetParamCardType()
    {
        return this.paramCardType;
    }

    public CardPool GetParamCardPool()
    {
        return this.paramCardPool;
    }

    public RandomChampionPool GetParamRandomChampionPool()
    {
        return this.paramRandomChampionPool;
    }

    public EnhancerPool GetParamEnhancerPool()
    {
        return this.paramEnhancerPool;
    }

    public CardUpgradeMaskData GetParamCardFilter()
    {
        return this.paramCardFilter;
    }

    public CardSetBuilder GetParamCardSetBuilder()
    {
        return this.paramCardSetBuilder;
    }

    public CollectableRelicData GetParamRelic()
    {
        return this.paramRelic;
    }

    public RewardData GetParamReward()
    {
        return this.paramReward;
    }

    public VfxAtLoc GetAppliedVfx()
    {
        return this.appliedVfx;
    }

    public string GetTooltipTitle()
    {
        // Returns string.Empty when the key has no translation, so callers can test for an empty
        // title; otherwise Localize supplies the text.
        if (!this.tooltipTitleKey.HasTranslation())
        {
            return string.Empty;
        }
        return this.tooltipTitleKey.Localize(null);
    }

    public string GetTooltipBody()
    {
        // Follows the same rule as the title: a key with no translation gives string.Empty.
        if (!this.tooltipBodyKey.HasTranslation())
        {
            return string.Empty;
        }
        return this.tooltipBodyKey.Localize(null);
    }

    public AdditionalTooltipData[] GetAdditionalTooltips()
    {
        return this.additionalTooltips;
    }

    public bool GetTriggerTooltipsSuppressed()
    {
        return this.triggerTooltipsSuppressed;
    }

    public List<CharacterData> GetParamCharacters()
    {
        return this.paramCharacters;
    }

    public List<RelicEffectCondition> GetEffectConditions()
    {
        return this.effectConditions;
    }

    public string GetSourceTrait()
    {
        return this.sourceCardTraitParam;
    }

    public string GetTargetTrait()
    {
        return this.targetCardTraitParam;
    }

    public List<CardTraitData> GetTraits()
    {
        return this.traits;
    }

    public List<CardTraitData> GetExcludedTraits()
    {
        return this.excludedTraits;
    }

    public List<CharacterTriggerData> GetTriggers()
    {
        return this.triggers;
    }

    public List<CardTriggerType> GetCardTriggers()
    {
        return this.cardTriggers;
    }

    public CardUpgradeData GetParamCardUpgradeData()
    {
        return this.paramCardUpgradeData;
    }

    /// <summary>
    /// Adds each entry of paramCharacters to the caller's collection in list order, keeping
    /// duplicates as far as that collection allows. A null list adds nothing.
    /// </summary>
    public void CollectReferencedCharacters(ICollection<CharacterData> collected)
    {
        if (this.paramCharacters != null)
        {
            foreach (CharacterData character in this.paramCharacters)
            {
                collected.Add(character);
            }
        }
    }

    /// <summary>
    /// These Unmodified getters and GetParamStatusEffectStackData only forward to the plain
    /// getters, so both forms return identical values for this data.
    /// </summary>
    public int GetUnmodifiedParamInt()
    {
        return GetParamInt();
    }

    public int GetUnmodifiedParamMinInt()
    {
        return GetParamMinInt();
    }

    public int GetUnmodifiedParamMaxInt()
    {
        return GetParamMaxInt();
    }

    public StatusEffectStackData[] GetParamStatusEffectStackData()
    {
        return GetParamStatusEffects();
    }
}
