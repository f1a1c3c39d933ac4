/*
 * Moves one actor's NavMeshAgent on behalf of the native plugin and reports the movement back to
 * it. Goto checks the requested destination and snaps it onto the NavMesh, enables the agent and
 * gives it a path. Update then polls the agent every frame and sends position, heading, speed,
 * remaining distance and status through OutcastBridge.UpdateGoto. Status goes from IDLE to RUNNING
 * in Goto, then to ARRIVED or FAIL in Update, and back to IDLE once Stop runs after the result is
 * reported. Enable swaps between agent mode (parented under Root, obstacle off) and obstacle mode
 * (agent off, parented under the actor). LinkedActor must be assigned before Goto or Update run.
 */
#define LOG_PATH_FINDING_ERRORS
using System;
using UnityEngine;
using System.Diagnostics;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

/// <summary>
/// This class is used to pathfind the different characters in the game, and to let the animator know
/// how to draw them. It will move in sync with the actor in the plugin.
/// </summary>
public class Navigator : MonoBehaviour 
{
    /// <summary>
    /// Sent to the plugin as an int through (int)mStatus, so the order sets the values: IDLE 0,
    /// RUNNING 1, ARRIVED 2, FAIL 3.
    /// </summary>
    enum Status
    {
        IDLE,
        RUNNING,
        ARRIVED,
        FAIL,
    };

    /// <summary>
    /// Matched against descriptor.flags; of these bits, only GOTO_NO_EASE_OUT is tested in this
    /// class, where it turns off autoBraking.
    /// </summary>
    [Flags]
    enum GotoFlags
    {
	    GOTO_NO_EASE_OUT = (1 << 0),
	    GOTO_LINEAR = (1 << 1),
	    GOTO_BACKWARD = (1 << 2),
        GOTO_STRICT_PATH = (1 << 3),
    };

    public GameObject DebugRepresentation;
	[NonSerialized]
	public Actor LinkedActor;
    [NonSerialized]
    public NavMeshAgent LinkedNavMeshAgent;
    [NonSerialized]
    public bool IsEnabled = false;

    /// <summary>
    /// Shared parent for navigators whose agent is enabled; the first Awake creates it, and later
    /// ones reuse it.
    /// </summary>
    public static Transform Root;

    private Status mStatus = Status.IDLE;
    private NavMeshObstacle mNavMeshObstacle = null;
    private ActorDebugConsole mActorDebugConsole = null;
	private string mLogWarningInfo;
	/// <summary>
	/// Vertical reach of the step-down raycasts in SnapOnNavMesh, also used as the SamplePosition
	/// radius for flee targets.
	/// </summary>
	private const float AltitudeSnapingMaximumTolereance = 10;
	/// <summary>
	/// Height that the fallback raycast in SnapOnNavMesh starts from; the ray is twice this long.
	/// </summary>
	private const float MaximumAltitudeForSnapingOnGround = 100;
    /// <summary>
    /// A ground point is sampled onto the NavMesh within 5 m, but the result is kept only if it
    /// lies less than 2 m away horizontally.
    /// </summary>
    private const float OffNavMeshSearching3DDistance = 5;
    private const float OffNavMeshSnaping2DTolereance = 2;
    /// <summary>
    /// Once the navigator is more than 3 m from mLastOrigin, agent acceleration goes from 2 to 8.
    /// </summary>
    private const float OriginDestinationRadiusLowAcceleration = 3;

	/// <summary>
	/// Kept so that Update can call Goto again with the same plugin pointer when the path goes
	/// stale.
	/// </summary>
	private IntPtr mOActor;
    /// <summary>
    /// Copy of the last descriptor Goto accepted, after snapping, reused for re-pathing and for
    /// forced arrival.
    /// </summary>
    OutcastBridge.cmdActorGoto mLastValidDescriptor;
    /// <summary>
    /// Set only when Goto starts from IDLE, so a re-path while running keeps the original start for
    /// the acceleration test.
    /// </summary>
    Vector3 mLastOrigin;
    /// <summary>
    /// Lets Update ignore the stuck-pending check for the first 5 s after a Goto.
    /// </summary>
    private float mLastGotoTime;

#region init
    void Awake()
    {
        if (Root == null)
        {
            Root = new GameObject("Navigator Instances").transform;
        }

        LinkedNavMeshAgent = GetComponent<NavMeshAgent>();
        mNavMeshObstacle = GetComponent<NavMeshObstacle>();

        // Hacking Navigator update who are set by Actor.Awake()
        IsEnabled = LinkedNavMeshAgent.enabled;
        // Sets status to IDLE; Enable(false) switches to obstacle mode only if the agent is
        // currently enabled.
        Stop("awake");

        // Removed again in OnDestroy so a destroyed navigator gets no pause callbacks.
        OutcastBridge.OnPauseEvent += OnPause;
    }

