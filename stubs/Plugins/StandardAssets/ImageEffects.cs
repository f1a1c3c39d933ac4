// Stand-in for UnityStandardAssets.ImageEffects ScreenOverlay and SunShafts (Unity Standard Assets): see README.md.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    // Camera image effects: nothing is drawn headless; the overlay keeps its intensity.
    public class ScreenOverlay : MonoBehaviour
    {
        public float intensity = 1f;
    }

    public class SunShafts : MonoBehaviour
    {
    }
}
