/*
 * Stops the playing child particle systems when this object's renderer is no longer seen by any
 * camera, and plays only those same systems again when it becomes visible.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;

public class ParticleSystemOffScreenOpt : MonoBehaviour
{
    List<ParticleSystem> m_StoppedParticleSystems = new List<ParticleSystem>();
    void OnBecameVisible()
    {
        for(int i = 0; i < m_StoppedParticleSystems.Count; i++)
        {
            m_StoppedParticleSystems[i].Play();
        }
        m_StoppedParticleSystems.Clear();
    }
    void OnBecameInvisible()
    {
        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
        for(int i = 0; i < particleSystems.Length; i++)
        {
            // Systems already stopped are not recorded, so becoming visible leaves them stopped.
            if(particleSystems[i].isPlaying)
            {
                particleSystems[i].Stop();
                m_StoppedParticleSystems.Add(particleSystems[i]);
            }
        }
    }
}
