/*
 * Drives a fired projectile on the Unity side. On Start a bullet takes its owner's facing, gets a
 * random spin around z, notifies the owner and spawns a muzzle flash at the gun's hot spot. Update
 * removes a one-frame flash, calls OnImmobility when the bullet has not moved, and destroys a
 * terminated bullet after its delay. OnDestroy frees the bullet's slot in WeaponManager.
 * CollidingBullets sweeps from the previous position to the current one with a sphere cast against
 * actors and a raycast, snaps to the hit point and reports the hit through OutcastBridge as an
 * actor, prop, animal or background hit.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Bullet : MonoBehaviour
{
    public GameObject   MuzzleFlashPrefab;
    public bool         MuzzleFlashOnlyOneFrame;

    [NonSerialized]
    public Int32        Id;
    [NonSerialized]
    public Actor        Owner;
    [NonSerialized]
    public bool         IsTerminated;
    [NonSerialized]
    public IntPtr       pOBullet;
    [NonSerialized]
    public Vector3      SecondaryPosition;

    public Boolean      RandomizeRotation = true;

    private GameObject  mMuzzleFlashGameObject;

    /// <summary>
    /// Single.MaxValue keeps the destroy check in Update from firing until Terminate sets a real
    /// time.
    /// </summary>
    private Single      mDestoryTimeRequest = Single.MaxValue;

    /// <summary>
    /// Counts Updates left before a one-frame muzzle flash is destroyed; zero means nothing is
    /// pending.
    /// </summary>
    private Int32       mMuzzleFlashDestroyDecounter;
    /// <summary>
    /// Starts at the zero vector, so a bullet spawned at the origin counts as immobile on its first
    /// Update.
    /// </summary>
    private Vector3     mLastPosition;

    protected virtual void Start()
    {
        Transform       hotSpot = null;

	    // Owner and gun are optional: without them the rotation is left as is, OnShoot is not
	    // called and the flash goes under Effect.Root.
	    if (Owner && Owner.CurrentGun)
	    {
	        hotSpot = Owner.CurrentGun.HotSpot;
	        transform.rotation = Owner.transform.rotation;

	        var     euler = transform.localEulerAngles;
	        euler.z = RandomizeRotation ? UnityEngine.Random.Range(0.0f, 360.0f) : 0.0f;
            transform.localEulerAngles = euler;

	        Owner.OnShoot();
	    }

	    if (MuzzleFlashPrefab)
	    {
            mMuzzleFlashGameObject = Instantiate(MuzzleFlashPrefab, transform.position, Owner && Owner.CurrentGun ? Owner.CurrentGun.transform.rotation : transform.rotation);

            if (hotSpot)
            {
                mMuzzleFlashGameObject.transform.parent = hotSpot;
                mMuzzleFlashGameObject.transform.localPosition = Vector3.zero;
            }
            else
                mMuzzleFlashGameObject.transform.parent = Effect.Root;

            var     childEuler = mMuzzleFlashGameObject.transform.localEulerAngles;
            childEuler.z = UnityEngine.Random.Range(0.0f, 360.0f);
            mMuzzleFlashGameObject.transform.localEulerAngles = childEuler;

            // With 1, the next Update decrements to 0 and destroys the flash, so it lives through
            // exactly one Update; otherwise Unity removes it after 3 seconds.
            if (MuzzleFlashOnlyOneFrame)
                mMuzzleFlashDestroyDecounter = 1;
            else
                Destroy(mMuzzleFlashGameObject, 3);
        }
	}

	protected virtual void Update()
	{
        // While paused in fly mode, the flash countdown, the immobility check and the destroy
        // timer all wait.
        if (Cameraman.Instance.IsPausedInFlyMode)
            return;

	    // The short-circuit decrements only a nonzero counter, so it never goes below zero.
	    if ((mMuzzleFlashDestroyDecounter != 0) && (--mMuzzleFlashDestroyDecounter == 0))
	        Destroy(mMuzzleFlashGameObject);

	    if (!IsTerminated)
	    {
            if (transform.position == mLastPosition)
                OnImmobility();

            mLastPosition = transform.position;
	    }
        else
        if (Time.time > mDestoryTimeRequest)
            Destroy(gameObject);
	}

    /// <summary>
    /// Empty hooks for subclasses to override.
    /// </summary>
    public virtual void OnPostOutcastBridgeUpdate()
    {
    }

    protected virtual void OnImmobility()
    {
    }

    /// <summary>
    /// Hides the bullet instead of destroying it: emitters stop emitting but their live particles
    /// remain, other renderers are hidden, any light is removed, and destruction is scheduled 5
    /// seconds later; only the first call does this.
    /// </summary>
    public void Terminate(bool destroyed = false)
    {
        if (!IsTerminated)
        {
            var     transforms = new List<Transform> { transform };
            Utilities.ListAllChildTransforms(transform, transforms);
            foreach (var child in transforms)
            {
                var     emitter = child.GetComponent<ParticleSystem>();
                if (emitter)
                    emitter.enableEmission = false;
                else
                {
                    var     childRenderer = child.GetComponent<Renderer>();
                    if (childRenderer)
                        childRenderer.enabled = false;
                }
            }

            var     childLight = GetComponentInChildren<Light>();
            if (childLight)
                Destroy(childLight.gameObject);

            mDestoryTimeRequest = Time.time + 5;        // keep some time to last particle to die

            IsTerminated = true;
        }

        // Plugin side
        if (destroyed)
            pOBullet = IntPtr.Zero;
    }

    void OnDestroy()
    {
        // Id indexes WeaponManager's ActiveBullets, so the slot is cleared whenever Unity destroys
        // the bullet.
        WeaponManager.Instance.ActiveBullets[Id] = null;
        --WeaponManager.Instance.BulletsNumber;
    }
}

public class CollidingBullets : Bullet
{
    public Single   Radius;

    private Vector3 mPreviousPosition;

    /// <summary>
    /// Stays -1 when there was no owner gun at Start, and then Update skips all collision tests.
    /// </summary>
    private Int32   mGunType = -1;

    protected override void Start()
    {
        base.Start();

        mPreviousPosition = transform.position;

        if (Owner && Owner.CurrentGun)
            mGunType = (int)Owner.CurrentGun.ObjectType;
    }

    protected override void Update()
    {
        base.Update();

        if (!IsTerminated && mGunType != -1)
        {
            Debug.DrawLine(transform.position, mPreviousPosition, Color.white, 1.0f); // DBG

            var             hit = new RaycastHit();
            // This frame's displacement, from the last swept position to the current one.
            var             direction = transform.position - mPreviousPosition;
            var             normalizedDirection = direction.normalized;
            var             actor = default(Actor);
            var             prop = default(Prop);
            var             animal = default(Animal);

            // Bullets are fast.
            // Then RayCasting from the previous position to the new one ensures we will not ignore any collisions !
            // RayCasting is the fastest way to proceed (if not enabled 'Hit Triggers' will be ignored !).
            if (direction.sqrMagnitude < 0.1f)
                return;

            // For example, a move of 0.3 units (0.09 squared) returns before mPreviousPosition is
            // updated, so the displacement keeps growing until the sweep is long enough.
            bool            collided = false;

            if (Radius > 0.0f)    // collide only against Actors (humans, cutter, marck, big vincents, ...)
            {
                // The sphere cast reaches one unit past the current position.
                collided = Physics.SphereCast(mPreviousPosition, Radius, normalizedDirection, out hit, direction.magnitude + 1, WeaponManager.Instance.BulletOnlyActorsCollisionsLayerMask);
                if (collided)
                    actor = hit.transform.GetComponent<Actor>();
                if (hit.rigidbody != null)
                    animal = hit.rigidbody.GetComponent<Animal>();
            }

            // The ray starts offset units behind the previous position and its length adds the
            // same offset, so it always ends at the current position; when Cutter is grabbed it
            // starts 1.0 back and uses another mask.
            float           offset = Actor.Cutter.IsGrabbed ? 1.0f : 0.1f;
            var             layerMask = Actor.Cutter.IsGrabbed ? WeaponManager.Instance.BulletCollisionsWhenGrabbedLayerMask : WeaponManager.Instance.BulletCollisionsLayerMask;

            RaycastHit      rayHit;
            if (Physics.Raycast(mPreviousPosition - normalizedDirection * offset, normalizedDirection, out rayHit, direction.magnitude + offset, layerMask))
	        {
                // A ray hit replaces the sphere-cast point and normal, but an actor already found
                // by the sphere cast is kept.
                hit = rayHit;
                collided = true;
                if (actor == null)
    	            actor = hit.transform.GetComponent<Actor>();
	            prop = hit.transform.GetComponent<Prop>();
                if (hit.rigidbody != null)
                    animal = hit.rigidbody.GetComponent<Animal>();
            }

            if (collided)
            {
                var     hitPoint = hit.point;
                var     hitNormal = hit.normal;

                // Snapping to the hit point makes the next sweep start there.
                transform.position = hitPoint;

                // For Lance, the quantity of Casted Bullets is Variable (Count Dependant): so,
                // preserve the Bullet if and only if a Lance Bullet does not Collide to an Actor; 
                // so we can reduce the quantity of Casted Bullets per Collider.
                if (mGunType != (int)GunType.Lance)
                    Terminate();

                // Inform Outcast (plug-in side) that the bullet must die (remove Pyhsics things for instance)
                var             hitSomething = false;
                // An actor counts as hit even with a zero pOActor, so no background hit is
                // reported for it.
                if (actor != null)
                {
                    if (actor.pOActor != IntPtr.Zero)
                        OutcastBridge.CollideBulletWithActor(pOBullet, mGunType, actor.pOActor, ref hitPoint);
                    hitSomething = true;
                }
                if (prop != null && prop.pPMesh != IntPtr.Zero)
                {
                    if (prop.pPMesh != IntPtr.Zero)
                        OutcastBridge.CollideBulletWithObject(pOBullet, mGunType, prop.pPMesh, ref hitPoint);
                    hitSomething = true;
                }
                if (animal != null)
                {
                    animal.OnCollideWithBullet(this, ref hit);
                    hitSomething = true;
                }

                // Background is reported only when no actor, prop or animal was found.
                if (!hitSomething)
                    OutcastBridge.CollideBulletWithBackground(pOBullet, mGunType, ref hitPoint, ref hitNormal);
            }

            // A Lance bullet that was not terminated continues from its hit point.
            mPreviousPosition = transform.position;
        }

    }
}
