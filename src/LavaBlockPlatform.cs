/*
 * Each frame puts the fire at the platform's x and z and at the fixed height FireY.
 */
using UnityEngine;
public class LavaBlockPlatform : Prop
{
    public Transform FireTransform;
    public float FireY;

    void Update()
    {
        Vector3 pos = transform.position;
        pos.y = FireY;
        FireTransform.position = pos;
    }
}
