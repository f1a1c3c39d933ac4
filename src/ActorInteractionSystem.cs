/*
 * Drives an actor's hands through the FinalIK InteractionSystem to pick up, drop, hand over and
 * otherwise interact with props, one-handed or with both hands. Public entry points (PickupObject,
 * DropObject, GiveObject, StartGenericInteraction) abort what is running, fetch or place an
 * InteractionObject and start it on the left hand, the right hand or both (rightHand 0, 1 or 2).
 * The base class's pickup, pause and stop events come back here and are routed by comparing the
 * event's object with the cur*Interaction fields. Two-handed props are carried by LateUpdate,
 * which blends their targetsRoot between the pickup pose, a hold point on the spine and the drop
 * pose. Once nothing runs and all weights have faded, LateUpdate switches this component off, and
 * the IK too when no grounder needs it.
 */
using UnityEngine;
using RootMotion.FinalIK;
using System.Diagnostics;

public class ActorInteractionSystem : InteractionSystem
{
	/// <summary>
	/// True while a two-hand pickup is paused at its grab point; the left hand stands for both
	/// because OnPickup2HandsEvent ignores the right hand's pause.
	/// </summary>
	public bool holding
	{
		get
		{
			return twoHands && IsPaused (FullBodyBipedEffector.LeftHand);
		}
	}

	/// <summary>
	/// How GiveObject hands a prop over: GiveAndTake starts the receiver's pickup at once,
	/// GiveThenTake starts it when the giver's hand pauses at the give point, GiveAndWait only lets
	/// go there, and PauseForEdit leaves the giver paused without letting go.
	/// </summary>
	public enum GiveMode
	{
		GiveAndWait,
		GiveThenTake,
		GiveAndTake,
		PauseForEdit,
	}

	/// <summary>
	/// Half turn about the vertical axis, used when a prop faces away from the actor or a pivot was
	/// authored for the other actor type.
	/// </summary>
	private static Quaternion Rotate180 = Quaternion.Euler (0, 180, 0);
	/// <summary>
	/// Local pose of holdPoint under the first spine bone when the prop's handles define no
	/// HoldPoint.
	/// </summary>
	private static Vector3 defaultHoldOffset = new Vector3 (-0.2f, 0.5f, 0);
	private static Quaternion defaultHoldRotation = Quaternion.Euler (-90, 0, 90);
	private Actor actor;
	/// <summary>
	/// Set once Start has found the IK; PickupObject and DropObject call Start themselves while it
	/// is false, and OnDestroy unsubscribes only when it is set.
	/// </summary>
	private bool initialized;

	[System.NonSerialized]
	public HandPoser		leftHandPoser;

	[System.NonSerialized]
	public HandPoser		rightHandPoser;

	/// <summary>
	/// Arm bend constraints aimed at goal transforms made in InitHandPosers; LateUpdate eases their
	/// weights toward curLeftBendWeight and curRightBendWeight.
	/// </summary>
	[System.NonSerialized]
	public IKConstraintBend leftHandBendConstraint;
	[System.NonSerialized]
	public IKConstraintBend rightHandBendConstraint;

	/// <summary>
	/// World pose of a two-hand prop at the moment the hands reach it; the carry blend in
	/// LateUpdate starts from here.
	/// </summary>
	Vector3 pickUpPosition;
	Quaternion pickUpRotation;

	/// <summary>
	/// Target pose for a drop or give, filled by ComputeDropPosition or ComputeGivePosition and
	/// copied onto the drop or give InteractionObject.
	/// </summary>
	Vector3					dropPosition;
	Quaternion				dropRotation;

	/// <summary>
	/// The pause and stop handlers choose what to do by reference equality with these fields, so
	/// each is cleared when its interaction is released.
	/// </summary>
	InteractionObject		curPickupInteraction;
	InteractionObject		curDropInteraction;
	InteractionObject		curGiveInteraction;
	InteractionObject		curGenericInteraction;
	InteractionObject		curPickup2HandsInteraction;

	ActorInteractionSystem	curReceptor;
	Prop					curPropToPickup;
	Prop					curPropToDrop;
	Prop					curPropToGive;

	/// <summary>
	/// Picks which prop handles and interaction objects fit this skeleton; Start overwrites it from
	/// the Actor: Hero gives Talan, any other type gives Monster.
	/// </summary>
	public PropHandles.ActorType	actorType = PropHandles.ActorType.Talan;

	float					curLeftBendWeight;
	float					curRightBendWeight;
	/// <summary>
	/// When false, a drop interaction still plays its motion, but OnDropEvent leaves the prop in
	/// the hand.
	/// </summary>
	bool					dropEnabled;
	/// <summary>
	/// twoHands holds from a two-hand PickupObject until the carry ends; dropping holds while
	/// LateUpdate moves the carried prop from holdPoint to the drop pose.
	/// </summary>
	bool					twoHands;
	bool					dropping;

	[System.NonSerialized]
	public Transform		holdPoint;
	/// <summary>
	/// One blend factor shared by the pickup and drop phases of a carry; it and its SmoothDamp
	/// velocity holdWeightVel are reset to 0 whenever a new phase starts.
	/// </summary>
	float					holdWeight = 0;
	float					holdWeightVel;

	/// <summary>
	/// SmoothDamp times in seconds; SmoothDamp nears 1 without reaching it exactly, which is why
	/// the drop phase ends at 0.99.
	/// </summary>
	private const float		dropTime = 0.5f;
	private const float		pickUpTime = 0.5f;

