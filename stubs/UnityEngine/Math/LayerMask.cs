// Stand-in for UnityEngine.LayerMask (Unity engine): layer bit mask and the project's layer-name table.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField]
        private int m_Mask;

        // Unity's built-in layers; any other name gets the next free user slot (8..31) the first time it is asked for.
        private static readonly string[] s_Names = new string[32];
        private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>();

        static LayerMask()
        {
            Define("Default", 0);
            Define("TransparentFX", 1);
            Define("Ignore Raycast", 2);
            Define("Water", 4);
            Define("UI", 5);
        }

        private static void Define(string name, int layer)
        {
            s_Names[layer] = name;
            s_Layers[name] = layer;
        }

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (s_Layers)
            {
                if (s_Layers.TryGetValue(layerName, out int layer))
                {
                    return layer;
                }
                // Once all 24 user slots hold names, any new name gives -1.
                for (int i = 8; i < 32; i++)
                {
                    if (s_Names[i] == null)
                    {
                        Define(layerName, i);
                        return i;
                    }
                }
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32)
            {
                return "";
            }
            return s_Names[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                // Unknown names get defined here as a side effect and so enter the mask, whereas
                // Unity leaves undefined layers out.
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
