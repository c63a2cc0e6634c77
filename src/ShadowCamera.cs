/*
 * Renders a disabled camera on request into a temporary texture, then passes it through a
 * processing shader, several blur passes and a final pass into a persistent render texture. That
 * texture is copied into a Texture2D, and LateUpdate publishes it every frame as the global
 * _ShadowTex together with _ShadowParams. Requests come through flags set by the public methods,
 * the debug menu entries or the animation timer, and Update consumes them. A reset clears the map
 * with a clear shader, and Start queues one so the map begins empty.
 */
using UnityEngine;
using System.Collections.Generic;
using Jet;

[RequireComponent(typeof(Camera))]
public class ShadowCamera : MonoBehaviour 
{
    #region Data
    static ShadowCamera s_Instance = null;


    public List<Shader> m_RequiredShaders = new List<Shader>();
    public bool m_AnimateReRender = false;
    /// <summary>
    /// These public values are overwritten in Awake, so values set elsewhere do not survive.
    /// </summary>
    public Vector2 m_ShadowMapSize = new Vector2(-0.00665f, -0.00665f);
    public Vector2 m_ShadowMapOffset = new Vector2(0.5f, 0.5f);

    int m_NumPasses = 4;
    int m_SourceRenderSize = 512;
    int m_MidRenderSize = 512;

    /// <summary>
    /// Used as an interval in seconds: once more than 0.05 seconds have gathered, LateUpdate queues
    /// a new render.
    /// </summary>
    float m_ShadowAnimateFPS = 0.05f;
    private float m_AnimateTimer = 0f;


    public Texture2D m_GeneratedTexture = null;

    RenderTexture m_ShadowMapRT = null;
    Material m_ProcessShadowsMat = null;
    Material m_BlurPasssMat = null;
    Material m_FinalPasssMat = null;
    Material m_ResetMaterial = null;

    bool m_ResetRequested = false;
    bool m_RenderQueued = false;

    Camera m_Camera = null;
    #endregion

    public static ShadowCamera Instance()
    {
        return s_Instance;
    }

    private void OnDestroy()
    {
        s_Instance = null;
    }

    void Awake ()
    {
        s_Instance = this;

        // add debug menu entries
        DebugMenu.Instance().AddDebugMenuItem("RENDERING/SHADOWS", "TRIGGER RENDER",
            delegate ()
            {
                m_RenderQueued = true;
            }
        );
        DebugMenu.Instance().AddDebugMenuItem("RENDERING/SHADOWS", "REMOVE SHADOWS",
            delegate ()
            {
                m_ResetRequested = true;
            }
        );
        DebugMenu.Instance().AddDebugMenuItem("RENDERING/SHADOWS", "TOGGLE ANIMATE SHADOWS",
            delegate ()
            {
                m_AnimateReRender = !m_AnimateReRender;
            }
        );

        m_ShadowMapSize = new Vector2(-0.00665f, -0.00665f);
        m_ShadowMapOffset = new Vector2(0.5f, 0.5f);
    }

    // Use this for initialization
    void Start ()
    {
        m_Camera = GetComponent<Camera>();
        // Disabled so the camera only draws when Render is called explicitly.
        m_Camera.enabled = false;

        // The camera's own target becomes the persistent shadow map; targetTexture is set to null
        // after each render, so only this stored reference keeps it.
        m_ShadowMapRT = m_Camera.targetTexture;
        if(m_ShadowMapRT == null)
        {
            m_ShadowMapRT = new RenderTexture(512, 512, 0);
        }

        m_ProcessShadowsMat = new Material(Shader.Find("DRABETROShadow/ProcessShadows"));
        m_BlurPasssMat = new Material(Shader.Find("DRABETROShadow/ShadowBlur"));
        m_FinalPasssMat = new Material(Shader.Find("DRABETROShadow/ShadowFinalPass"));
        m_ResetMaterial = new Material(Shader.Find("DRABETROShadow/ShadowClear"));

        m_ResetRequested = true;
    }

