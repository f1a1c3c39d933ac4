/*
 * Each frame keeps the dust unrotated, one unit below the boulder, and records its direction along
 * x.
 */
using UnityEngine;
public class Boulder : Prop
{
    public Transform DustTransform;
    public float DirectionOnX;

    float mPreviousX;
    void Update()
    {
        Vector3 pos = transform.position;
        pos.y--;
        DustTransform.position = pos;
        DustTransform.rotation = Quaternion.identity;

        // This gives 1 when x decreased since the last frame, otherwise -1, including when the
        // boulder did not move.
        DirectionOnX = mPreviousX > transform.position.x ? 1 : -1;
        mPreviousX = transform.position.x;
    }
}
