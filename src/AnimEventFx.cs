/*
 * Starts and stops a particle effect in response to character animation notes. OnAnimEvent passes
 * each note through DoesPassConditions, so status-effect notes act only when their status ID
 * matches the configured one. The start note restarts the particle system at a speed scaled by the
 * event's multiplier, and the stop note stops it. Base simulation speed is captured once in Awake
 * so repeated multipliers never compound.
 */
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.Serialization;

public class AnimEventFx : MonoBehaviour
{
    public struct Params
    {
        public string statusId;
        /// <summary>
        /// Nullable so that a default Params gives a multiplier of 1 instead of 0.
        /// </summary>
        private float? vfxSpeedMultiplier;
        
        public float VfxSpeedMultiplier
        {
            get { return vfxSpeedMultiplier ?? 1.0f; }
            set { vfxSpeedMultiplier = value; }
        }
    }
    
    [SerializeField]
    [FormerlySerializedAs("_animNote")]
    private CharacterUI.AnimNote _animNoteStart;
    
    [SerializeField] 
    private CharacterUI.AnimNote _animNoteStop;

    [SerializeField]
    private string _statusId;
    
    [SerializeField]
    private ParticleSystem _particleSystem;

    private VFXData _vfxData = null;

    private float _initialSimulationSpeed;

    void Awake()
    {
        _initialSimulationSpeed = _particleSystem != null ? _particleSystem.main.simulationSpeed : 1.0f;

        if (_particleSystem != null)
        {
            _vfxData = _particleSystem.GetComponent<VFXData>();
        }
    }

    public void OnAnimEvent(CharacterUI.AnimNote animNote, Params animEventParams)
    {
        
        if (DoesPassConditions(animNote, animEventParams))
        {
            if (animNote == _animNoteStart)
            {
                if (_particleSystem != null)
                {
                    // Stopping first, children included, makes every start note replay the effect
                    // from its beginning at the new speed.
                    _particleSystem.Stop(true);
                    var mainModule = _particleSystem.main;
                    // Scales the speed captured in Awake, not the current one: a base of 2 with
                    // multiplier 0.5 gives 1, and the next event with multiplier 1 restores 2.
                    mainModule.simulationSpeed = _initialSimulationSpeed * animEventParams.VfxSpeedMultiplier;
                    _particleSystem.Play(true);

                    if (_vfxData != null)
                    {
                        SoundManager.PlaySfxDataSignal.Dispatch("Triggered", _vfxData.GetSoundData());
                    }
                }
                
            } else if (animNote == _animNoteStop) {
                _particleSystem.OrNull()?.Stop(true);
            }
        }
    }

    bool DoesPassConditions(CharacterUI.AnimNote animNote, Params animEventParams)
    {
        
        // && binds tighter than ||, so the check passes when the note is none of the three status
        // notes, or when the status ID matches. A StatusEffectAdded note for another status fails;
        // any other note passes whatever its ID.
        var _true = (animNote != CharacterUI.AnimNote.StatusEffectFirstAdded) && 
                    (animNote != CharacterUI.AnimNote.StatusEffectLastRemoved) && 
                    (animNote != CharacterUI.AnimNote.StatusEffectAdded) || animEventParams.statusId == _statusId;

        return _true;
    }
}
