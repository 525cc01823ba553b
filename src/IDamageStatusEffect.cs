/// <summary>
/// Marks a status effect whose stacks deal damage to the unit that carries them (poison, corrupt
/// poison). Debuff-clearing effects look for it to tell damaging debuffs from the others.
/// </summary>
public interface IDamageStatusEffect
{
}
