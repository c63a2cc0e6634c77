/*
 * Component with empty Start and Update methods.
 */
using UnityEngine;

public class AIWaypointManager : MonoBehaviour
{
	void Start () 
	{
	
	}
	
	void Update ()
	{
	
	}
}
