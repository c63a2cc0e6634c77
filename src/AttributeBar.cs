/*
 * Writes a value as text and as the fill fraction value / max, so 30 of 120 fills a quarter;
 * either target may be absent, and the fill can be hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttributeBar : MonoBehaviour
{
    public Text valueLabel;
    public Image fillImage;

	public void SetAmount(float value, float max)
	{
		if (valueLabel)
		{
			valueLabel.text = value.ToString();
		}

        if (fillImage)
        {
            fillImage.fillAmount = value / max;
        }
	}

    public void ShowFill(bool value)
    {
        if (fillImage)
        {
            fillImage.gameObject.SetActive(value);
        }
    }
}
