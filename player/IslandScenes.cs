using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using StandIn;

namespace Player
{
    /// <summary>
    /// The front end and the island scenes, built from code. Each holds only what the scene
    /// controllers and the world look up: the root "SceneRoot", the island's camera, its ground,
    /// its sea and birds, and the boat that takes leaving villagers away.
    /// </summary>
    public static class IslandScenes
    {
        /// <summary>The level tables; each row's SceneID names the scene its level is played in.</summary>
        static readonly string[] s_LevelTables =
        {
            "Database/LevelDatabase.ChallengeIslands",
            "Database/LevelDatabase.HomeIsland",
            "Database/LevelDatabase.PrototypeIslands"
        };

        /// <summary>
        /// Registers "Frontend" and the island under every SceneID of the level tables. SceneID
        /// comes before the quoted columns, so a plain split finds it.
        /// </summary>
        public static void Register()
        {
            Host.RegisterScene("Frontend", BuildFrontend);
            foreach (string table in s_LevelTables)
            {
                string[] lines = Resources.Load<TextAsset>(table).text.Split('\n');
                int column = Array.IndexOf(lines[0].Trim().Split(','), "SceneID");
                for (int i = 1; i < lines.Length; ++i)
                {
                    string[] fields = lines[i].Trim().Split(',');
                    if (fields.Length > column && fields[column].Length > 0)
                    {
                        Host.RegisterScene(fields[column], BuildIsland);
                    }
                }
            }
        }

        /// <summary>
        /// The front end passes on to the island at boot and holds the main menu later; SceneManager
        /// needs its root.
        /// </summary>
        static void BuildFrontend()
        {
            new GameObject("SceneRoot");
        }

        /// <summary>
        /// The island: the root with the harvest spawner, the camera looking down on the middle of
        /// the default layouts, the sun, the ground tiers that hold the layouts (the forest tier
        /// reaches out to the entry point at z 17) and the boat offshore.
        /// </summary>
        static void BuildIsland()
        {
            GameObject root = new GameObject("SceneRoot");
            root.AddComponent<HarvestSpawner>().effectSettings = GatherEffectSettings();

            GameObject cameraObject = Child(root, "Main Camera", new Vector3(31.7f, 40f, -52f));
            cameraObject.transform.rotation = Quaternion.Euler(40f, 10f, 0f);
            cameraObject.AddComponent<Camera>();
            CameraController controller = cameraObject.AddComponent<CameraController>();
            controller.m_MinViewX = 0f;
            controller.m_MaxViewX = 80f;
            controller.m_MinViewZ = -40f;
            controller.m_MaxViewZ = 20f;
            cameraObject.AddComponent<ShadowCamera>();
            cameraObject.AddComponent<CameraWeatherEffects>();

            // The ocean's camera, which takes the island camera's view each frame. That view is
            // copied into its local rotation, so it stands beside the island camera, not on it.
            Child(root, "GroundCamera", cameraObject.transform.position).AddComponent<Camera>().gameObject.AddComponent<GroundCamera>();

            // The sun, coloured and turned by the time of day.
            Child(root, "Directional Light", new Vector3(40f, 30f, -15f)).AddComponent<Light>().gameObject.AddComponent<TODSkyLight>();

            Ground(root, "Ground", new Vector3(40f, 0f, -15f), new Vector3(80f, 2f, 50f));
            Ground(root, "Ground_Forest", new Vector3(39f, 0f, 15f), new Vector3(18f, 2f, 10f));

            // The sea: the cloth plane's waves, centred on the origin (where WorldUtils reads their
            // heights), and the ocean beyond; the weather presets set both.
            Child(root, "Water", Vector3.zero).AddComponent<MeshRenderer>().gameObject.AddComponent<ClothWaterPlane>();
            Child(root, "Ocean", Vector3.zero).AddComponent<DRABETROOceanToolkit>();

            // Two birds in view, drawn by the scene setup's billboard manager, flying off.
            Child(root, "Bird", new Vector3(30f, 9f, -10f)).AddComponent<BillboardBird>().m_Texture = "Bird";
            Child(root, "Bird", new Vector3(45f, 9f, 0f)).AddComponent<BillboardBird>().m_Texture = "Bird";

            BuildBoat(root);
        }

        /// <summary>
        /// The boat sails in from the north, slows at waypoint 1, waits at the landing point
        /// (waypoint 2, where the people-leaving scene looks) and leaves to the north-east. Its box
        /// holds the villagers who board it.
        /// </summary>
        static void BuildBoat(GameObject root)
        {
            GameObject boatObject = Child(root, "Boat", new Vector3(50.35f, 0f, 60f));
            boatObject.tag = "Boat";
            BoxCollider hull = boatObject.AddComponent<BoxCollider>();
            hull.center = new Vector3(0f, 1f, 0f);
            hull.size = new Vector3(3f, 4f, 6f);

            DOTweenPath path = boatObject.AddComponent<DOTweenPath>();
            path.wps = new List<Vector3>
            {
                new Vector3(50.35f, 0f, 30f),
                new Vector3(50.35f, 0f, 13.81641f),
                new Vector3(75f, 0f, 30f),
                new Vector3(100f, 0f, 60f)
            };
            path.duration = 20f;

            Boat boat = boatObject.AddComponent<Boat>();
            boat.path = path;
            boat.slowIndex = 1;
            boat.pauseIndex = 2;
            boat.slowSpeed = 0.4f;
            boat.decelerateSpeed = 0.5f;
        }

        /// <summary>A flat buildable tier on layer "Ground", its top at y 1.</summary>
        static void Ground(GameObject root, string name, Vector3 centre, Vector3 size)
        {
            GameObject ground = Child(root, name, centre);
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.AddComponent<BoxCollider>().size = size;
            ground.AddComponent<TerrainTier>();
        }

        /// <summary>The gather spots' shared cue: a particle effect that moves between enabled spots.</summary>
        static GatherEffectData GatherEffectSettings()
        {
            GatherEffectData settings = new GatherEffectData();
            settings.particleEffect = Host.BuildAsset(() => WorldPrefabs.Effect("GatherEffect"));
            settings.waitDuration = new Vector2(5f, 10f);
            settings.activeDuration = new Vector2(3f, 6f);
            return settings;
        }

        static GameObject Child(GameObject parent, string name, Vector3 position)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            child.transform.position = position;
            return child;
        }
    }
}
