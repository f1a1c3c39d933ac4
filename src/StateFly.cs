/*
 * Moves a character through the air, one frame at a time. Each update is skipped while the
 * character is swimming or diving, or less than 0.3 above the water surface. Otherwise it passes
 * forward speed to the animator and turns the body toward a wall ahead, or toward the linked
 * in-air chaneler while still rising. It then adds stick-driven acceleration and probes two hand
 * points for a ledge. A found ledge is stored on the actor and fires the climb trigger; none of
 * this runs while a ledge climb is in progress.
 */
using UnityEngine;

public class StateFly : StateMoveBase
{
    /// <summary>
    /// Side offset of each hand probe from the centre line; it also scales the allowed height
    /// mismatch between the two holds.
    /// </summary>
    public const float LedgeLateralOfffset = 0.2f;
    private const float HandGrabbingLedgeY = 1.4f;
    private const float HandGrabbingLedgeYTolerance = 0.8f;
    private const float WallDetectionHeight = 0.3f;
    private const float RotateToWallSpeed = 10f;
    private const float RotateToChanelerSpeed = 15f;
    /// <summary>
    /// Base acceleration added along the stick direction on every update; a forward-stick boost of
    /// up to 15 more is added early in the fall, shrinking as local forward velocity approaches 8.
    /// </summary>
    private const float AdditionalControlForce = 3f;
    /// <summary>
    /// The boost factor is 15 × (1 − 3 × elapsed)³. At 0.1 s in, that is 0.7³ = 0.343 × 15 ≈ 5.1 on
    /// top of the base 3, and it reaches zero after one third of a second.
    /// </summary>
    private float mInAirStartTime;

    public override void OnEnter()
    {
        base.OnEnter();
        mInAirStartTime = Time.time;
    }

    public override void OnUpdate()
    {
        // Water altitude above position.y − 0.3 means the actor is less than 0.3 above the water,
        // or under it.
        if (mActor.CurrentStateSwim != null || mActor.CurrentStateDive != null || OutcastBridge.GetWaterAltitude(mActor.transform.position) > mActor.transform.position.y - 0.3f)
        {
            return;
        }

        if (mActor.CurrentStateClimbLedge == null)
        {
            var actorPosition = mActor.transform.position;
            var actorForward = mActor.transform.forward;

            // Front regular forward motion based on speed
            if (mActor.CurrentStateJump == null && mActor.CurrentStateLand == null)
            {
                SetAnimatorForward(mActor.NormalizedFiteredForwardSpeed, 0f, 0f);
            }

            // True only while linked to an in-air chaneler and still moving upward; it is the
            // turning target when no wall is detected.
            bool wasAchievingAnAirhop = mActor.LinkedInAirPlayerChaneler != null && mActor.LinkedRigidbody.velocity.y > 0f;

            // Front direction adjustement
            if (mActor.CurrentStateJump == null)
            {
                Vector3 wallPosition;
                bool wallCloseEnough;

                if (DetectFrontalObstacle(actorForward, WallDetectionHeight, out wallPosition, out wallCloseEnough, Actor.StaticObstaclesLayerMask, -1f))
                {
                    // Dropping the vertical part before normalizing keeps the turn a pure yaw; the
                    // character then faces along the negated horizontal direction.
                    wallPosition.y = 0f;
                    wallPosition = wallPosition.normalized;
                    mActor.transform.rotation = Quaternion.Slerp(mActor.transform.rotation, Quaternion.LookRotation(-wallPosition), RotateToWallSpeed * Time.deltaTime);
                }
                else if (wasAchievingAnAirhop)
                {
                    mActor.transform.rotation = Quaternion.Slerp(mActor.transform.rotation, mActor.LinkedInAirPlayerChaneler.transform.rotation, RotateToChanelerSpeed * Time.deltaTime);
                }
            }

            // Air control
            mActor.LinkedRigidbody.AddForce(GamepadWorldSpaceMove * (AdditionalControlForce + 15f * Mathf.Pow(1f - Mathf.Min(1f, (Time.time - mInAirStartTime) * 3f), 3f) * Mathf.Max(0f, Vector3.Dot(GamepadWorldSpaceMove, mActor.transform.forward)) * (1f - Mathf.Clamp(mActor.transform.InverseTransformVector(mActor.LinkedRigidbody.velocity).z * 0.125f, 0f, 1f))), ForceMode.Acceleration);

            // Search for ledges
            Vector3 topLeftPosition;
            Vector3 topRightPosition;

            // A ledge is taken only from non-slope ground, only when no ledge is already stored,
            // only when both probes at ±0.2 find a hold, and only when their heights differ by
            // less than 0.15 (0.2 × 0.75).
            if ((mActor.GetGroundAttributes(mActor.transform.position) & OutcastBridge.GroundAtributes.Slope) == 0 && 
                mActor.LedgePosition == Vector3.zero && 
                DetectHandHold(actorPosition, actorForward, HandGrabbingLedgeY, HandGrabbingLedgeYTolerance, -LedgeLateralOfffset, out topLeftPosition) && 
                DetectHandHold(actorPosition, actorForward, HandGrabbingLedgeY, HandGrabbingLedgeYTolerance, LedgeLateralOfffset, out topRightPosition) && 
                Mathf.Abs(topRightPosition.y - topLeftPosition.y) < LedgeLateralOfffset * 0.75f)
            {
                var topPosition = (topLeftPosition + topRightPosition) * 0.5f;

                // The midpoint between the holds must itself not be a slope.
                if ((OutcastBridge.GetGroundAttributes(topPosition) & OutcastBridge.GroundAtributes.Slope) == 0)
                {
                    mActor.LedgePosition = topPosition;
                    // For an actor facing +z, left minus right is −x, and its cross with up is −z.
                    // The normal is therefore horizontal and points back toward the actor.
                    mActor.LedgeNormal = Vector3.Cross((topLeftPosition - topRightPosition).normalized, Vector3.up);
                    mAnimator.SetTrigger(ClimbLedgeParamId);
                }
            }

            // Scales the offset down by 10% on each update, pulling it toward zero while airborne.
            mActor.TransformForGroundInterpenetrations.localPosition *= 0.9f;
        }
    }
}
