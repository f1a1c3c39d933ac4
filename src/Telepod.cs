using UnityEngine;

public class Telepod : Prop
{
    /// <summary>
    /// While parented, the telepod is pinned at a fixed local offset and tilt, and its ground flags
    /// are cleared; otherwise it stays upright.
    /// </summary>
    void Update()
    {
        if(mParent != null)
        {
            transform.localPosition = new Vector3(0, 0.25f, 0);
            transform.localEulerAngles = new Vector3(90, 0, 0);
            mFallingOnGround = mSnapedOnGround = false;
        }
        else
        {
            transform.rotation = Quaternion.identity;
        }
    }
}
