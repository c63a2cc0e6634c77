// Stand-in for UnityEngine's LayerMask (Unity is not in this build): Unity's built-in layer names plus the game's "Ground" (8).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Layer names and masks. Built-in layers as in Unity; "Ground" is user layer 8.
    /// </summary>
    public struct LayerMask
    {
        static readonly string[] s_LayerNames = new string[32];

        int m_Mask;

        static LayerMask()
        {
            s_LayerNames[0] = "Default";
            s_LayerNames[1] = "TransparentFX";
            s_LayerNames[2] = "Ignore Raycast";
            s_LayerNames[4] = "Water";
            s_LayerNames[5] = "UI";
            s_LayerNames[8] = "Ground";
        }

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The layer index of a name, or -1 when no layer has it.</summary>
        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(s_LayerNames, layerName);
        }

        /// <summary>The mask with the bits of the named layers; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