    // Update is called once per frame
    void Update ()
    {
		if(m_Camera == null)
        {
            return;
        }

        if (m_RenderQueued)
        {
            RenderTexture sourceRT = RenderTexture.GetTemporary(m_SourceRenderSize, m_SourceRenderSize, 0);
            RenderTexture midSourceRT = RenderTexture.GetTemporary(m_MidRenderSize, m_MidRenderSize, 0);

            bool yFlip = true;

            m_Camera.targetTexture = sourceRT;
            m_Camera.Render();

            // Brings the raw render down into the processing chain at the mid resolution.
            Graphics.Blit(sourceRT, midSourceRT, m_ProcessShadowsMat);

            // Each pass blurs into a fresh temporary texture and releases the previous one. With 4
            // passes and 512, spacing is 1/512 for passes 4, 3 and 2 and half that for pass 1,
            // while centre weight goes 0.25, 0.1875, 0.125, 0.0625.
            for (int i = m_NumPasses; i > 0; i--)
            {
                float tStep = 1f / m_MidRenderSize;
                m_BlurPasssMat.SetFloat("_Spacing", tStep * Mathf.Min(1f, i * 0.5f));
                m_BlurPasssMat.SetFloat("_CentreWeight", ((i / (float)m_NumPasses) * 0.25f));

                RenderTexture rt = RenderTexture.GetTemporary(m_MidRenderSize, m_MidRenderSize, 0);
                Graphics.Blit(midSourceRT, rt, m_BlurPasssMat);

                RenderTexture.ReleaseTemporary(midSourceRT);
                midSourceRT = rt;
                yFlip = !yFlip;
            }

            Graphics.Blit(midSourceRT, m_ShadowMapRT, m_FinalPasssMat);

            RenderTexture.ReleaseTemporary(midSourceRT);

            m_Camera.targetTexture = null;

            m_RenderQueued = false;

            RenderTexture.ReleaseTemporary(sourceRT);
            ApplyTexture();
        }

        // Checked after the render, so when both are requested in one frame the new shadows are
        // cleared straight away.
        if (m_ResetRequested)
        {
            Graphics.Blit(m_ShadowMapRT, m_ShadowMapRT, m_ResetMaterial);

            m_ResetRequested = false;

            ApplyTexture();
        }
    }

    /// <summary>
    /// Replaces the previous Texture2D with a CPU copy of the shadow map; ReadPixels reads from
    /// RenderTexture.active, which is why the target is set here and cleared afterwards.
    /// </summary>
    private void ApplyTexture()
    {
        if (m_GeneratedTexture != null)
        {
            DestroyImmediate(m_GeneratedTexture);
        }

        m_GeneratedTexture = new Texture2D(m_ShadowMapRT.width, m_ShadowMapRT.height);

        RenderTexture.active = m_ShadowMapRT;

        m_GeneratedTexture.ReadPixels(new Rect(0, 0, m_ShadowMapRT.width, m_ShadowMapRT.height), 0, 0);
        m_GeneratedTexture.Apply();

        RenderTexture.active = null;
    }

    private void LateUpdate()
    {
        if (m_AnimateReRender)
        {
            m_AnimateTimer += Time.deltaTime;
            if (m_AnimateTimer > m_ShadowAnimateFPS)
            {
                m_AnimateTimer = 0f;
                m_RenderQueued = true;
            }
        }

        // Runs every frame so the global shader inputs stay set once a texture exists.
        if (m_GeneratedTexture != null)
        {
            Shader.SetGlobalTexture("_ShadowTex", m_GeneratedTexture);
            Shader.SetGlobalVector("_ShadowParams",
                new Vector4(m_ShadowMapOffset.x, m_ShadowMapOffset.y,
                    m_ShadowMapSize.x, m_ShadowMapSize.y)
                );
        }
    }

    public void GenerateShadows()
    {
        m_RenderQueued = true;
    }

    public void RemoveShadows()
    {
        m_ResetRequested = true;
    }
}
