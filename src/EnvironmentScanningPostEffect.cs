using UnityEngine;

// The map-scan image effect on the camera: lerper (0..1) is how far the scan wave has gone.
public class EnvironmentScanningPostEffect : MonoBehaviour
{
	[Range(0f, 1f)]
	public float lerper;
}
