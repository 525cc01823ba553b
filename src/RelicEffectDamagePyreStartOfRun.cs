/// <summary>
/// At run start, subtracts the integer parameter from the pyre's HP through the save manager's
/// AdjustTowerHP.
/// </summary>
public class RelicEffectDamagePyreStartOfRun : RelicEffectBase, IStartOfRunRelicEffect, IRelicEffect
{
	public void ApplyEffect(RelicEffectParams relicEffectParams)
	{
        int damageAmount = this._srcRelicEffectData.GetParamInt();
		relicEffectParams.saveManager.AdjustTowerHP(-damageAmount);
	}
}
