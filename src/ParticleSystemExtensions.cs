/*
 * Reports whether a particle system's start lifetime is a constant positive infinity; a null
 * system and any curve-based lifetime both give false.
 */
using UnityEngine;

public static class ParticleSystemExtensions
{
    public static bool IsInfinite(this ParticleSystem ps)
    {
        if (ps != null && ps.main.startLifetime.mode == ParticleSystemCurveMode.Constant)
        {
            return float.IsPositiveInfinity(ps.main.startLifetime.constant);
        }
        return false;
    }
}
