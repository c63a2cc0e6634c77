using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Colours in the game's JSON files (TODConfig): an object {"r","g","b","a"} of 0 to 1 values.
/// </summary>
public static class JsonUtils
{
    public static JToken Color2ToJObject(Color color)
    {
        JObject data = new JObject();
        data["r"] = color.r;
        data["g"] = color.g;
        data["b"] = color.b;
        data["a"] = color.a;
        return data;
    }

    public static Color ColorFromJObject(JToken data)
    {
        return new Color((float)data["r"], (float)data["g"], (float)data["b"], (float)data["a"]);
    }
}