	/// <summary>
	/// Set when the giver has let go at the give point; LateUpdate then waits for the prop to be
	/// parented again before resuming the giver's hands.
	/// </summary>
	bool					givingReady;
	bool					dropObjectOnPause;
	GiveMode				giveMode = GiveMode.GiveAndTake;
	/// <summary>
	/// Vertical offset added to the midpoint between the two actors for a give whose prop has no
	/// give pivot.
	/// </summary>
	public float			giveHeight = 1.0f;

	void Awake()
	{
		// The event handlers are attached in Awake, before Start, so interactions started early by
		// PickupObject or DropObject still report back here.
		actor = gameObject.GetComponent<Actor>();
		ik = gameObject.GetComponent<FullBodyBipedIK>();
		// InitHandPosers reads ik.references, so ik must be assigned first.
		InitHandPosers ();

		OnInteractionPickUp	+= OnPickupEvent;
		OnInteractionPause	+= OnInteractionPauseEvent;
		OnInteractionStop	+= OnInteractionStopEvent;
		speed = 0.5f;
	}

	void Start()
	{		
		if( !initialized )
		{
			// Guarded by initialized so the explicit calls from PickupObject and DropObject don't
			// set up the base system twice.
			base.Start ();
			if (ik == null)
			{
				UnityEngine.Debug.LogError( OutcastBridge.frameCounter + ">  actor=" + actor.name + "ActorInteractionSystem failed to initialize" );
				return;
			}
			
			if (actor)
			{
				actorType = actor.Type == OutcastBridge.ActorTypes.Hero ? PropHandles.ActorType.Talan : PropHandles.ActorType.Monster;
			}
			// The component stays off until StartInteractions turns it on, so LateUpdate does no
			// work while the actor is idle.
			enabled = false;
			initialized = true;
		}
	}

	void OnDestroy()
	{
		if( initialized )
		{
			OnInteractionPickUp	-= OnPickupEvent;
			OnInteractionPause	-= OnInteractionPauseEvent;
			OnInteractionStop	-= OnInteractionStopEvent;
		}
	}

	/// <summary>
	/// For each hand whose poser field is still null, reuses or adds a HandPoser on the hand bone
	/// at weight 0 and creates a bend goal for that arm's bend constraint, also at weight 0.
	/// </summary>
	void InitHandPosers()
	{
		if (leftHandPoser == null && ik.references.leftHand != null)
		{
			leftHandPoser = ik.references.leftHand.GetComponent<HandPoser> ();
			if (leftHandPoser == null)
			{
				leftHandPoser = ik.references.leftHand.gameObject.AddComponent<HandPoser>();
			}
			leftHandPoser.weight = 0;
			leftHandPoser.fixTransforms = false;

			// The position is set before SetParent with worldPositionStays false, so it ends up as
			// an offset from the actor: to the side, 0.5 up and 1 behind.
			Transform tr = new GameObject ("LeftBendGoal").transform;
			tr.localPosition = new Vector3 (-0.6f, 0.5f, -1);
			tr.SetParent (this.transform,false);
			leftHandBendConstraint = ik.solver.leftArmChain.bendConstraint;
			leftHandBendConstraint.bendGoal = tr;
			leftHandBendConstraint.weight = 0;

			ik.fixTransforms = false;
			// Keeps the head's rotation as animated while the arms pull on the body.
			ik.solver.headMapping.maintainRotationWeight = 1.0f;
		}

		if (rightHandPoser == null && ik.references.rightHand != null)
		{
			rightHandPoser = ik.references.rightHand.GetComponent<HandPoser> ();
			if (rightHandPoser == null)
			{
				rightHandPoser = ik.references.rightHand.gameObject.AddComponent<HandPoser>();
			}
			rightHandPoser.weight = 0;
			rightHandPoser.fixTransforms = false;

			Transform tr = new GameObject ("RightBendGoal").transform;
			tr.localPosition = new Vector3 (0.6f, 0.5f, -1);
			tr.SetParent (this.transform,false);
			rightHandBendConstraint = ik.solver.rightArmChain.bendConstraint;
			rightHandBendConstraint.bendGoal = tr;
			rightHandBendConstraint.weight = 0;

			ik.fixTransforms = false;
		}
	}

