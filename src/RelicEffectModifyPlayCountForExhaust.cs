/// <summary>
/// Reads an integer from the effect data during setup and returns it unchanged through GetModifier
/// for exhaust play counts.
/// </summary>
public sealed class RelicEffectModifyPlayCountForExhaust : RelicEffectBase, IExhaustRelicEffect
{
	private int modifierAmount;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		modifierAmount = relicEffectData.GetParamInt();
	}

	public int GetModifier()
	{
		return modifierAmount;
	}
}
