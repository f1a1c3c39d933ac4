/*
 * Drives an animal's transform and animator from plugin updates. OnUpdateFromPlugin reactivates
 * the object and passes the position, rotation, state and speed on. Update deactivates the object
 * once ObjectInstance.lastUpdateTime is more than a second old. The last state and speed are
 * cached so that OnEnable can apply them again.
 */
using UnityEngine;
using UnityEngine.AI;

public class Sankaar : Animal
{
    static int speedParam = Animator.StringToHash("speed");
    static int stateParam = Animator.StringToHash("state");

    Animator animator;

    float curSpeed = 1;
    int curState;

    Vector3 positionFilteringSpeed;

    void Start()
    {
        ObjectInstance.updateTransformEnabled = false;
        animator = GetComponentInChildren<Animator>();
    }

    void Update()
    {
        if (Time.time - ObjectInstance.lastUpdateTime > 1)
        {
            gameObject.SetActive(false);
            return;
        }

    }
    public void SetPosition(Vector3 position, Quaternion rotation)
    {
        // Gaps larger than 0.5 units snap, and smaller ones are smoothed. Example: a 0.4-unit gap
        // gives 0.16 against 0.25, so it goes through SmoothDamp over about 0.3 seconds, while a
        // 1-unit gap snaps.
        if ((position - transform.position).sqrMagnitude > 0.5 * 0.5)
        {
            transform.position = position;
            transform.rotation = rotation;
        }
        else
        {
            transform.position = Vector3.SmoothDamp(transform.position, position, ref positionFilteringSpeed, 0.3f);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 3);
        }
    }

    public void SetState(int state, float speed)
    {
        curSpeed = speed;
        curState = state;
        // Skipped until the animator is initialized; the cached values are applied again in
        // OnEnable. The speed float is damped over 0.3 seconds rather than set at once.
        if (animator && animator.isInitialized)
        {
            animator.SetFloat(speedParam, speed, 0.3f, Time.deltaTime);
            animator.SetInteger(stateParam, state);
        }
    }

    void OnEnable()
    {
        SetState(curState, curSpeed);
        // Clears the SmoothDamp velocity, so smoothing after reactivation starts from rest.
        positionFilteringSpeed = Vector2.zero;
    }
    public override void OnCollideWithBullet(CollidingBullets bullet, ref RaycastHit hit)
    {
        base.OnCollideWithBullet(bullet, ref hit);
    }

    public override void OnUpdateFromPlugin(ref OutcastBridge.cmdAnimalUpdate update)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        SetPosition(update.pos, update.rot);
        SetState(update.state, update.speed);
    }

}
