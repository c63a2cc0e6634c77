// Stand-in for UnityEngine's Component (Unity is not in this build): a part of a GameObject.
namespace UnityEngine
{
    /// <summary>
    /// A part of a GameObject. Its name is the GameObject's name.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;
        // Awake has run (so OnDestroy will).
        internal bool m_Awoken;
        // Waiting for the scene builder (or Instantiate) to finish before Awake.
        internal bool m_Deferred;

        internal Component()
        {
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.m_Transform; }
        }

        internal override string GetName()
        {
            return m_GameObject != null ? m_GameObject.m_Name : m_Name;
        }

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.m_Name = value;
            }
            else
            {
                m_Name = value;
            }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>();
        }
    }
}
