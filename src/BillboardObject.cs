/*
 * Spawns a billboard into the shared manager after a delay and keeps it tied to this object. The
 * spawn timer starts at m_RespawnMinDelay. A looping effect creates one billboard and stops
 * waiting. A non-looping one creates a new billboard each time the timer runs out and, if
 * m_Respawn is set, waits again for a random delay. A billboard no longer referenced here stays in
 * the manager until its lifetime ends. Each frame the current billboard's centre follows the
 * transform or moves by m_Velocity.
 */
using UnityEngine;


public class BillboardObject : MonoBehaviour {
    public bool m_LoopingEffect = false;
    public bool m_CameraFacing = true;
    public float m_CameraFacingYDirScale = 1.0f;
    public bool m_ApplyVelocity = false;
    public string m_Texture = string.Empty;
    public float m_SequenceLengthSeconds = 1.0f;
    public int m_NumFramesX = 1;
    public int m_NumFramesY = 1;
    public bool m_AutoResize = false;

    protected BillboadManager.Billboard m_Billboard;
    public bool m_Respawn = true;
    public float m_RespawnMinDelay = 0.5f;
    public float m_RespawnMaxDelay = 1.0f;
    float m_SpawnTimer = 0.0f;

    public Vector3 m_Velocity = new Vector3();

    bool m_WaitingToSpawn = true;

    public virtual void Start() {
        m_SpawnTimer = m_RespawnMinDelay;
        m_WaitingToSpawn = true;        
    }

    public virtual void Update() {

        if(m_WaitingToSpawn) {
            m_SpawnTimer -= Time.deltaTime;
            if(m_SpawnTimer <= 0.0f) {
                // Non-looping effects always get a fresh billboard; looping ones only when none
                // exists yet.
                if(m_Billboard == null || !m_LoopingEffect) {
                    Vector3 scale = transform.localScale;
                    Vector3 position = transform.position;
                    Vector3 normal = transform.forward;
                    Vector2 size = new Vector2(scale.x, scale.y);
                    // The full x and y scale is passed; the constructor halves it into
                    // half-extents.
                    m_Billboard = new BillboadManager.Billboard(position, size, m_Texture, m_SequenceLengthSeconds, m_NumFramesX, m_NumFramesY, normal, m_LoopingEffect, Color.white);
                    m_Billboard.m_AutoBillboard = m_CameraFacing;
                    m_Billboard.m_yAxisDirectionScale = m_CameraFacingYDirScale;
                    // Marked movable so the manager rebuilds its corners on every pass and centre
                    // changes show.
                    m_Billboard.m_CanMove = true;

                    BillboadManager.s_BillboadManager.AddBillboard(m_Billboard);
                }

                if(m_LoopingEffect) {
                    m_WaitingToSpawn = false;
                } else {                    
                    if(m_Respawn) {
                        m_WaitingToSpawn = true;
                        // Random.Range with floats returns a delay between the minimum and maximum
                        // inclusive.
                        m_SpawnTimer = Random.Range(m_RespawnMinDelay, m_RespawnMaxDelay);
                    } else {
                        m_WaitingToSpawn = false;
                    }
                }
            }
        }

        if(m_Billboard != null) {
            if(m_ApplyVelocity) {
                // Velocity moves the billboard from its own centre, independent of the transform
                // after spawning.
                m_Billboard.m_CentrePos += m_Velocity * Time.deltaTime;
            } else {
                m_Billboard.m_CentrePos = transform.position;
            }
        }

        if(m_AutoResize) {            
            Vector3 scale = transform.localScale;
            Vector2 size = new Vector2(scale.x, scale.y);
            if(m_Billboard != null)
            {
                // GenerateVerts treats m_size as half-extents, so a scale of 1×1 gives a 2×2 quad
                // here.
                m_Billboard.m_size = size;
                m_Billboard.GenerateVerts();
            }
        }
    }

    public virtual void OnDestroy() {
        if(BillboadManager.s_BillboadManager != null) {
            // Only the current billboard is removed; List.Remove with null finds nothing.
            BillboadManager.s_BillboadManager.RemoveBillboard(m_Billboard);
        }
    }
}
