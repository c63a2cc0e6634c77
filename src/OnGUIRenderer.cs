using System.Collections.Generic;
using UnityEngine;
using SyraDex;

/// <summary>
/// Lazily created singleton that calls OnGUIRender on registered SVG entities during Unity's OnGUI
/// pass.
/// </summary>
public class OnGUIRenderer : MonoBehaviour
{
    static OnGUIRenderer s_Instance = null;
    static GameObject s_GO = null;

    // list of svg items that need OnGUI rendering.
	List<SVGEntity> m_SVGEntities = new List<SVGEntity> ();


	void Start ()
    {
		
	}
	
	void Update ()
    {
	}
    
    // only one onGUI function per game object allowed, we have a render path that should get around this.	
	void OnGUI ()
    {

		// render stuff marked as onGui

		for (int I = 0; I < m_SVGEntities.Count; I++)
		{
            // A destroyed Unity object compares equal to null here, so dead entries are removed as
            // they are found.
            if (m_SVGEntities[I] != null)
            {
                m_SVGEntities[I].OnGUIRender ();
            }
            else
            {
                // Removing during the forward loop shifts the next entry into this index, and that
                // entry is skipped until the next OnGUI call.
                DeRegisterItem(m_SVGEntities[I]);
            }
		}
	}

    public void RegisterEntity (SVGEntity item)
    {
        // Duplicate registrations are ignored, so an entity renders at most once per pass.
        if (!m_SVGEntities.Contains (item))
            m_SVGEntities.Add (item);

    }
    public  void DeRegisterItem (SVGEntity item)
    {
        if (m_SVGEntities.Contains (item))
            m_SVGEntities.Remove (item);
    }

    public static OnGUIRenderer Instance ()
    {
        if (s_Instance == null)
        {
            // Creates its own host GameObject on first use; OnDestroy clears the static so the
            // next call builds a fresh one.
            s_GO = new GameObject ("OnGUIRenderer");
            s_Instance = s_GO.AddComponent<OnGUIRenderer> ();
        }

        return s_Instance;
    }

    void OnDestroy()
    {
        s_Instance = null;
    }

    public static bool IsInstanced ()
    {
        return s_Instance != null;
    }

}
