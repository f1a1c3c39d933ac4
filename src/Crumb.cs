/*
 * Shrinks the crumb by 0.3 scale units per second while it moves, until its x scale is no longer
 * above 0.1.
 */
using UnityEngine;

public class Crumb : Prop
{
    private Vector3  mPreviousCrumbPosition;

    private void Update()
    {
        if (mPreviousCrumbPosition != transform.position)
        {
            if (transform.localScale.x > 0.1f)
            {
                mPreviousCrumbPosition = transform.position;
                transform.localScale -= Vector3.one * Time.deltaTime * 0.3f;
            }
        }
    }
}