	void		LateUpdate()
	{
		// MoveTowards with Time.deltaTime changes a weight by at most 1 per second, so a bend goal
		// takes one second to reach full weight.
		leftHandBendConstraint.weight  = Mathf.MoveTowards(leftHandBendConstraint.weight,curLeftBendWeight,Time.deltaTime);
		rightHandBendConstraint.weight = Mathf.MoveTowards(rightHandBendConstraint.weight,curRightBendWeight,Time.deltaTime);

		// The base update advances interactions and may raise the pickup, pause and stop events,
		// so twoHands, holding and dropping already reflect them when the carry code below runs.
		base.LateUpdate ();

		if (twoHands)
		{
			if (dropping)
			{
				// Drop phase: the prop root travels from holdPoint, left under the actor by
				// DropObject, to the drop pose.
				Transform obj = curPickup2HandsInteraction.targetsRoot;

				holdWeight = Mathf.SmoothDamp (holdWeight, 1.0f, ref holdWeightVel, dropTime);

				obj.position = Vector3.Lerp ( holdPoint.position, dropPosition, holdWeight);
				obj.rotation = Quaternion.Lerp( holdPoint.rotation, dropRotation, holdWeight);

				// Once at 0.99, the prop and interaction object are unparented, ownership is
				// released, the hands resume to finish the interaction and all carry state is
				// cleared.
				if (holdWeight > 0.99f)
				{
					obj.parent = null;
					curPickup2HandsInteraction.transform.parent = null;
					if (OutcastBridge.Instance)
					{
						curPropToDrop.OnDetachFromActorHand (curPropToDrop.Owner,true);
						OutcastBridge.EndCurrentAction (actor.pOActor);
					}
		
					ResumeAll ();
					dropping = false;
					twoHands = false;
					curPropToDrop = null;
				}

			}
			else if (holding)
			{
				// Pickup phase: blends from the pose saved in OnPickup2HandsEvent to holdPoint;
				// holdWeight keeps nearing 1 for as long as the hands stay paused.
				Transform obj = curPickup2HandsInteraction.targetsRoot;				
				holdWeight = Mathf.SmoothDamp (holdWeight, 1.0f, ref holdWeightVel, pickUpTime);
				obj.position = Vector3.Lerp (pickUpPosition, holdPoint.position, holdWeight);
				obj.rotation = Quaternion.Lerp (pickUpRotation, holdPoint.rotation, holdWeight);
							
			}
		}
		else if (givingReady)
		{
			// Something, such as the receiver's pickup, has parented the prop again, so the
			// hand-over is over and the giver's paused hands resume.
			if (curPropToGive.transform.parent != null)
			{
				ResumeAll ();
				givingReady = false;
				curPropToGive = null;
			}
		}

		if( actor )
		{
			// Only when nothing runs or is paused: bend targets drop to 0 and effector weights
			// fade each frame. Because && short-circuits, the right effector starts fading only
			// after the left one reaches 0.
			if (!inInteraction && !IsPaused () )
			{
				curLeftBendWeight = curRightBendWeight = 0;

				if (CheckEffectorWeight(ik.solver.leftHandEffector, false) &&
				    CheckEffectorWeight(ik.solver.rightHandEffector, false) && 
					leftHandBendConstraint.weight < 0.01f &&
				    rightHandBendConstraint.weight < 0.01f)
				{
					leftHandBendConstraint.weight = 0.0f;
					rightHandBendConstraint.weight = 0.0f;
					this.enabled = false;
					if (actor.LinkedGrounderFBBIK == null || !actor.LinkedGrounderFBBIK.enabled)
						ik.enabled = false;
				}
			}
			// Activity culling is allowed only while this component is off.
			actor.ObjectInstance.activityCullingEnabled = !this.enabled;
		}
	}

	/// <summary>
	/// rightHand 0 is the left hand, 1 the right and 2 both; any other value only enables the IK
	/// and this component. Effector weights left from an earlier interaction are cleared and the
	/// arm's bend target is set to 1 before the interaction starts.
	/// </summary>
	void StartInteractions( InteractionObject interactionObject, int rightHand )
	{
		 ik.enabled = true;
		 this.enabled = true;
		
		if( rightHand == 0 )
		{
			leftHandPoser.enabled = true;
			ik.solver.leftHandEffector.positionWeight = ik.solver.leftHandEffector.rotationWeight = 0;
			curLeftBendWeight = 1.0f;
			StartInteraction( FullBodyBipedEffector.LeftHand, interactionObject, true );
		}
		else if( rightHand == 1 )
		{
			rightHandPoser.enabled = true;							
			curRightBendWeight = 1.0f;
			ik.solver.rightHandEffector.positionWeight = ik.solver.rightHandEffector.rotationWeight = 0;
			StartInteraction( FullBodyBipedEffector.RightHand, interactionObject, true );
		}
		else if( rightHand == 2 )
		{
			leftHandPoser.enabled = true;
			rightHandPoser.enabled = true;

			ik.solver.rightHandEffector.positionWeight = ik.solver.rightHandEffector.rotationWeight = 0;
			ik.solver.leftHandEffector.positionWeight = ik.solver.leftHandEffector.rotationWeight = 0;

			curLeftBendWeight = 1.0f;
			curRightBendWeight = 1.0f;
			StartInteraction(FullBodyBipedEffector.LeftHand, interactionObject, true);
			StartInteraction(FullBodyBipedEffector.RightHand, interactionObject, true);
		}
	}

	/// <summary>
	/// Called by the base class when an effector reaches its interaction's pause point.
	/// </summary>
	void OnInteractionPauseEvent(FullBodyBipedEffector effectorType,InteractionObject interactionObject)
	{
		if( interactionObject == curDropInteraction)
		{
			OnDropEvent( effectorType, interactionObject );
		}
		else if (interactionObject == curPickup2HandsInteraction)
		{
			OnPickup2HandsEvent (effectorType, interactionObject);
		}
		else if (interactionObject == curGiveInteraction)
		{
			OnGiveEvent (effectorType, interactionObject);
		}
		else if (interactionObject == curGenericInteraction)
		{
			OnGenericPause (effectorType, interactionObject);
		}
	}

	void OnInteractionStopEvent(FullBodyBipedEffector effectorType,InteractionObject interactionObject)
	{
		if (twoHands && effectorType == FullBodyBipedEffector.RightHand)
		{
			// This way the two-hand release and bridge notification run only from the left hand's
			// stop.
			return; // waiting with OnStop event for LeftHand to catch that same event (OnGenericStop & OnPickup2HandsStop could do the same job)
		}

		if( interactionObject == curDropInteraction)
		{
			OnDropStop( effectorType, interactionObject );
		}
		else if( interactionObject == curPickupInteraction)
		{
			OnPickupStop( effectorType, interactionObject );
		}
		else if( interactionObject == curPickup2HandsInteraction)
		{
			OnPickup2HandsStop ( effectorType, interactionObject );
		}
		else if (interactionObject == curGenericInteraction)
		{
			OnGenericStop ( effectorType, interactionObject );
		}
		else if (interactionObject == curGiveInteraction)
		{
			OnGiveStop ( effectorType, interactionObject );
		}
	}

