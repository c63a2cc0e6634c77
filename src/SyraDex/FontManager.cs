/*
 * Caches font resources by name and loads each from a "Fonts/" path on its first request. The last
 * constructed manager is exposed statically. A lookup that misses falls back to the first stored
 * font.
 */
using System.Collections.Generic;
using System.Linq;

namespace SyraDex
{
	public class FontManager
	{        
        private Dictionary<string, FontResource> m_Fonts= new Dictionary<string, FontResource>();
	
		static private FontManager m_this = null;
		public FontManager()
		{
			m_this = this;
		}

		public static FontManager Instance()
		{
			return m_this;
		}

		public FontResource LoadFont(string str)
		{
			if (!m_Fonts.ContainsKey(str))
			{
	            FontResource resource = new FontResource();

				string ext = "Fonts/" + str;
	            if (resource.Load(ext))
	            {
	                m_Fonts.Add(str, resource);
	            }
			}

            if (m_Fonts.ContainsKey(str))
            {
                return m_Fonts[str];
            }
            else if (m_Fonts.Count > 0)
            {
                return m_Fonts.First().Value;
            }
            else
            {
                return null;
            }
		}

		/// <summary>
		/// Unlike LoadFont, this never loads anything; with no fonts stored, First() throws instead
		/// of returning null.
		/// </summary>
		public FontResource GetFont(string str)
		{
            if (m_Fonts.ContainsKey(str))
            {
                return m_Fonts[str];
            }

            return m_Fonts.First().Value;
        }
	}
}
