using System;
using System.Collections.Generic;
using DG.Tweening;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AI;
using StandIn;

namespace Player
{
    /// <summary>
    /// The world's prefabs the game loads by path: the scene setup, the villager, the world markers
    /// and effects, and the building and character prefabs the object and character tables name.
    /// Art is a blank placeholder; each holds the components the code gets from it.
    /// </summary>
    public static class WorldPrefabs
    {
        /// <summary>The camera effects the weather presets name (CameraWeatherEffects "IDS").</summary>
        static readonly string[] s_CameraEffects = { "Rain", "Storm" };

        /// <summary>The columns of a building row (or of its LevelN) that name a look of the building.</summary>
        static readonly string[] s_AssetColumns = { "AssetPrefab", "UnderConstructionAsset", "DamagedPrefab" };

        /// <summary>The looks of trees, which sway in the wind.</summary>
        static readonly string[] s_TreeLooks = { "A_Forest_EntryPoint_10x10", "PalmTree" };

        /// <summary>The animations AICharacter and PeopleManager play on a villager.</summary>
        static readonly AnimationMappings.AnimationID[] s_VillagerAnimations =
        {
            AnimationMappings.AnimationID.Celebrate, AnimationMappings.AnimationID.Walk, AnimationMappings.AnimationID.Run,
            AnimationMappings.AnimationID.Swim, AnimationMappings.AnimationID.Idle, AnimationMappings.AnimationID.Idle_Special,
            AnimationMappings.AnimationID.Idle_Special2, AnimationMappings.AnimationID.Carry_Water, AnimationMappings.AnimationID.Carry_Wood,
            AnimationMappings.AnimationID.Carry_Box, AnimationMappings.AnimationID.IdleWith_Water, AnimationMappings.AnimationID.IdleWith_Wood,
            AnimationMappings.AnimationID.IdleWith_Box, AnimationMappings.AnimationID.Interact, AnimationMappings.AnimationID.Interact_WithHammer,
            AnimationMappings.AnimationID.Interact_Build, AnimationMappings.AnimationID.Interact_Build2
        };

        public static void Register()
        {
            Host.RegisterPrefab("ScenePrefabs/SceneSetup", BuildSceneSetup);
            Host.RegisterPrefab("Prefabs/CharacterTypes/Character", BuildCharacter);
            Host.RegisterPrefab("Prefabs/World/ClickHereArrow", BuildClickHereArrow);
            Host.RegisterPrefab("Prefabs/World/PickingMarker", BuildPickingMarker);
            Host.RegisterPrefab("Prefabs/Effects/PlaceEffect", () => Effect("PlaceEffect"));
            foreach (string effect in s_CameraEffects)
            {
                Host.RegisterPrefab(CameraWeatherEffects.PREFAB_ROOT + "/" + effect, () => new GameObject(effect));
            }
            RegisterBuildings();
            RegisterCharacters();
        }

        /// <summary>A particle effect (PlaceEffect sets its shape, GatherEffect its duration).</summary>
        public static GameObject Effect(string name)
        {
            GameObject effect = new GameObject(name);
            effect.AddComponent<ParticleSystem>();
            return effect;
        }

        /// <summary>
        /// Every building row's BuildingType (the prefab holding the Building class its last part
        /// names) and its looks. A look gets a box of the row's footprint and height so it can be
        /// tapped; one shared by several rows gets the smallest footprint of them.
        /// </summary>
        static void RegisterBuildings()
        {
            JObject buildings = (JObject)Table("Database/ObjectDatabase")["Buildings"];
            Dictionary<string, Vector3> assetSizes = new Dictionary<string, Vector3>();
            foreach (JProperty row in buildings.Properties())
            {
                string behaviour = (string)row.Value["BuildingType"];
                Host.RegisterPrefab(behaviour, () => BuildBuilding(behaviour));

                Vector3 size = new Vector3((float)row.Value["SizeX"], (float)(row.Value["Height"] ?? 2.5f), (float)row.Value["SizeZ"]);
                List<JToken> levels = new List<JToken> { row.Value };
                foreach (JProperty property in ((JObject)row.Value).Properties())
                {
                    if (property.Name.StartsWith("Level") && property.Value is JObject)
                    {
                        levels.Add(property.Value);
                    }
                }
                foreach (JToken level in levels)
                {
                    foreach (string column in s_AssetColumns)
                    {
                        string asset = (string)level[column];
                        if (!string.IsNullOrEmpty(asset))
                        {
                            Vector3 known;
                            if (!assetSizes.TryGetValue(asset, out known) || size.x * size.z < known.x * known.z)
                            {
                                assetSizes[asset] = size;
                            }
                        }
                    }
                }
            }
            foreach (KeyValuePair<string, Vector3> asset in assetSizes)
            {
                string path = asset.Key;
                Vector3 size = asset.Value;
                Host.RegisterPrefab(path, () => BuildBuildingAsset(path, size));
            }
        }

        /// <summary>The villagers' looks (AssetPrefab of each character row).</summary>
        static void RegisterCharacters()
        {
            JObject characters = (JObject)Table("Database/CharacterDatabase")["Characters"];
            foreach (JProperty row in characters.Properties())
            {
                string path = (string)row.Value["AssetPrefab"];
                Host.RegisterPrefab(path, () => BuildCharacterLook(path));
            }
        }

