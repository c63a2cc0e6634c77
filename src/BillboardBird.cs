/*
 * Flies a flat billboard in a straight line on a random horizontal bearing at height 9, growing it
 * from nothing to full size, and destroys the object after 2 s spent outside the camera view.
 */
using UnityEngine;
using Jet;

public class BillboardBird : BillboardObject {
    float m_Bearing;
    float m_Speed = 4.0f;
    Vector3 m_Direction = new Vector3();
    float m_DespawnTimer = 1.0f;
    float m_Scale = 0.01f;

    /// <summary>
    /// Fields are set before base.Start, which copies m_RespawnMinDelay into the spawn timer,
    /// giving a 0.1 s spawn delay.
    /// </summary>
    public override void Start()
    {
        m_CameraFacing = false;
        m_Bearing = Random.Range(0.0f, 360.0f);
        Quaternion rot = Quaternion.Euler(0.0f, m_Bearing, 0.0f);
        // Rotating +X about the vertical axis by the bearing gives a horizontal unit direction.
        m_Direction = rot * new Vector3(1.0f, 0.0f, 0.0f);
        m_Scale = 0.0f;
        m_RespawnMinDelay = 0.1f;
        m_RespawnMaxDelay = 0.1f;
        Vector3 pos = transform.position;
        pos += m_Direction * Time.deltaTime * m_Speed;
        pos.y = 9.0f;
        transform.position = pos;
        base.Start();
    }
    
    public override void Update()
    {
        Vector3 pos = transform.position;
        pos += m_Direction * Time.deltaTime * m_Speed;
        transform.position = pos;
        if (m_Scale < 1.0f)
        {
            // At 5 per second the scale reaches 1 after about 0.2 s.
            m_Scale += Time.deltaTime * 5.0f;
        }

        if(m_Billboard != null)
            m_Billboard.SetSize(new Vector2(m_Scale, m_Scale));

        Vector3 screenPoint = CameraController.GetInstance().GetCamera().WorldToViewportPoint(pos);
        // Strictly inside the 0..1 viewport keeps the 2 s countdown full; outside it runs down,
        // and destruction returns before base.Update.
        if(screenPoint.x > 0.0f && screenPoint.x < 1.0f && screenPoint.y > 0.0f && screenPoint.y < 1.0f)
        {
            m_DespawnTimer = 2.0f;
        }
        else
        {
            m_DespawnTimer -= Time.deltaTime;
            if(m_DespawnTimer < 0.0f)
            {
                Destroy(gameObject);
                return;
            }
        }

        if(m_Billboard != null)
        {
            // Tilting −90° about X lays the quad flat, then the bearing yaws it along the flight
            // direction.
            m_Billboard.OverrideOrientation(Quaternion.Euler(-90.0f, m_Bearing, 0.0f));
        }

        base.Update();
    }
}
