using UnityEngine;

/// <summary>
/// Added to the island's root when a challenge starts: eases the island camera in from its widest
/// view to its default one. Kill stops it where it is (the daily reward takes over the view).
/// </summary>
public class ZoomEffect : MonoBehaviour
{
    public float m_Duration = 2.0f;

    Camera m_Camera;
    float m_StartFOV;
    float m_EndFOV;
    float m_Elapsed = 0.0f;

    void Start()
    {
        CameraController controller = CameraController.GetInstance();
        m_Camera = controller.GetCamera();
        m_StartFOV = controller.m_PreOverZoomMaxFOV;
        m_EndFOV = controller.m_DefaultFOV;
        m_Camera.fieldOfView = m_StartFOV;
    }

    /// <summary>
    /// Only the field of view is set; CameraController tilts the camera to match it each frame.
    /// </summary>
    void Update()
    {
        m_Elapsed += Time.deltaTime;
        float t = Mathf.Clamp01(m_Elapsed / m_Duration);
        m_Camera.fieldOfView = Mathf.Lerp(m_StartFOV, m_EndFOV, MathUtils.Easing.EaseInOut(t, MathUtils.EasingType.Cubic));

        if (t >= 1.0f)
        {
            Kill();
        }
    }

    public void Kill()
    {
        Destroy(this);
    }
}
