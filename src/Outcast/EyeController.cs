/*
 * Drives a character's eye blinking through an animator layer and optional random eye glances.
 * initData runs from Awake, Start and OnValidate. It finds the L_Eye/R_Eye children of head when
 * the eyes are unassigned, and caches the Animator and Actor. In LateUpdate, blinking is a timer
 * that counts down a random gap, sets the blink trigger, then counts up to blinkSpeed and resets
 * it. When the character is not facing the camera closely, the blink layer weight is zeroed and
 * the rest of the update is skipped, unless a blink is in progress or the actor is in a dialog or
 * cinematic.
 */
using UnityEngine;

namespace Outcast
{
	public class EyeController : MonoBehaviour
	{
		public Transform head;
		public Transform leftEye;
		public Transform rightEye;

		Animator animator;
		Actor actor;
		int blinkTrigger;
		float blinkTimer;
		public float blinkSpeed = 0.14f;
		public float minimumBlinkGap = 1f;
		public float maximumBlinkGap = 4f;

		public bool blinkingEnabled;

		bool blinking;
		int blinkLayer;

		public bool randomLookingEnabled;

		float lookTimer;
		Vector3 leftPosition;
		Vector3 rightPosition;

		Quaternion leftRotation;
		Quaternion rightRotation;

		Quaternion randomAngle;

        public Vector2 eyeRotationRangeX = new Vector2(-10f, 10f);
		public Vector2 eyeRotationRangeY = new Vector2(-6f, 4f);
        public float eyeTurnSpeed = 18f;
		public float minimumChangeDirectionGap = 0.5f;
		public float maximumChangeDirectionGap = 2f;

		/// <summary>
		/// 400 is 20 units squared.
		/// </summary>
		private const float MinSquaredDistEnabled = 400f;

		void Awake()
		{
			initData();
			if (leftEye != null && rightEye != null)
			{
				leftPosition = leftEye.localPosition;
				rightPosition = rightEye.localPosition;
			}
		}

		void Start ()
		{
			initData();
		}

		private void initData()
		{
			if (head != null)
			{
				if (leftEye == null)
				{
					leftEye = head.Find("L_Eye");	
				}
				if (rightEye == null)
				{
					rightEye = head.Find("R_Eye");
				}
			}

			animator = GetComponent<Animator> ();
			
			blinkTrigger = Animator.StringToHash("EyeBlink");

			actor = GetComponent<Actor>();
		}

		public void startBlinking()
		{
			blinking = true;
			blinkTimer = 0;
		}
	
		void LateUpdate ()
		{
			if (!UnityEngine.Camera.main)
			{
				return;
			}

			// The layer index is cached, with 0 treated as not yet looked up.
			if (blinkLayer == 0)
			{
				blinkLayer = animator.GetLayerIndex ("EyeBlink");
			}

			if (!blinking)
			{
				// The skip applies when there is no head, when the character does not face the
				// camera (dot of forwards ≥ 0), or when the camera is at least 20 units away. At
				// 25 units, 625 ≥ 400, so the layer is zeroed unless the actor is in a dialog or
				// cinematic.
				if (!head
					|| !(Vector3.Dot(transform.forward, UnityEngine.Camera.main.transform.forward) < 0)
					|| !(Vector3.SqrMagnitude(UnityEngine.Camera.main.transform.position - transform.position) < MinSquaredDistEnabled))
				{
					if (!actor.IsInDialog && !actor.IsInCinematic)
					{
						if (animator.GetLayerWeight (blinkLayer) != 0.0f)
						{
							animator.SetLayerWeight (blinkLayer, 0.0f);
						}
						return;
					}
				}
			}

			if (blinkingEnabled)
			{
				if (animator.GetLayerWeight (blinkLayer) != 1.0f)
				{
					animator.SetLayerWeight (blinkLayer, 1.0f);
				}
			
				if (blinking)
				{
					blinkTimer += Time.deltaTime;

					// The trigger is held for about blinkSpeed seconds (0.14 by default), then
					// reset, and the next gap is drawn between 1 and 4 seconds.
					if (blinkTimer > blinkSpeed)
					{
						animator.ResetTrigger (blinkTrigger);

						blinking = false;
						blinkTimer = UnityEngine.Random.Range (minimumBlinkGap, maximumBlinkGap);
					}
				}
				else
				{
					if (blinkTimer <= 0)
					{
						animator.SetTrigger (blinkTrigger);
		
						blinking = true;
						blinkTimer = 0;
					}
					else
					{
						blinkTimer -= Time.deltaTime;
					}
				}
			}

			if (randomLookingEnabled)
			{
				if (leftEye != null && rightEye != null)
				{
					if (lookTimer <= 0)
					{
						lookTimer = UnityEngine.Random.Range(minimumChangeDirectionGap, maximumChangeDirectionGap);

						// The first range sets the local X angle and the second sets the local Z
						// angle.
						randomAngle = Quaternion.Euler (UnityEngine.Random.Range(eyeRotationRangeX.x, eyeRotationRangeX.y), 0, UnityEngine.Random.Range(eyeRotationRangeY.x, eyeRotationRangeY.y));
					}
					else
					{
						lookTimer -= Time.deltaTime;
					}

					// Each frame lerps from the last applied rotation with t = deltaTime × 18. At
					// 60 fps t ≈ 0.3, so about 30% of the remaining angle closes per frame.
					// Quaternion.Lerp clamps t to 1, so at 18 fps or slower the eyes snap straight
					// to the target.
					leftEye.localRotation = Quaternion.Lerp(leftRotation, randomAngle, Time.deltaTime * eyeTurnSpeed);
					rightEye.localRotation = Quaternion.Lerp(rightRotation, randomAngle, Time.deltaTime * eyeTurnSpeed);
					
					leftRotation = leftEye.localRotation;
					rightRotation = rightEye.localRotation;
				}
			}
		}

		void OnValidate() {
			initData();
		}
	}
}
