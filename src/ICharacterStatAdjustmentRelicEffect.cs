/// <summary>
/// Returns a stat adjustment for a character's data and team, using the relic manager.
/// </summary>
public interface ICharacterStatAdjustmentRelicEffect
{
	CharacterStatAdjustment GetStatAdjustment(CharacterData characterData, Team.Type team, RelicManager relicManager);
}
