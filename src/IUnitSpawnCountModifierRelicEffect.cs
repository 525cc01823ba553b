/*
 * Relic effect that returns a spawn count adjustment for a unit and a team.
 */
using UnityEngine;

public interface IUnitSpawnCountModifierRelicEffect : IRelicEffect
{
    int GetUnitSpawnCountModifier(CharacterData spawningUnitData, Team.Type spawningOnTeam);
}
