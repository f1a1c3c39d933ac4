using UnityEngine;

// A planar reflection camera (water): RuntimeQualitySettings lists them; rendering is the engine's.
public class ReflectionCamera : MonoBehaviour
{
}
