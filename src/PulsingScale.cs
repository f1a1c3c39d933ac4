/*
 * Pulses the object's x and y scale between 1.0 and 1.1 on a sine wave, with the phase advancing
 * 30 radians per second.
 */
using UnityEngine;

public class PulsingScale : MonoBehaviour
{
	private const float RotationSpeed = 30.0f;
	
	void OnEnable()
	{
		mRotation = 0.0f;
	}

	void Update()
	{
		mRotation += RotationSpeed * Time.deltaTime;
		
		transform.localScale = new Vector3(1.05f + 0.05f * Mathf.Sin(mRotation), 1.05f + 0.05f * Mathf.Sin(mRotation), 1.0f);
	}
	
	private float mRotation;
}
