// Stand-in for the Unity engine (UnityEngine.Audio): AudioMixer, AudioMixerGroup and AudioMixerSnapshot. No sound is
// mixed: exposed parameters set with SetFloat are kept and read back with GetFloat, snapshots are found by name and
// TransitionTo records the mixer's current snapshot.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
        private readonly Dictionary<string, AudioMixerSnapshot> m_Snapshots = new Dictionary<string, AudioMixerSnapshot>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>The snapshot last transitioned to.</summary>
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            m_Parameters[name] = value;
            return true;
        }

        /// <summary>False (and 0) for a parameter that was never set: the mixer asset's defaults are not here.</summary>
        public bool GetFloat(string name, out float value)
        {
            if (name != null && m_Parameters.TryGetValue(name, out value)) return true;
            value = 0f;
            return false;
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            AudioMixerSnapshot s;
            if (!m_Snapshots.TryGetValue(name, out s))
            {
                s = new AudioMixerSnapshot(this);
                s.name = name;
                m_Snapshots[name] = s;
            }
            return s;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        private AudioMixer m_Mixer;

        public AudioMixerSnapshot() { }

        internal AudioMixerSnapshot(AudioMixer mixer) { m_Mixer = mixer; }

        public AudioMixer audioMixer { get { return m_Mixer; } }

        public void TransitionTo(float timeToReach)
        {
            if (m_Mixer != null) m_Mixer.currentSnapshot = this;
        }
    }
}
