// Stand-in for ADAOPS.DecalInGameManager (ADAOPS decals): see README.md.
using System;
using UnityEngine;

namespace ADAOPS
{
    // No decal is placed headless; the decal prefab's settings are held.
    public class DecalInGameManager : MonoBehaviour
    {
        public GenericMeshDecal decalPrefab = new GenericMeshDecal();
    }

    [Serializable]
    public class GenericMeshDecal
    {
        public LayerMask affectedLayers;
    }
}
