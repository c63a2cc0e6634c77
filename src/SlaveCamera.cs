/*
 * Registers this object's Camera with CameraController once, on the first Update where the
 * controller exists, and retries each frame until then.
 */
using UnityEngine;

public class SlaveCamera : MonoBehaviour{
	private bool m_Registered = false;

	public bool m_UseControllersRT;

	public virtual void Update()
	{
		if (!m_Registered) { 
			if(CameraController.GetInstance() != null) {
				CameraController.GetInstance().AddSlaveCamera(GetComponent<Camera>());
				m_Registered = true;
			}
		}
	}

	public virtual void Start()
	{
		
	}
}
