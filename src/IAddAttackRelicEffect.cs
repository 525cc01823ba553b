/// <summary>
/// Returns the extra attack a relic adds for one character. It does not extend IRelicEffect.
/// </summary>
public interface IAddAttackRelicEffect
{
	int GetAdditionalAttack(CharacterState character);
}
