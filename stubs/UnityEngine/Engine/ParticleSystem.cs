// Stand-in for UnityEngine.ParticleSystem (Unity engine): plays, emits (rate and bursts), ages and retires particles each frame;
// a played system stops emitting after main.duration unless it loops, and is alive while it emits or has particles.
// The main/emission/shape/trails modules are views whose setters are kept on the system. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            /// <summary>
            /// Only a constant exists in this stub, and Evaluate returns it at every time. In
            /// Unity, a MinMaxCurve can also follow a curve or pick between two values.
            /// </summary>
            public float Evaluate(float time) => constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            /// <summary>
            /// The gradient is only stored; nothing here ever evaluates it, unlike Unity, which
            /// colours particles with it.
            /// </summary>
            public Gradient gradient;

            public MinMaxGradient(Color color)
            {
                this.color = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                color = Color.white;
                this.gradient = gradient;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public float time;
            public MinMaxCurve count;

            public Burst(float time, MinMaxCurve count)
            {
                this.time = time;
                this.count = count;
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float remainingLifetime { get; set; }

            /// <summary>
            /// Always the start size in this stub; Unity applies the size-over-lifetime and related
            /// modules.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) => startSize;
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public float startSizeMultiplier { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public float startSpeedMultiplier { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool enabled { get => m_System.m_Emitting; set => m_System.m_Emitting = value; }
            public MinMaxCurve rateOverTime { get => m_System.m_Rate; set => m_System.m_Rate = value; }

            public void SetBurst(int index, Burst burst)
            {
                List<Burst> bursts = m_System.m_Bursts;
                while (bursts.Count <= index)
                {
                    bursts.Add(new Burst());
                }
                bursts[index] = burst;
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float radius { get => m_System.m_ShapeRadius; set => m_System.m_ShapeRadius = value; }
            public Vector3 scale { get => m_System.m_ShapeScale; set => m_System.m_ShapeScale = value; }
        }

        public struct TrailModule
        {
            private readonly ParticleSystem m_System;

            internal TrailModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxGradient colorOverLifetime { get => m_System.m_TrailColor; set => m_System.m_TrailColor = value; }
        }

        private static readonly EngineSet<ParticleSystem> s_All = new EngineSet<ParticleSystem>(Tick);

        // Unity's defaults for a new system.
        private float m_Duration = 5f;
        private bool m_Loop = true;
        private bool m_PlayOnAwake = true;
        private MinMaxCurve m_StartLifetime = 5f;
        private MinMaxGradient m_StartColor = Color.white;
        private float m_StartSize = 1f;
        private float m_StartSpeed = 5f;
        private bool m_Emitting = true;
        private MinMaxCurve m_Rate = 10f;
        private List<Burst> m_Bursts = new List<Burst>();
        private float m_ShapeRadius = 1f;
        private Vector3 m_ShapeScale = Vector3.one;
        private MinMaxGradient m_TrailColor = Color.white;

        // Playback state: a clone starts afresh.
        [NonSerialized] private List<Particle> m_Particles = new List<Particle>();
        [NonSerialized] private bool m_Playing;
        [NonSerialized] private bool m_Paused;
        [NonSerialized] private float m_Time;
        [NonSerialized] private float m_RateCarry;
        [NonSerialized] private bool m_WasActive;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public TrailModule trails => new TrailModule(this);

        public float time => m_Time;
        public int particleCount => m_Particles.Count;
        public bool isPlaying => m_Playing && !m_Paused;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                if (!ps.m_Playing)
                {
                    ps.m_Time = 0f;
                    ps.m_RateCarry = 0f;
                    ps.EmitBursts(-1f, 0f);
                }
                ps.m_Playing = true;
                ps.m_Paused = false;
            }
        }

        // Stops emitting; the particles already out live on, as with Unity's default StopEmitting.
        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.m_Paused = true;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.m_Particles.Clear();
            }
        }

        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                if (restart)
                {
                    ps.m_Particles.Clear();
                    ps.m_Time = 0f;
                    ps.m_Playing = true;
                    ps.EmitBursts(-1f, 0f);
                }
                ps.Advance(t);
                ps.m_Paused = true;
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                if (ps.m_Playing || ps.m_Particles.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Mathf.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < size; i++)
            {
                m_Particles.Add(particles[i]);
            }
        }

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        private void Emit(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // New particles start at the transform's position with zero velocity and no color.
                // startSpeed and the shape radius and scale are never read, unlike Unity, which
                // launches particles from the shape at the start speed. Only SetParticles can give
                // a particle a velocity.
                Particle p = new Particle();
                p.position = transform.position;
                p.startSize = m_StartSize;
                p.remainingLifetime = m_StartLifetime.Evaluate(m_Time);
                m_Particles.Add(p);
            }
        }

        // Bursts whose time falls in (from, to].
        private void EmitBursts(float from, float to)
        {
            if (!m_Emitting)
            {
                return;
            }
            foreach (Burst b in m_Bursts)
            {
                if (b.time > from && b.time <= to)
                {
                    Emit((int)b.count.Evaluate(b.time));
                }
            }
        }

        private void Advance(float dt)
        {
            for (int i = m_Particles.Count - 1; i >= 0; i--)
            {
                Particle p = m_Particles[i];
                p.remainingLifetime -= dt;
                p.position += p.velocity * dt;
                if (p.remainingLifetime <= 0f)
                {
                    m_Particles.RemoveAt(i);
                }
                else
                {
                    m_Particles[i] = p;
                }
            }
            if (!m_Playing)
            {
                return;
            }
            float from = m_Time;
            m_Time += dt;
            if (m_Emitting)
            {
                m_RateCarry += m_Rate.Evaluate(m_Time) * dt;
                int n = (int)m_RateCarry;
                m_RateCarry -= n;
                Emit(n);
            }
            EmitBursts(from, m_Time);
            if (m_Time >= m_Duration)
            {
                if (m_Loop)
                {
                    m_Time -= m_Duration;
                    EmitBursts(-1f, m_Time);
                }
                else
                {
                    m_Time = m_Duration;
                    m_Playing = false;
                }
            }
        }

        internal override void OnAttached()
        {
            s_All.Add(this);
        }

        internal override void OnDetached()
        {
            s_All.Remove(this);
        }

        // Activation plays a playOnAwake system, deactivation stops and clears it, as in Unity.
        private static void Tick()
        {
            foreach (ParticleSystem ps in s_All.Live())
            {
                bool active = ps.gameObject.activeInHierarchy;
                if (active && !ps.m_WasActive && ps.m_PlayOnAwake)
                {
                    ps.Play(false);
                }
                else if (!active && ps.m_WasActive)
                {
                    ps.m_Playing = false;
                    ps.m_Particles.Clear();
                }
                ps.m_WasActive = active;
                if (active && !ps.m_Paused)
                {
                    ps.Advance(Time.deltaTime);
                }
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
