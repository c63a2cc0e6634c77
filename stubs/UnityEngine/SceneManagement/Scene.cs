// Stand-in for UnityEngine.SceneManagement's Scene (Unity is not in this build): a loaded scene's name and roots.
using StandIn;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A handle on a scene. The default value (a prefab's scene) is not valid and has no name.
    /// </summary>
    public struct Scene
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        public string name
        {
            get { return m_Data != null ? m_Data.m_Name : null; }
        }

        public bool isLoaded
        {
            get { return m_Data != null && m_Data.m_IsLoaded; }
        }

        /// <summary>The scene's root GameObjects, in creation order.</summary>
        public GameObject[] GetRootGameObjects()
        {
            return World.GetRoots(m_Data).ToArray();
        }
    }
}
