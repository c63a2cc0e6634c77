// Stand-in for UnityEngine.SceneManagement's SceneManager (Unity is not in this build): scenes come from builders the host registers.
using System;
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Loads scenes by name from the builders registered with StandIn.Host.RegisterScene. Loads
    /// and unloads happen at the start of the next frame, as in Unity; sceneLoaded is raised once
    /// the scene's objects have had Awake and OnEnable.
    /// </summary>
    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
            {
                handler(scene, mode);
            }
        }

        internal static void ClearHandlers()
        {
            sceneLoaded = null;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (World.CanLoad(sceneName))
            {
                World.QueueSceneOp(() => World.LoadScene(sceneName, mode));
            }
        }

        /// <summary>isDone turns true in the next frame, when the scene is built.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!World.CanLoad(sceneName))
            {
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            World.QueueSceneOp(() =>
            {
                World.LoadScene(sceneName, mode);
                operation.m_IsDone = true;
            });
            return operation;
        }

        /// <summary>Destroys the scene's roots in the next frame; isDone turns true then.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            World.QueueSceneOp(() =>
            {
                World.UnloadScene(scene.m_Data);
                operation.m_IsDone = true;
            });
            return operation;
        }
    }
}
