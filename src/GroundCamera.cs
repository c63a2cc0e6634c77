/*
 * SlaveCamera that publishes itself as the static instance in Start and clears it when destroyed.
 */
using UnityEngine;


public class GroundCamera : SlaveCamera {

	private static GroundCamera s_Instance = null;

	public static GroundCamera GetInstance()
	{
		return s_Instance; 
	}

	void OnDestroy(){
		s_Instance = null;
	}

	public override void Start()
	{
		base.Start ();
		s_Instance = this;
	}
}
