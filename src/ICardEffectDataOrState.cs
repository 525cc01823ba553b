/// <summary>
/// Reads effect parameters the same way from data or from state: an int and its min and max bounds,
/// each in modified and unmodified form, plus status stacks and an upgrade.
/// </summary>
public interface ICardEffectDataOrState
{
	bool GetUseIntRange();

	int GetParamInt();

	int GetUnmodifiedParamInt();

	int GetParamMinInt();

	int GetUnmodifiedParamMinInt();

	int GetParamMaxInt();

	int GetUnmodifiedParamMaxInt();

	StatusEffectStackData[] GetParamStatusEffectStackData();

	StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, bool includeAdders = true);

	CardUpgradeData GetParamCardUpgradeData();
}
