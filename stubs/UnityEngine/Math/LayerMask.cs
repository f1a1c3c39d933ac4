// Stand-in for UnityEngine.LayerMask (Unity engine): see README.md.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers, then the game's own. Stand-in: the game's project settings
        // (TagManager) are not here, so each layer name the scripts use gets a free index from 8 on.
        private static readonly string[] s_LayerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Actors", "Monsters", "Player", "RidedTwonHa", "Props", "Carts", "Ragdoll", "Tents",
            "Static Environment - far clipping", "Static Environment - medium clipping",
            "Static Environment - close clipping", "Static Environment - very close clipping",
            "Static Environment - ignored by carts", "Static Environment - indoor",
            "Ignored by bullets", "Player blocker ignored by camera",
        };

        private int m_Mask;

        public static int NameToLayer(string layerName)
        {
            return layerName == null ? -1 : Array.IndexOf(s_LayerNames, layerName);
        }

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

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }
    }
}