        /// <summary>
        /// A villager's look: its animation, with a blank clip for each animation villagers play.
        /// </summary>
        static GameObject BuildCharacterLook(string path)
        {
            GameObject look = new GameObject(Name(path));
            look.AddComponent<SkinnedCharacterAnimation>().m_Remaps = Array.ConvertAll(s_VillagerAnimations, id =>
            {
                // As Unity's serializer does, through the remap's private constructor.
                SkinnedCharacterAnimation.AnimationRemap remap = (SkinnedCharacterAnimation.AnimationRemap)Activator.CreateInstance(typeof(SkinnedCharacterAnimation.AnimationRemap), true);
                remap.m_RemapID = id;
                remap.m_SkinnedAnimationClip = new AnimationClip();
                return remap;
            });
            return look;
        }

        /// <summary>
        /// Shared by every island: the billboard manager (rain splashes, birds) with the texture page
        /// that maps its images.
        /// </summary>
        static GameObject BuildSceneSetup()
        {
            GameObject setup = new GameObject("SceneSetup");
            setup.AddComponent<TexturePageLoader>().m_TexturePageFiles.Add("TexturePages/Billboards");
            setup.AddComponent<BillboadManager>();
            return setup;
        }

        /// <summary>
        /// A villager: AICharacter walking with its NavMeshAgent, a box to tap it by and the
        /// "ShadowPlane" whose renderer it hides indoors.
        /// </summary>
        static GameObject BuildCharacter()
        {
            GameObject character = new GameObject("Character");
            character.AddComponent<NavMeshAgent>();
            character.AddComponent<AICharacter>();
            BoxCollider body = character.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 0.9f, 0f);
            body.size = new Vector3(0.6f, 1.8f, 0.6f);

            GameObject shadow = new GameObject("ShadowPlane");
            shadow.transform.parent = character.transform;
            shadow.AddComponent<MeshRenderer>();
            return character;
        }

        /// <summary>The tutorial's arrow: its tween on the root, the arrow itself as first child.</summary>
        static GameObject BuildClickHereArrow()
        {
            GameObject arrow = new GameObject("ClickHereArrow");
            arrow.AddComponent<DOTweenAnimation>();
            new GameObject("Arrow").transform.parent = arrow.transform;
            return arrow;
        }

        /// <summary>One plot square; PickingMarkerManager sets its renderer's material.</summary>
        static GameObject BuildPickingMarker()
        {
            GameObject marker = new GameObject("PickingMarker");
            marker.AddComponent<MeshRenderer>();
            return marker;
        }

        static GameObject BuildBuilding(string path)
        {
            string type = Name(path);
            GameObject building = new GameObject(type);
            building.AddComponent(typeof(Building).Assembly.GetType(type));
            return building;
        }

        /// <summary>
        /// A look of a building: its renderer (tinted while unplaced or damaged), the box it is
        /// tapped by, and the effect child its building shows while it is active (the spring's
        /// flowing water, the campfire's bursts of particles). A tree's look sways.
        /// </summary>
        static GameObject BuildBuildingAsset(string path, Vector3 size)
        {
            GameObject asset = new GameObject(Name(path));
            asset.AddComponent<MeshRenderer>();
            BoxCollider box = asset.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, size.y * 0.5f, 0f);
            box.size = size;

            GameObject effect = new GameObject("Effect");
            effect.transform.parent = asset.transform;
            if (asset.name == "Spring")
            {
                SpringEffect spring = effect.AddComponent<SpringEffect>();
                spring.water = Node("Water", effect.transform).gameObject;
                spring.water.AddComponent<MeshRenderer>();
                spring.waterSplash = Node("Splash", effect.transform).gameObject.AddComponent<ParticleSystem>();
            }
            else if (asset.name == "CampFire")
            {
                ActiveParticleEffect fire = effect.AddComponent<ActiveParticleEffect>();
                fire.particleEffect = Effect("Sparks");
                fire.startRangeMin = 0.5f;
                fire.startRangeMax = 2f;
                fire.nextDelayRangeMin = 3f;
                fire.nextDelayRangeMax = 6f;
            }
            else
            {
                effect.AddComponent<ActiveEffect>();
            }

            if (Array.IndexOf(s_TreeLooks, asset.name) >= 0)
            {
                // Each trunk node stands on the one below; the branches spread from the top.
                SwayingTree tree = asset.AddComponent<SwayingTree>();
                Transform top = asset.transform;
                for (int i = 0; i < 3; ++i)
                {
                    top = Node("Trunk" + i, top);
                    top.localPosition = new Vector3(0f, 1.5f, 0f);
                    tree.m_TrunkNodes.Add(top);
                }
                tree.m_BranchNodes.Add(Node("Branch0", top));
                tree.m_BranchNodes.Add(Node("Branch1", top));
            }
            return asset;
        }

        static Transform Node(string name, Transform parent)
        {
            Transform node = new GameObject(name).transform;
            node.parent = parent;
            node.localPosition = Vector3.zero;
            return node;
        }

        static JObject Table(string path)
        {
            return JObject.Parse(Resources.Load<TextAsset>(path).text);
        }

        static string Name(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}