	////////////////////////////////////////////////
	//									 PICK UP     
	////////////////////////////////////////////////
	public InteractionObject PickupObject( Prop prop, int rightHand, bool attachDirectly = false )
	{
		// Returns the started interaction, or null when the prop was attached at once. A prop more
		// than 2.5 away, for example 3.0, skips the reach and is attached directly, as is any prop
		// while the actor is inactive.
		if (!initialized)
			Start ();

		AbortRunningInteractions (rightHand);

		float			dist = Vector3.Distance(prop.transform.position,transform.position);
		if (dist > 2.5f)
			attachDirectly = true;

		Rigidbody		rb = prop.GetComponent<Rigidbody>( );
		// A kinematic body keeps physics from moving the prop while the hand or the carry blend
		// places it.
		if (rb) rb.isKinematic = true;

		if (prop.Handles == null || prop.Handles.TwoHands == false)
		{
			if (actor)
			{
				if (attachDirectly || !gameObject.activeSelf)
				{
					actor.AttachPropToHand ( prop, rightHand == 1 );
					if (OutcastBridge.Instance)
					{
						OutcastBridge.EndCurrentAction (actor.pOActor);
					}
					return null;
				}
			}
			curPropToPickup = prop;
			// Fetched for this prop, type, actor type and hand; OnPickupStop gives it back through
			// ReleaseInteraction.
			curPickupInteraction = InteractionManager.Instance.GetObjectInteraction (prop, InteractionManager.InteractionType.Pickup, actorType, rightHand);
			StartInteractions (curPickupInteraction, rightHand);

			return curPickupInteraction;
		}
		else
		{
			// Two-hand props always start on both hands, whatever rightHand is.
			twoHands = true;
			dropping = false;
			curPropToPickup = prop;
			curPickup2HandsInteraction = InteractionManager.Instance.GetObjectInteraction (prop, InteractionManager.InteractionType.Pickup2Hands, actorType,rightHand);
			if (curPickup2HandsInteraction == null)
			{
				UnityEngine.Debug.LogError( "Missing Interaction object for a prop tagged as TwoHands : " + prop.name );
			}
			// The interaction object's first child is turned a half turn when prop and actor face
			// opposite ways (negative dot of their forwards), and the hold rotation turns with it,
			// so hand targets and carried pose stay matched.
			Transform interAttach = curPickup2HandsInteraction.transform.GetChild (0);
			
			if (holdPoint == null)
			{
				holdPoint = (new GameObject("Hold Point")).transform;
			}
			// Parented to the first spine bone so the carried prop follows the torso.
			holdPoint.parent = ik.references.spine [0];
			if (prop.Handles.HoldPoint)
			{
				holdPoint.localPosition = prop.Handles.HoldPoint.localPosition;
				holdPoint.localRotation = prop.Handles.HoldPoint.localRotation;
			}
			else
			{
				holdPoint.localPosition = defaultHoldOffset;
				holdPoint.localRotation = defaultHoldRotation;
			}
			interAttach.localRotation = Quaternion.identity;
			float dot = Vector3.Dot (transform.forward, prop.transform.forward);
			if (dot < 0)
			{
				interAttach.localRotation = Rotate180;
				holdPoint.localRotation = holdPoint.localRotation * Rotate180;
			}
			StartInteractions (curPickup2HandsInteraction, 2);

			if (actor)
			{
				if (!gameObject.activeSelf || attachDirectly)
				{
					// holdWeight is set after base.LateUpdate because any pause event raised
					// inside it resets holdWeight to 0; at 1 the carry puts the prop straight at
					// holdPoint.
					float s = speed;
					speed = 1000; // force skip if gameplay element : attachment will be captured at next update
					base.LateUpdate ();
					speed = s;
					holdWeight = 1;

					if (OutcastBridge.Instance && !attachDirectly)
					{
						OutcastBridge.EndCurrentAction (actor.pOActor);
					}
					return null;
				}
			}
			return curPickup2HandsInteraction;
		}
	}

	/// <summary>
	/// Raised by the base class at the pickup point: ownership moves from any previous owner to
	/// this actor's hand, right hand only when the event came from the right effector, and the
	/// arms' bend targets drop to 0.
	/// </summary>
	void OnPickupEvent( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		if (OutcastBridge.Instance)
		{
			if (curPropToPickup.Owner)
			{
				curPropToPickup.OnDetachFromActorHand (curPropToPickup.Owner,true);
			}
			curPropToPickup.OnAttachToActorHand (actor, effectorType == FullBodyBipedEffector.RightHand, true);

		}
		curPropToPickup = null;
		curLeftBendWeight = curRightBendWeight = 0;
	}

