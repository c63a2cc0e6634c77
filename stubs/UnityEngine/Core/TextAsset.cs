// Stand-in for UnityEngine's TextAsset (Unity is not in this build): a data file that Resources.Load reads.
using System.Text;

namespace UnityEngine
{
    /// <summary>A text or binary file from the Resources folder: its bytes and its text.</summary>
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        internal TextAsset()
        {
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        /// <summary>The bytes read as UTF-8, without a byte order mark.</summary>
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
