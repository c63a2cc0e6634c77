using UnityEngine;
using StandIn;

namespace Player
{
    /// <summary>
    /// The scenes and prefabs the game loads by name, built from code (no scene files exist). Each
    /// holds only what the game's code looks up or needs to run. Tests start the game through
    /// Start() exactly as the program does.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Registers every scene and prefab, then loads the first scene ("Init").
        /// </summary>
        public static void Start()
        {
            Register();
            Host.LoadFirstScene("Init");
        }

        public static void Register()
        {
            Host.RegisterScene("Init", BuildInit);
            Host.RegisterScene("main", MainScene.Build);
            MenuScenes.Register();
            IslandScenes.Register();
            WorldPrefabs.Register();
        }

        static void BuildInit()
        {
            new GameObject("Init").AddComponent<Init>();
        }
    }
}
