/*
 * Each frame copies the time-of-day manager's blended sky light colour and intensity onto this
 * object's Light and aims it along the stored X and Z with a fixed downward Y of -0.5.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class TODSkyLight : MonoBehaviour
{
    Light m_Light;

    private void Start()
    {
        m_Light = GetComponent<Light>();
    }

    private void Update()
    {
        if ((m_Light != null) && (TODManager.Instance() != null))
        {
            TODEntry data = TODManager.Instance().GetCurrentValues();
            m_Light.color = data.m_SkyLightColor;
            m_Light.intensity = data.m_SkyLightIntensity;
            Vector3 dir = new Vector3(data.m_LightDirX, -0.5f, data.m_LightDirZ);
            transform.LookAt(transform.position + dir);
        }
    }
}
