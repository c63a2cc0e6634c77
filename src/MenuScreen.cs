using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for menu screens, fading a CanvasGroup toward desiredAlpha at fadeSpeed per second and
/// blocking input only while alpha is above zero. Screens start transparent; Show, Hide and Init
/// only set the fade target, and Update moves alpha there. Subclasses overriding Awake or Update
/// must call the base versions, or canvasGroup is never set or never faded.
/// </summary>
public class MenuScreen : MonoBehaviour
{
    public int order = 0;
    public bool popup;

    protected CanvasGroup canvasGroup;
    protected float desiredAlpha;

    public float fadeSpeed = 2;

    protected virtual void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.0f;
    }

    protected virtual void Update()
    {
        // handle fade
		if (desiredAlpha != canvasGroup.alpha)
		{
			if (canvasGroup.alpha < desiredAlpha)
			{
				canvasGroup.alpha += Time.deltaTime * fadeSpeed;
				if (canvasGroup.alpha > desiredAlpha)
				{
					canvasGroup.alpha = desiredAlpha;
				}
			}
			else
			{
				canvasGroup.alpha -= Time.deltaTime * fadeSpeed;
				if (canvasGroup.alpha < desiredAlpha)
				{
					canvasGroup.alpha = desiredAlpha;
				}
			}
		}
		// only enable the canvas when it's a little transparent
		canvasGroup.blocksRaycasts = canvasGroup.alpha > 0 ? true : false;
    }

    public bool IsVisible()
    {
        // False during a fade-in, and true only once alpha has actually reached 1.
        return desiredAlpha == 1 && desiredAlpha == canvasGroup.alpha;
    }

    public virtual void Init()
    {
        // Resets to hidden; subclasses that override Init without calling this keep their current
        // target.
        desiredAlpha = 0.0f;
    }

    public virtual void Show()
    {
        desiredAlpha = 1.0f;
    }

    public virtual void Hide()
    {
        desiredAlpha = 0.0f;
    }
}
