/*
 * Serialized definition of a relic: localization keys, icon, lore tooltip settings and the list of
 * effect data that drives its behaviour. The effect list also feeds card-text replacement, which
 * treats a relic as an effect carrier with no traits, so its localization parameters are resolved
 * through the same helpers that cards use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class RelicData : GameData, IAssetKey, ISpriteQueryable, ILocalizationEffectPower
{
	public string GetAssetKey()
	{
		// The asset key is the Unity object name of this asset, and GetDebugName returns the same
		// value.
		return base.name;
	}

	public string GetNameKey()
	{
		return this.nameKey;
	}

	public string GetName()
	{
		return LocalizationExtensions.Localize(this.nameKey, null);
	}

	public string GetNameEnglish()
	{
		return LocalizationExtensions.LocalizeEnglish(this.nameKey, true, null);
	}

	public string GetDescriptionKey()
	{
		return this.descriptionKey;
	}

	public string GetRelicActivatedKey()
	{
		return this.relicActivatedKey;
	}

	public List<string> GetRelicLoreTooltipKeys()
	{
		// A divine variant always gets a new list holding the single divine artifact lore key,
		// ignoring the serialized keys; otherwise the serialized list itself is returned.
		if (this.divineVariant)
		{
			return new List<string>
			{
				"Lore_DivineArtifact"
			};
		}
		return this.relicLoreTooltipKeys;
	}

	public RelicLoreTooltipStyle GetRelicLoreTooltipStyle()
	{
		return this.relicLoreTooltipStyle;
	}

	public Sprite GetIcon()
	{
		return this.icon;
	}

	public bool IsDivineVariant()
	{
		return this.divineVariant;
	}

	public List<RelicEffectData> GetEffects()
	{
		return this.effects;
	}

	public Texture2D GetQueryableSprite()
	{
		Texture2D result = null;
		try
		{
			// A missing icon or any failure while reading its texture is caught, and null is
			// returned.
			result = this.GetIcon().texture;
		}
		catch (Exception)
		{
		}
		return result;
	}

	public RelicEffectData GetFirstRelicEffectData<T>() where T : class, IRelicEffect
	{
		RelicEffectData result = null;
		foreach (RelicEffectData relicEffectData in this.effects)
		{
			// Compares against the short type name of T, without namespace; the first matching
			// effect wins, and null means none matched.
			if (relicEffectData.GetEffectClassName() == typeof(T).Name)
			{
				result = relicEffectData;
				break;
			}
		}
		return result;
	}

	public void CollectReferencedCharacters(ICollection<CharacterData> collected)
	{
		if (this.effects != null)
		{
			foreach (RelicEffectData relicEffectData in this.effects)
			{
				relicEffectData.CollectReferencedCharacters(collected);
			}
		}
	}

	public virtual bool CanShowNotifications
	{
		get
		{
			return true;
		}
	}

	public virtual string RelicTypeKey
	{
		get
		{
			return null;
		}
	}

	public string GetDebugName()
	{
		return this.GetAssetKey();
	}

	public int GetNumEffects()
	{
		return this.effects.Count;
	}

	public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
	{
		return this.effects[effectIdx];
	}

	public int GetNumTraits()
	{
		// Relics expose their effects to text replacement but never any traits.
		return 0;
	}

	public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx)
	{
		return null;
	}

	public string GetLocalizationParameterValue(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
	{
		return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, param, false);
	}

	public int? GetLocalizationParameterPluralAmount(string param, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext)
	{
		bool powerModified;
		// Only the integer value is returned; whether the power was modified is discarded.
		return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, param, out powerModified);
	}

	public int GetCardPlayedCostStatModifier()
	{
		return 0;
	}

	[SerializeField]
	[LocalizedTextKey(false)]
	private string nameKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string descriptionKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private string relicActivatedKey;

	[SerializeField]
	[LocalizedTextKey(false)]
	private List<string> relicLoreTooltipKeys;

	[SerializeField]
	private RelicLoreTooltipStyle relicLoreTooltipStyle;

	[SerializeField]
	private Sprite icon;

	[SerializeField]
	private bool divineVariant;

	[SerializeField]
	protected List<RelicEffectData> effects;

	public enum RelicLoreTooltipStyle
	{
		Herzal,
		Malicka,
		Heph
	}
}
