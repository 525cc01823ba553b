/*
 * Reads a tower health amount during setup. When the relic is acquired, a positive amount is added
 * to tower HP, and max HP is refreshed whatever the sign. GetHealthAmount exposes the raw amount
 * for max-health modifiers.
 */
using UnityEngine;

public sealed class RelicEffectModifyTowerMaxHealth : RelicEffectBase, IRelicAcquireRelicEffect, IModifyTowerMaxHealthRelicEffect
{
	private int _healthAmount;

	public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
	{
		base.Initialize(relicState, relicData, relicEffectData);
		_healthAmount = relicEffectData.GetParamInt();
	}

	public override string GetActivatedDescription()
	{
		string relicActivatedKey = _srcRelicData.GetRelicActivatedKey();
		if (!relicActivatedKey.HasTranslation())
		{
			return null;
		}
		// Shows the magnitude only, so -5 is displayed as 5; without a translation the description
		// is null.
		return string.Format(relicActivatedKey.Localize(), Mathf.Abs(_healthAmount));
	}

    public void OnRelicAcquired(RelicEffectParams relicEffectParams)
    {
		if (_healthAmount > 0)
		{
			relicEffectParams.saveManager.AdjustTowerHP(_healthAmount);
		}
		relicEffectParams.saveManager.RefreshMaxHP();
	}

    public int GetHealthAmount()
    {
		return _healthAmount;
    }
}
