/*
 * Registers with VegetationCollisionStatic while enabled and, in the editor too, publishes its
 * position and radius, strength and safe distance as global shader vectors every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VegetationCollider : MonoBehaviour
{

    public float radius = 0.5f;
    public float strength = 0.5f;
    public float safeDistance = 0.1f;

    Vector3 data;

    void OnEnable()
    {
        VegetationCollisionStatic.Register(this);
    }

    void OnDisable()
    {
        VegetationCollisionStatic.Unregister(this);
    }

    void Update ()
    {
        data.x = radius;
        data.y = strength;
        data.z = safeDistance;

        Shader.SetGlobalVector("cutterCollisionPosition", transform.position);
        Shader.SetGlobalVector("cutterCollisionData", data);
    }
}
