/// <summary>
/// Relic effect returning an int health amount.
/// </summary>
public interface IModifyTowerMaxHealthRelicEffect : IRelicEffect
{
	int GetHealthAmount();
}
