// Stand-in for WaterRipples (KriptoFX water ripples): see README.md.
using UnityEngine;

// The enabled ripple surface; no water is simulated headless.
public class WaterRipples : MonoBehaviour
{
    public static WaterRipples Current { get; private set; }

    void OnEnable()
    {
        Current = this;
    }

    void OnDisable()
    {
        if (Current == this)
        {
            Current = null;
        }
    }

    public void CreateRippleByPosition(Vector3 position, float velocity)
    {
    }
}