	void OnPickupStop( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		// If a Prop now sits under the hand bone, the fingers are posed on that prop's handle for
		// this hand.
		IKEffector curEffector = effectorType == FullBodyBipedEffector.LeftHand ? ik.solver.leftHandEffector : ik.solver.rightHandEffector;
		Prop propInHand = curEffector.bone.GetComponentInChildren<Prop> ();
		if (propInHand)
		{
			HandPoser curPoser = effectorType == FullBodyBipedEffector.LeftHand ? leftHandPoser : rightHandPoser;
			Transform objectHandle = propInHand.GetObjectHandle (actorType, effectorType == FullBodyBipedEffector.LeftHand ? 0 : 1);
			if (objectHandle)
			{
				curPoser.poseRoot = objectHandle.transform;
				curPoser.enabled =true;
				curPoser.weight = 1;
			}
		}

		// Hand index left 0, right 1 matches the one used when the interaction was fetched.
		InteractionManager.Instance.ReleaseInteraction( interactionObject, InteractionManager.InteractionType.Pickup, actorType, effectorType == FullBodyBipedEffector.LeftHand ? 0 : 1  );
		curPickupInteraction = null;
		if (OutcastBridge.Instance)
		{
			OutcastBridge.EndCurrentAction (actor.pOActor);
		}
	}

	////////////////////////////////////////////////
	//									 PICK UP 2 HANDS  
	////////////////////////////////////////////////
	void OnPickup2HandsEvent( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		// Both hands pause on the same object; only the left hand's pause is handled so the pose
		// is captured once.
		if (effectorType == FullBodyBipedEffector.RightHand)
		{
			return;
		}

		Prop prop = interactionObject.targetsRoot.GetComponentInChildren<Prop> ();
		// The prop goes under the actor, and its world pose becomes the start of the carry blend.
		prop.transform.parent = transform;

		pickUpPosition = prop.transform.position;
		pickUpRotation = prop.transform.rotation;
		holdWeight = 0;
		holdWeightVel = 0;

		if (OutcastBridge.Instance && prop.Owner != actor)
		{
			if (prop.Owner)
			{
				prop.OnDetachFromActorHand(prop.Owner,true);
			}
			// A two-hand prop is registered on the left hand (false).
			prop.OnAttachToActorHand (actor, false);
		}

		curPropToPickup = null;
		if (OutcastBridge.Instance)
		{
			OutcastBridge.EndCurrentAction (actor.pOActor);
		}
	}

	void OnPickup2HandsStop( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		// Clearing twoHands and dropping below ends the carry in LateUpdate.
		InteractionManager.Instance.ReleaseInteraction( interactionObject, InteractionManager.InteractionType.Pickup2Hands, actorType, effectorType == FullBodyBipedEffector.LeftHand ? 0 : 1 );
		
		curPickup2HandsInteraction = null;
		twoHands = false;
		dropping = false;
		if (OutcastBridge.Instance)
		{
			OutcastBridge.EndCurrentAction (actor.pOActor);
		}
	}

	////////////////////////////////////////////////
	//									 DROP     
	////////////////////////////////////////////////
	public InteractionObject DropObject( Prop prop, Vector3 pos, Quaternion rot, int rightHand, bool snapToGround, bool enableDrop = true)
	{
		// Computes the target pose first. An inactive actor places the prop at once and returns
		// null; a two-hand carry starts the drop phase in LateUpdate and returns the existing
		// two-hand interaction; otherwise a Drop interaction is placed at the target and started.
		if (!initialized)
			Start ();
		dropEnabled = enableDrop;
		AbortRunningInteractions (rightHand);

		ComputeDropPosition(prop,pos,rot,snapToGround);

		if (!gameObject.activeSelf && actor)
		{
			if (twoHands)
			{			
				StopInteraction(rightHand == 1 ? FullBodyBipedEffector.RightHand : FullBodyBipedEffector.LeftHand);
				ResetEffectorWeight(ik.solver.leftHandEffector,false);
				ResetEffectorWeight(ik.solver.rightHandEffector,false);
			}
			prop.transform.position = dropPosition;
			prop.transform.rotation = dropRotation;
			actor.DetachPropFromHand (prop);
			OutcastBridge.EndCurrentAction (actor.pOActor);
		    return null;
		}

		if (twoHands)
		{
			dropping = true;
			// Setting parent keeps holdPoint's world pose, so it stops following the spine and
			// becomes a fixed start for the drop blend.
			holdPoint.parent = this.transform;
			holdWeight = 0;
			holdWeightVel = 0;
			prop.transform.parent = null;
			curPropToPickup = null;
			curPropToDrop = prop;
			return curPickup2HandsInteraction;
		}
		else
		{
			curPropToDrop = prop;
			curDropInteraction = InteractionManager.Instance.GetObjectInteraction (prop, InteractionManager.InteractionType.Drop,actorType, rightHand);
			curDropInteraction.transform.position = dropPosition;
			curDropInteraction.transform.rotation = dropRotation;

			StartInteractions (curDropInteraction, rightHand);

			return curDropInteraction;
		}			
	}

