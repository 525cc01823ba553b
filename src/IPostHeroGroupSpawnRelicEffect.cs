/*
 * Relic effect applied after a hero group spawns: a bool test, an IEnumerator apply, and a flag
 * for whether notifications can show.
 */
using UnityEngine;
using System.Collections;

public interface IPostHeroGroupSpawnRelicEffect : IRelicEffect
{
    bool CanShowNotifications { get; }

    bool TestPostHeroGroupSpawnEffect(RelicEffectParams relicEffectParams);
    IEnumerator ApplyPostHeroGroupSpawnEffect(RelicEffectParams relicEffectParams);
}