    void OnDestroy()
    {
        OutcastBridge.OnPauseEvent -= OnPause;
    }
#endregion

#region init routines
    // When trying to set Destination to a point out of the NavMesh, you end up having a random destination on the NavMesh
    // So we just check before
    [Conditional("LOG_PATH_FINDING_ERRORS")]
    void LogPointOutOfNavMesh(Vector3 point)
    {
        NavMeshHit hit;
        // Searches within 10 m, then draws the offset and two 10 m vertical markers that stay
        // visible for 600 s.
        if (NavMesh.SamplePosition(point, out hit, AltitudeSnapingMaximumTolereance, NavMesh.AllAreas))
        {
            float distance3D = (hit.position - point).magnitude;
            float distance2D = (new Vector3(hit.position.x, 0, hit.position.z) - new Vector3(point.x, 0, point.z)).magnitude;
            Debug.Log("Closest point on nav mesh was " + hit.position + " at a distance of " + distance3D + " in 2d " + distance2D);
            Debug.DrawLine(point + Vector3.up, hit.position + Vector3.up, Color.blue, 600);
            Debug.DrawLine(point, point + Vector3.up * AltitudeSnapingMaximumTolereance, Color.blue, 600);
            Debug.DrawLine(hit.position, hit.position + Vector3.up * AltitudeSnapingMaximumTolereance, Color.blue, 600);
        }
        else
        {
            Debug.Log("No point on the NavMesh found in a 10m radius");
        }
    }
#endregion Misc

#region Goto
    /// <summary>
    /// Any rejection sets FAIL and returns early, and Update reports that FAIL on a later frame.
    /// forceInstataneousPath skips the synchronous CalculatePath branch and uses SetDestination
    /// directly.
    /// </summary>
    public void Goto(IntPtr pOActor, ref OutcastBridge.cmdActorGoto descriptor, bool forceInstataneousPath = false)
	{
		mOActor = pOActor;

        // little non sense detection
        if (descriptor.origin.sqrMagnitude < 4)
        {
            // An origin within 2 m of world zero (sqrMagnitude < 4) counts as uninitialised.
            mStatus = Status.FAIL;
            return;
        }

        // ***** HACK ***** fuient !
        bool dangerFoundOnNavMesh = false;
        // Flee mode replaces the destination with a point dangerDist away from dangerPos on the
        // horizontal plane. For example, origin (10,0,10), dangerPos (10,0,7) and dangerDist 6
        // give direction (0,0,1) and destination (10,0,16), which is then sampled within 10 m.
        if (descriptor.dangerDist > 0)
        {
            Vector3 direction = descriptor.origin - descriptor.dangerPos;
            direction.y = 0;
            if (direction.sqrMagnitude == 0)
            {
                // When origin and danger share the same x and z, normalizing would give a zero
                // vector, so +Z is used instead.
                direction = new Vector3(0, 0, 1);
            }
            else
            {
                direction.Normalize();
            }

            descriptor.destination = descriptor.origin + direction * descriptor.dangerDist;

            NavMeshHit hit;
            if (NavMesh.SamplePosition(descriptor.destination, out hit, AltitudeSnapingMaximumTolereance, NavMesh.AllAreas))
            {
                descriptor.destination = hit.position;
                // The sampled point is already on the NavMesh, so SnapOnNavMesh is skipped below.
                dangerFoundOnNavMesh = true;
            }
            else
            {
                mStatus = Status.FAIL;
                return;
            }
        }

        // all coordinates are NaN when ogre is init
        if (descriptor.destination.sqrMagnitude < 4)
        {
            mStatus = Status.FAIL;
            return;
        }

        // ***** HACK ***** ramper son d inconnué
        bool pointSnaped = true;
        if (!dangerFoundOnNavMesh)
        {
            // pointSnaped starts true so that flee destinations, which skip this snap, pass the
            // next check.
            descriptor.destination = SnapOnNavMesh(descriptor.destination, out pointSnaped);
        }

        if(!pointSnaped)
        {
            mStatus = Status.FAIL;
            return;
        }

        // we don t want to be teleported if 
        if (mStatus == Status.IDLE)
		{
            // Only when idle is the navigator teleported to the plugin's origin and the agent
            // warped there; a running navigator keeps moving from where it is.
            transform.position = mLastOrigin = descriptor.origin;
			Enable(true);
            if (!LinkedNavMeshAgent.Warp(transform.position))
            {
                mStatus = Status.FAIL;
                return;
            }
		}

        bool pathSet = false;

        // A synchronous path is considered only inside a camera-space box of x in (-20, 20) and z
        // in (-10, 30).
        Vector3 RelativePos = Cameraman.Instance.Camera.transform.InverseTransformPoint(LinkedActor.transform.position);
        if (!forceInstataneousPath)
        {
            // use lighter calculation when actor is to far from the camera or near the player
            if (RelativePos.x > -20 && RelativePos.x < 20 && RelativePos.z > -10 && RelativePos.z < 30)
            {
                // using CalculatePath allow to be sure there is an available path before changing or enabling (which need a call to Warp which decrease performances)
                Vector3 vecPlayer = LinkedActor.transform.position - OutcastBridge.Instance.GetPlayerPosition();
                // Within 25 m of the player for soldiers, commanders and important actors, or
                // within 10 m (sqrMagnitude 100) for all others, the path is computed fully before
                // it is applied.
                if (vecPlayer.sqrMagnitude < ((LinkedActor.Type == OutcastBridge.ActorTypes.Soldier || LinkedActor.Type == OutcastBridge.ActorTypes.Commander || LinkedActor.IsImportant) ? (25 * 25) : 100))
                {
                    NavMeshPath path = new NavMeshPath();
                    if (LinkedNavMeshAgent.CalculatePath(descriptor.destination, path) && (path.status != NavMeshPathStatus.PathInvalid))
                    {
                        // The old path is cleared before the new one is set; if SetPath fails,
                        // pathSet stays false and the SetDestination fallback runs.
                        LinkedNavMeshAgent.ResetPath();
                        if (LinkedNavMeshAgent.SetPath(path))
                        {
                            pathSet = true;
                        }
                    }
                    else
                    {
                        Debug.LogWarning("CalculatePath fail to reach " + descriptor.destination + " from " + LinkedNavMeshAgent.transform.position + " actor " + LinkedActor.name);
                    }
                }
            }
        }
        if (!pathSet)
        {
            // Fallback path request, used when the synchronous path was skipped or failed; being
            // off the NavMesh or getting an invalid path counts as failure.
            if (!LinkedNavMeshAgent.isOnNavMesh || !LinkedNavMeshAgent.SetDestination(descriptor.destination) || LinkedNavMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid)
            {
                mStatus = Status.FAIL;
                return;
            }
        }

        if (LinkedNavMeshAgent.path.corners.Length == 0)
        {
            if (!forceInstataneousPath)
                LogWarning("navmeshpath is empty!!!");
        }

        transform.rotation = LinkedActor.transform.rotation;
		LinkedNavMeshAgent.speed = descriptor.speed;
        LinkedNavMeshAgent.autoBraking = (descriptor.flags & (int)GotoFlags.GOTO_NO_EASE_OUT) == 0;
		// Stopping distance never drops below 0.2 m, even when minDist is 0.
		LinkedNavMeshAgent.stoppingDistance = Mathf.Max(0.2f, descriptor.minDist);
        // The descriptor is stored only after all checks pass, so re-paths in Update reuse the
        // snapped destination.
        mLastValidDescriptor = descriptor;
        mLastGotoTime = Time.time;
        mStatus = Status.RUNNING;
	}

