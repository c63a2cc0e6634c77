// Stand-in engine core (not part of Unity's API): the live objects, scenes, prefabs and frame phases behind the UnityEngine stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>
    /// A scene: its name and whether it is loaded. Its roots are the live root GameObjects that
    /// point at it.
    /// </summary>
    internal sealed class SceneData
    {
        internal readonly string m_Name;
        internal bool m_IsLoaded;

        internal SceneData(string name)
        {
            m_Name = name;
        }
    }

    /// <summary>
    /// Everything the engine keeps: live GameObjects and behaviours in creation order, scenes,
    /// scene and prefab builders, pending Start, pending destroys and scene loads. Awake and
    /// OnEnable are held back while a scene builder (or Instantiate) runs and sent when it ends.
    /// </summary>
    internal static class World
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        internal static readonly List<Exception> s_Exceptions = new List<Exception>();
        internal static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Func<GameObject>> s_PrefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        static readonly List<Behaviour> s_PendingStart = new List<Behaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<Action> s_SceneOps = new List<Action>();
        static readonly List<Component> s_Deferred = new List<Component>();
        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static int s_DeferDepth;
        static bool s_AssetMode;
        static SceneData s_BuildingScene;
        static SceneData s_ActiveScene;
        static SceneData s_DontDestroyScene;

        // The frame being run (or the last one run, between frames).
        internal static int s_Frame;
        // True from the start of a frame until its end-of-frame phase.
        internal static bool s_BeforeEndOfFrame;

        // Objects and components ------------------------------------------------------------

        internal static void Register(GameObject go)
        {
            if (s_AssetMode)
            {
                go.m_IsAsset = true;
                return;
            }
            go.m_Scene = s_BuildingScene ?? ActiveScene();
            s_Objects.Add(go);
        }

        internal static void ComponentAdded(Component component)
        {
            if (component.m_GameObject.m_IsAsset)
            {
                return;
            }
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null)
            {
                s_Behaviours.Add(behaviour);
            }
            if (s_DeferDepth > 0)
            {
                component.m_Deferred = true;
                s_Deferred.Add(component);
                return;
            }
            if (component.m_GameObject.activeInHierarchy)
            {
                Awaken(component);
            }
        }

        /// <summary>Awake, then OnEnable when enabled; Start is due on the next Start phase.</summary>
        static void Awaken(Component component)
        {
            if (component.m_Destroyed || component.m_Awoken)
            {
                return;
            }
            component.m_Awoken = true;
            Behaviour behaviour = component as Behaviour;
            if (behaviour == null)
            {
                return;
            }
            s_PendingStart.Add(behaviour);
            MessageSet messages = Messages.Get(behaviour.GetType());
            Messages.Call(behaviour, messages.Awake);
            if (behaviour.m_Enabled && !behaviour.m_Destroyed && !behaviour.m_OnEnableSent && behaviour.m_GameObject.activeInHierarchy)
            {
                behaviour.m_OnEnableSent = true;
                Messages.Call(behaviour, messages.OnEnable);
            }
        }

        internal static void BeginDefer()
        {
            s_DeferDepth++;
        }

        /// <summary>When the outermost builder ends: Awake/OnEnable for the held-back components on active objects, in creation order.</summary>
        internal static void EndDefer()
        {
            if (--s_DeferDepth > 0)
            {
                return;
            }
            Component[] held = s_Deferred.ToArray();
            s_Deferred.Clear();
            foreach (Component component in held)
            {
                component.m_Deferred = false;
            }
            foreach (Component component in held)
            {
                if (!component.m_Destroyed && component.m_GameObject.activeInHierarchy)
                {
                    Awaken(component);
                }
            }
        }

        internal static void ActivityChanged(GameObject go, bool wasActive)
        {
            if (go.m_IsAsset || go.m_Destroyed)
            {
                return;
            }
            bool isActive = go.activeInHierarchy;
            if (isActive && !wasActive)
            {
                Activate(go);
            }
            else if (!isActive && wasActive)
            {
                Deactivate(go);
            }
        }

        static void Activate(GameObject go)
        {
            foreach (Component component in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (component.m_Destroyed || component.m_Deferred)
                {
                    continue;
                }
                if (!component.m_Awoken)
                {
                    Awaken(component);
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && behaviour.m_Enabled && !behaviour.m_OnEnableSent)
                {
                    behaviour.m_OnEnableSent = true;
                    Messages.Call(behaviour, Messages.Get(behaviour.GetType()).OnEnable);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf && !child.m_GameObject.m_Destroyed)
                {
                    Activate(child.m_GameObject);
                }
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component component in go.m_Components.ToArray())
            {
                Disable(component);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    Deactivate(child.m_GameObject);
                }
            }
        }

        /// <summary>OnDisable if OnEnable was sent; a MonoBehaviour's coroutines stop.</summary>
        static void Disable(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            if (behaviour == null)
            {
                return;
            }
            if (behaviour.m_OnEnableSent)
            {
                behaviour.m_OnEnableSent = false;
                Messages.Call(behaviour, Messages.Get(behaviour.GetType()).OnDisable);
            }
            MonoBehaviour mono = behaviour as MonoBehaviour;
            if (mono != null)
            {
                Scheduler.StopAll(mono);
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!behaviour.m_Awoken || behaviour.m_Destroyed || behaviour.m_GameObject.m_IsAsset || !behaviour.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.m_Enabled && !behaviour.m_OnEnableSent)
            {
                behaviour.m_OnEnableSent = true;
                Messages.Call(behaviour, Messages.Get(behaviour.GetType()).OnEnable);
            }
            else if (!behaviour.m_Enabled && behaviour.m_OnEnableSent)
            {
                behaviour.m_OnEnableSent = false;
                Messages.Call(behaviour, Messages.Get(behaviour.GetType()).OnDisable);
            }
        }

        // Destroying ------------------------------------------------------------------------

        static bool IsAsset(Object obj)
        {
            if (obj.m_IsAsset)
            {
                return true;
            }
            Component component = obj as Component;
            return !ReferenceEquals(component, null) && component.m_GameObject.m_IsAsset;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!obj || obj.m_DestroyQueued)
            {
                return;
            }
            if (IsAsset(obj))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (IsAsset(obj))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            GameObject go = obj as GameObject;
            if (!ReferenceEquals(go, null))
            {
                DestroyGameObject(go);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the game object instead.");
                return;
            }
            Component component = obj as Component;
            if (!ReferenceEquals(component, null))
            {
                Disable(component);
                SendOnDestroy(component);
                component.m_Destroyed = true;
                component.m_GameObject.m_Components.Remove(component);
                return;
            }
            obj.m_Destroyed = true;
        }

        /// <summary>OnDisable down the hierarchy, then OnDestroy, then everything in it is gone.</summary>
        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject part in tree)
            {
                foreach (Component component in part.m_Components.ToArray())
                {
                    Disable(component);
                }
            }
            foreach (GameObject part in tree)
            {
                foreach (Component component in part.m_Components.ToArray())
                {
                    SendOnDestroy(component);
                }
            }
            foreach (GameObject part in tree)
            {
                foreach (Component component in part.m_Components)
                {
                    component.m_Destroyed = true;
                }
                part.m_Destroyed = true;
            }
            Transform parent = go.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.m_Transform);
            }
        }

        static void SendOnDestroy(Component component)
        {
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null && behaviour.m_Awoken && !behaviour.m_Destroyed)
            {
                Messages.Call(behaviour, Messages.Get(behaviour.GetType()).OnDestroy);
            }
        }

        /// <summary>Gone without messages (for Reset).</summary>
        static void MarkDestroyed(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            foreach (GameObject part in tree)
            {
                foreach (Component component in part.m_Components)
                {
                    component.m_Destroyed = true;
                }
                part.m_Destroyed = true;
            }
        }

        static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                CollectTree(child.m_GameObject, tree);
            }
        }

        static void RunDestroys()
        {
            while (s_DestroyQueue.Count > 0)
            {
                Object[] queued = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object obj in queued)
                {
                    DestroyNow(obj);
                }
            }
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(behaviour => behaviour.m_Destroyed);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component component = target as Component;
            if (ReferenceEquals(go, null) && !ReferenceEquals(component, null))
            {
                go = component.m_GameObject;
            }
            if (!go || go.m_IsAsset)
            {
                return;
            }
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (s_DontDestroyScene == null)
            {
                s_DontDestroyScene = new SceneData("DontDestroyOnLoad");
                s_DontDestroyScene.m_IsLoaded = true;
            }
            go.m_Scene = s_DontDestroyScene;
        }

        // Look-ups ---------------------------------------------------------------------------

        internal static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            string[] parts = (rooted ? name.Substring(1) : name).Split('/');
            foreach (GameObject go in s_Objects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                Transform t = go.m_Transform;
                bool match = true;
                for (int i = parts.Length - 1; i >= 0 && match; --i)
                {
                    match = t != null && t.m_GameObject.m_Name == parts[i];
                    t = match ? t.m_Parent : null;
                }
                if (match && (!rooted || t == null))
                {
                    return go;
                }
            }
            return null;
        }

        internal static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in s_Objects)
            {
                if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        internal static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in s_Objects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component component in go.m_Components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        found.Add(component);
                    }
                }
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; ++i)
            {
                result.SetValue(found[i], i);
            }
            return (Object[])result;
        }

        // Scenes -----------------------------------------------------------------------------

        internal static SceneData ActiveScene()
        {
            if (s_ActiveScene == null)
            {
                s_ActiveScene = new SceneData("Untitled");
                s_ActiveScene.m_IsLoaded = true;
                s_Scenes.Add(s_ActiveScene);
            }
            return s_ActiveScene;
        }

        internal static List<GameObject> GetRoots(SceneData scene)
        {
            List<GameObject> roots = new List<GameObject>();
            if (scene == null)
            {
                return roots;
            }
            foreach (GameObject go in s_Objects)
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene == scene)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        internal static bool CanLoad(string sceneName)
        {
            if (s_SceneBuilders.ContainsKey(sceneName))
            {
                return true;
            }
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            return false;
        }

        internal static void QueueSceneOp(Action op)
        {
            s_SceneOps.Add(op);
        }

        /// <summary>
        /// Single: the loaded scenes are destroyed first (DontDestroyOnLoad objects stay) and the new
        /// scene becomes active. The builder's objects get Awake/OnEnable when it returns, then
        /// sceneLoaded is raised.
        /// </summary>
        internal static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // Every scene load writes a log line here, which Unity does not do.
            UnityEngine.Debug.Log("Loading scene \"" + sceneName + "\" (" + mode + ")");
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in s_Scenes.ToArray())
                {
                    DestroyRoots(old);
                    old.m_IsLoaded = false;
                }
                s_Scenes.Clear();
                s_ActiveScene = null;
                UnityEngine.Time.s_LevelLoadTime = UnityEngine.Time.s_Time;
            }
            SceneData scene = new SceneData(sceneName);
            s_Scenes.Add(scene);
            if (s_ActiveScene == null)
            {
                s_ActiveScene = scene;
            }
            SceneData outer = s_BuildingScene;
            s_BuildingScene = scene;
            BeginDefer();
            try
            {
                s_SceneBuilders[sceneName]();
            }
            catch (Exception e)
            {
                LogException(e);
            }
            finally
            {
                s_BuildingScene = outer;
                EndDefer();
            }
            scene.m_IsLoaded = true;
            try
            {
                SceneManager.RaiseSceneLoaded(new Scene(scene), mode);
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        internal static void UnloadScene(SceneData scene)
        {
            if (!scene.m_IsLoaded)
            {
                return;
            }
            DestroyRoots(scene);
            scene.m_IsLoaded = false;
            s_Scenes.Remove(scene);
            if (s_ActiveScene == scene)
            {
                s_ActiveScene = s_Scenes.Count > 0 ? s_Scenes[0] : null;
            }
        }

        static void DestroyRoots(SceneData scene)
        {
            foreach (GameObject root in GetRoots(scene))
            {
                DestroyNow(root);
            }
        }

        // Prefabs ----------------------------------------------------------------------------

        /// <summary>Runs build with new objects made as assets: no scene, no messages, not found by look-ups.</summary>
        internal static GameObject BuildAsset(Func<GameObject> build)
        {
            bool outer = s_AssetMode;
            s_AssetMode = true;
            try
            {
                return build();
            }
            finally
            {
                s_AssetMode = outer;
            }
        }

        internal static GameObject GetPrefab(string path)
        {
            GameObject prefab;
            if (s_Prefabs.TryGetValue(path, out prefab))
            {
                return prefab;
            }
            Func<GameObject> build;
            if (!s_PrefabBuilders.TryGetValue(path, out build))
            {
                return null;
            }
            prefab = BuildAsset(build);
            s_Prefabs[path] = prefab;
            return prefab;
        }

        internal static void ForgetPrefab(string path)
        {
            s_Prefabs.Remove(path);
        }

        // The frame --------------------------------------------------------------------------

        /// <summary>
        /// Scene loads queued last frame, Start, Update, Start of the behaviours made in Update (as
        /// Unity runs it before LateUpdate), coroutines, LateUpdate, OnGUI, end-of-frame coroutines,
        /// destroys, then the clock steps.
        /// </summary>
        internal static void Step()
        {
            s_Frame++;
            s_BeforeEndOfFrame = true;
            // Time.deltaTime is always the fixed Host.FrameStep times timeScale in this stub,
            // unlike Unity, where it follows the measured length of the frame. This frame also has
            // no FixedUpdate step, which Unity runs.
            UnityEngine.Time.s_DeltaTime = Host.FrameStep * UnityEngine.Time.s_TimeScale;
            Host.Input.BeginFrame();
            RunSceneOps();
            RunStarts();
            Broadcast(0);
            RunStarts();
            Scheduler.RunFrame();
            Broadcast(1);
            // OnGUI is sent only once per frame here, unlike Unity, which calls it once for each
            // GUI event, so often several times in one frame.
            Broadcast(2);
            s_BeforeEndOfFrame = false;
            Scheduler.RunEndOfFrame();
            RunDestroys();
            UnityEngine.Time.s_Time += UnityEngine.Time.s_DeltaTime;
            // The real-time clock moves forward by the fixed Host.FrameStep each frame, unlike
            // Unity, where real time follows the wall clock.
            UnityEngine.Time.s_RealTime += Host.FrameStep;
        }

        static void RunSceneOps()
        {
            Action[] ops = s_SceneOps.ToArray();
            s_SceneOps.Clear();
            foreach (Action op in ops)
            {
                op();
            }
        }

        static void RunStarts()
        {
            while (true)
            {
                List<Behaviour> ready = new List<Behaviour>();
                s_PendingStart.RemoveAll(behaviour => behaviour.m_Destroyed);
                foreach (Behaviour behaviour in s_PendingStart)
                {
                    if (behaviour.m_Enabled && behaviour.m_GameObject.activeInHierarchy)
                    {
                        ready.Add(behaviour);
                    }
                }
                if (ready.Count == 0)
                {
                    return;
                }
                s_PendingStart.RemoveAll(ready.Contains);
                foreach (Behaviour behaviour in ready)
                {
                    if (behaviour.m_Destroyed || !behaviour.m_Enabled || !behaviour.m_GameObject.activeInHierarchy)
                    {
                        s_PendingStart.Add(behaviour);
                        continue;
                    }
                    behaviour.m_Started = true;
                    Messages.CallStart(behaviour);
                }
            }
        }

        /// <summary>0 Update, 1 LateUpdate, 2 OnGUI to started, enabled behaviours on active objects.</summary>
        static void Broadcast(int which)
        {
            foreach (Behaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour.m_Destroyed || !behaviour.m_Started || !behaviour.m_Enabled)
                {
                    continue;
                }
                MessageSet messages = Messages.Get(behaviour.GetType());
                System.Reflection.MethodInfo method = which == 0 ? messages.Update : which == 1 ? messages.LateUpdate : messages.OnGUI;
                if (method != null && behaviour.m_GameObject.activeInHierarchy)
                {
                    Messages.Call(behaviour, method);
                }
            }
        }

        /// <summary>OnApplicationPause/Focus/Quit to every awake behaviour on an active object.</summary>
        internal static void BroadcastApplication(Func<MessageSet, System.Reflection.MethodInfo> select, object argument)
        {
            foreach (Behaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour.m_Destroyed || !behaviour.m_Awoken || !behaviour.m_GameObject.activeInHierarchy)
                {
                    continue;
                }
                System.Reflection.MethodInfo method = select(Messages.Get(behaviour.GetType()));
                if (method != null)
                {
                    Messages.Call(behaviour, method, argument == null ? null : new object[] { argument });
                }
            }
        }

        internal static void LogException(Exception e)
        {
            s_Exceptions.Add(e);
            Console.WriteLine(e.ToString());
        }

        /// <summary>Destroys every object (with OnDisable/OnDestroy) and forgets all state.</summary>
        internal static void Reset()
        {
            // OnDestroy may make new objects; a few passes take those too, the rest just go.
            for (int pass = 0; pass < 3; ++pass)
            {
                foreach (GameObject go in s_Objects.ToArray())
                {
                    if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                    {
                        DestroyNow(go);
                    }
                }
            }
            foreach (GameObject go in s_Objects)
            {
                MarkDestroyed(go);
            }
            foreach (GameObject prefab in s_Prefabs.Values)
            {
                MarkDestroyed(prefab);
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_SceneBuilders.Clear();
            s_PrefabBuilders.Clear();
            s_Prefabs.Clear();
            s_PendingStart.Clear();
            s_DestroyQueue.Clear();
            s_SceneOps.Clear();
            s_Deferred.Clear();
            s_Scenes.Clear();
            s_DeferDepth = 0;
            s_AssetMode = false;
            s_BuildingScene = null;
            s_ActiveScene = null;
            s_DontDestroyScene = null;
            s_Frame = 0;
            s_BeforeEndOfFrame = false;
            s_Exceptions.Clear();
        }
    }
}
