// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener (Unity is not in this build): settings kept, no sound is played.
namespace UnityEngine
{
    /// <summary>
    /// Plays a clip (here: silently). isPlaying is set by Play and cleared by Stop, or for a
    /// clip that does not loop once its length has passed; volume is clamped to [0,1] as in
    /// Unity.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        float m_Volume = 1f;
        bool m_IsPlaying;
        float m_PlayTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        /// <summary>
        /// The blank clips have no length, so a one-shot plays until the clock next steps.
        /// </summary>
        public bool isPlaying
        {
            get { return m_IsPlaying && clip != null && (loop || Time.time <= m_PlayTime + clip.length); }
        }

        public void Play()
        {
            m_IsPlaying = true;
            m_PlayTime = Time.time;
        }

        public void Stop()
        {
            m_IsPlaying = false;
        }
    }

    /// <summary>
    /// Sound data (none here).
    /// </summary>
    public sealed class AudioClip : Object
    {
        internal AudioClip()
        {
        }

        public float length
        {
            get { return 0f; }
        }
    }

    /// <summary>
    /// The ear of the scene; its static volume is the master volume.
    /// </summary>
    public sealed class AudioListener : Behaviour
    {
        static float s_Volume = 1f;

        public static float volume
        {
            get { return s_Volume; }
            set { s_Volume = value; }
        }
    }
}
