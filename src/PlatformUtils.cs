/*
 * Static helpers for time, file deletion and resource loading, on a component whose Update is
 * empty. GetSystemTime measures whole seconds from a fixed UTC instant, and GetDebugTime reads a
 * stopwatch that starts when the class is first used.
 */
using System.Diagnostics;
using System.IO;
using System;
using UnityEngine;

public class PlatformUtils : MonoBehaviour
{
	static System.Diagnostics.Stopwatch s_DebugTimer = System.Diagnostics.Stopwatch.StartNew ();

	/// <summary>
	/// GetSystemTime counts from this instant, so at 09:00 UTC on 1 January 1970 it would return
	/// 3600.
	/// </summary>
	static DateTime s_EpochStart = new DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);

	public static int GetSystemTime()
	{
		return (int)(GetTime() - PlatformUtils.s_EpochStart).TotalSeconds;
	}

	public static System.DateTime GetTime()
	{
		return System.DateTime.UtcNow;
	}

    public static System.DateTime GetEpochStart()
    {
        return s_EpochStart;
    }

	public static double GetDebugTime ()
	{
		return s_DebugTimer.Elapsed.TotalSeconds;
	}
	
	public static void DeleteFile(string path)
	{
		File.Delete(path);
	}
	
    void Update ()
    {
    }
    
    public static UnityEngine.Object LoadResource(string name, System.Type type)
    {
        return Resources.Load(name, type);
    }

    /// <summary>
    /// Tries Resources first and, only if that yields no texture, loads name + ".png" as PNG bytes,
    /// passing nonreadable through.
    /// </summary>
    public static Texture2D LoadTexture(string name, bool nonreadable = true)
    {
        Texture2D texture = LoadResource(name, typeof(Texture2D)) as Texture2D; 
        if (texture == null)
        {
            texture = TextureUtils.LoadTextureFromPNGBytes(name + ".png", nonreadable);
        }
        return texture;
    }
}
