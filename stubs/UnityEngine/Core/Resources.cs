// Stand-in for UnityEngine's Resources (Unity is not in this build): prefabs from registered builders, text from the shipped Resources folder, placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Load by path: a prefab registered with StandIn.Host.RegisterPrefab; a TextAsset read from
    /// &lt;app&gt;/Resources/&lt;path&gt;.&lt;ext&gt;; any other asset type a blank placeholder named after
    /// the path. The same path gives the same object until it is unloaded.
    /// </summary>
    public sealed class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".csv", ".json", ".xml", ".svg", ".bytes", ".html", "" };
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        /// <summary>Untyped (Object): prefab, else text file, else null.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
            {
                GameObject prefab = World.GetPrefab(path);
                if (prefab != null || systemTypeInstance == typeof(GameObject))
                {
                    return prefab;
                }
            }
            string key = systemTypeInstance.FullName + ":" + path;
            Object asset;
            if (s_Loaded.TryGetValue(key, out asset))
            {
                return asset;
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = LoadText(path);
            }
            else if (typeof(Object).IsAssignableFrom(systemTypeInstance) && !systemTypeInstance.IsAbstract)
            {
                asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
                asset.m_Name = Path.GetFileName(path);
            }
            if (asset != null)
            {
                asset.m_IsAsset = true;
                s_Loaded[key] = asset;
            }
            return asset;
        }

        static TextAsset LoadText(string path)
        {
            string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            foreach (string extension in s_TextExtensions)
            {
                if (File.Exists(basePath + extension))
                {
                    TextAsset text = new TextAsset();
                    text.m_Bytes = File.ReadAllBytes(basePath + extension);
                    text.m_Name = Path.GetFileName(path);
                    return text;
                }
            }
            return null;
        }

        /// <summary>Loaded at once; isDone is already true.</summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            ResourceRequest request = new ResourceRequest();
            request.m_Asset = Load<T>(path);
            request.m_IsDone = true;
            return request;
        }

        /// <summary>Forgets the asset, so the next Load of its path makes a new one.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(s_Loaded))
            {
                if (ReferenceEquals(pair.Value, assetToUnload))
                {
                    s_Loaded.Remove(pair.Key);
                }
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.m_IsDone = true;
            return operation;
        }

        /// <summary>Forgets every asset; ones still held elsewhere then equal null (for the host's Reset).</summary>
        internal static void Clear()
        {
            foreach (Object asset in s_Loaded.Values)
            {
                asset.m_Destroyed = true;
            }
            s_Loaded.Clear();
        }
    }
}