	void ComputeDropPosition(Prop prop,Vector3 pos,Quaternion rot,bool snapToGround)
	{
		// With two hands the rotation includes the first child's local rotation, the half turn
		// possibly applied at pickup, so the prop lands turned as it was carried. Snapping casts
		// from 1 above down 2 units on the static navmesh layer; e.g. ground hit at 4.8 with
		// DropGroundInterpenetration 0.02 gives y 4.78, then the ground pivot adds its rotation
		// and height.
		dropPosition = pos;
		if (twoHands)
		{
			dropRotation = rot * curPickup2HandsInteraction.transform.GetChild (0).localRotation;
		}
		else
		{
			dropRotation = rot;
		}
		if (snapToGround)
		{
			float above = 1.0f;
			float  below = 1.0f;
			RaycastHit hInfo;
			if (Physics.Raycast (dropPosition + Vector3.up * above, Vector3.down, out hInfo, above + below,Actor.StaticNavMeshLayerMask))
			{
				dropPosition.y = hInfo.point.y - prop.DropGroundInterpenetration;
			}
		
		    if (prop.Handles && prop.Handles.GroundPivot)
		    {
				if (actorType == PropHandles.ActorType.Talan)
				{
					dropRotation = Rotate180 * dropRotation * prop.Handles.GroundPivot.localRotation;
				}
				else
				{
					dropRotation = dropRotation * prop.Handles.GroundPivot.localRotation;
				}
				dropPosition.y += prop.Handles.GroundPivot.localPosition.y;
		    }
		}
	}
	public void DetachPropAtCurrentIKPos( Prop prop, FullBodyBipedEffector effectorType )
	{
		// Moves the hand bone to the IK effector's target for a moment, unparents the prop there
		// so it keeps the pose the IK reached rather than the animated one, then puts the bone
		// back.
		IKEffector ik = effectorType == FullBodyBipedEffector.LeftHand ? this.ik.solver.leftHandEffector : this.ik.solver.rightHandEffector;
		Vector3 savedPos = ik.bone.position;
		Quaternion savedRot = ik.bone.rotation;
		ik.bone.position = ik.position;
		ik.bone.rotation = ik.rotation;
		prop.transform.parent = null;
		ik.bone.position = savedPos ;
		ik.bone.rotation = savedRot;
		if (OutcastBridge.Instance)
		{
			prop.OnDetachFromActorHand (actor,true);
		}
	}
	void OnDropEvent( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		// curPropToDrop is cleared and the hands resume even when dropEnabled is false, so the
		// prop simply stays in the hand.
		if (dropEnabled)
		{
			DetachPropAtCurrentIKPos (curPropToDrop, effectorType);
			interactionObject.transform.parent = null;
		}
		ResumeAll ();
		curPropToDrop = null;
		curLeftBendWeight = curRightBendWeight = 0;
	}

	void OnDropStop( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		// Gives back the Drop interaction fetched in DropObject and tells the bridge the action
		// ended.
		InteractionManager.Instance.ReleaseInteraction( interactionObject, InteractionManager.InteractionType.Drop, actorType,effectorType == FullBodyBipedEffector.LeftHand ? 0 : 1 );
		curDropInteraction = null;

		if (OutcastBridge.Instance)
		{
			OutcastBridge.EndCurrentAction (actor.pOActor);
		}
	}

	////////////////////////////////////////////////
	//									 GIVE (same as drop + forced pickup of the target) 
	////////////////////////////////////////////////
	public InteractionObject GiveObject( Prop prop,  ActorInteractionSystem receptor,  int rightHand,GiveMode mode = GiveMode.GiveAndTake  )
	{
		// Unlike pickup and drop, this does not call Start. An inactive giver moves the prop
		// straight to the receiver's hand; two-hand props only log and return null. The give uses
		// a Drop-type interaction placed at the give pose.
		AbortRunningInteractions (rightHand);
		ComputeGivePosition (prop, receptor);

		if (!gameObject.activeSelf && actor)
		{
			actor.DetachPropFromHand (prop);
			receptor.GetComponent<Actor>().AttachPropToHand (prop, rightHand == 1);
			OutcastBridge.EndCurrentAction (actor.pOActor);
			return null;
		}

		if (twoHands)
		{
			UnityEngine.Debug.LogError( "Giving 2 hands Not Implemented" + prop.name + " giver=" + name + " taker=" + receptor.name );
			return null;
		}
		giveMode = mode;
		curPropToGive = prop;
		curReceptor = receptor;
		curGiveInteraction = InteractionManager.Instance.GetObjectInteraction (prop, InteractionManager.InteractionType.Drop, actorType, rightHand);
		curGiveInteraction.transform.position = dropPosition;
		curGiveInteraction.transform.rotation = dropRotation;

		StartInteractions (curGiveInteraction, rightHand);
		if (giveMode == GiveMode.GiveAndTake)
		{
			InteractionObject inter = curReceptor.PickupObject (curPropToGive, 0); // receptor always receives by left hand
			if (inter != null)
			{
				// The receiver's pickup interaction is moved to the give pose so both actors reach
				// for the same point.
				inter.transform.parent = null;
				inter.transform.position = dropPosition;
				inter.transform.rotation = dropRotation;
			}
		}
		return curGiveInteraction;
	}

	void OnGiveEvent( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		if (giveMode != GiveMode.PauseForEdit)
		{
			// Same bone swap as DetachPropAtCurrentIKPos, but ownership is not detached here; the
			// receiver's OnPickupEvent detaches it from the giver.
			IKEffector ik = effectorType == FullBodyBipedEffector.LeftHand ? this.ik.solver.leftHandEffector : this.ik.solver.rightHandEffector;
			Vector3 savedPos = ik.bone.position;
			Quaternion savedRot = ik.bone.rotation;
			ik.bone.position = ik.position;
			ik.bone.rotation = ik.rotation;
			
			Prop prop = ik.bone.GetComponentInChildren<Prop> ();
			if (prop)
			{
				prop.transform.parent = null;
			}
			ik.bone.position = savedPos;
			ik.bone.rotation = savedRot;
			// Makes LateUpdate hold the giver's hands until the prop has a parent again.
			givingReady = true;
			if (OutcastBridge.Instance)
			{
				OutcastBridge.EndCurrentAction (actor.pOActor);
			}
			if (giveMode == GiveMode.GiveThenTake)
			{
				InteractionObject inter = curReceptor.PickupObject (curPropToGive, 0); // receptor always receives by left hand
				if (inter != null)
				{
					inter.transform.parent = null;
					inter.transform.position = dropPosition;
					inter.transform.rotation = dropRotation;
				}
			}
			curLeftBendWeight = curRightBendWeight = 0;
		}
	}

