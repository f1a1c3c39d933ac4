/*
 * Sets this HUD element's horizontal position late in each frame, blending the configured X values
 * by the camera's close-up weights and scaling them from a 1920-wide layout.
 */
using UnityEngine;

public class HUDFollowPlayer : MonoBehaviour
{
    public float Y;
    public float XDefault;
    public float XAiming;
    public float XIndoor;
    public float XNearObstacle;

    void LateUpdate()
	{
        if (Cameraman.Instance == null)
            return;

        float xIndoor = Mathf.Lerp(XIndoor, XAiming, Cameraman.Instance.FrameCoherentAimingCloseupWeight * (1.0f - Cameraman.Instance.FrameCoherentIndoorCloseupWeight));
        float xObstacle = Mathf.Lerp(xIndoor, XNearObstacle, Cameraman.Instance.FrameCoherentSafeCloseupWeight);

        float x = Mathf.Lerp(XDefault, xObstacle, Cameraman.Instance.FrameCoherentCloseUpWeight);
        (transform as RectTransform).anchoredPosition = new Vector2(x / 1920.0f * GUIManager.Instance.ReferenceResolution.x, Y);
	}
}
