// Stand-in for UnityEngine's Mesh and MeshFilter (Unity is not in this build): geometry arrays are stored, nothing is drawn.
namespace UnityEngine
{
    /// <summary>
    /// Geometry: the arrays set on it are kept.
    /// </summary>
    public sealed class Mesh : Object
    {
        public Mesh()
        {
        }

        public Vector3[] vertices { get; set; }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        public int[] triangles { get; set; }

        public void Clear()
        {
            vertices = null;
            normals = null;
            uv = null;
            colors = null;
            triangles = null;
        }
    }

    /// <summary>
    /// Holds the mesh a renderer would draw.
    /// </summary>
    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }
}
