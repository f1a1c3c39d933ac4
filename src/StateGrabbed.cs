/*
 * Plays the grabbed reaction in step with Gorgor's grab animation. The animation is frozen on
 * entry. The first update computes a vertical offset that keeps the head clear of the ground, and
 * cuts the camera. While Gorgor's layer 1 fully plays the loop clip, the state seeks toward
 * Gorgor's normalized time during its first half, and after that eases the offset to zero. The
 * offset is written to Gorgor's TransformForGroundInterpenetrations every frame.
 */
using UnityEngine;

public class StateGrabbed : StateBase {
    private float mOffsetY;
    private bool mOffsetSet;

    public override void OnEnter()
    {
        base.OnEnter();
        mOffsetSet = false;
        mAnimator.speed = 0f;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!mOffsetSet)
        {
            // The minimum is the higher ground under the head or left foot, plus 0.3. For example,
            // ground at 1.0 and the head at 1.1 give an offset of 0.2.
            float minHeight = Mathf.Max(mActor.GetGroundY(mActor.Head.position, 2f), mActor.GetGroundY(mActor.LeftFootTransform.position, 2f)) + .3f;
            mOffsetY = Mathf.Max(0f, minHeight - mActor.Head.position.y);
            mOffsetSet = true;

            Cameraman.Instance.Cut(Actor.Gorgor.transform.TransformPoint(new Vector3(1f, 3f, 4f)), mActor.Head.position, 2f, 2f);
        }

        bool aquarexLoop = false;

        foreach(AnimatorClipInfo clipInfo in Actor.Gorgor.LinkedAnimator.GetCurrentAnimatorClipInfo(1))
        {
            if (clipInfo.clip.name == "aquarex_grab_cutter_aquarex" && clipInfo.weight == 1f) // midle loop of grab action on gorgor side
            {
                aquarexLoop = true;
            }
        }

        if (aquarexLoop)
        {
            float desiredTime = aquarexLoop ? Actor.Gorgor.LinkedAnimator.GetCurrentAnimatorStateInfo(1).normalizedTime : 0f;

            if (desiredTime < 0.5f)
            {
                // Catches up at 2 normalized units per second instead of jumping.
                Seek(Mathf.MoveTowards(stateInfo.normalizedTime, desiredTime, Time.deltaTime * 2f));
                mAnimator.speed = 1f;
            }
            else {
                // Lowers the offset to zero at 0.2 units per second.
                mOffsetY = Mathf.MoveTowards(mOffsetY, 0f, Time.deltaTime * 0.2f);
            }
        }

        var tfmLPos = Actor.Gorgor.TransformForGroundInterpenetrations.localPosition;
        tfmLPos.y = mOffsetY;
        Actor.Gorgor.TransformForGroundInterpenetrations.localPosition = tfmLPos;
    }
}
