// Stand-in for the Unity engine (UnityEngine): Animator, AnimatorStateInfo and RuntimeAnimatorController. No clips
// are played here: the animator records its parameters (triggers, bools, ints, floats), its speed and controller,
// and the state last asked for with Play, which GetCurrentAnimatorStateInfo reports (never in a transition).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        private int m_FullPath;
        private int m_Name;
        private float m_NormalizedTime;
        private float m_Speed;
        private float m_SpeedMultiplier;
        private int m_Tag;
        private float m_Length;
        private bool m_Loop;

        internal AnimatorStateInfo(int nameHash, float normalizedTime, float speed, float speedMultiplier)
        {
            m_FullPath = nameHash;
            m_Name = nameHash;
            m_NormalizedTime = normalizedTime;
            m_Speed = speed;
            m_SpeedMultiplier = speedMultiplier;
            m_Tag = 0;
            // Unity fills tag, length and loop from the played state. With no clips here they stay
            // 0, 0 and false.
            m_Length = 0f;
            m_Loop = false;
        }

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public float speedMultiplier { get { return m_SpeedMultiplier; } }
        public bool loop { get { return m_Loop; } }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_FullPath || h == m_Name;
        }

        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        private readonly Dictionary<int, int> m_LayerStates = new Dictionary<int, int>();
        private readonly Dictionary<int, float> m_LayerTimes = new Dictionary<int, float>();

        public Animator()
        {
            speed = 1f;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; }

        /// <summary>Unity's hash for names: CRC-32 of the UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name ?? "");
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// A trigger stays set until ResetTrigger. No state machine runs here to consume it, as a
        /// transition does in Unity.
        /// </summary>
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // Unity takes layer -1 to mean the first layer holding the state. This stub sends any
            // negative layer to layer 0.
            int l = layer < 0 ? 0 : layer;
            m_LayerStates[l] = stateNameHash;
            m_LayerTimes[l] = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            int state;
            m_LayerStates.TryGetValue(layerIndex, out state);
            float t;
            m_LayerTimes.TryGetValue(layerIndex, out t);
            // normalizedTime stays where Play put it, since nothing advances it. In Unity it grows
            // as the state plays.
            return new AnimatorStateInfo(state, t, 1f, speed);
        }

        /// <summary>The state being transitioned to: there are no transitions here, so an empty state.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }
    }
}
