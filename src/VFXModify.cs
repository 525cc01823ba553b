/*
 * Scales a particle system's simulation speed relative to the value captured in Awake: by a start
 * multiplier chosen per game speed, by a stop multiplier, or back to the original. Each apply call
 * is gated by its own serialized toggle. Every call multiplies the initial speed, so repeated
 * calls never compound.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix;

[RequireComponent(typeof(ParticleSystem))]
public sealed class VFXModify : MonoBehaviour
{
    [System.Serializable]
    public sealed class StartSpeed
    {
        public SaveManager.GameSpeed gameSpeed;
        /// <summary>
        /// Defaults to 1, so a newly added override leaves the speed unchanged.
        /// </summary>
        public float startSpeedMultiplier = 1;
    }

    [SerializeField]
    private bool _useStartSpeed;
    [SerializeField]
    private float _startSpeedMultiplier = 1f;
    [SerializeField]
    private List<StartSpeed> _startSpeedOverrides = new List<StartSpeed>();

    [SerializeField]
    private bool _useStopSpeed;
    [SerializeField]
    private float _stopSpeedMultiplier = 1f;

    private ParticleSystem _particleSystem;
    private float _initialSimulationSpeed;

    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        // Captured once, so Awake must run before any apply call.
        _initialSimulationSpeed = _particleSystem.main.simulationSpeed;
    }

    public void ApplyStartSpeedMultiplier(SaveManager.GameSpeed gameSpeed)
    {
        if (_useStartSpeed)
        {
            // Uses the general multiplier unless an override matches gameSpeed, and the first
            // match wins. With an initial speed of 1, a general multiplier of 1 and an override of
            // 2 for that speed, the result is 2.
            float speedOverride = _startSpeedMultiplier;

            foreach (var speedModifierOverride in _startSpeedOverrides)
            {
                if (speedModifierOverride.gameSpeed == gameSpeed)
                {
                    speedOverride = speedModifierOverride.startSpeedMultiplier;
                    break;
                }
            }

            // main is a module handle; setting its property writes through to the particle system.
            var main = _particleSystem.main;
            main.simulationSpeed = _initialSimulationSpeed * speedOverride;
        }
    }

    public void ApplyStopSpeedMultiplier()
    {
        if (_useStopSpeed)
        {
            var main = _particleSystem.main;
            main.simulationSpeed = _initialSimulationSpeed * _stopSpeedMultiplier;
        }
    }

    public void ResetParticleSystem()
    {
        var main = _particleSystem.main;
        main.simulationSpeed = _initialSimulationSpeed;
    }
}
