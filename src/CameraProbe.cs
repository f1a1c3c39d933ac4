/*
 * Keeps a camera probe at its cached parent-local offset, or at the raycast hit point when
 * Cameraman.RayCastFromTarget reports a hit for that offset. Start caches the offset and its
 * distances, and Update records how far the probe was pulled. Score and GetRefinedLocalPosition
 * read those values, so they depend on Start and Update having run.
 */
using UnityEngine;

public class CameraProbe : MonoBehaviour
{
	private const float ScorePenalityForDistanceFromNonCollidingPosition = 5.0f;
	private const float ScorePreferenceForVerticalMoves = 1.25f;
	private const float SubProbesPerMeters = 2.0f;	

	private Vector3 mNonCollidingLocalPosition;
	private bool mIsCentral = false;

	[HideInInspector] public float DistanceFromIdealPosition;
	[HideInInspector] public float DistanceFromIdealPositionForScore;
	[HideInInspector] public float DistanceFromNonCollidingPosition;
	[HideInInspector] public Vector3 DirectionFromIdealPosition;
	[HideInInspector] public bool IsCurrent = false;
	
	public float Score
	{
		get 
		{
			float PreferredModeMultiplier = 1f;

			if (
				mIsCentral && InputControler.Instance.PlayerWantToRotateCamera
				|| IsCurrent && !InputControler.Instance.PlayerWantToMove
			 )
			{					
				PreferredModeMultiplier = (mIsCentral) ? 2f : 1.5f;
			}

			// For example, an ideal distance of 2 with a pull of 0.4 gives 1 / (2 + 0.4 * 5) =
			// 0.25. A central probe that is never pulled has a zero denominator, so its float
			// score is infinity.
			return PreferredModeMultiplier / (DistanceFromIdealPositionForScore + DistanceFromNonCollidingPosition * ScorePenalityForDistanceFromNonCollidingPosition);
		}
	}
	
	void Start()
	{
		mNonCollidingLocalPosition = transform.localPosition;

		DirectionFromIdealPosition = mNonCollidingLocalPosition.normalized;
		DistanceFromIdealPosition = mNonCollidingLocalPosition.magnitude;

		Vector3 tmp = mNonCollidingLocalPosition;
		// Shrinking the vertical part makes height cost less: an offset of (0, 2.5, 0) scores as
		// 2.
		tmp.y /= ScorePreferenceForVerticalMoves;
		DistanceFromIdealPositionForScore = tmp.magnitude;

		mIsCentral = transform.localPosition == Vector3.zero;
	}

	// Update is called once per frame
	void Update ()
	{
		if (Actor.Cutter == null)
			return;

		RaycastHit hit;
		if (Cameraman.RayCastFromTarget(transform.parent.TransformPoint(mNonCollidingLocalPosition), out hit))
		{
			transform.position = hit.point;
		}
		else
		{
			transform.localPosition = mNonCollidingLocalPosition;
		}

		DistanceFromNonCollidingPosition = (mNonCollidingLocalPosition - transform.localPosition).magnitude;
	}

	public Vector3 GetRefinedLocalPosition()
	{
		// This is two steps per meter, truncated: an offset of 3.3 gives 6 steps along the line
		// from the parent origin to the offset.
		int NbProbes = (int)(DistanceFromIdealPosition * SubProbesPerMeters);		
		
		if (NbProbes > 0 && DistanceFromNonCollidingPosition == 0f)
		{
			Vector3 probe = Vector3.zero;
			Vector3 increment = mNonCollidingLocalPosition / (float)NbProbes;

			int remainingValid = 0;
			for (int i = 0 ; i < NbProbes ; ++i)
			{
				probe += increment;
				Vector3 worldPosition = transform.parent.TransformPoint(probe);
				Vector3 dir = worldPosition - Cameraman.Instance.TargetFiltered;
				
				RaycastHit hit;
				if (!Cameraman.RayCastFromTarget(transform.parent.TransformPoint(probe), out hit))
				{
					// The result is the third step with no hit, or the last step if it has none.
					// Otherwise the current position is returned.
					if (++remainingValid == 3 || i == NbProbes - 1)
						return probe;
				}
			}
		}

		return transform.localPosition;
	}
}
