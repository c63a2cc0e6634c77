/*
 * Colours a row of segment images to show value as a share of max, and swaps an emoji sprite based
 * on the raw value; ShowFill instead sets every segment at once and toggles the emoji.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MoraleBar : MonoBehaviour
{
    public Image emoji;
    public List<Image> elements;
    public Color emptyColor;
    public Color fillColor;
    public Sprite badMorale;
    public Sprite midMorale;
    public Sprite goodMorale;

    public void SetAmount(float value, float max)
    {
        float amount = value / max;

        // The fill is counted in ten steps however many elements exist, e.g. 7 of 10 gives fill 7,
        // so elements 0 to 6 take fillColor.
        int fill = Mathf.RoundToInt(amount * 10f);

        for (int i = 0; i < elements.Count; i++)
        {
            elements[i].color = fill > i ? fillColor : emptyColor;
        }

        if (value <= 3)
        {
            emoji.sprite = badMorale;
        }
        else if (value >= 4 && value <= 6)
        {
            emoji.sprite = midMorale;
        }
        else if (value >= 7)
        {
            emoji.sprite = goodMorale;
        }
    }

    public void ShowFill(bool value)
    {
        for (int i = 0; i < elements.Count; i++)
        {
            elements[i].color = value ? fillColor : emptyColor;
        }

        emoji.enabled = value;
    }
}
