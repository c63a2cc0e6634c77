using System;
using UnityEngine;

/// <summary>
/// Build identifiers for this release.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly String version = "1.0.4";
    // BE SURE TO UPDATE THIS WHEN YOU UPDATE THE VERSION TO REFLECT ANDROID STORE
    public static readonly int androidStore = 124;
    /// <summary>
    /// Kept as a string next to the numeric androidStore field.
    /// </summary>
    public static readonly string androidBuild = "124";
    public static readonly string iOSBuild = string.Empty;
    public static readonly string channel = "prod";
}
