// Stand-in for UnityEngine's ParticleSystem and ParticleCollisionEvent (Unity is not in this build): play state and module values kept, no particles.
namespace UnityEngine
{
    /// <summary>
    /// Particle emitter. Play sets isPlaying and Stop clears it; the modules write through to the
    /// system as in Unity (they are handles, so setting a copy's value changes the system).
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        bool m_IsPlaying;
        float m_Duration = 5f;
        Vector3 m_Box = new Vector3(1f, 1f, 1f);

        public bool isPlaying
        {
            get { return m_IsPlaying; }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(this); }
        }

        public void Play()
        {
            m_IsPlaying = true;
        }

        public void Stop()
        {
            m_IsPlaying = false;
        }

        public struct MainModule
        {
            ParticleSystem m_ParticleSystem;

            internal MainModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public float duration
            {
                get { return m_ParticleSystem.m_Duration; }
                set { m_ParticleSystem.m_Duration = value; }
            }
        }

        public struct ShapeModule
        {
            ParticleSystem m_ParticleSystem;

            internal ShapeModule(ParticleSystem particleSystem)
            {
                m_ParticleSystem = particleSystem;
            }

            public Vector3 box
            {
                get { return m_ParticleSystem.m_Box; }
                set { m_ParticleSystem.m_Box = value; }
            }
        }
    }

    /// <summary>
    /// One particle collision (never reported here).
    /// </summary>
    public struct ParticleCollisionEvent
    {
    }
}
