/*
 * Models a keyframed animation. Each AnimNode holds a list of AnimKey time/data pairs plus a
 * binding index and a name. SVGAnimation owns a set of nodes, a frame rate and a table that remaps
 * global ids to local ids. A node's length is the time of its last key, so it is the longest time
 * only when keys are added in time order.
 */
using System.Collections.Generic;
using System;

namespace SyraDex
{
	public class AnimKey<T>
	{
		public float Time;
		public T Data = default(T);

		public AnimKey()
		{ }

		public AnimKey(float t, T d)
		{
			Time = t;
			Data = d;
		}
	};

	public class AnimNode<T>
	{
		public AnimNode()
		{ }

		public int GetBinding()
		{
			return m_Binding;
		}

		public void SetBinding(int binding)
		{
			m_Binding = binding;
		}

		public string GetName()
		{
			return m_Name;
		}

		public void SetName(string n)
		{
			m_Name = n;
		}

		public int NumKeys()
		{
			return m_KeyFrames.Count;
		}

		public AnimKey<T> GetKey(int key)
		{
			return m_KeyFrames[key];
		}

		/// <summary>
		/// Only reserves capacity; no keys are created, so NumKeys() is unchanged.
		/// </summary>
		public void NumKeys(int num)
		{
			m_KeyFrames.Capacity = num;
		}

		public float Length()
		{
			return NumKeys() > 0 ? GetKey(NumKeys() - 1).Time : 0.0f;
		}

		public AnimKey<T> AddKey(AnimKey<T> key)
		{
			m_KeyFrames.Add(key);
			return key;
		}

		void RemoveKey(int i)
			{
				m_KeyFrames.RemoveAt(i);
			}

		int m_Binding;
		string m_Name;

		List<AnimKey<T>> m_KeyFrames = new List<AnimKey<T>>();
	}

	public class SVGAnimation<T>
	{
		/// <summary>
		/// Creates numNodes empty nodes up front, and the frame rate defaults to 30.
		/// </summary>
		public SVGAnimation(int numNodes = 1)
	    {
			m_Nodes = new List<AnimNode<T>>(numNodes);

			for (int i = 0; i < numNodes; ++i)
				m_Nodes.Add(new AnimNode<T>());

			m_FrameRate = 30.0f;
	    }

		public string GetName()
		{
			return m_Name;
		}

		public void SetName(string n)
		{
			m_Name = n;
		}

		void CreateNodes(int numNodes)
	    {
			m_Nodes.Capacity = numNodes;
	    }

		public int NumNodes()
		{
			return m_Nodes.Count;
		}

		public AnimNode<T> GetNode(int node)
		{
			return m_Nodes[node];
		}

		public float GetFrameRate()
		{
			return m_FrameRate;
		}

		public void SetFrameRate(float fps)
		{
			m_FrameRate = fps;
		}

		float GetTrackLength(int node)
		{
			return m_Nodes[node].Length();
		}

		/// <summary>
		/// The longest node length, or 0 when there are no nodes or no keys.
		/// </summary>
		public float GetLength()
		{
			float len = 0.0f;

			for (int i = 0; i < m_Nodes.Count; ++i)
				len = Math.Max(len, m_Nodes[i].Length());

			return len;
		}

		public void ClearRemap()
		{
			m_Remap.Clear();
		}

		public int NumRemaps()
		{
			return m_Remap.Count;
		}

		/// <summary>
		/// Grows the table to globalid+1 entries and pads the new slots with -1, meaning unmapped.
		/// For example, SetRemap(3, 7) on an empty table gives -1, -1, -1, 7.
		/// </summary>
		public void SetRemap(int globalid, int localid)
		{
			if (globalid >= m_Remap.Count)
				m_Remap.Capacity = globalid + 1;

			// fill the remaining space
			for (int i = m_Remap.Count; i < m_Remap.Capacity; ++i)
				m_Remap.Add(-1);

			m_Remap[globalid] = localid;
		}

		/// <summary>
		/// Ids past the end of the table return -1, the same as padded slots.
		/// </summary>
		public int GetRemap(int globalid)
		{
			if(globalid < m_Remap.Count)
				return m_Remap[globalid];

			return -1;
		}

		List<AnimNode<T>> m_Nodes;
		List<int> m_Remap = new List<int>();
		float m_FrameRate;
		string m_Name;
	}
}
