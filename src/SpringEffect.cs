/*
 * Shows or hides a water object and its splash particle system together, and while shown runs a
 * coroutine that keeps scrolling the water material's texture to animate the flow.
 */
using UnityEngine;
using System.Collections;

public class SpringEffect : ActiveEffect
{

    public GameObject         water;
    public ParticleSystem     waterSplash;
    public float              offset = 0.01f;

	public override void Show(bool value)
	{
		base.Show(value);

        if (water)
        {
            water.SetActive(value);
        }

        if ( value )
        {
            // The coroutine is started by its name string so that StopCoroutine with the same
            // string can halt it when the effect is hidden.
            StartCoroutine("WaterMotion");
            this.waterSplash.Play();
		}
		else
		{
			StopCoroutine("WaterMotion");
            this.waterSplash.Stop();
		}
	}

    IEnumerator WaterMotion()
    {
        float y = 1;

        while (true)
        {
            Renderer rend = water.GetComponent<Renderer>();
            Material mat = rend.material;
            // With the default offset of 0.01 added every 0.03 s, the vertical offset climbs by
            // about 0.33 per second, while the horizontal offset stays at 1.
            mat.mainTextureOffset = new Vector2(1, y);
            yield return new WaitForSeconds(0.03f);

            y += offset;


        }
    }
}
