/*
 * Base effect component whose Show turns its whole GameObject on or off; subclasses extend it.
 */
using UnityEngine;

public class ActiveEffect : MonoBehaviour {

	public virtual void Show(bool value)
	{
		gameObject.SetActive(value);
	}
}
