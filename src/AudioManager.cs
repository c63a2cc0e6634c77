using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music and sound effects by name, a Resources path under Audio/ ("GUI_Accept",
/// "Ambient/BoatMotor_idle"). Each name keeps its own AudioSource on this object, so a sound can
/// be stopped or checked by name while it plays. Sits in the main scene: Instance() is null until
/// its Awake. The mute flags and master volume are saved in the player profile.
/// </summary>
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// A sound queued by PlayDelayedSX, started by Update once its time comes.
    /// </summary>
    class DelayedSound
    {
        public string m_Name;
        public float m_StartTime;
        public float m_Volume;
    }

    const string AUDIO_PATH = "Audio/";

    static AudioManager s_Instance;

    Dictionary<string, AudioClipCache> m_SFX = new Dictionary<string, AudioClipCache>();
    List<DelayedSound> m_DelayedSounds = new List<DelayedSound>();
    AudioClipCache m_Music;
    string m_MusicName;
    bool m_MusicMuted = false;
    bool m_SFXMuted = false;
    float m_MasterVolume = 1.0f;

    public static AudioManager Instance()
    {
        return s_Instance;
    }

    void Awake()
    {
        s_Instance = this;
    }

    /// <summary>
    /// Playing a name that is already playing restarts it. Returns null when no clip has that
    /// name.
    /// </summary>
    public AudioClipCache PlaySFX(string name, float volume = 1.0f, bool loop = false)
    {
        AudioClipCache sound;
        if (!m_SFX.TryGetValue(name, out sound))
        {
            sound = LoadSound(name);
            if (sound == null)
            {
                return null;
            }
            m_SFX.Add(name, sound);
        }

        sound.Play(volume, loop, m_SFXMuted);
        return sound;
    }

    public void StopSFX(string name)
    {
        AudioClipCache sound;
        if (m_SFX.TryGetValue(name, out sound))
        {
            sound.m_AudioSource.Stop();
        }
    }

    public bool IsSFXPlaying(string name)
    {
        AudioClipCache sound;
        return m_SFX.TryGetValue(name, out sound) && sound.m_AudioSource.isPlaying;
    }

    /// <summary>
    /// Starts the sound after delay seconds of game time, once, not looping.
    /// </summary>
    public void PlayDelayedSX(string name, float delay, float volume)
    {
        DelayedSound delayed = new DelayedSound();
        delayed.m_Name = name;
        delayed.m_StartTime = Time.time + delay;
        delayed.m_Volume = volume;
        m_DelayedSounds.Add(delayed);
    }

    /// <summary>
    /// One music track plays at a time; a new one replaces it.
    /// </summary>
    public void PlayMusic(string name, float volume, bool loop)
    {
        if (m_Music == null || m_MusicName != name)
        {
            StopMusic();
            m_Music = LoadSound(name);
            m_MusicName = name;
            if (m_Music == null)
            {
                return;
            }
        }

        m_Music.Play(volume, loop, m_MusicMuted);
    }

    public void StopMusic()
    {
        if (m_Music != null)
        {
            m_Music.m_AudioSource.Stop();
        }
    }

    public void MuteMusic(bool mute)
    {
        m_MusicMuted = mute;
        if (m_Music != null)
        {
            m_Music.m_AudioSource.mute = mute;
        }
    }

    public void MuteSFX(bool mute)
    {
        m_SFXMuted = mute;
        foreach (AudioClipCache sound in m_SFX.Values)
        {
            sound.m_AudioSource.mute = mute;
        }
    }

    public bool IsMusicMuted()
    {
        return m_MusicMuted;
    }

    public bool IsSFXMuted()
    {
        return m_SFXMuted;
    }

    /// <summary>
    /// Kept for the profile and the settings toggle; the callers apply it to AudioListener.volume.
    /// </summary>
    public float GetMasterVolume()
    {
        return m_MasterVolume;
    }

    public void SetMasterVolume(float volume)
    {
        m_MasterVolume = volume;
    }

    /// <summary>
    /// Ticked by Game.Update (and, as a MonoBehaviour, by the engine): starts the delayed sounds
    /// that are due; each starts once, since it leaves the queue as it starts.
    /// </summary>
    public void Update()
    {
        for (int i = m_DelayedSounds.Count - 1; i >= 0; i--)
        {
            DelayedSound delayed = m_DelayedSounds[i];
            if (Time.time >= delayed.m_StartTime)
            {
                m_DelayedSounds.RemoveAt(i);
                PlaySFX(delayed.m_Name, delayed.m_Volume, false);
            }
        }
    }

    AudioClipCache LoadSound(string name)
    {
        AudioClip clip = Resources.Load<AudioClip>(AUDIO_PATH + name);
        if (clip == null)
        {
            return null;
        }
        return new AudioClipCache(gameObject.AddComponent<AudioSource>(), clip);
    }
}
