/*
 * Makes a visible cart mesh follow a separate physics object and passes its lifecycle events to
 * that object. Initialyze must run first: it takes the CartPhysics component, hands it the native
 * pointer and descriptor, and subscribes to world unloading. Attach stores the bipod and raises a
 * request that Update fulfils once the bipod has an Actor, registering this mesh as its activity
 * child. Detach and OnDestroy undo that registration, and world unloading destroys the physics
 * object and hides the mesh.
 */
using System;
using UnityEngine;

public class CartMesh : MonoBehaviour
{
    CartPhysics mCartPhysics;
    Transform mBipodTransform;
    bool mBecomeActivityChildRequest;
    bool mIsActivityChild;

    public Vector3 BipodPositionFromPlugin
    {
        set
        {
            if (mCartPhysics)
            {
                mCartPhysics.BipodPositionFromPlugin = value;
            }
        }
    }

    public void Initialyze(GameObject physicsGameObject, IntPtr pOCart, ref OutcastBridge.cmdCartCreate descriptor)
    {
        mCartPhysics = physicsGameObject.GetComponent<CartPhysics>();
        mCartPhysics.Initialyze(pOCart, ref descriptor);

        Prop lProp = GetComponent<Prop>();
        // Update copies the physics transform onto the mesh, so the Prop's own transform and show,
        // hide and parenting updates are turned off.
        lProp.ObjectInstance.updateTransformEnabled = false;
        lProp.ObjectInstance.showHideAndParentingEnabled = false;

        OutcastBridge.Instance.BeforeUnloadingWorldEvent += OnBeforeUnloadingWorld;
    }
    void OnBeforeUnloadingWorld(OutcastBridge.WorldId worldId)
    {
        if (mCartPhysics)
        {
            Destroy(mCartPhysics.gameObject);
            // Clearing the field stops OnDestroy from destroying the same physics object a second
            // time.
            mCartPhysics = null;
        }

        if (gameObject != null)
        {
            gameObject.SetActive(false);
        }

        OutcastBridge.Instance.BeforeUnloadingWorldEvent -= OnBeforeUnloadingWorld;
    }
    void OnDestroy()
    {
        if (mCartPhysics)
        {
            Destroy(mCartPhysics.gameObject);
        }
        if (mIsActivityChild)
        {
            if (mBipodTransform)
            {
                mBipodTransform.GetComponent<Actor>().RemoveActivityChild(gameObject);
            }
            mIsActivityChild = false;
        }

        OutcastBridge.Instance.BeforeUnloadingWorldEvent -= OnBeforeUnloadingWorld;
    }
    void OnDisable()
    {
        if (mCartPhysics)
        {
            mCartPhysics.OnMeshDisable();
        }
    }
    void OnEnable()
    {
        if (mCartPhysics)
        {
            mCartPhysics.OnMeshEnable();
        }
    }
    public void OnDisolveToEnterPortal()
    {
        if (mCartPhysics)
        {
            mCartPhysics.gameObject.SetActive(false);
        }
    }
    public void Attach(Transform bipodTransform)
    {
        mBipodTransform = bipodTransform;
        mCartPhysics.Attach(mBipodTransform, this);
        
        mBecomeActivityChildRequest = true;
    }
    public void Detach()
    {
        mCartPhysics.Detach();

        mBecomeActivityChildRequest = false;
        if (mIsActivityChild)
        {
            mBipodTransform.GetComponent<Actor>().RemoveActivityChild(gameObject);
            mIsActivityChild = false;
        }
    }
    void Update()
    {
        // Update reads mCartPhysics without a check; after world unload it is null, but the mesh
        // is then inactive, so Update does not run.
        transform.position = mCartPhysics.transform.position;
        transform.rotation = mCartPhysics.transform.rotation;

        if (mBecomeActivityChildRequest)
        {
            // If the bipod has no Actor yet, the request stays set and is retried on the next
            // frame.
            Actor lActor = mBipodTransform.GetComponent<Actor>();
            if (lActor)
            {
                lActor.AddActivityChild(gameObject);
                mIsActivityChild = true;
                mBecomeActivityChildRequest = false;
            }
        }
    }
}
