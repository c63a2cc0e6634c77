// Stand-in for UnityEngine's Material and Shader (Unity is not in this build): property values are stored, nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Shader settings; the values set on it are kept by property name (mainTexture is "_MainTex").
    /// </summary>
    public class Material : Object
    {
        Dictionary<string, object> m_Properties = new Dictionary<string, object>();
        Vector2 m_MainTextureOffset;

        internal Material()
        {
        }

        public Material(Shader shader)
        {
        }

        public Texture mainTexture
        {
            get
            {
                object value;
                return m_Properties.TryGetValue("_MainTex", out value) ? (Texture)value : null;
            }
            set { m_Properties["_MainTex"] = value; }
        }

        public Vector2 mainTextureOffset
        {
            get { return m_MainTextureOffset; }
            set { m_MainTextureOffset = value; }
        }

        public void SetColor(string name, Color value)
        {
            m_Properties[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            m_Properties[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            m_Properties[name] = value;
        }
    }

    /// <summary>
    /// A shader; Find gives a placeholder named after the shader, and the globals are ignored.
    /// </summary>
    public sealed class Shader : Object
    {
        internal Shader()
        {
        }

        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }

        public static void SetGlobalColor(string name, Color value)
        {
        }

        public static void SetGlobalFloat(string name, float value)
        {
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
        }
    }
}
