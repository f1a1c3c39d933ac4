/*
 * Slides the compass strip sideways with the camera's yaw: one full turn moves it ContentWidth
 * units, so a yaw of 90 gives -(0.25 * 320) - 12 = -92.
 */
using UnityEngine;

public class Compas : MonoBehaviour
{
    private const float ContentWidth = 320f;
	private const float ContentOffset = 12f;
	
	public RectTransform Content;
	
	private void Update ()
    {
		Content.anchoredPosition = new Vector3(- (Cameraman.Instance.Camera.transform.eulerAngles.y / 360f) * ContentWidth - ContentOffset, 0f, 0f);
	}
}
