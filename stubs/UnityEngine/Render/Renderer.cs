// Stand-in for UnityEngine's Renderer, MeshRenderer and ParticleSystemRenderer (Unity is not in this build): enabled flag and material kept, nothing is drawn.
namespace UnityEngine
{
    /// <summary>
    /// Draws an object (here: nothing). Its own enabled flag, separate from Behaviour's; material
    /// is never null, as in Unity, where a renderer always has one.
    /// </summary>
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material m_Material;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = new Material();
                    m_Material.name = "Default-Material (Instance)";
                }
                return m_Material;
            }
            set { m_Material = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
