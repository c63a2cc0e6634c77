/*
 * An SVG entity that wraps one 2D particle system and forwards emitter, trigger, load and clear
 * calls to it. Render is the only place the simulation advances: on each visible frame it moves
 * the system to the entity's world position, steps it by the frame time and draws it through the
 * menu root's sprite renderer.
 */
using UnityEngine;

namespace SyraDex
{
public class SVGParticleSystem : SVGEntity
{
    private Jet2dParticleSystem m_ParticleSystem = new Jet2dParticleSystem ();

    public SVGParticleSystem ()
    {

    }

    /// <summary>
    /// Builds a new particle system from the source's instead of reusing the source's reference.
    /// </summary>
    public SVGParticleSystem (SVGParticleSystem copy)
    {
        m_ParticleSystem = new Jet2dParticleSystem (copy.m_ParticleSystem); // force copy constructor
    }

    public void EnableAllEmitters (bool enable)
    {
        m_ParticleSystem.EnableAllEmitters (enable);
    }

    public int GetNumActiveParticles ()
    {
        return m_ParticleSystem.GetNumActiveParticles ();
    }

    public override void LiveEditorCallback ()
    {
        base.LiveEditorCallback();
    }

    /// <summary>
    /// The visibility check comes after base.Render, and an invisible entity skips Update, so its
    /// particles stay frozen until it is shown again.
    /// </summary>
    public override void Render ()
    {
        base.Render ();

        if (IsVisible () == false)
        {
            return;
        }

        Vector2 RootPos = (Vector2) GetWorldPosition ();
        m_ParticleSystem.SetRootOffset (RootPos);

        m_ParticleSystem.Update (Time.deltaTime);
        m_ParticleSystem.Render (MenuRoot.Instance ().GetSpriteRenderer ());
    }

    public void ClearAllParticles ()
    {
        m_ParticleSystem.ClearAllParticles ();
    }

    public Jet2dParticleEmitter CreateEmitter (string texturePath, bool useRawPath)
    {
        return m_ParticleSystem.CreateEmitter (texturePath, useRawPath);
    }

    public void RemoveEmitter (Jet2dParticleEmitter emitter)
    {
        m_ParticleSystem.RemoveEmitter (emitter);
    }

    public void Trigger ()
    {
        m_ParticleSystem.TriggerEmitters ();
    }

    public void LoadSystem (string path)
    {
        m_ParticleSystem.LoadSystem (path, false);
    }

    /// <summary>
    /// Reports whether any emitter is active, not whether particles remain.
    /// </summary>
    public bool HasActiveParticles ()
    {
        return m_ParticleSystem.HasActiveEmitters ();
    }
}
}
