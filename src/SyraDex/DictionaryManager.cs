/*
 * Keeps named dictionary resources, loaded from a "Database/" path or from raw data, and exposes
 * the most recently constructed manager through a static reference. Phrase lookups go through the
 * first stored dictionary. Any phrase containing '%' has its %Name% tokens turned into sprite
 * tags, one distinct token per recursive pass. Loading and reloading fall back to the first stored
 * dictionary when the requested name is absent, and return null only when nothing is stored.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace SyraDex
{
	public class DictionaryManager
	{        
        private Dictionary<string, DictionaryResource> m_Dictionaries = new Dictionary<string, DictionaryResource>();

		/// <summary>
		/// Set by every constructor call, so Instance() returns the last manager created, or null
		/// before any exists.
		/// </summary>
		static private DictionaryManager m_this = null;
		public DictionaryManager()
		{
			m_this = this;
		}

		public static DictionaryManager Instance()
		{
			return m_this;
		}

		/// <summary>
		/// Returns null when no manager exists; otherwise at least one dictionary must be stored,
		/// because GetDictionary relies on First().
		/// </summary>
		public static string GetPhraseFromDefultDictionary(string str)
		{
			if (m_this != null)
			{
				string phrase = m_this.GetDictionary().GetPhrase(str);

				if (phrase != null)
				{
					if (phrase.Contains("%"))
					{
						phrase = AddIcon(phrase);
					}
				}

				return phrase;
			}

			return null;
		}

        public static string AddIcon(string phrase)
        {
            // For "Use %CraftIcon% now" the parts are "Use ", "CraftIcon" and " now", so fewer
            // than three parts means there is no closed token.
            string[] parts = phrase.Split('%', '%');
            if (parts.Length < 3)
            {
                return phrase;
            }
            string str = parts[1];
            string replace = string.Empty;
            str = "%" + str + "%";

            switch (str)
            {
                
                case "%CraftIcon%":
                    replace = "<sprite name=Crafting>";
                    break;

                case "%RepairIcon%":
                case "%BuildIcon%":
                    replace = "<sprite name=Building>";
                    break;

                case "%GatherIcon%":
                    replace = "<sprite name=Gathering>";
                    break;

                case "%LeadershipIcon%":
                    replace = "<sprite name=Leadership>";
                    break;

                case "%HuntIcon%":
                    replace = "<sprite name=Hunting>";
                    break;

                case "%MettleIcon%":
                    replace = "<sprite name=Mettle>";
                    break;

                case "%EnergyIcon%":
                    replace = "<sprite name=Energy>";
                    break;

                case "%MoraleIcon%":
                    replace = "<sprite name=Morale>";
                    break;

                default:
                    replace = "MISSING";
                    break;
            }

            // Replace swaps every occurrence of this token; the recursion then handles the next
            // distinct one, and a lone leftover '%' ends it because its split yields fewer than
            // three parts.
            phrase = phrase.Replace(str, replace);
           
            if(phrase.Contains("%"))
            {
                phrase = AddIcon(phrase);
            }

            return phrase;
        } 

		public DictionaryResource LoadDictionary(string str)
		{
			// The entry is added only when Load succeeds, so a name that fails is retried on every
			// call.
			if (!m_Dictionaries.ContainsKey(str))
			{
	            DictionaryResource resource = new DictionaryResource();

				string ext = "Database/" + str;
	            if (resource.Load(ext))
	            {
	                m_Dictionaries.Add(str, resource);
	            }
			}

            if (m_Dictionaries.ContainsKey(str))
            {
                return m_Dictionaries[str];
            }
			else if(m_Dictionaries.Count > 0)
			{
				return m_Dictionaries.First().Value;
			}
			else
			{
				return null;
			}
		}

		public DictionaryResource ReLoadDictionaryFromData(string data, string name)
		{
			DictionaryResource resource = null;

			if (m_Dictionaries.ContainsKey(name))
			{
				resource = m_Dictionaries[name];
			}
			else
			{
				resource = new DictionaryResource();
			}
				
			// An existing entry is reloaded in place, while a new resource is stored only when its
			// data loads.
			if (resource.LoadFromData(data))
			{
				m_Dictionaries[name] = resource;
			}
				
			if (m_Dictionaries.ContainsKey(name))
			{
				return m_Dictionaries[name];
			}
			else if(m_Dictionaries.Count > 0)
			{
				return m_Dictionaries.First().Value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the first entry in enumeration order, and First() throws if no dictionary is
		/// stored.
		/// </summary>
		public DictionaryResource GetDictionary()
		{
			return m_Dictionaries.First().Value;
		}
	}
}
