/*
 * In the editor while not playing, builds one shared 16×16 white texture and binds it to the
 * global _ShadowTex and _CloudMap shader properties. The static field means it is rebuilt only
 * when that texture is missing.
 */
using UnityEngine;

/// <summary>
/// Lets Update run in the editor, where the check below limits the work to edit mode.
/// </summary>
[ExecuteInEditMode]
public class SubSceneRoot : MonoBehaviour
{
	static Texture2D m_ShadowPlaceholder = null;

	string mainScene = "main";
	
	//
	// Initialisation
	//

	void Start()
	{
	}
	
	void Update()
	{
		if ( !Application.isPlaying ) {
		
			if ( m_ShadowPlaceholder == null ) {
				m_ShadowPlaceholder = new Texture2D( 16, 16 );
				for ( int x = 0; x < m_ShadowPlaceholder.width; x++ ) {
					for ( int y = 0; y < m_ShadowPlaceholder.height; y++ ) {
						m_ShadowPlaceholder.SetPixel( x, y, Color.white );
					}
				}
				m_ShadowPlaceholder.Apply();
				Shader.SetGlobalTexture( "_ShadowTex", m_ShadowPlaceholder );
				Shader.SetGlobalTexture( "_CloudMap", m_ShadowPlaceholder );
			}
		}
	}
}
