/*
 * Holds per-effect tuning that other code reads through getters: duration, a card-played disappear
 * time, an optional camera shake with a delay, a particle system, and sound data from the required
 * CoreSoundEffectHolder. The particle system and the sound data are looked up on this GameObject
 * when first needed and then cached.
 */
using LansaLix;
using LansaLix.Audio;
using UnityEngine;

[RequireComponent(typeof(CoreSoundEffectHolder))]
public class VFXData : MonoBehaviour
{
    [SerializeField]
    private float duration;

    [SerializeField]
    private float cardPlayedFXDisappearTime;

    [SerializeField]
    private bool shouldShake;

    [SerializeField]
    private ScreenManager.CameraShakeParams shakeParams;

    [SerializeField]
    private float shakeDelay;

    [SerializeField]
    private ParticleSystem particleSystem;

    private CoreSoundEffectData soundData;
    private CoreSoundEffectHolder holder;

    public float GetDuration()
    {
        return duration;
    }

    public float GetCardPlayedFXDisappearTime()
    {
        return cardPlayedFXDisappearTime;
    }

    public bool GetShouldShake()
    {
        return shouldShake;
    }

    public float GetShakeDelay()
    {
        return shakeDelay;
    }

    public ScreenManager.CameraShakeParams GetShakeParams()
    {
        return shakeParams;
    }

    public ParticleSystem GetParticleSystem()
    {
        // The serialized reference takes precedence; otherwise it falls back to a ParticleSystem
        // on this GameObject, which may still be null.
        if (particleSystem == null)
        {
            particleSystem = GetComponent<ParticleSystem>();
        }
        return particleSystem;
    }

    private void Awake()
    {
        // Falls back to this object's own ParticleSystem when no reference was serialized.
        GetParticleSystem();
    }

    public bool HasSoundData()
    {
        CheckForData();
        return soundData != null;
    }

    public CoreSoundEffectData GetSoundData()
    {
        CheckForData();
        return soundData;
    }

    /// <summary>
    /// Caches the holder's sound data after the first successful lookup; while it is null, every
    /// call repeats the lookup.
    /// </summary>
    private void CheckForData()
    {
        if (soundData != null)
        {
            return;
        }

        holder = gameObject.GetComponent<CoreSoundEffectHolder>();
        if (holder != null)
        {
            soundData = holder.SoundEffectData;
        }
    }
}