    /// <summary>
    /// reason is not used by the code shown here.
    /// </summary>
    public void Stop(string reason)
	{
		Enable(false);
		mStatus = Status.IDLE;
	}

	/// <summary>
	/// IsEnabled follows the request even when the agent is already in that state, in which case
	/// the parenting and component swap below are skipped.
	/// </summary>
	void Enable(bool enable)
	{
        IsEnabled = enable;
        if (enable)
        {
            // The GameObject is activated before the agent is turned on further below.
            gameObject.SetActive(true);
        }

        if (LinkedNavMeshAgent != null && LinkedNavMeshAgent.enabled != enable)
        {
            if (LinkedActor)
            {
                // The position is snapped only when both x and z are non-zero, so an actor at zero
                // on either axis is treated as not yet placed.
                if (LinkedActor.transform.position.x != 0 && LinkedActor.transform.position.z != 0)
                {
                    bool hasPointOnNavMesh;
                    transform.position = SnapOnNavMesh(LinkedActor.transform.position, out hasPointOnNavMesh);
                    transform.rotation = LinkedActor.transform.rotation;
                }
            }
            if (enable)
            {
                transform.SetParent(Root, true);
                // The obstacle is turned off before the agent is turned on, and the agent off
                // before the obstacle on, so the two are never enabled together.
                mNavMeshObstacle.enabled = false;
                LinkedNavMeshAgent.enabled = true;

                if (!LinkedNavMeshAgent.isOnNavMesh)
                {
					Debug.LogError("Navigator for " + LinkedActor.name + " not on NavMesh at " + transform.position);
                }
            }
            else
            {
                // Speed and path are cleared before disabling, so a later Enable(true) starts with
                // no old path.
                LinkedNavMeshAgent.speed = 0;
                LinkedNavMeshAgent.ResetPath();
                LinkedNavMeshAgent.enabled = false;
                mNavMeshObstacle.enabled = true;

                if (LinkedActor)
                {
                    transform.SetParent(LinkedActor.transform, true);
                    // While the actor is disabled, the navigator parented under it is hidden as
                    // well.
                    if (!LinkedActor.IsEnabled)
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
        }
    }
#endregion

#region Update
    void Update()
    {
        // Nothing moves or reports while the plugin is paused.
        if (OutcastBridge.paused)
        {
            return;
        }
        if (LinkedActor == null) // when actor is destroyed
        {
            // The navigator lives under Root, not under the actor, so it has to destroy itself
            // once its actor is gone.
            Destroy(gameObject);
            return;
        }

        Vector3 result = transform.position;
        // An x or z within 1 cm of zero means initialisation is not finished; only a FAIL is still
        // let through so it can be reported.
        if (Mathf.Abs(result.x) < 0.01 || Mathf.Abs(result.z) < 0.01) // this happens at init
        {
            if (mStatus != Status.FAIL)
            {
                return;
            }
        }

		switch (mStatus)
		{
            // There are three re-path triggers: a stale path, a path with no corners, or a pending
            // complete path more than 5 s after Goto where the agent stands still outside its
            // stopping distance.
            case Status.RUNNING:
                // Did we changed the path?
                if (LinkedNavMeshAgent.isPathStale ||
                    (LinkedNavMeshAgent.hasPath && LinkedNavMeshAgent.path.corners.Length == 0) ||
                    // Can't be consider arrived after switching the agent on
                    (LinkedNavMeshAgent.pathPending && LinkedNavMeshAgent.pathStatus == NavMeshPathStatus.PathComplete &&
                        Time.time - mLastGotoTime > 5 && LinkedNavMeshAgent.remainingDistance == 0 && LinkedNavMeshAgent.velocity.sqrMagnitude == 0 &&
                        (transform.position - mLastValidDescriptor.destination).sqrMagnitude > LinkedNavMeshAgent.stoppingDistance * LinkedNavMeshAgent.stoppingDistance))
                {
                    // Setting IDLE first makes Goto warp the agent to the actor's current position
                    // before it asks for the path again.
                    mStatus = Status.IDLE;
                    mLastValidDescriptor.origin = LinkedActor.transform.position;
                    Goto(mOActor, ref mLastValidDescriptor, true);
                    return;
                }
                if (!LinkedNavMeshAgent.isOnNavMesh)
                {
                    mStatus = Status.FAIL;
                    return;
                }
                if (LinkedNavMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid)
                {
                    mStatus = Status.FAIL;
                    return;
                }
                // Arrival needs a settled path, the remaining distance within stopping distance,
                // and a speed of about 0.3 or less (sqrMagnitude <= 0.1).
                if (!LinkedNavMeshAgent.pathPending && LinkedNavMeshAgent.remainingDistance <= LinkedNavMeshAgent.stoppingDistance)
				{
                    if (LinkedNavMeshAgent.velocity.sqrMagnitude <= 0.1f)
                    {
                        // Stopping at the end of a partial path is reported as FAIL.
                        mStatus = LinkedNavMeshAgent.pathStatus == NavMeshPathStatus.PathComplete ? Status.ARRIVED : Status.FAIL;
                        // In Ranzaar, or for important actors in Shamazaar, a failed stop
                        // teleports the navigator to the destination and reports ARRIVED instead.
                        if ((OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Ranzaar ||
                            (OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Shamazaar && LinkedActor.IsImportant)) &&
                            mStatus == Status.FAIL)
                        {
                            transform.position = result = mLastValidDescriptor.destination;
                            mStatus = Status.ARRIVED;
                            LinkedNavMeshAgent.ResetPath();
                        }
                    }
				}
                if (!LinkedActor.IsDead)
                {
                    /* accelerate if the initial goto speed is not small */
                    if ((LinkedActor.IsCutterTalanEnemy && mLastValidDescriptor.speed > 3) || 
                        (transform.position - mLastOrigin).sqrMagnitude > OriginDestinationRadiusLowAcceleration* OriginDestinationRadiusLowAcceleration)
                    {
                        // Acceleration stays at 2 near the start of a move; Cutter-Talan enemies
                        // with a speed above 3 get 8 right away.
                        LinkedNavMeshAgent.acceleration = 8;
                    }
                    else
                    {
                        LinkedNavMeshAgent.acceleration = 2;
                    }
                    // result is passed by reference, and whatever it holds after the call is
                    // stored as the actor's last NavMesh position.
                    OutcastBridge.UpdateGoto(LinkedActor.pOActor, ref result, transform.eulerAngles.y,
                         LinkedNavMeshAgent.velocity.magnitude, LinkedNavMeshAgent.remainingDistance, (int)mStatus);
                    LinkedActor.LastNavMeshPos = result;
                    // While the actor's own object is inactive, approximate head and hand-prop
                    // feedback is sent: the head 1.8 m above the position, props 1.5 m above it.
                    if (!LinkedActor.gameObject.activeInHierarchy && !OutcastBridge.Instance.IsChangingWorld)
                    {
                        OutcastBridge.MecanimFeedback feedback = new OutcastBridge.MecanimFeedback();
                        feedback.pOActor = LinkedActor.pOActor;
                        feedback.HeadPosition = result + Vector3.up * 1.8f;
                        feedback.HeadDir = transform.forward;
                        if (LinkedActor.RightHandProp)
                        {
                            feedback.RightHandObjectPosition = result + Vector3.up * 1.5f;
                            feedback.RightHandObjectRotation = transform.rotation;
                        }
                        if (LinkedActor.LeftHandProp)
                        {
                            feedback.LeftHandObjectPosition = result + Vector3.up * 1.5f;
                            feedback.LeftHandObjectRotation = transform.rotation;
                        }

                        if (LinkedActor.pOActor != System.IntPtr.Zero) {
                            OutcastBridge.SetMecanimFeedback(ref feedback);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Goto on a dead actor");
                }
                break;
            // The final status is reported once, with zero speed and zero distance, and then Stop
            // returns the navigator to IDLE, so it is not reported again.
            case Status.FAIL:
            case Status.ARRIVED:
                if (!LinkedActor.IsDead)
                {
                    // Inform the plugin that we finished
                    OutcastBridge.UpdateGoto(LinkedActor.pOActor, ref result, transform.eulerAngles.y, 0f, 0, (int)mStatus);
                }
                Stop("Status is " + mStatus);
                break;
        }

		// enable model if unitary is walking and loaded and visible
		if (!IsEnabled && 
			mNavMeshObstacle != null &&
            Actor.Cutter != null) // Race condition: Navigator state.
        {
            // An idle navigator's obstacle is on only outside cinematics and either within 20 m of
            // Cutter (400 = 20²) or while Cutter uses binoculars or sniping.
            mNavMeshObstacle.enabled = !Cameraman.Instance.IsInCinematic
                && (((result - Actor.Cutter.transform.position).sqrMagnitude < 400) ||
                    Actor.Cutter.CurrentPluginPrimaryAction == OutcastBridge.HumanActions.UseBinocular ||
                    Actor.Cutter.CurrentPluginPrimaryAction == OutcastBridge.HumanActions.BeSniper);
		}

        if(LinkedActor.IsDead)
        {
            // Dead actors hide their navigator every frame, after any final report above.
            gameObject.SetActive(false);
        }
    }
#endregion

#region Nav mesh position helper
    // out of nav mesh snaping: try to go through middle of obstacles
    /// <param name='success'> true if the given position had a nav mesh point nearby or a point on the nav mesh was found beside, false otherwise </param>
	Vector3 SnapOnNavMesh(Vector3 position, out bool success)
	{
        // Tries a ground raycast, then a NavMesh sample; success is true only if the NavMesh
        // sample is accepted. When no ground is found, or the sample is rejected, the input or the
        // ground point comes back with success false.
        success = false;
        // first raycast straight down on non-NPC walkable layers
        RaycastHit hit;
        float possibleDist = AltitudeSnapingMaximumTolereance;
		// Nineteen rays, from dist 1 to 10 in steps of 0.5; each starts dist above the point and
		// is 2*dist long, so dist 1 covers y-1 to y+1 and dist 10 covers y-10 to y+10.
		for (float dist = 1.0f; dist <= possibleDist; dist += 0.5f)
		{
            if (Physics.Raycast(position + Vector3.up * dist, -Vector3.up, out hit, dist * 2f, Actor.StaticNavMeshLayerMask))
            {
                success = true;
                position = hit.point;
                break;
            }
        }

        // happen when target is too high        
        if(!success)
        {
            Vector3 oldPos = position;
            // Fallback for targets far above the ground: a single ray from y = 100 down 200 m.
            oldPos.y = MaximumAltitudeForSnapingOnGround;
            if (Physics.Raycast(oldPos, -Vector3.up, out hit, MaximumAltitudeForSnapingOnGround * 2, Actor.StaticNavMeshLayerMask))
            {
                success = true;
                position = hit.point;
            }
        }

        // the point is directly out of something
        if (!success)
        {
            return position;
        }
        
        /* find NavMesh out of static objects */
        success = false;
        NavMeshHit hit2;
        // Accepts the NavMesh point only if it lies within 2 m horizontally of the ground point,
        // whatever the height difference.
        if (NavMesh.SamplePosition(position, out hit2, OffNavMeshSearching3DDistance, NavMesh.AllAreas))
        {
            Vector3 pos1 = hit2.position;
            pos1.y = 0;
            Vector3 pos2 = position;
            pos2.y = 0;
            float distance2D = (pos1 - pos2).magnitude;
            if (distance2D < OffNavMeshSnaping2DTolereance)
            {
                success = true;
                return hit2.position;
            }
        }

        // the point is directly out of something
        return position;
	}
#endregion

    /* on game pause status change */
    void OnPause(bool paused)
    {
        /* only need to handle nav agent */
        if (mStatus == Status.RUNNING && LinkedNavMeshAgent.isOnNavMesh)
        {
            if (paused)
            {
                // Only a running agent that is on the NavMesh is halted or resumed; idle or failed
                // navigators are left alone.
                LinkedNavMeshAgent.Stop();
            }
            else
            {
                LinkedNavMeshAgent.isStopped = false;
            }
        }
    }

    /// <summary>
    /// Calls to Log and LogWarning are removed at compile time unless __NEVER_DEFINED__ is defined.
    /// </summary>
    [Conditional("__NEVER_DEFINED__")]
    private void Log(string log, bool attached = false)
    {
        if (!LinkedActor)
        {
            return;
        }
    }

    [Conditional("__NEVER_DEFINED__")]
    private void LogWarning(string text)
    {
        if (!LinkedActor)
        {
            return;
        }
    }
}
