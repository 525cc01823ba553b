// Stand-in for the Unity engine (UnityEngine): ParticleSystem with its main and emission modules, particles and curve
// values. Nothing is drawn, but the play state follows Unity's timing: Play starts it (children too), a
// non-looping system stops after duration + start lifetime, Stop(StopEmitting) lets living particles run out,
// StopEmittingAndClear ends it at once. Particles are simulated lazily against Time.time: emission (rateOverTime)
// and Emit create them, they die after their lifetime, and GetParticles/SetParticles read and write them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_ConstantMin;
            private float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = constant;
                m_ConstantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
            }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; m_ConstantMin = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

            /// <summary>The largest value the curve gives.</summary>
            internal float Max { get { return m_Mode == ParticleSystemCurveMode.Constant ? m_ConstantMax : Math.Max(m_ConstantMin, m_ConstantMax); } }

            /// <summary>
            /// Curve and TwoCurves modes keep no curves in this stub and sample like TwoConstants,
            /// a uniform pick between constantMin and constantMax, while Unity evaluates the mode's
            /// AnimationCurves instead.
            /// </summary>
            internal float Sample(System.Random rng)
            {
                if (m_Mode == ParticleSystemCurveMode.Constant) return m_ConstantMax;
                return m_ConstantMin + (m_ConstantMax - m_ConstantMin) * (float)rng.NextDouble();
            }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
            public uint randomSeed { get; set; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = Math.Max(0.05f, value); } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
            /// <summary>
            /// startDelay is stored, but Play and Advance never read it, so emission begins at once
            /// at Play, while Unity holds emission back by the sampled start delay.
            /// </summary>
            public MinMaxCurve startDelay { get { return m_System.m_StartDelay; } set { m_System.m_StartDelay = value; } }
            public float simulationSpeed { get { return m_System.m_SimulationSpeed; } set { m_System.Advance(); m_System.Rebase(); m_System.m_SimulationSpeed = Math.Max(0f, value); } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = Math.Max(0, value); } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_System.m_SimulationSpace; } set { m_System.m_SimulationSpace = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.Advance(); m_System.m_EmissionEnabled = value; m_System.Rebase(); } }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.Advance(); m_System.m_RateOverTime = value; m_System.Rebase(); } }
            public float rateOverTimeMultiplier { get { return m_System.m_RateOverTime.constantMax; } set { MinMaxCurve c = rateOverTime; c.constantMax = value; rateOverTime = c; } }
        }

        // settings
        private float m_Duration = 5f;
        private bool m_Loop = true;
        private MinMaxCurve m_StartLifetime = 5f;
        private MinMaxCurve m_StartSpeed = 5f;
        private MinMaxCurve m_StartSize = 1f;
        private MinMaxCurve m_StartDelay = 0f;
        private float m_SimulationSpeed = 1f;
        private bool m_PlayOnAwake = true;
        private int m_MaxParticles = 1000;
        private ParticleSystemSimulationSpace m_SimulationSpace;
        private bool m_EmissionEnabled = true;
        private MinMaxCurve m_RateOverTime = 10f;

        // state
        private bool m_Playing;
        private bool m_Paused;
        private float m_PlayStart;          // Time.time when the current emission period started
        private float m_StopTime = -1f;     // Time.time when emission stopped (StopEmitting), else -1
        private float m_EmittedUpTo;        // simulated seconds of emission already turned into particles
        private float m_EmitCarry;
        private float m_LastAdvance;
        private readonly List<Particle> m_Particles = new List<Particle>();
        private readonly List<float> m_Births = new List<float>();
        private readonly System.Random m_Rng = new System.Random();

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        private float Now { get { return Time.time; } }

        /// <summary>Simulated seconds since Play (scaled by simulationSpeed).</summary>
        private float Elapsed { get { return (Now - m_PlayStart) * m_SimulationSpeed; } }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (m_Paused) return false;
                Advance();
                if (m_StopTime >= 0f) return m_Particles.Count > 0 && (Now - m_StopTime) * m_SimulationSpeed < m_StartLifetime.Max;
                if (m_Loop) return true;
                return Elapsed < m_Duration + m_StartLifetime.Max;
            }
        }

        public bool isEmitting
        {
            get { return m_Playing && !m_Paused && m_StopTime < 0f && (m_Loop || Elapsed < m_Duration); }
        }

        public bool isPaused { get { return m_Playing && m_Paused; } }

        public bool isStopped { get { return !isPlaying && !m_Paused; } }

        /// <summary>Playback position within the duration, in seconds.</summary>
        public float time
        {
            get
            {
                if (!m_Playing) return 0f;
                float e = Elapsed;
                return m_Loop ? e % m_Duration : Math.Min(e, m_Duration);
            }
            set
            {
                Advance();
                m_PlayStart = Now - Math.Max(0f, value) / Math.Max(1E-06f, m_SimulationSpeed);
                Rebase();
            }
        }

        public int particleCount
        {
            get { Advance(); return m_Particles.Count; }
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            ForEach(withChildren, ps => ps.PlayOne());
        }

        private void PlayOne()
        {
            if (m_Paused) { m_Paused = false; m_PlayStart = Now - (m_LastAdvance - m_PlayStart); m_LastAdvance = Now; return; }
            if (isPlaying && m_StopTime < 0f) return;
            m_Playing = true;
            m_StopTime = -1f;
            m_PlayStart = Now;
            m_LastAdvance = Now;
            m_EmittedUpTo = 0f;
            m_EmitCarry = 0f;
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            ForEach(withChildren, ps => ps.StopOne(stopBehavior));
        }

        private void StopOne(ParticleSystemStopBehavior stopBehavior)
        {
            Advance();
            m_Paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                m_Playing = false;
                ClearOne();
            }
            else if (m_Playing && m_StopTime < 0f)
            {
                m_StopTime = Now;
            }
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            ForEach(withChildren, ps => { if (ps.m_Playing) { ps.Advance(); ps.m_Paused = true; } });
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            ForEach(withChildren, ps => ps.ClearOne());
        }

        private void ClearOne()
        {
            m_Particles.Clear();
            m_Births.Clear();
        }

        public void Emit(int count)
        {
            Advance();
            for (int i = 0; i < count; i++) Spawn(Now);
        }

        public int GetParticles(Particle[] particles)
        {
            if (particles == null) throw new ArgumentNullException("particles");
            Advance();
            int n = Math.Min(particles.Length, m_Particles.Count);
            for (int i = 0; i < n; i++)
            {
                // Positions stay where Spawn put them and only remainingLifetime is brought up to
                // date here, while Unity moves each particle by its velocity as it simulates.
                Particle p = m_Particles[i];
                p.remainingLifetime = p.startLifetime - (Now - m_Births[i]) * m_SimulationSpeed;
                particles[i] = p;
            }
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            if (particles == null) throw new ArgumentNullException("particles");
            Advance();
            size = Math.Min(size, particles.Length);
            m_Particles.Clear();
            m_Births.Clear();
            for (int i = 0; i < size; i++)
            {
                Particle p = particles[i];
                if (p.remainingLifetime <= 0f) continue;
                m_Particles.Add(p);
                m_Births.Add(Now - (p.startLifetime - p.remainingLifetime) / Math.Max(1E-06f, m_SimulationSpeed));
            }
        }

        public void SetParticles(Particle[] particles) { SetParticles(particles, particles != null ? particles.Length : 0); }

        // ---- simulation ----

        private void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) action(ps);
        }

        /// <summary>Starts a new emission bookkeeping period from now (after a rate or speed change).</summary>
        private void Rebase()
        {
            if (!m_Playing) return;
            m_EmittedUpTo = Elapsed;
        }

        /// <summary>Brings particles up to Time.time: emission creates them, age removes them.</summary>
        private void Advance()
        {
            if (!m_Playing || m_Paused) return;
            float now = Now;
            m_LastAdvance = now;
            if (m_EmissionEnabled)
            {
                float end = Elapsed;
                if (m_StopTime >= 0f) end = Math.Min(end, (m_StopTime - m_PlayStart) * m_SimulationSpeed);
                if (!m_Loop) end = Math.Min(end, m_Duration);
                // Emission always runs at the curve's largest value, so a TwoConstants rate emits
                // at its max, while Unity picks rates between the two constants.
                float rate = m_RateOverTime.Max;
                if (end > m_EmittedUpTo && rate > 0f)
                {
                    float exact = (end - m_EmittedUpTo) * rate + m_EmitCarry;
                    int count = (int)exact;
                    m_EmitCarry = exact - count;
                    float start = m_EmittedUpTo;
                    for (int i = 0; i < count; i++)
                    {
                        float simT = start + (i + 1) / rate;
                        Spawn(m_PlayStart + simT / Math.Max(1E-06f, m_SimulationSpeed));
                    }
                }
                if (end > m_EmittedUpTo) m_EmittedUpTo = end;
            }
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                if ((now - m_Births[i]) * m_SimulationSpeed >= m_Particles[i].startLifetime)
                {
                    m_Particles.RemoveAt(i);
                    m_Births.RemoveAt(i);
                }
            }
        }

        private void Spawn(float birthTime)
        {
            if (m_Particles.Count >= m_MaxParticles) return;
            float lifetime = m_StartLifetime.Sample(m_Rng);
            Particle p = new Particle();
            // Custom space starts particles at zero like Local here, while Unity places them
            // relative to the custom simulation space transform. Every particle also starts at one
            // point with velocity straight along +Z, while Unity's default cone shape spreads
            // start positions and directions.
            p.position = m_SimulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
            p.velocity = Vector3.forward * m_StartSpeed.Sample(m_Rng);
            p.startLifetime = lifetime;
            p.remainingLifetime = lifetime;
            p.startSize = m_StartSize.Sample(m_Rng);
            p.startColor = Color.white;
            p.randomSeed = (uint)m_Rng.Next();
            m_Particles.Add(p);
            m_Births.Add(birthTime);
        }
    }
}
