/*
 * Shows and hides an object through its GEAnim in and out animations, timed in unscaled real time.
 * Setting MustBeVisible to true activates the object and plays MoveIn, while setting it to false
 * plays MoveOut and stores a deadline after which Update deactivates or destroys the object. A
 * second deadline restores the original scale once the in animation has finished.
 */
using UnityEngine;

public class InOutAnimation : MonoBehaviour
{
	public bool DeleteObjectAfterOutAnimation;
	GEAnim mGEAnim;
	bool mMustBeVisble;
	float mHideRequestTime, mShowRequestTime;

	float mDisapearanceEffectDuration, mApearanceEffectDuration;
	Vector3 mOriginalScale;

	public bool MustBeVisible
	{
		get { return mMustBeVisble; }
		set
		{
			bool oldValue = mMustBeVisble;
			mMustBeVisble = value;

			if (mGEAnim == null)
				mGEAnim = GetComponent<GEAnim>();

			if (!oldValue && mMustBeVisble)
			{
				gameObject.SetActive(true);
				mGEAnim.MoveIn();
				mHideRequestTime = 0;
				mShowRequestTime = Time.realtimeSinceStartup + mApearanceEffectDuration + 0.5f;
			}
			// Zero means no hide is pending, so a further hide request during a running one is
			// ignored.
			if (oldValue && !mMustBeVisble && mHideRequestTime == 0)
			{
				mGEAnim.MoveOut();
				mHideRequestTime = Time.realtimeSinceStartup + mDisapearanceEffectDuration;
				mShowRequestTime = 0;
			}
		}
	}

	void Awake()
	{
		if (mGEAnim == null)
			mGEAnim = GetComponent<GEAnim>();
		mDisapearanceEffectDuration = mGEAnim.m_ScaleOut.Time;
		mApearanceEffectDuration = mGEAnim.m_ScaleIn.Time;
		mOriginalScale = transform.localScale;
	}

	void Update()
	{
		if (mHideRequestTime != 0 && Time.realtimeSinceStartup > mHideRequestTime)
		{
			mHideRequestTime = 0;

			if (DeleteObjectAfterOutAnimation)
				Destroy(gameObject);
			else
				gameObject.SetActive(false);
		}

		if (mShowRequestTime != 0 && Time.realtimeSinceStartup > mShowRequestTime)
		{
			mShowRequestTime = 0;

			transform.localScale = mOriginalScale;
		}
	}

    private void OnDisable()
    {
		mMustBeVisble = false;
    }
}
