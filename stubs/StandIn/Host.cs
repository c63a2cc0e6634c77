// Stand-in engine host (not part of Unity's API): how the player and the tests drive the UnityEngine stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    /// <summary>
    /// Does Unity's part for the game: scenes and prefabs come from registered builders, frames
    /// are stepped by hand, and the device (input, screen) is set from here.
    /// </summary>
    public static class Host
    {
        const float k_DefaultFrameStep = 1f / 30f;

        static readonly DeviceInput s_Input = new DeviceInput();

        /// <summary>Seconds per frame (Time.deltaTime at a time scale of 1).</summary>
        public static float FrameStep { get; set; } = k_DefaultFrameStep;

        /// <summary>Frames run so far.</summary>
        public static int FrameCount
        {
            get { return World.s_Frame; }
        }

        public static int ScreenWidth { get; set; } = 1920;

        public static int ScreenHeight { get; set; } = 1080;

        /// <summary>The device's keys, mouse, touches and axes, which Input.* reads.</summary>
        public static DeviceInput Input
        {
            get { return s_Input; }
        }

        /// <summary>Exceptions thrown by messages and coroutines (logged and caught, as Unity does), oldest first.</summary>
        public static List<Exception> Exceptions
        {
            get { return World.s_Exceptions; }
        }

        /// <summary>
        /// build() makes the scene's objects; they join the scene being loaded. Their Awake/OnEnable
        /// run when it returns, in creation order; then sceneLoaded is raised; Start comes with the
        /// next frame.
        /// </summary>
        public static void RegisterScene(string name, Action build)
        {
            World.s_SceneBuilders[name] = build;
        }

        /// <summary>Resources.Load of that path returns the prefab, built once (on first load) in asset mode.</summary>
        public static void RegisterPrefab(string resourcesPath, Func<GameObject> build)
        {
            World.s_PrefabBuilders[resourcesPath] = build;
            World.ForgetPrefab(resourcesPath);
        }

        /// <summary>
        /// Runs build in asset mode: its objects belong to no scene, get no messages and are not
        /// found by look-ups. Instantiate of the result makes a live clone.
        /// </summary>
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            return World.BuildAsset(build);
        }

        /// <summary>One frame.</summary>
        public static void Step()
        {
            World.Step();
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; ++i)
            {
                World.Step();
            }
        }

        /// <summary>Loads the first scene at once, as Unity does at start; Start comes with the first frame.</summary>
        public static void LoadFirstScene(string name)
        {
            if (World.CanLoad(name))
            {
                World.LoadScene(name, LoadSceneMode.Single);
            }
        }

        /// <summary>OnApplicationPause(paused) to all behaviours, with OnApplicationFocus(!paused) as a phone sends it.</summary>
        public static void Pause(bool paused)
        {
            if (paused)
            {
                World.BroadcastApplication(m => m.OnApplicationFocus, false);
                World.BroadcastApplication(m => m.OnApplicationPause, true);
            }
            else
            {
                World.BroadcastApplication(m => m.OnApplicationPause, false);
                World.BroadcastApplication(m => m.OnApplicationFocus, true);
            }
        }

        /// <summary>OnApplicationQuit to all behaviours.</summary>
        public static void Quit()
        {
            World.BroadcastApplication(m => m.OnApplicationQuit, null);
        }

        /// <summary>
        /// Destroys all objects and forgets scenes, registrations, coroutines, time, frame count,
        /// input, the in-memory PlayerPrefs and Random's seed (for tests).
        /// </summary>
        public static void Reset()
        {
            World.Reset();
            Scheduler.Clear();
            SceneManager.ClearHandlers();
            UnityEngine.Resources.Clear();
            PlayerPrefs.Clear();
            UnityEngine.Random.ResetSeed();
            UnityEngine.Time.Clear();
            s_Input.Clear();
            FrameStep = k_DefaultFrameStep;
            ScreenWidth = 1920;
            ScreenHeight = 1080;
        }
    }
}
