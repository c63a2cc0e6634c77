/*
 * Scrolls the renderer's material texture offset by m_Speed per second, wrapping each component
 * back into 0 to 1, so 1.2 becomes 0.2; nothing happens if Start found no Renderer.
 */
using UnityEngine;

public class ScrollingTexture : MonoBehaviour {
	Material m_mat;
	public Vector2 m_Speed = new Vector2(0.5f, 0.5f);
	
	private Vector2 m_Offset = new Vector2();

	// Use this for initialization
	void Start () { 
		
		Renderer renderer = GetComponent<Renderer>();
		if(renderer != null)
		{
			m_mat = renderer.material;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (m_mat != null) { 
			m_Offset += m_Speed * Time.deltaTime;
			while (m_Offset.x > 1) 
			{
				m_Offset.x--;
			}
			while (m_Offset.y > 1) 
			{
				m_Offset.y--;
			}
			while (m_Offset.x < 0) 
			{
				m_Offset.x++;
			}
			while (m_Offset.y < 0) 
			{
				m_Offset.y++;
			}
			m_mat.mainTextureOffset = m_Offset;
		}
	}
}
