/*
 * Defines a character's authored stats, visuals, effects and text, and the queries and text
 * builders built on them. The character prefab comes from an addressable reference, and a fallback
 * prefab is used when it is not loaded. The sprite taken from that prefab is cached until
 * ClearSpriteCache runs. Card text and starting status text are built in one shared StringBuilder,
 * which each builder clears first. Several Collect and Add methods walk triggers or boss actions
 * to gather the other characters and assets this one depends on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Malee;
using LansaLix;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

public sealed class CharacterData : GameData, IAssetKey, ISpriteQueryable, IAddressableAssetOwner
{
	#region Inner classes, Structs, and Enums

	[Serializable]
	public sealed class ReorderableCharacterShardUpgradeList : ReorderableArray<CharacterShardUpgradeData>
	{
	}
    
	#endregion

	#region Fields

	/// <summary>
	/// Sentinel for pactCrystalsRequiredCount meaning no crystal variant is set;
	/// GetHellforgedCrystalsVariantStats tests for it.
	/// </summary>
	public const int NoPactCrystalsVariantSet = -1;
	/// <summary>
	/// Bounds of the inspector range for size, which defaults to 2.
	/// </summary>
	public const int MinUnitSize = 1;
	public const int MaxUnitSize = 6;

	[SerializeField, LocalizedTextKey(false)]	private string						nameKey                             = null;
	[SerializeField, AssetReferenceNameRestriction("(Character_)")]
	public			AssetReferenceGameObject	characterPrefabVariantRef           = null;
	[SerializeField]							private int							pactCrystalsRequiredCount			= NoPactCrystalsVariantSet;
	[SerializeField]							private CharacterData				pactCrystalsVariantData				= null;
	/// <summary>
	/// FormerlySerializedAs keeps data saved under the older field name loading into this list.
	/// </summary>
	[SerializeField, Reorderable, FormerlySerializedAs("pactCrystalsBossUpgradeData")]
												private ReorderableCharacterShardUpgradeList
														bypassPactCrystalsUpgradeDataList					= new ReorderableCharacterShardUpgradeList();
	[SerializeField]                            private bool						blockVisualSizeIncrease             = false;
	[SerializeField, Range(MinUnitSize, MaxUnitSize)] private int						size                                = 2;
	[SerializeField]                            private int							health                              = 0;
	[SerializeField]                            private bool						canBeHealed                         = true;
	[SerializeField, EnumFlag]                  private BossState.AttackPhase		validBossAttackPhase                = BossState.AttackPhase.Relentless;
	[SerializeField]                            private bool						isOuterTrainBoss                    = false;
	[SerializeField]                            private bool						isMiniboss                          = false;
	[SerializeField]                            private bool						canAttack                           = true;
	[SerializeField]                            private bool						ascendsTrainAutomatically           = true;
	[SerializeField]                            private int							attackDamage                        = 10;
	[SerializeField, Tooltip("When attacking, this character moves next to its target before hitting it.")]
												private bool						attackTeleportsToDefender           = true;
	[SerializeField, Tooltip("When dying, this character slides backwards.")]
												private bool						deathSlidesBackwards                = true;
	[SerializeField]                            private CharacterDeathVFX.Type		deathType                           = CharacterDeathVFX.Type.Normal;
	[SerializeField]                            private RuntimeAnimatorController	animationController                  = null;
	[SerializeField]							private List<CharacterTriggerData>	triggers                            = new List<CharacterTriggerData>();
	[SerializeField]                            private List<string>				subtypeKeys                         = new List<string>();
	[SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character), Tooltip("The projectile to fire when attacking")]
												private VfxAtLoc					projectilePrefab					= null;
	[SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character), Tooltip("The VFX to put on the target when attacking to override CombatManager CombatReactVFXPrefab")]
												private VfxAtLoc					impactVFX							= null;
	[SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character)]
												private VfxAtLoc					deathVFX							= null;
	[SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character)]
												private VfxAtLoc					bossSpellCastVFX					= null;
	[SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Room)]
												private VfxAtLoc					bossRoomSpellCastVFX				= null;
    [SerializeField]                            private StatusEffectStackData[]		startingStatusEffects				= null;
    [SerializeField]                            private string[]					statusEffectImmunities				= null;
    [SerializeField]							private bool						removeTriggersOnRelentlessChange	= false;
    [SerializeField]                            private List<ActionGroupData>		bossActionGroups					= new List<ActionGroupData>();
    [SerializeField]                            private CharacterSoundData			characterSoundData                  = null;
	[SerializeField]                            private CharacterChatterData		characterChatterData				= null;
	[SerializeField]							private List<RoomModifierData>		roomModifiers						= new List<RoomModifierData>();
	[SerializeField, LocalizedTextKey(false)]	private List<string>				characterLoreTooltipKeys            = null;
	[SerializeField, Tooltip("The default character prefab to use if one isn't found.  (Which should never happen in the shpped game)")]
												private FallbackData				fallbackData						= null;

	/// <summary>
	/// Filled lazily by GetSprite. A null result is not remembered, so lookups repeat until a
	/// sprite is found.
	/// </summary>
	private Sprite	characterSpriteCache = null;

	#endregion

	#region properties

	/// <summary>
	/// Shared by GetCharacterCardText and GetStartingStatusEffectText. Each clears it first and
	/// returns a new string, so neither result keeps a reference to the buffer.
	/// </summary>
	private StringBuilder	stringBuilder = new StringBuilder(64);

	#endregion

    #region Public Functions

    public string GetNameKey()		=> nameKey;
    public string GetName()			=> nameKey.Localize();
	public string GetNameEnglish()	=> nameKey.LocalizeEnglish();
	public string GetAssetKey()		=> this.name;

	/// <summary>
	/// An addressable reference's Asset is set only once it has been loaded, so this is false for a
	/// reference that is assigned but not loaded.
	/// </summary>
	public bool HasCharacterPrefabVariant()					=> characterPrefabVariantRef.Asset != null;

	/// <summary>
	/// When the loaded asset is missing or is not a GameObject, the fallback default prefab is
	/// returned instead. The result is null if there is also no fallback. The error logged
	/// afterwards is written only when no asset is loaded.
	/// </summary>
	public GameObject GetCharacterPrefabVariant()
    {
		var prefabObject = characterPrefabVariantRef.Asset as GameObject;
        if(prefabObject == null)
        {
            if(fallbackData)
            {
				prefabObject = fallbackData.GetDefaultCharacterPrefab();
			}

			this.LogCharacterArtMissingError();
		}
		return prefabObject;
	}

	public void LogCharacterArtMissingError()
	{
		if(HasCharacterPrefabVariant() == false)
        {
			string errorMssg = "Character art missing for: [" + this.name + "]";
			LansaLix.Logging.Log.Error(LansaLix.Logging.LogGroups.AssetLoading, errorMssg);
		}
	}

	public CharacterDeathVFX.Type GetDeathType() => this.deathType;
	public bool IsOuterTrainBoss() => this.isOuterTrainBoss;
	public BossState.AttackPhase GetValidBossAttackPhase() => this.validBossAttackPhase;
	public bool IsMiniboss() => this.isMiniboss;

	public int GetSize()							=> this.size;
	public bool BlockVisualSizeIncrease()			=> this.blockVisualSizeIncrease;
	public int GetHealth()							=> this.health;
	public bool GetCanBeHealed()					=> this.canBeHealed;
	public bool GetCanAttack()						=> this.canAttack;
    public bool GetAscendsTrainAutomatically()		=> this.ascendsTrainAutomatically;
    public int GetAttackDamage()					=> this.attackDamage;
	public List<CharacterTriggerData> GetTriggers()	=> this.triggers;
	public List<SubtypeData> GetSubtypes()			=> SubtypeManager.GetSubtypeData(this.subtypeKeys);
    /// <summary>
    /// Only the first subtype is considered, and only if its key has a translation; otherwise null.
    /// </summary>
    public string GetLocalizedSubtype()
	{
		var subtypes = this.GetSubtypes();
		if (subtypes.Count > 0 && subtypes[0].Key.HasTranslation())
		{
			return subtypes[0].LocalizedName;
		}
		return null;
	}
    /// <summary>
    /// Overwrites the caller's builder. It filters a copy so the caller's list is untouched,
    /// dropping untranslated subtypes and the SubtypesData_Chosen key. One to three names are
    /// formatted. With none left nothing is written. With four or more, only the italics tags are
    /// written when italics is requested.
    /// </summary>
    public static void GetLocalizedSubtypes(List<SubtypeData> subtypes, StringBuilder stringBuilder, bool italics = false)
    {
        stringBuilder.Clear();
        var valid = new List<SubtypeData>(subtypes);
        valid.RemoveAll(s => !s.Key.HasTranslation());
        valid.RemoveAll(s => s.Key == "SubtypesData_Chosen");
        if (italics && valid.Count > 0)
        {
            stringBuilder.Append("<i>");
        }

        if (valid.Count == 3)
        {
            stringBuilder.Append(string.Format("TextFormat_SpacedItems3".Localize(), valid[0].LocalizedName, valid[1].LocalizedName, valid[2].LocalizedName));
        }
        else if (valid.Count == 2)
        {
            stringBuilder.Append(string.Format("TextFormat_SpacedItems".Localize(), valid[0].LocalizedName, valid[1].LocalizedName));
        }
        else if (valid.Count == 1)
        {
            stringBuilder.Append(valid[0].LocalizedName);
        }


        if (italics && valid.Count > 0)
        {
            stringBuilder.Append("</i>");
        }
    }

    public bool GetRemoveTriggersOnRelentlessChange()				=> removeTriggersOnRelentlessChange;
    public List<ActionGroupData> GetBossActionData()				=> bossActionGroups;
    public CharacterSoundData GetCharacterSoundData()				=> characterSoundData;
    public CharacterChatterData GetCharacterChatterData()			=> characterChatterData;
    public List<string> GetCharacterLoreTooltipKeys()				=> characterLoreTooltipKeys;

    public void ClearSpriteCache()
    {
	    this.characterSpriteCache = null;
    }
    /// <summary>
    /// Resolving the prefab may fall back or log an error, which is why the sprite is cached.
    /// </summary>
    public Sprite GetSprite()
    {
	    if(this.characterSpriteCache == null)
        {
		    this.characterSpriteCache = GetSpriteFromCharacterPrefab(GetCharacterPrefabVariant());
	    }
	    return this.characterSpriteCache;
    }
    public List<RoomModifierData> GetRoomModifiersData() => roomModifiers;

    /// <summary>
    /// Each null-conditional step makes the result null when the prefab, its CharacterUI or the
    /// sprite renderer is missing.
    /// </summary>
    public static Sprite GetSpriteFromCharacterPrefab(GameObject characterPrefab)
    {
	    return characterPrefab?.GetComponentInChildren<CharacterUI>()?.GetSpriteRenderer()?.sprite;
    }
    public RuntimeAnimatorController GetAnimatorController()		=> animationController;
	public bool IsAttackTeleportsToDefender()						=> attackTeleportsToDefender;
	public bool IsDeathSlidesBackwards()							=> deathSlidesBackwards;
	public VfxAtLoc GetProjectilePrefab()							=> projectilePrefab;
	public VfxAtLoc GetImpactVfx()									=> impactVFX;
	public VfxAtLoc GetDeathVfx()									=> deathVFX;
	public VfxAtLoc GetBossSpellCastVfx()							=> bossSpellCastVFX;
	public VfxAtLoc GetBossRoomSpellCastVfx()						=> bossRoomSpellCastVFX;
	public StatusEffectStackData[] GetStartingStatusEffects()		=> startingStatusEffects;
	public string[] GetStatusEffectImmunities()						=> statusEffectImmunities;

	/// <summary>
	/// Adds the character parameter of every effect in every action of every boss action group,
	/// with no filtering, so duplicates follow the collection's own rules.
	/// </summary>
	public void AddSpawnedCharacterData(ICollection<CharacterData> collected)
	{
		if (bossActionGroups != null)
		{
			for (int i = 0; i < bossActionGroups.Count; ++i)
			{
				var bossActionList = bossActionGroups[i].GetActions();
				for (int k = 0; k < bossActionList.Count; k++)
				{
					var allEffects = bossActionList[k].GetActionEffectData();
					for (int j = 0; j < allEffects.Count; ++j)
					{
						collected.Add(allEffects[j].GetParamCharacterData());
					}
				}
			}
		}
	}

	/// <summary>
	/// Lists trigger descriptions one per line and skips special ability triggers. An untranslated
	/// trigger shown only because generated text is on writes nothing, but it still sets
	/// showNewline, so the next entry starts on a new line. Room modifier descriptions are then
	/// added, with ", " written after every modifier except the last. For three modifiers with an
	/// untranslated middle one, this gives "A, , C".
	/// </summary>
	public void GetCharacterCardText(out string text, CardState cardState, RelicManager relicManager = null, SaveManager saveManager = null)
	{
		this.stringBuilder.Clear();

		bool showGeneratedText = LocalizationUtil.ShouldShowGeneratedText();
		bool showNewline = false;

		foreach (var trigger in this.triggers)
		{
			if (CharacterTriggerData.IsSpecialAbilityTrigger(trigger.GetTrigger()))
			{
				continue;
			}

			bool hasTranslation = trigger.GetDescriptionKey().HasTranslation();
			if (hasTranslation || showGeneratedText)
			{
				if (showNewline)
				{
					this.stringBuilder.Append(Environment.NewLine);
				}

				string keyword = trigger.GetKeywordText();

				if (hasTranslation)
				{
					string description = trigger.GetDescriptionKey().Localize(new CardEffectLocalizationContext(trigger, relicManager, saveManager));
					this.stringBuilder.AppendFormat("TextFormat_Colon".Localize(), keyword, description);
				}

				showNewline = true;
			}
		}

		for (int i = 0; i < this.roomModifiers.Count; i++)
        {
			if(this.roomModifiers[i].GetDescriptionKey().HasTranslation())
            {
				this.stringBuilder.Append(this.roomModifiers[i].GetDescriptionKey().Localize(this.roomModifiers[i]));
            }
			if(i < (this.roomModifiers.Count - 1))
			{
				this.stringBuilder.Append(", ");
			}
        }

		text = this.stringBuilder.ToString();
	}

	/// <summary>
	/// Each effect becomes a bold localized name, with its stack count when the effect data shows
	/// stacks, and ends with the localized period format. Entries are separated by the localized
	/// item spacing. Startingstatuseffects is iterated directly, so the field must be set.
	/// </summary>
	public string GetStartingStatusEffectText()
    {
		//****************************************************************
		// Calculate the label including localization.
		//****************************************************************
		this.stringBuilder.Clear();

		foreach (StatusEffectStackData statusEffect in startingStatusEffects)
		{
			StatusEffectData statusEffectData = StatusEffectManager.Instance.GetStatusEffectDataById(statusEffect.statusId);

			string statusEffectLoc = StatusEffectManager.GetLocalizedName(statusEffect.statusId, statusEffect.count, 
																		  inBold: true, showStacks : statusEffectData.ShowStackCount(),
																		  inCardBodyText: true);

			string newEffectLoc	 = string.Format("TextFormat_Period".Localize(), statusEffectLoc);

			if (this.stringBuilder.Length > 0)
			{
				this.stringBuilder.Append("TextFormat_SpaceBetweenItems".Localize());
			}

			this.stringBuilder.Append(newEffectLoc);
		}

		return this.stringBuilder.ToString();
	}

	/// <summary>
	/// Returns the first effect in any PostCombatHealing trigger whose state name equals the
	/// CardEffectHeal type name, or null; IsHealer relies on that null.
	/// </summary>
	public CardEffectData GetHealerEffect()
	{
		foreach (var trigger in this.triggers)
		{
			if (trigger.GetTrigger() == CharacterTriggerData.Trigger.PostCombatHealing)
			{
				foreach (var effect in trigger.GetEffects())
				{
					if (effect.GetEffectStateName() == typeof(CardEffectHeal).Name)
					{
						return effect;
					}
				}
			}
		}

		return null;
	}

	public bool IsHealer()
	{
		return this.GetHealerEffect() != null;
	}

	public bool IsChampion()
    {
		var subtypes = this.GetSubtypes();
        for (int i = 0; i < subtypes.Count; ++i)
        {
	        if (subtypes[i].IsChampion)
	        {
		        return true;
	        }
        }
        return false;
    }

	public bool HasOnAttackTrigger()
	{
		for (int i = 0, c = this.triggers.Count; i < c; ++i)
		{
			if (this.triggers[i].GetTrigger() == CharacterTriggerData.Trigger.OnAttacking)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Both outputs are set every time; the result is true only when a required count is set and a
	/// variant is assigned.
	/// </summary>
	public bool GetHellforgedCrystalsVariantStats(out int requiredCrystals, out CharacterData variant)
	{
		variant = pactCrystalsVariantData;
		requiredCrystals = pactCrystalsRequiredCount;

		return (requiredCrystals != NoPactCrystalsVariantSet && variant != null);
	}

	public ReorderableCharacterShardUpgradeList GetBypassPactCrystalsUpgradeDataList()
	=> bypassPactCrystalsUpgradeDataList;

	/// <summary>
	/// No texture is provided for sprite queries; the result is always null.
	/// </summary>
	public Texture2D GetQueryableSprite()
    {
	    return null;
    }

    public void CollectReferencedCharacters(ICollection<CharacterData> collected)
    {
	    // Triggers
	    foreach (var trigger in triggers)
	    {
		    trigger.CollectReferencedCharacters(collected);
	    }
    }

    /// <summary>
    /// Adds the prefab reference only, and only when the list is non-null.
    /// </summary>
    public void GetAddressableAssets(List<AssetReference> addressableAssets) =>
	    addressableAssets?.Add(characterPrefabVariantRef);

    #endregion
}
