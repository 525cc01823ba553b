/*
 * Converts one trait type into another on cards that pass an optional upgrade-mask filter; both
 * types are resolved by name in Initialize. A null filter lets every card through. ConvertTraits
 * runs on every card that passes, but the method returns true only when the card had the source
 * trait beforehand.
 */
using System;

public sealed class RelicEffectModifyTrait : RelicEffectBase, ICardModifierRelicEffect
{
	private CardUpgradeMaskData _cardFilter;

	private Type _sourceTraitType;

	private Type _targetTraitType;

	public override void Initialize(RelicState relicState, RelicData srcRelicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, srcRelicData, relicEffectData);
		_cardFilter = relicEffectData.GetParamCardFilter();
		_sourceTraitType = Type.GetType(relicEffectData.GetSourceTrait());
		_targetTraitType = Type.GetType(relicEffectData.GetTargetTrait());
	}

	public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
	{
		bool result = false;
		if ((UnityEngine.Object)_cardFilter == (UnityEngine.Object)null || _cardFilter.FilterCard(cardState, relicManager))
		{
			if (cardState.HasTrait(_sourceTraitType))
			{
				result = true;
			}
			cardState.ConvertTraits(_sourceTraitType, _targetTraitType);
		}
		return result;
	}

    public bool GetTooltip(out string title, out string body)
	{
		title = string.Empty;
		body = string.Empty;
		return false;
	}
}
