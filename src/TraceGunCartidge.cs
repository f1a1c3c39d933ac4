using UnityEngine;

public class TraceGunCartidge : Prop
{
    public Rigidbody LinkedRigidbody;
    
    private Quaternion mInitialOrientation;

    /// <summary>
    /// Without a Cameraman at Start, the stored rotation keeps its default value.
    /// </summary>
    void Start()
    {
        if (Cameraman.Instance)
        {
            mInitialOrientation = Cameraman.Instance.Camera.transform.rotation;
        }
    }

    /// <summary>
    /// Running in LateUpdate, this overrides rotation changes made during Update while the body is
    /// kinematic.
    /// </summary>
    void LateUpdate()
    {
        if (LinkedRigidbody.isKinematic)
        {
            transform.rotation = mInitialOrientation;
        }
    }
}
