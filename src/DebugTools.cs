/*
 * Draws an on-screen debug text block on each GUI pass: the version, a frame-rate readout
 * refreshed in Update, stored render stats, text that other code queues through AddDebugText, and
 * then a fixed list of SVGMetrics counters and timings. Update averages frame time and colours the
 * label red below 30 FPS. OnGUI builds and draws the text, then clears the queued debug text after
 * each repaint. s_DebugTools points at the last instance whose Start has run.
 */
using UnityEngine;
using Jet;
using SyraDex;

public class DebugTools : MonoBehaviour 
{
    public static DebugTools s_DebugTools = null;

    public bool m_ShowVersionNumber = false;
    public GUISkin m_Skin;
    private float m_FPSFrames = 0;
    private float m_FPSCounter = 0;
    private bool m_RenderRegistered = false;
    public bool m_ShowFPSCounter = true;
    public string m_VersionNumber = string.Empty;
    public bool m_ShowRenderStats = true;
    static string s_DebugText = string.Empty;

    Rect m_TextBounds = new Rect(10, 10, Screen.width, 100);
    string m_FPSCounterText = "FPS:";

    static string s_RenderStats = string.Empty;

    /// <summary>
    /// Text accumulates until the next Repaint pass of OnGUI, which clears it. Callers must add it every frame and
    /// include their own newlines.
    /// </summary>
    public void AddDebugText(string text)
    {
        s_DebugText += text;
    }

    void Start()
    {
        if (m_Skin == null)
        {
            m_Skin = new GUISkin(); 
        }
        // Overflow lets longer text spill past m_TextBounds instead of being cut off at its
        // 100-pixel height.
        m_Skin.label.clipping = TextClipping.Overflow;
        s_DebugTools = this;
    }

    void Update()
    {
		if (!m_RenderRegistered) 
        {
			m_RenderRegistered = true;
		}
        
        m_FPSCounter += Time.deltaTime;
        m_FPSFrames++;
        // The check follows the increment, so each average covers 16 frames. Example: 16 frames
        // over 0.8 s give 0.05 s per frame, shown as FPS:20 and MS:50, and the label turns red
        // because 20 < 30.
        if (m_FPSFrames > 15)
        {
            float ms = m_FPSCounter / m_FPSFrames;
            float fps = 1.0f / ms;
            m_FPSCounterText = "FPS:" + fps.ToString("###.#") + "\nMS:" + (ms * 1000).ToString("###.#");
            m_FPSFrames = 0;
            m_FPSCounter = 0;

            if (m_Skin != null)
            {
                // The colour is set on the skin's shared label style, so every label drawn with
                // this skin picks it up.
                if (fps < 30)
                {
                    m_Skin.label.normal.textColor = Color.red;
                }
                else
                {
                    m_Skin.label.normal.textColor = Color.black;
                }
            }
        }
    }

    void OnGUI()
    {
        // Nothing is drawn unless the FPS counter or the version is shown, but the queued debug
        // text is still cleared below either way.
        if (m_ShowFPSCounter || m_ShowVersionNumber)
        {
            if (m_Skin != null)
            {
                GUI.skin = m_Skin;
            }
            // The lowest depth draws over other OnGUI content.
            GUI.depth = int.MinValue;

            string text = string.Empty;
            if (m_ShowVersionNumber)
            {
                text += m_VersionNumber + "\n";
            }
            if (m_ShowFPSCounter)
            {
                text += m_FPSCounterText + "\n";
            }
            if (m_ShowRenderStats)
            {
                text += s_RenderStats + "\n";
            }

            // Queued text carries only the newlines its callers added, so the metrics start on a
            // fresh line only if the last caller ended with one.
            text += s_DebugText;
            text += "SVG NodesTraversed: " + SVGMetrics.NodesTraversed + "\n";
            text += "SVG NodesRendered: " + SVGMetrics.NodesRendered + "\n";
            text += "SVG QuadsRendered: " + SVGMetrics.QuadsRendered + "\n";
            text += "SVG BoundsUpdated: " + SVGMetrics.BoundsUpdated + "\n";
            text += "SVG NodesTouched: " + SVGMetrics.NodesTouched + "\n";
            text += "SVG WorldMatrixCalculated: " + SVGMetrics.WorldMatrixCalculated + "\n";
            text += "SVG AnimationTraversals: " + SVGMetrics.AnimationTraversals + "\n";
            // Times are scaled by 1000 for the millisecond labels and printed with three decimals
            // through the F3 format.
            text += "SVG AnimationTime (ms): " + (SVGMetrics.AnimationTime * 1000.0).ToString("F3") + "\n";
            text += "SVG RenderTime (ms): " + (SVGMetrics.RenderTime * 1000.0).ToString("F3") + "\n";
            text += "SVG MenuTime (ms): " + (SVGMetrics.MenuTime * 1000.0).ToString("F3") + "\n";
            text += "SVG LoadTime (ms): " + (SVGMetrics.LoadTime * 1000.0).ToString("F3") + "\n";
            text += "SVG FindCalls: " + SVGMetrics.FindCalls + "\n";
            text += "SVG FindTime (ms): " + (SVGMetrics.FindTime * 1000.0).ToString("F3") + "\n";
            text += "SVG FindTraversals: " + SVGMetrics.FindTraversals + "\n";

            GUI.Label(m_TextBounds, text);
        }

        // Cleared only after the Repaint event has drawn it, so the Layout pass does not discard
        // text before it is shown.
        if (Event.current.type == EventType.Repaint)
        {
            s_DebugText = string.Empty;
        }
    }
}
