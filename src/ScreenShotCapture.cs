using UnityEngine;


/// <summary>
/// Copies a queued screen rectangle into a texture after the camera has rendered
/// </summary>
public class ScreenShotCapture : MonoBehaviour
{    
    /// <summary>
    /// Only one capture is held; a second call before the next OnPostRender replaces the first.
    /// </summary>
    static public void QueueCapture(Texture2D target,Rect captureRect,int destX,int destY)
    {
        m_Target = target;
        m_destX = destX;
        m_destY = destY;
        m_captureRect = captureRect;
        m_CaptureQueued = true;
    }

    static private int m_destX = 0;
    static private int m_destY = 0;
    static private Rect m_captureRect;
    static private Texture2D m_Target;
    static private bool m_CaptureQueued = false;

    //cannot use coroutine for this, has to be called in onpost render
    //also cant put it in onrenderimage or we get render textures passed to our function
    /// <summary>
    /// The 'official' way to do this.
    /// </summary>
    void OnPostRender()
    {
        // m_CaptureRect must be a sub-rectangle of the image on the screen.
        if (m_CaptureQueued && m_Target != null)
        {
            // The rect is read in screen pixels from the active target and written at destX, destY
            // in the texture.
            m_Target.ReadPixels(m_captureRect, m_destX, m_destY);
            m_Target.Apply();
            // Cleared so each queued capture is read once, not every frame.
            m_CaptureQueued = false;
        }
    }

}
