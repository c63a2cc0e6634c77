// Stand-in for UnityEngine.AI's NavMeshObstacle (Unity is not in this build): its settings are stored, nothing is carved.
namespace UnityEngine.AI
{
    public sealed class NavMeshObstacle : Behaviour
    {
        bool m_Carving;

        internal NavMeshObstacle()
        {
        }

        public bool carving
        {
            get { return m_Carving; }
            set { m_Carving = value; }
        }
    }
}
