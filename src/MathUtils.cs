using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small maths helpers: colours from bytes, bearings, list shuffles and easing curves.
/// </summary>
public static class MathUtils
{
    public enum EasingType
    {
        Quadratic,
        Cubic,
    }

    public static class Easing
    {
        /// <summary>
        /// Eases in over the first half and out over the second; 0 gives 0, 0.5 gives 0.5 and 1
        /// gives 1.
        /// </summary>
        public static float EaseInOut(float t, EasingType type)
        {
            bool easeIn = t < 0.5f;
            float x = easeIn ? 2.0f * t : 2.0f - 2.0f * t;
            float curve = type == EasingType.Cubic ? x * x * x : x * x;
            return easeIn ? curve * 0.5f : 1.0f - curve * 0.5f;
        }
    }

    /// <summary>
    /// Components from 0 to 255.
    /// </summary>
    public static Color ColorFromRGBA(int r, int g, int b, int a)
    {
        return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
    }

    /// <summary>
    /// Compass bearing of the direction in radians, clockwise from +y: (0,1) is 0, (1,0) is PI/2,
    /// (-1,0) is -PI/2.
    /// </summary>
    public static float GetBearing(Vector2 direction)
    {
        return Mathf.Atan2(direction.x, direction.y);
    }

    /// <summary>
    /// Uses x and y, as for screen positions held in a Vector3.
    /// </summary>
    public static float GetBearing(Vector3 direction)
    {
        return GetBearing(new Vector2(direction.x, direction.y));
    }

    /// <summary>
    /// Shuffles in place with UnityEngine.Random, each order equally likely.
    /// </summary>
    public static void ShuffleList<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }
}
