using System.Collections;
using System.Collections.Generic;
using LansaLix;

/// <summary>
/// When the card is played, every unit of the trait's team in the selected room gains the trait's
/// first status, paramInt stacks for each point of the tracked statistic. For example 2 stacks per
/// card played this turn, with 3 played, applies 6.
/// </summary>
public sealed class CardTraitScalingAddStatusEffect : CardTraitState
{
	/// <summary>
	/// Trait state name as written in the card data, for code that matches traits by name.
	/// </summary>
	public const string NAME = nameof(CardTraitScalingAddStatusEffect);

	private List<CharacterState> targets = new List<CharacterState>();

	public override IEnumerator OnCardPlayed(CardState cardState, CardManager cardManager, RoomManager roomManager)
	{
		StatusEffectStackData[] statusEffects = GetParamStatusEffects();
		if (statusEffects == null || statusEffects.Length == 0 || GetParamTeamType() == Team.Type.None)
		{
			yield break;
		}

		int stacks = GetScaledStacks(cardManager.GetCardStatistics());
		if (stacks <= 0)
		{
			yield break;
		}

		RoomState room = roomManager.GetRoom(roomManager.GetSelectedRoom());
		if (room == null)
		{
			yield break;
		}

		targets.Clear();
		room.AddCharactersToList(targets, GetParamTeamType());
		// The card is passed as the source, so its other traits (such as Juice) still adjust the
		// stacks.
		CharacterState.AddStatusEffectParams addStatusEffectParams = new CharacterState.AddStatusEffectParams
		{
			sourceCardState = cardState,
			cardManager = cardManager
		};
		foreach (CharacterState target in targets)
		{
			target.AddStatusEffect(statusEffects[0].statusId, stacks, addStatusEffectParams);
		}
		targets.Clear();
	}

	public override string GetCurrentEffectText(CardStatistics cardStatistics, SaveManager saveManager, RelicManager relicManager)
	{
		if (cardStatistics == null || !cardStatistics.GetStatValueShouldDisplayOnCardNow(StatValueData))
		{
			return string.Empty;
		}
		return "CardTraitScalingAddStatusEffect_CurrentScaling_CardText".Localize(new LocalizedIntegers(new int[] { GetScaledStacks(cardStatistics) }));
	}

	private int GetScaledStacks(CardStatistics cardStatistics)
	{
		return cardStatistics.GetStatValue(StatValueData) * GetParamInt();
	}
}
