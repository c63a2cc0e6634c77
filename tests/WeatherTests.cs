using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The weather of each day (its presets, the trees and the water they move, and the storm
/// cycle with its sounds) and the light of the time of day.
/// </summary>
public class WeatherTests : IslandSession
{
    static string[] CameraEffects()
    {
        return CameraWeatherEffects.GetInstance().transform.Cast<Transform>().Select(t => t.name).OrderBy(n => n).ToArray();
    }

    static float TreeSwaySpeed()
    {
        return (float)SwayingTreeManager.Instance.Serialize()["s_GlobalSwaySpeed"];
    }

    /// <summary>
    /// The most the trees' tops lean over a second, in degrees.
    /// </summary>
    static float Sway()
    {
        float most = 0f;
        for (int frame = 0; frame < 30; ++frame)
        {
            Host.Step();
            most = Object.FindObjectsOfType(typeof(SwayingTree)).Cast<SwayingTree>().Select(tree => Quaternion.Angle(Quaternion.identity, tree.m_TrunkNodes.Last().localRotation)).Append(most).Max();
        }
        return most;
    }

    static float Water(string system, string key)
    {
        return (float)WeatherManager.Instance.Serialize()[system][key];
    }

    static bool Playing(string sound)
    {
        return AudioManager.Instance().IsSFXPlaying(sound);
    }

    /// <summary>
    /// A sound has played once AudioManager holds a source with its clip (named after the clip's
    /// file).
    /// </summary>
    static bool Played(string sound)
    {
        return AudioManager.Instance().GetComponentsInChildren<AudioSource>().Any(source => source.clip.name == sound.Substring(sound.LastIndexOf('/') + 1));
    }

    [Fact]
    public void AStormDayBringsTheStormCycleAndTheLightFollowsTheClock()
    {
        RunIsolated(nameof(PlayToTheThirdDay));
    }

    void PlayToTheThirdDay()
    {
        PlayTutorial();

        // The first day has no storm: it stays calm into the night.
        PassTimeUntil(() => Island().IsNightTime(), 700);
        Assert.Equal("calm", WeatherManager.Instance.GetCurrentConfigName());
        Assert.Empty(CameraEffects());
        Assert.Equal(0.5f, TreeSwaySpeed());

        // At 22:00 the light is halfway between the 20:00 and the midnight entries.
        Host.Step();
        Assert.Equal(22f, TODManager.Instance().GetTime());
        Color ambient = RenderSettings.ambientLight;
        Assert.Equal(new[] { 0.30f, 0.265f, 0.325f }, new[] { ambient.r, ambient.g, ambient.b }, new ToleranceComparer());
        Light sun = GameObject.Find("Directional Light").GetComponent<Light>();
        Assert.Equal(0.35f, sun.intensity, 3);
        float calm = Sway();
        Assert.Equal(0.1f, Water("ClothWaterPlane", "s_TimeScale"));
        Assert.Equal(0.5f, Water("DRABETROOceanToolkit", "WaveScale0"));

        EndTheDay(true);
        EndTheDay(false);
        Assert.Equal(3, Island().GetChallengeProgressData().GetCurrentDay());
        Assert.True(TODManager.Instance().GetTime() < 8f);

        PassTimeUntil(() => WeatherManager.Instance.GetCurrentConfigName() == "storm", 300);
        Assert.True(ChallengeStateMachine.Instance().IsStormActive());
        Assert.Equal(new[] { "Storm(Clone)" }, CameraEffects());
        Assert.Equal(3f, TreeSwaySpeed());
        Assert.True(Played("Ambient/RainIn"));
        Assert.True(Sway() > calm);
        Assert.Equal(0.3f, Water("ClothWaterPlane", "s_TimeScale"));
        Assert.Equal(1.5f, Water("DRABETROOceanToolkit", "WaveScale0"));

        PassTimeUntil(() => WeatherManager.Instance.GetCurrentConfigName() == "stormrain", 10);
        Assert.Equal(new[] { "Rain(Clone)", "Storm(Clone)" }, CameraEffects());
        Assert.True(Playing("Ambient/RainLoop"));
        Assert.True(Playing("Ambient/Wind"));

        PassTimeUntil(() => WeatherManager.Instance.GetCurrentConfigName() == "calm", 200);
        Assert.False(ChallengeStateMachine.Instance().IsStormActive());
        Assert.Empty(CameraEffects());
        Assert.False(Playing("Ambient/RainLoop"));
        Assert.False(Playing("Ambient/Wind"));
        Assert.True(Played("Ambient/RainOut"));
    }

    [Fact]
    public void TheHudWeatherButtonStepsThroughThePresets()
    {
        RunIsolated(nameof(PressTheWeatherButton));
    }

    void PressTheWeatherButton()
    {
        StartIsland();
        Press("Next");
        Press("Next");
        Press("OK");

        // WeatherDemoButton sits at (1560, 940) of the HUD's 1920 by 1080 page, y down.
        string[] seen = new string[6];
        for (int i = 0; i < seen.Length; ++i)
        {
            Host.Input.MousePosition = new Vector2(1560, 140);
            Host.Input.SetMouseButton(0, true);
            Host.Step();
            Host.Input.SetMouseButton(0, false);
            Host.Run(3);
            seen[i] = WeatherManager.Instance.GetCurrentConfigName();
            if (seen[i] == "rain")
            {
                Assert.Equal(new[] { "Rain(Clone)" }, CameraEffects());
                Assert.Equal(1f, TreeSwaySpeed());
            }
        }
        Assert.Equal(new[] { "storm", "flat", "windy", "rain", "calm", "storm" }, seen);
    }

    /// <summary>
    /// The rain drops the menus drew this frame: the sprites with the rain's texture.
    /// </summary>
    static DRABETROSpriteRenderer.Sprite[] RainDrops()
    {
        MenuSpriteRenderer renderer = (MenuSpriteRenderer)MenuRoot.Instance().GetSpriteRenderer();
        return renderer.GetSprites().Where(sprite => sprite.m_material.mainTexture.name == "RainDrop").ToArray();
    }

    static int LiveRainParticles()
    {
        object system = typeof(MenuLayerScreenSpaceWeatherVFX).GetField("m_WeatherParticleSystem", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(MenuLayerScreenSpaceWeatherVFX.GetInstance());
        return ((SyraDex.SVGParticleSystem)system).GetNumActiveParticles();
    }

    [Fact]
    public void RainFallsAcrossTheScreenUntilTheCalm()
    {
        RunIsolated(nameof(RainThenCalm));
    }

    void RainThenCalm()
    {
        StartIsland();

        // What the HUD's weather button and the storm cycle call; the drops take 1.2 s to cross.
        WeatherManager.Instance.LoadConfig("rain");
        Host.Run(40);
        for (int frame = 0; frame < 10; ++frame)
        {
            Host.Step();
            DRABETROSpriteRenderer.Sprite[] drops = RainDrops();
            Assert.Equal(LiveRainParticles(), drops.Length);
            Assert.Contains(drops, drop => drop.m_verts[0].x > 0 && drop.m_verts[0].x < 1920 && drop.m_verts[0].y > 0 && drop.m_verts[0].y < 1080);
        }

        // Calm stops the rain: no new drops, and those falling fade out over their life.
        int falling = RainDrops().Length;
        WeatherManager.Instance.LoadConfig("calm");
        Host.Step();
        Assert.InRange(RainDrops().Length, 1, falling);
        RunUntil(() => RainDrops().Length == 0, 40);
        Host.Run(30);
        Assert.Empty(RainDrops());
    }

    sealed class ToleranceComparer : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b)
        {
            return System.Math.Abs(a - b) < 0.001f;
        }

        public int GetHashCode(float value)
        {
            return 0;
        }
    }
}
