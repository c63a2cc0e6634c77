// Stand-in for UnityEngine's Graphics (Unity is not in this build): draw calls do nothing.
namespace UnityEngine
{
    /// <summary>
    /// Low-level drawing; nothing is drawn here.
    /// </summary>
    public sealed class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }
    }
}
