/*
 * Drives a cinematic camera alongside the cutter actor. On enable it registers itself as the
 * shared instance and finds its own camera and the camera on its first child. When cinematic
 * recording is on in the debug settings, it also saves the cutter's position, sends the
 * "cutter_invisible" command and switches off the cameraman's audio listener. Each late update
 * copies the field of view to the child camera and, while recording, moves the cutter above this
 * camera. On disable it puts back the saved position and the listener and sends the same command
 * again.
 */
using UnityEngine;

public class CinematicCamera : MonoBehaviour {
	public static CinematicCamera Instance;
    /// <summary>
    /// Cutter position saved in OnEnable while recording; OnDisable moves the cutter back here,
    /// undoing the per-frame moves made in LateUpdate.
    /// </summary>
    private Vector3 mCutterPsotionWhenEnabled;
    private Camera mCamera;
    private Camera mSkyCamera;

	private void OnEnable(){
        Instance = this;
        mCamera = GetComponent<Camera>();
        // Requires at least one child transform; the sky camera is read from the first child only.
        mSkyCamera = transform.GetChild(0).GetComponent<Camera>();

        if (DebugSettings.Instance.CinematicRecording)
        {
            if (Actor.Cutter != null)
            {
                mCutterPsotionWhenEnabled = Actor.Cutter.transform.position;
            }
            if (OutcastBridge.Instance != null) {
                OutcastBridge.CallCommand("cutter_invisible");
            }
            if (Cameraman.Instance != null)
            {
                // Switched off only in recording mode; OnDisable switches the same listener back
                // on.
                Cameraman.Instance.GetComponentInChildren<AudioListener>().enabled = false;
            }
        }
	}

	private void OnDisable(){
		Instance = null;
        if ( DebugSettings.Instance.CinematicRecording )
        {
            if ( Actor.Cutter != null )
            {
                Actor.Cutter.transform.position = mCutterPsotionWhenEnabled;
            }
            if ( OutcastBridge.Instance != null )
            {
                OutcastBridge.CallCommand("cutter_invisible");
            }
            if ( Cameraman.Instance != null )
            {
                Cameraman.Instance.GetComponentInChildren<AudioListener>().enabled = true;
            }
        }
	}

    void LateUpdate(){
        if ( mSkyCamera ){
            // Copied every frame so the sky camera zooms together with the main camera.
            mSkyCamera.fieldOfView = mCamera.fieldOfView;
        }
        
        // force cutter to be located at the position of the camera to allow fmod audio to be correct
        // this need to be done late since the cutter follow itself the position of the camera
        if ( DebugSettings.Instance.CinematicRecording && Actor.Cutter != null)
        {
            // Offset is 20 units straight up, e.g. a camera at (0, 5, 0) puts the cutter at (0,
            // 25, 0).
            Actor.Cutter.transform.position = this.transform.position + Vector3.up * 20.0f;
        }
    }
}