	void OnGiveStop( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		// The give interaction was fetched as a Drop, so it is released as one.
		InteractionManager.Instance.ReleaseInteraction( interactionObject, InteractionManager.InteractionType.Drop, actorType, effectorType == FullBodyBipedEffector.LeftHand ? 0 : 1 );
		curGiveInteraction = null;	

		if (OutcastBridge.Instance)
		{
			OutcastBridge.EndCurrentAction (actor.pOActor);
		}
	}



	void ComputeGivePosition( Prop prop,  ActorInteractionSystem receptor  )
	{
		// Midpoint of the two actors; e.g. at (0,0,0) and (2,0,0) it is (1,0,0). The giver's own
		// give pivot is applied in the giver's frame; failing that, the receiver's pivot is
		// applied in that frame turned a half turn.
		dropPosition = (receptor.transform.position + transform.position) * 0.5f;
		Transform givePivot = null;
		if(prop.Handles)
		{
			givePivot = prop.Handles.GetGivePivot (actorType);
			if (givePivot)
			{
				dropRotation = transform.rotation * givePivot.localRotation;
				dropPosition += transform.rotation * givePivot.localPosition;
			}
			else
			{
				givePivot = prop.Handles.GetGivePivot (receptor.actorType);
				if (givePivot != null)
				{
					Quaternion r = Rotate180 * transform.rotation;
					dropRotation = r * givePivot.localRotation;
					dropPosition += r * givePivot.localPosition;
				}
			}

		}
		if (givePivot ==null )
		{
			// Without a give pivot the ground pivot's offset is added in the giver's frame and its
			// height removed again, so for an upright actor only the horizontal part of the offset
			// remains.
			dropRotation = transform.rotation;			
			dropPosition.y += giveHeight;
			Transform groundPivot = prop.Handles ? prop.Handles.GroundPivot : null;
			if(groundPivot)
			{
				dropPosition += dropRotation * groundPivot.localPosition;
				if (actorType == PropHandles.ActorType.Talan)
				{
					dropRotation = Rotate180 * dropRotation * groundPivot.localRotation;
				}
				else
				{
					dropRotation = dropRotation * groundPivot.localRotation;
				}
				dropPosition.y -= groundPivot.localPosition.y;
			}
		}
	}
	////////////////////////////////////////////////
	//									 GenericInteraction
	////////////////////////////////////////////////
	public InteractionObject StartGenericInteraction( GameObject go, int rightHand, bool dropObjectOnPause = false )
	{
		// Uses the first InteractionObject under go; when there is none, null is returned and
		// nothing running is aborted.
		curGenericInteraction = go.GetComponentInChildren<InteractionObject> ();
		if (curGenericInteraction == null)
		{
			return null;
		}
		this.dropObjectOnPause = dropObjectOnPause;
		AbortRunningInteractions (rightHand);
		StartInteractions ( curGenericInteraction, rightHand );
		return curGenericInteraction;
	}

	public void StopGenericInteraction()
	{
		// A paused interaction is resumed so it plays to its end; a running one is stopped. Both
		// calls act on every effector, not just the generic one.
		if (curGenericInteraction)
		{
			if (IsPaused ())
			{
				ResumeAll ();
			}
			else
			{
				StopAll ();
			}
		}
	}

	public void ResumeGenericInteraction()
	{
		if (curGenericInteraction)
		{
			ResumeAll ();
		}
	}

	void OnGenericStop( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		curGenericInteraction = null;	
	}

	void OnGenericPause( FullBodyBipedEffector effectorType, InteractionObject interactionObject )
	{
		// The prop is taken from the actor's hand that matches the pausing effector and left at
		// the pose the IK reached.
		if (dropObjectOnPause)
		{
			Prop prop =  effectorType == FullBodyBipedEffector.RightHand ? actor.RightHandProp : actor.LeftHandProp;
			if (prop)
			{	
				DetachPropAtCurrentIKPos (prop, effectorType);			
			}
		}
	}

	/////////////////////////////////////////////////////////////////
	//                              TOOLS
	/////////////////////////////////////////////////////////////////
	public  void	OnDetachProp(Prop prop, int rightHand)
	{
		// Clears hand posing after a prop leaves the hand; a two-hand carry also stops the
		// interaction and zeroes both effectors at once.
		if (twoHands)
		{			
			StopInteraction(rightHand == 1 ? FullBodyBipedEffector.RightHand : FullBodyBipedEffector.LeftHand);
			ResetEffectorWeight(ik.solver.leftHandEffector,false);
			ResetEffectorWeight(ik.solver.rightHandEffector,false);
			leftHandPoser.enabled = false;
			leftHandPoser.weight = 0;
			leftHandPoser.poseRoot = null;
			rightHandPoser.enabled = false;
			rightHandPoser.weight = 0;
			rightHandPoser.poseRoot = null;
		}
		else
		{
			HandPoser poser = rightHand == 1 ? rightHandPoser : leftHandPoser;
			if (poser)
			{
				poser.enabled = false;
				poser.weight = 0;
				poser.poseRoot = null;
			}
		}
	}
	/// <summary>
	/// Snaps the prop to its handle's local pose for this hand and poses the fingers on it;
	/// two-hand props are skipped because the carry blend places them.
	/// </summary>
	public void		OnAttachProp(Prop prop, int rightHand)
	{
		if (prop.Handles && prop.Handles.TwoHands)
		{
			return;
		}
		Transform objectHandle = prop.GetObjectHandle (actorType, rightHand);
		if (objectHandle)
		{
			prop.transform.localRotation = objectHandle.localRotation;
			prop.transform.localPosition = objectHandle.localPosition;
			HandPoser poser = rightHand == 1 ? rightHandPoser : leftHandPoser;
			
			if (poser)
			{
				poser.enabled = true;
				poser.weight = 1;
				poser.poseRoot = objectHandle;
			}
		}
	}

