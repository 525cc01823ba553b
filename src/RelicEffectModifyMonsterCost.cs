/// <summary>
/// Changes the cost of monster cards through temporary card modifiers. With no monster name set,
/// each spawn-monster effect on a non-champion card that passes the subtype check adds the cost
/// modifier once, so a card with two such effects gets it twice. With a name set, only a card whose
/// asset name equals that name gets the modifier, whether it is a champion or not. The method
/// returns whether any cost changed, and the effect offers no tooltip.
/// </summary>
public sealed class RelicEffectModifyMonsterCost : RelicEffectBase, ICardModifierRelicEffect
{
	private string monsterName;

	private SubtypeData monsterSubtype;

	private int costModifier;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		monsterName = relicEffectData.GetParamString();
		monsterSubtype = relicEffectData.GetParamCharacterSubtype();
		costModifier = relicEffectData.GetParamInt();
	}

	public bool ApplyCardStateModifiers(CardState cardState, SaveManager saveManager, CardManager cardManager, RelicManager relicManager)
	{
		bool result = false;
		if (string.IsNullOrEmpty(monsterName) && !cardState.IsChampionCard())
		{
			foreach (CardEffectState effectState in cardState.GetEffectStates())
			{
				if (effectState.GetCardEffect() is CardEffectSpawnMonster && CardManager.DoesCardEffectPassSubtypeCheck(effectState, monsterSubtype, relicManager))
				{
					cardState.GetTemporaryCardStateModifiers().IncrementAdditionalCost(costModifier);
					result = true;
				}
			}
		}
		else if (monsterName == cardState.GetAssetName())
		{
			cardState.GetTemporaryCardStateModifiers().IncrementAdditionalCost(costModifier);
			result = true;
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
