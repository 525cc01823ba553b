/*
 * Runs once on start as a coroutine that fades the material's _TintColor alpha from 0 to 1 over
 * the configured seconds, yielding each frame, then sets it to exactly 1.
 */
using UnityEngine;

public class MapMaterialFadeInHelper : MonoBehaviour
{
    [SerializeField]
    private Material _particleMaterialWithTint;
    [SerializeField]
    private float _rampInTimeSeconds;

    private System.Collections.IEnumerator Start()
    {
        if (_particleMaterialWithTint == null)
        {
            yield break;
        }
        _particleMaterialWithTint.SetColor("_TintColor", new Color(1.0f, 1.0f, 1.0f, 0.0f));
        float endTime = Time.time + _rampInTimeSeconds;
        while(Time.time < endTime)
        {
            // Halfway through a 2 second ramp, 1 second remains, so alpha is 1 - 1/2 = 0.5.
            float alpha = 1.0f - ((endTime - Time.time) / _rampInTimeSeconds);
            _particleMaterialWithTint.SetColor("_TintColor", new Color(1.0f, 1.0f, 1.0f, alpha));
            yield return false;
        }
        _particleMaterialWithTint.SetColor("_TintColor", new Color(1.0f, 1.0f, 1.0f, 1.0f));
    }
}
