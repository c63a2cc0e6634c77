/*
 * Replays a stamp-in effect each time the object is enabled. After a delay, the CanvasGroup fades
 * in along an ease-in curve while the scale moves from startSize to 1 over duration seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class Stamp : MonoBehaviour
{
    public float duration = 1f;
    public float delay = 0.25f;
    public float startSize = 1f;

    private CanvasGroup canvasGroup;
    private Coroutine routine;
    private AudioSource audioSource;

	private void Awake()
	{
        canvasGroup = GetComponent<CanvasGroup>();
        audioSource = GetComponent<AudioSource>();
	}

	private void OnEnable()
	{
		// Stopping the previous run first keeps two coroutines from writing alpha and scale at the
		// same time.
		if(routine != null)
            StopCoroutine(routine);

        routine = StartCoroutine(Animate());
	}

	private void OnDisable()
	{
		if(routine != null)
            StopCoroutine(routine);
	}

	public IEnumerator Animate()
 	{
        if(audioSource)
            audioSource.Play();
        
        canvasGroup.alpha = 0f;

        yield return new WaitForSeconds(delay);

        float t = 0f;

			while (t < 1f)
			{
				float alpha = Mathf.Lerp(0f,1f, EaseIn(t));
				float scale = Mathf.Lerp(startSize,1f, t);
				
				canvasGroup.alpha = alpha;
				transform.localScale = new Vector3(scale,scale,scale);

                yield return null;
                // t grows after the yield, so the first frame draws t = 0. The loop exits before
                // drawing t = 1, so the lines after it set the exact final values.
                t += Time.deltaTime / duration;
			}

			canvasGroup.alpha = 1f;
			transform.localScale = new Vector3(1f,1f,1f);
    }

	private float EaseIn(float t)
	{
		t = 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
		return t;
	}
}
