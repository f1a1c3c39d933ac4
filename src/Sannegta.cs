/*
 * Drives an animal from plugin updates and bends its body so it trails behind turns.
 * OnUpdateFromPlugin drops any update with a NaN component, reactivates the object, fires the
 * Attack trigger when animTrigger is 1, and moves the object through SetPosition. Update
 * deactivates the object when ObjectInstance.lastUpdateTime is more than a second old. LateUpdate
 * then sets the hips, tail and head world rotations from a lagging root rotation combined with
 * each bone's local rotation.
 */
using UnityEngine;

public class Sannegta : Animal
{
    static int triggerAttack = Animator.StringToHash("Attack");

    public Transform Hips;
    public Transform Head;
    public Transform Tail1;
    public Transform Tail2;
    public Transform Tail3;
    public float DelayFactor;

    private Quaternion delayedRootRotation;

    Vector3 positionFilteringSpeed;

    Animator animator;
    void Awake()
    {
        animator = GetComponent<Animator>();
        delayedRootRotation = transform.rotation;
    }

    void Start()
    {
        ObjectInstance.updateTransformEnabled = false;
    }

    void Update()
    {
        if (Time.time - ObjectInstance.lastUpdateTime > 1)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    public override void OnUpdateFromPlugin(ref OutcastBridge.cmdAnimalUpdate cmd)
    {
        if (float.IsNaN(cmd.pos.x) || float.IsNaN(cmd.pos.y) || float.IsNaN(cmd.pos.z) || float.IsNaN(cmd.rot.x) || float.IsNaN(cmd.rot.y) || float.IsNaN(cmd.rot.z) || float.IsNaN(cmd.rot.w))
        {
            UnityEngine.Debug.LogWarning("Shark have NaN coordinates");
            return;
        }
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        if (cmd.animTrigger == 1)
        {
            animator.SetTrigger(triggerAttack);
        }

        SetPosition(cmd.pos, cmd.rot);
    }

    public void SetPosition(Vector3 position, Quaternion rotation)
    {
        // Snaps when more than 2 units away (4 when squared); otherwise smooths over about 0.15
        // seconds.
        if ((position - transform.position).sqrMagnitude > 2 * 2)
        {
            transform.position = position;
            transform.rotation = rotation;
        }
        else
        {
            transform.position = Vector3.SmoothDamp(transform.position, position, ref positionFilteringSpeed, 0.15f);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 3);
        }
    }

    void LateUpdate()
    {
        // delayedRootRotation trails transform.rotation. Its factor is scaled by 60 * deltaTime,
        // so at 60 fps it closes DelayFactor of the gap each frame. Example: a DelayFactor of 0.2
        // closes 20 percent per frame.
        delayedRootRotation = Quaternion.Slerp(delayedRootRotation, transform.rotation, DelayFactor * 60 * Time.deltaTime);
        Hips.rotation = delayedRootRotation * Hips.localRotation;

        // The tail segments blend from the lagging rotation toward the current one by 0.75, 0.5
        // and 0.25 of DelayFactor, so Tail3 stays nearest the lag. With a DelayFactor of 0.2 these
        // are 0.15, 0.1 and 0.05.
        Quaternion tmpRot = Quaternion.Slerp(delayedRootRotation, transform.rotation, DelayFactor * 0.75f);
        Tail1.rotation = tmpRot * Tail1.localRotation;
        tmpRot = Quaternion.Slerp(delayedRootRotation, transform.rotation, DelayFactor * 0.5f);
        Tail2.rotation = tmpRot * Tail2.localRotation;
        tmpRot = Quaternion.Slerp(delayedRootRotation, transform.rotation, DelayFactor * 0.25f);
        Tail3.rotation = tmpRot * Tail3.localRotation;

        Head.rotation = transform.rotation * Head.localRotation;
    }
}
