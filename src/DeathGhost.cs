/*
 * A ghost flies to the Cutter actor, attaches to it, kills it and then fades out. The static
 * IsActive flag reports whether a ghost is enabled. Start posts a one-time localized message, and
 * Update runs the approach, attach and fade phases in that order.
 */
using System;
using UnityEngine;

public class DeathGhost : Effect
{
    [NonSerialized]
    public static bool  IsActive;

    private bool        mAttached;
    private Single      mAttachTime;
    private Single      mSpeed = 1.0f;

    private void OnEnable()
    {
        IsActive = true;
    }

    private void OnDisable()
    {
        IsActive = false;
    }

    private void OnDestroy()
    {
        IsActive = false;
    }

    private void Start()
    {
        Board.Instance.AddMessage(I2.Loc.LocalizationManager.GetTermTranslation("YouKilledVIP"),10, Board.Flags.OneTime);
    }

    private void Update()
    {
        var     cutterPosition = Actor.Cutter.transform.position + Vector3.up;

        if (!mAttached)
        {
            // Speed starts at 1 and grows by 2 per second, so after 1 s the ghost moves 3 units
            // per second.
            transform.position = Vector3.MoveTowards(transform.position, cutterPosition, Time.deltaTime * mSpeed);
            mSpeed += Time.deltaTime * 2;

            // A squared distance of 0.3 is about 0.55 units from a point one unit above the
            // Cutter.
            if ((cutterPosition - transform.position).sqrMagnitude < 0.3f)
            {
                mAttached = true;
                transform.parent = Actor.Cutter.transform;

                var     cutterRenderer = Actor.Cutter.RepresentationGameObject.GetComponentInChildren<SkinnedMeshRenderer>();
                // The emitters now spawn particles over the Cutter's skinned mesh instead of their
                // own shape.
                foreach (var emitterTrailed in GetComponentsInChildren<ParticleSystem>())
                {
                    var             shape = emitterTrailed.shape;
                    shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                    shape.skinnedMeshRenderer = cutterRenderer;
                }
                
                Actor.Cutter.Dead();
                GetComponentInChildren<Light>().enabled = false;

                mAttachTime = Time.time;
            }
        }
        else
        {
            // Three seconds after attaching, emission stops and the object is destroyed 3 s later,
            // which lets live particles finish.
            if (Time.time - mAttachTime > 3.0f)
            {
                foreach (var emitter in GetComponentsInChildren<ParticleSystem>())
                    emitter.enableEmission = false;
                Destroy(gameObject, 3.0f);
            }
        }
    }
}
