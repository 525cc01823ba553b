/*
 * Turns placeholder parameters in card text into numbers, or into a short rich-text string for
 * cost. GetCardTextReplacementIntegerValue lowercases a dotted parameter and splits it. It uses
 * the first part to pick an effect or trait by index. Depending on the later parts, it then calls
 * ParseUpgradeStat, ProcessEffect, ProcessStatusMultiplier or the status-index branch, and it
 * reports through powerModified whether the value differs from the unmodified one. Errors go
 * through GetCardTextReplacementValue_Error, which logs only while playing and returns null,
 * although some paths return 0 instead. GetCardTextReplacementStringValue handles only the
 * single-part cost parameter.
 */
using LansaLix.Logging;
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public static class CardTextReplacements
{
	/// <summary>
	/// Example: "Effect0.Power" splits into "effect0" and "power" and gives effect 0's param int.
	/// "Effect1.Status0.Power" gives the modified stack count of status 0 on effect 1. An unknown
	/// first part, or more than four parts, returns null without logging.
	/// </summary>
	public static int? GetCardTextReplacementIntegerValue(ILocalizationEffectPower cardData, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, string param, out bool powerModified )
	{
		powerModified = false;

		param = param.ToLowerInvariant();	// We consider the incoming param to be lowercase
		string[] split = param.Split('.');

		// Example: "effect0.upgrade.status0.power.x" has five parts and is rejected here.
		if ( split.Length < 1 || split.Length > MAX_PARAM_PARTS )
		{
			return null;
		}

		// This is a prefix test only, so "effectx" passes here and then fails the anchored regex
		// below.
		if ( !split[0].StartsWith(NAME_EFFECT) && !split[0].StartsWith(NAME_TRAIT) && !split[0].StartsWith(NAME_STATUS_MULITPLIER) )
		{
			return null;
		}

		//
		// Effect or Null
		//
		ICardEffectDataOrState effect = null;
		// A single-part parameter such as "effect0" skips the lookup and leaves effect null; power
		// then stays unset and is reported as an error at the end.
		if ( split[0].StartsWith(NAME_EFFECT) && split.Length > 1 )
		{
			Match match = _regexEffectLocalizationParam.Match(split[0]);
			if ( !match.Success )
			{
				return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Doesn't start with Effect<#> (Example: Effect0)", param );
			}
			
			int effectIdx = -1;
			// TryParse also fails on a digit string too long for int, for example one with eleven
			// digits.
			if ( !int.TryParse( match.Groups[NAME_EFFECT_CAPTURE].Value, out effectIdx ) )
			{
				return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Effect index is invalid", param );
			}

			if ( effectIdx < 0 || effectIdx >= cardData.GetNumEffects() )
			{
				return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Effect index is out of bounds", param );
			}

			effect = cardData.GetEffectDataOrState(effectIdx);
		}

		//
		// Trait or Null
		//
		ICardTraitDataOrState cardTrait = null;
		if ( split[0].StartsWith(NAME_TRAIT) && split.Length > 1 )
		{
			Match match = _regexTraitLocalizationParam.Match(split[0]);
			if ( !match.Success )
			{
				return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Doesn't start with Trait<#> (Example: Trait0)", param );
			}
			
			int traitIdx = -1;
			if ( !int.TryParse( match.Groups[NAME_TRAIT_CAPTURE].Value, out traitIdx ) )
			{
				return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Trait index is invalid", param );
			}

			if ( traitIdx < 0 || traitIdx >= cardData.GetNumTraits() )
			{
				return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Trait index is out of bounds", param );
			}

			cardTrait = cardData.GetCardTraitDataOrState(traitIdx);
		}

		int? power = null;

		// Upgrade parameters take the form effect#.upgrade.stat or effect#.upgrade.status#.power.
		// When parsing fails the result is 0, not null.
		if ( split.Length > 1 && split[1] == NAME_UPGRADE )
		{
			if ( !ParseUpgradeStat( cardData, effect, split, param, relicManager, characterContext, out int powerInt, out powerModified ) )
			{
				return 0;
			}

			power = powerInt;
		}
		else
		{
			if ( cardTrait != null )
			{
				switch (split[1])
				{
					case NAME_POWER:
						power = cardTrait.GetModifiedParamInt( saveManager );
						int traitPower = cardTrait.GetParamInt();	// Unmodified
						// For traits, powerModified compares the modified value with the raw
						// paramInt. CardTraitData returns paramInt for both, so it reports no
						// change.
						powerModified = traitPower != power;
					break;

					case NAME_STATUS_MULITPLIER:
						ProcessStatusMultiplier(cardTrait, cardData, relicManager, ref power, ref powerModified);
					break;

					default:
						return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: After Trait#. must be Power", param );
				}
			}
			else if( split.Length == 2 && effect != null )  // Is not status
			{
				// ProcessEffect writes power through ref and also returns it. On an error it
				// returns null, which the check at the end reports a second time.
				power = ProcessEffect(split[1], effect, cardData, relicManager, saveManager, ref power, ref powerModified);
			}
			else if ( split.Length == 3 )
			{
				// ParseStatusIndex returns -1 on a bad "status#" part, and the idx < 0 test then
				// rejects it.
				int idx = ParseStatusIndex( cardData, split[1], param );
				if ( idx < 0 || idx >= effect.GetParamStatusEffectStackData().Length )
				{
					// The error's null result is discarded and the caller gets 0.
					GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Status index is out of bounds", param );
					return 0;
				}

				// After Status#. map
				if ( split[2] == NAME_POWER )
				{
					StatusEffectStackData baseStatusEffect = effect.GetParamStatusEffectStackData()[idx];
					// includeAdders: true includes flat added stacks; the power_noadders branch below
					// passes false to leave them out.
					StatusEffectStackData modifiedStatusEffect = effect.GetParamStatusEffectStackDataModified(relicManager: relicManager, onCharacter: characterContext, includeAdders: true )[idx];
					power = modifiedStatusEffect.count;
					powerModified = baseStatusEffect.count != modifiedStatusEffect.count;
				}	
				else if ( split[2] == NAME_POWER_NOADDERS )
				{
					StatusEffectStackData baseStatusEffect = effect.GetParamStatusEffectStackData()[idx];
					StatusEffectStackData modifiedStatusEffect = effect.GetParamStatusEffectStackDataModified(relicManager: relicManager, onCharacter: characterContext, includeAdders: false )[idx];
					power = modifiedStatusEffect.count;
					powerModified = baseStatusEffect.count != modifiedStatusEffect.count;
				}

				// This will allow you to gather the original number on a status effect
				else if ( split[2] == NAME_POWER_UNMODIFIED )
				{
					StatusEffectStackData baseStatusEffect = effect.GetParamStatusEffectStackData()[idx];
					power = baseStatusEffect.count;
					powerModified = false;
				}
				else
				{
					return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: After Status#. must be Power", param );
				}
			}
		}

		// Reached, for example, with "effect0" alone, or with "statusmultiplier.power" when no
		// trait was chosen.
		if ( !power.HasValue )
		{
			return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Power wasn't set.  This is an error in the code logic", param );
		}

		return power;
	}

	/// <summary>
	/// subParam is the part after effect#. power and powerabs reject ranged effects, and minpower
	/// and maxpower require them. Each case compares its value with the matching unmodified getter
	/// to set powerModified.
	/// </summary>
	private static int? ProcessEffect(string subParam, ICardEffectDataOrState effect, ILocalizationEffectPower cardData, RelicManager relicManager, SaveManager saveManager, ref int? power, ref bool powerModified)
	{
		switch( subParam )
		{
			case NAME_POWER:
			case NAME_POWER_ABS:
				if (effect.GetUseIntRange())
				{
					return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Effect is a range but .Power was used.  Use .MinPower or .MaxPower for a ranged effect", subParam );
				}
				power = effect.GetParamInt();

				CardEffectData cardEffectData = effect as CardEffectData;
				// Only a CardEffectData whose state name is CardEffectRewardGold is adjusted
				// through the save manager. The adjusted amount then counts as modified when it
				// differs from the unmodified param.
				if ( saveManager != null && cardEffectData != null && cardEffectData.GetEffectStateName() == nameof(CardEffectRewardGold))
				{
					power = saveManager.GetAdjustedGoldAmount( power.Value, true );
				}

				powerModified = effect.GetUnmodifiedParamInt() != power;
				// powerModified was set before the absolute value is taken, so turning a sign
				// around does not count as a change. Example: a param of -3 with an unmodified -3
				// gives 3 and powerModified false.
				if ( subParam == NAME_POWER_ABS )
				{
					power = Mathf.Abs( power.Value );
				}
				break;

			case NAME_MIN_POWER:
				if (!effect.GetUseIntRange())
				{
					return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Effect is not a range but .MinPower was used.  Use .Power for a non-ranged effect", subParam );
				}
				power = effect.GetParamMinInt();
				powerModified = effect.GetUnmodifiedParamMinInt() != power;
				break;

			case NAME_MAX_POWER:
				if (!effect.GetUseIntRange())
				{
					return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Effect is not a range but .MaxPower was used.  Use .Power for a non-ranged effect", subParam );
				}
				power = effect.GetParamMaxInt();
				powerModified = effect.GetUnmodifiedParamMaxInt() != power;
				break;

			default:
				return GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: After Effect#. must be Power, MinPower, or MaxPower", subParam );
		}
		
		return power;
	}
	
	/// <summary>
	/// Acts only for a trait whose state name is CardTraitScalingAddStatusEffect.NAME; for any
	/// other trait, power stays null and the caller logs an error. It starts from the trait's
	/// paramInt and multiplies it by each of the card's traits' GetModifiedStatusEffectStacks for
	/// one stack of the trait's first status effect. Example: paramInt 2 with traits returning 1, 2
	/// and 1 gives 4, and powerModified is true.
	/// </summary>
	private static void ProcessStatusMultiplier(	ICardTraitDataOrState cardTrait, 
													ILocalizationEffectPower cardData,
													RelicManager relicManager,
													ref int? power, 
													ref bool powerModified )
	{
		if( cardTrait.GetTraitStateName() == CardTraitScalingAddStatusEffect.NAME )
		{
			// Modified number of status effect stacks
			power = cardTrait.GetParamInt();
			int powerBase = power.Value;
			
			// A copy, so that setting count to 1 below does not change the trait's own status
			// data.
			StatusEffectStackData tempStatusEffect = cardTrait.GetParamStatusEffects()[ 0 ].Copy();

			if( cardTrait.GetParamStatusEffects().Length > 0 )
			{
				// for every amount of trait & item that add match status effects
				for( int j=0; j<cardData.GetNumTraits(); j++ )
				{
					ICardTraitDataOrState tempTraitData = cardData.GetCardTraitDataOrState( j );
					// Assuming the first status effect is what we care about
					tempStatusEffect.count = 1;
					power *= tempTraitData.GetModifiedStatusEffectStacks( tempStatusEffect );
				}
			}

			
			powerModified = powerBase != power;
		}
	}

	/// <summary>
	/// Only the single-part parameter "x" produces text. It is the sum of the relic manager's cost
	/// modifier (0 when relicManager is null) and the card's own cost modifier. Example: relic +1
	/// and card -3 give "-2"; a total of 0, a null cardData or any other parameter gives an empty
	/// string.
	/// </summary>
	public static string GetCardTextReplacementStringValue(ILocalizationEffectPower cardData, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, string param, out bool textModified )
	{
		textModified = false;

		param = param.ToLowerInvariant();	// We consider the incoming param to be lowercase
		string[] split = param.Split('.');

		if ( split.Length == 1 )
		{
			string replaceString = split[0];
			if ( replaceString == NAME_COST_PREFIX && cardData != null )
			{
				// Default card added stat modifier
				int modifiedCost = ((relicManager != null) ? relicManager.GetCardPlayedCostStatModifier() : 0) + cardData.GetCardPlayedCostStatModifier();
				if ( modifiedCost != 0 )
				{
					string modifierString = string.Format( "+{0}", modifiedCost );
					// A negative number already carries its minus sign, so the "+" format is
					// replaced.
					if( modifiedCost < 0 )
					{
						modifierString = string.Format( "{0}", modifiedCost );
					}
					return $"<color=#007300FF>(<sprite name=\"Xcost\">{modifierString})</color>";	
				}
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// split[2] names a stat such as bonusdamage, or status# for a status upgrade, which also needs
	/// a fourth part "power". powerModified stays false on every path. A false return makes the
	/// caller show 0.
	/// </summary>
	private static bool ParseUpgradeStat(	ILocalizationEffectPower cardData, 
											ICardEffectDataOrState effect,
											string[] split,
											string param, 
											RelicManager relicManager, 
											CharacterState characterContext,
											out int power, 
											out bool powerModified )
	{
		//
		// After Effect#. must equal .Upgrade
		//
		CardUpgradeData cardUpgradeData = effect.GetParamCardUpgradeData();
		power = 0;
		powerModified = false;

		if ( cardUpgradeData == null )
		{
			GetCardTextReplacementValue_Error<int?>(cardData, "Effect doesn't have a valid Param CardUpgradeData", param );
			return false;
		}

		switch (split[2])
		{
			case NAME_BONUS_DAMAGE:
				power = cardUpgradeData.GetBonusDamage();
				return true;

			case NAME_BONUS_HP:
				power = cardUpgradeData.GetBonusHP();
				return true;

			case NAME_COST_REDUCTION:
				power = cardUpgradeData.GetCostReduction();
				return true;
			case NAME_COST_REDUCTION_ABS:
				// Example: a cost reduction of -1 gives 1 here and -1 under costreduction.
				power = Mathf.Abs( cardUpgradeData.GetCostReduction() );
				return true;

			case NAME_BONUS_HEAL:
				power = cardUpgradeData.GetBonusHeal();
				return true;

			case NAME_BONUS_SIZE:
				power = cardUpgradeData.GetBonusSize();
				return true;
		}

		// Special handling for Status 
		int idx = ParseStatusIndex( cardData, split[2], param );
		if ( idx < 0 || idx >= cardUpgradeData.GetStatusEffectUpgrades().Count )
		{
			GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Status index is out of bounds", param );
			return false;
		}

		StatusEffectStackData statusEffectUpgrade = cardUpgradeData.GetStatusEffectUpgrades()[ idx ];
		// power is set before the fourth part is checked, but a false return below makes the
		// caller ignore it.
		power = statusEffectUpgrade.count;

		if ( split.Length < 4 || split[3] != NAME_POWER )
		{
			GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: After Status#. must be Power" , param);
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Returns -1 after logging when the text is not "status" followed by digits. Callers treat -1
	/// as out of bounds, so a bad part logs two warnings.
	/// </summary>
	private static int ParseStatusIndex( ILocalizationEffectPower cardData, string statusIndex, string param )
	{
		Match match = _regexStatusLocalizationParam.Match(statusIndex);
		if ( !match.Success )
		{
			GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Second part of three is expect to be Status<#> (Example: Status0)", param );
			return -1;
		}
		
		int idx = -1;
		if ( !int.TryParse( match.Groups[NAME_STATUS_CAPTURE].Value, out idx ) )
		{
			GetCardTextReplacementValue_Error<int?>(cardData, "Replacement string error: Status index is invalid", param );
			return -1;
		}
		return idx;
	}

	/// <summary>
	/// Always returns default(T), which is null for int?. Warnings are written only while
	/// Application.isPlaying.
	/// </summary>
	private static T GetCardTextReplacementValue_Error<T>(ILocalizationEffectPower cardData, string msg, string param )
	{
		if( Application.isPlaying )
		{
			Log.Warning(LogGroups.Localization, cardData.GetDebugName() + ": " + msg +": \"" + param + "\"" );
		}
		return default( T );
	}

	/// <summary>
	/// The parameter is lowercased on entry, so all name constants must be lowercase to ever match.
	/// </summary>
	private const int MAX_PARAM_PARTS = 4;

	private const string NAME_EFFECT = "effect";
	private const string NAME_TRAIT = "trait";
	private const string NAME_STATUS_MULITPLIER = "statusmultiplier";
	private const string NAME_UPGRADE = "upgrade";
	private const string NAME_POWER = "power";
	private const string NAME_POWER_ABS = "powerabs";
	private const string NAME_POWER_NOADDERS = "power_noadders";
	private const string NAME_POWER_UNMODIFIED = "power_unmodified";
	private const string NAME_MIN_POWER = "minpower";
	private const string NAME_MAX_POWER = "maxpower";
	private const string NAME_COST_PREFIX = "x";

	private const string NAME_BONUS_DAMAGE = "bonusdamage";
	private const string NAME_BONUS_HP = "bonushp";
	private const string NAME_COST_REDUCTION = "costreduction";
	private const string NAME_COST_REDUCTION_ABS = "costreductionabs";
	private const string NAME_BONUS_HEAL = "bonusheal";
	private const string NAME_BONUS_SIZE = "bonussize";

	/// <summary>
	/// Anchored at both ends, so "effect0x" or "xeffect0" fails; group 1 holds the index digits.
	/// </summary>
	private const string NAME_EFFECT_REGEX = "^effect(\\d+)$";
	private const string NAME_TRAIT_REGEX = "^trait(\\d+)$";
	private const string NAME_STATUS_REGEX = "^status(\\d+)$";

	private const int NAME_EFFECT_CAPTURE = 1;
	private const int NAME_TRAIT_CAPTURE = 1;
	private const int NAME_STATUS_CAPTURE = 1;

	private	static readonly Regex _regexEffectLocalizationParam	= new Regex( NAME_EFFECT_REGEX, RegexOptions.Singleline );
	private	static readonly Regex _regexTraitLocalizationParam	= new Regex( NAME_TRAIT_REGEX, RegexOptions.Singleline );
	private	static readonly Regex _regexStatusLocalizationParam	= new Regex( NAME_STATUS_REGEX, RegexOptions.Singleline );	
}
