/*
 * Marks a location and hides its own mesh when the game runs.
 */
using UnityEngine;

public class AIVisitMarker : MonoBehaviour
{
	bool m_Free = true;
	
	void Awake()
	{
		if (GetComponent<MeshRenderer> () != null) 
		{
			GetComponent<MeshRenderer> ().enabled = false;
		}
	}
}
