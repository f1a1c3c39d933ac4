// Stand-in for PRISM's PrismEffects and Prism.Utils.PrismPreset (PRISM post-processing): see README.md.
using UnityEngine;

namespace Prism.Utils
{
    public class PrismPreset : ScriptableObject
    {
    }
}

// A camera image effect: nothing is drawn headless.
public class PrismEffects : MonoBehaviour
{
    public bool useSecondLut;
    public float dofRadius;
    public float dofFocusPoint;
    public float dofFocusDistance;

    // Stand-in only: the preset last applied, so that a test can see it.
    public Prism.Utils.PrismPreset preset { get; private set; }

    public void SetPrismPreset(Prism.Utils.PrismPreset preset)
    {
        this.preset = preset;
    }

    public void SetDofTransform(Transform transform)
    {
    }

    public void SetSecondaryLutStrength(float strength)
    {
    }
}
