using UnityEngine;

/// <summary>
/// A sound loaded by name with the AudioSource that plays it; AudioManager keeps one per name
/// and returns it from PlaySFX, so a caller can fade its volume.
/// </summary>
public class AudioClipCache
{
    public AudioSource m_AudioSource;

    public AudioClipCache(AudioSource audioSource, AudioClip clip)
    {
        m_AudioSource = audioSource;
        m_AudioSource.clip = clip;
    }

    public void Play(float volume, bool loop, bool mute)
    {
        m_AudioSource.volume = volume;
        m_AudioSource.loop = loop;
        m_AudioSource.mute = mute;
        m_AudioSource.Play();
    }
}
