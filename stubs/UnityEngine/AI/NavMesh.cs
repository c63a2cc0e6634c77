// Stand-in for UnityEngine.AI's NavMesh (Unity is not in this build): the whole world counts as walkable.
namespace UnityEngine.AI
{
    /// <summary>
    /// No baked mesh here: every point is on the nav mesh.
    /// </summary>
    public static class NavMesh
    {
        /// <summary>Always finds the source point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            hit.position = sourcePosition;
            return true;
        }
    }

    /// <summary>
    /// Result of a nav mesh query.
    /// </summary>
    public struct NavMeshHit
    {
        Vector3 m_Position;

        public Vector3 position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }
    }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0
    }
}