	/// <summary>
	/// Returns true only when both weights are already 0 (or the effector is null); otherwise moves
	/// them toward 0 by up to 1 per second and returns false, so it must be called each frame until
	/// it returns true.
	/// </summary>
	bool CheckEffectorWeight( IKEffector effector, bool log )
	{
		if (effector == null)
		{
			return true;
		}

		bool returnVal = true;
		if (effector.positionWeight != 0)
		{
			if (log)
			{
				
			}
			returnVal = false;
			effector.positionWeight = Mathf.MoveTowards(effector.positionWeight,0.0f,Time.deltaTime);
		}
		if(effector.rotationWeight != 0)
		{
			if (log)
			{
				
			}
			returnVal = false;
			effector.rotationWeight = Mathf.MoveTowards(effector.rotationWeight,0.0f,Time.deltaTime);
		}
		return returnVal;
	}

	/// <summary>
	/// Same test as CheckEffectorWeight but zeroes the weights at once; the result tells whether
	/// they were already zero.
	/// </summary>
	bool ResetEffectorWeight( IKEffector effector, bool log )
	{
		if (effector == null)
		{
			return true;
		}
		
		bool returnVal = true;
		if (effector.positionWeight != 0)
		{
			if (log)
			{
				
			}
			returnVal = false;
			effector.positionWeight = 0;
		}
		if(effector.rotationWeight != 0)
		{
			if (log)
			{
				
			}
			returnVal = false;
			effector.rotationWeight = 0;
		}
		return returnVal;
	}

	/// <summary>
	/// Stops the effector named by rightHand (1 right, any other value left) when a pickup, drop or
	/// give is still set, logging only if its prop is still pending. A two-hand interaction is
	/// stopped only while its pickup or drop is pending, so a finished carry is left holding.
	/// </summary>
	void AbortRunningInteractions( int rightHand )
	{
		if (curPickupInteraction)
		{
			if (curPropToPickup)
			{				
				UnityEngine.Debug.LogError( "Trying to interact while previous Pickup of " + curPropToPickup.name + " was already running for actor "+ name  );
			}
			StopInteraction (rightHand ==1 ? FullBodyBipedEffector.RightHand: FullBodyBipedEffector.LeftHand );
		}
		if (curDropInteraction)
		{
			if (curPropToDrop)
			{				
				UnityEngine.Debug.LogError( "Trying to interact while previous Drop of " + curPropToDrop.name + " was already running for actor "+ name  );
			}
			StopInteraction (rightHand ==1 ? FullBodyBipedEffector.RightHand: FullBodyBipedEffector.LeftHand );
		}
		if (curGiveInteraction)
		{
			if (curPropToGive)
			{				
				UnityEngine.Debug.LogError( "Trying to interact while previous Give of " + curPropToGive.name + " was already running for actor "+ name  );
			}
			StopInteraction (rightHand ==1 ? FullBodyBipedEffector.RightHand: FullBodyBipedEffector.LeftHand );
		}

		if (curPickup2HandsInteraction)
		{
			if (curPropToPickup || curPropToDrop)
			{
				UnityEngine.Debug.LogError( "Trying to interact while previous Pickup2Hands was already running for actor "+ name  );
				StopInteraction (rightHand ==1 ? FullBodyBipedEffector.RightHand: FullBodyBipedEffector.LeftHand );
			}
		}
	}

	/// <summary>
	/// Calls to these conditional methods are omitted unless the __NEVER_DEFINED__ symbol is
	/// defined.
	/// </summary>
	[Conditional("__NEVER_DEFINED__")]
	void Log(string msg)
	{
		UnityEngine.Debug.Log( OutcastBridge.frameCounter + "> " + msg);
	}

	[Conditional("__NEVER_DEFINED__")]
	void LogWarning(string msg)
	{
		UnityEngine.Debug.LogWarning( OutcastBridge.frameCounter + "> " + msg);
	}

	[Conditional("__NEVER_DEFINED__")]
	void LogError(string msg)
	{
		UnityEngine.Debug.LogError( OutcastBridge.frameCounter + "> " + msg );
	}

	[Conditional("__NEVER_DEFINED__")]
	void DebugCheckOwnerShip( Prop prop, int rightHand  )
	{
		if (actor && rightHand == 1)
		{
		}
	}

	public string GetTimeString()
	{
		// Left-hand progress times interaction length gives elapsed seconds, e.g. 0.5 of a
		// 2-second pickup shows 1; only the left hand is read, and the string stays empty when no
		// pickup or drop is set.
		string s = string.Empty;
		if (curPickupInteraction)
		{
			s += "\nPickup Time = " + GetProgress(FullBodyBipedEffector.LeftHand) * curPickupInteraction.length;
		}
		if (curDropInteraction)
		{
			s += "\nDrop Time = " + GetProgress(FullBodyBipedEffector.LeftHand) * curDropInteraction.length;
		}
		return s;
	}
}
