/*
 * Free-flying camera driven by InputControler axes and, on touch screens, by two virtual sticks
 * split at x = 512 pixels. Awake registers the instance and disables the component, so it runs
 * only after other code enables it. OnEnable or Start saves the camera's field of view and near
 * clip plane, and OnDisable restores them. Each Update turns input into rotation, movement and
 * zoom scaled by frame time. When an OutcastBridge exists, Update also handles the stats and
 * screenshot buttons and sends the camera pose to the bridge unless pauseGame is set.
 */
using UnityEngine;

public class FlyCameraController : MonoBehaviour {
	public static FlyCameraController Instance;

	public float speed = 5.0f;
	public float strafeSpeed = 3.0f;
    public float rotationSpeed = 100.0f;
    public float pitchSpeed = 50.0f;
	public float zoomSpeed = 15.0f;
	public float nearClipPlane = 0.1f;
	public float minFov = 15.0f;
	public float maxFov = 65.0f;
	/// <summary>
	/// Scale factor passed to Application.CaptureScreenshot for the HD shot, which renders at that
	/// many times the screen resolution.
	/// </summary>
	public int superSize = 4;
	/// <summary>
	/// When true, Update stops sending the camera pose to OutcastBridge.
	/// </summary>
	public bool pauseGame = false;

	private Camera cam;
	/// <summary>
	/// startPos0 is the origin of the right-hand rotation stick and startPos1 of the left-hand
	/// movement stick; each ready flag is set on Began and cleared on any other unmatched phase.
	/// </summary>
	private Vector2 startPos0;
	private Vector2 startPos1;
	private bool ready0 = false, ready1 = false;
	private float savedFieldOfView, savedNearClipPlane;
	private int screenShotNumber = 0;

	private void Awake(){
		Instance = this;
		// Starts disabled, so Start, Update and OnEnable's save run only once something sets
		// enabled to true.
		enabled = false;
	}
	
	private void Start () {
		Input.multiTouchEnabled = true;	
		startPos0 = startPos1 = new Vector2 (0, 0 );
		cam = GetComponent<Camera>();
        if ( cam )
        {
            savedNearClipPlane = cam.nearClipPlane;
            // Needed on the first enable: OnEnable runs before Start while cam is still null, so
            // the original values are saved here instead.
            savedFieldOfView = cam.fieldOfView;
        }
	}
	
	private void Update () {
		float moveY = - InputControler.Instance.GetAxis(InputControler.AxisId.FlyCamForward) * speed;
		float moveX = InputControler.Instance.GetAxis(InputControler.AxisId.FlyCamStrafe) * strafeSpeed;
		// Vertical movement uses 30% of strafeSpeed, e.g. 3 gives 0.9 units per second at full
		// axis.
		float moveZ = InputControler.Instance.GetAxis(InputControler.AxisId.FlyCamStrafeUpDown) * strafeSpeed * 0.3f;
		float rotateX = InputControler.Instance.GetAxis(InputControler.AxisId.FlyCamPitch) * pitchSpeed;
		float rotateY = InputControler.Instance.GetAxis(InputControler.AxisId.FlyCamRotation) * rotationSpeed;
		float zoom = zoomSpeed * ( InputControler.Instance.GetAxis(InputControler.AxisId.FlyCamZoomIn) - InputControler.Instance.GetAxis(InputControler.AxisId.FlyCamZoomOut) );
        // Fast mode multiplies only movement by 10, not rotation or zoom.
        float timeMultiplier = InputControler.Instance.GetButton(InputControler.ButtonId.FlyCamFast) ? 10.0f : 1.0f;


		if(Input.touchCount > 0) {
			for (int i = 0 ; i < Input.touchCount ; i ++) {
				Touch touch = Input.GetTouch(i);
				// Touch values replace the axis values for that frame; if several touches land on
				// the same side, the last one processed wins.
				if ( touch.position.x  > 512)
				{
					if (ready0 && (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary))
					{
						// Offset from the touch origin is divided by 100 and clamped to [-1, 1];
						// e.g. a 50-pixel drag right gives 0.5 * 100 / 4 = 12.5 degrees per second
						// with the defaults.
						rotateY = Mathf.Clamp( (touch.position.x - startPos0.x) / 100.0f, -1.0f, 1.0f) * rotationSpeed/4;
						rotateX = Mathf.Clamp( (touch.position.y - startPos0.y) / 100.0f, -1.0f, 1.0f) * pitchSpeed/4;
						
					}
					else if ( touch.phase == TouchPhase.Began)
					{
						startPos0 = touch.position;
						ready0 = true;
					}
					else {
						// Ended or cancelled touches reset the stick, so the next Began sets a new
						// origin.
						ready0 = false;
					}
				}
				else {
					
					if (ready1 && (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)) 
					{
						// A 200-pixel drag clamps to 1, giving speed / 5 = 1 unit per second with
						// the defaults, before the fast multiplier.
						moveY = Mathf.Clamp( (touch.position.y - startPos1.y) / 100.0f, -1.0f, 1.0f) * speed / 5.0f;
						moveX = Mathf.Clamp( (touch.position.x - startPos1.x) / 100.0f, -1.0f, 1.0f) * strafeSpeed/5.0f;
					}
					else if ( touch.phase == TouchPhase.Began)
					{

						startPos1 = touch.position;
						ready1 = true;
					}
					else {
						ready1 = false;
					}
				}
			}
		}

		moveY *= Time.deltaTime * timeMultiplier;
		moveX *= Time.deltaTime * timeMultiplier;
        moveZ *= Time.deltaTime * timeMultiplier;
        // Rotation and zoom are scaled by frame time only, so they are framerate-independent but
        // unaffected by fast mode.
        rotateX *= Time.deltaTime;
        rotateY *= Time.deltaTime;
		zoom *= Time.deltaTime;
		// Pitch is around the local right axis and yaw around world up, so no roll builds up;
		// Translate moves in local space after the pitch, with moveX as strafe, moveZ as up and
		// moveY as forward.
		transform.Rotate(Vector3.right, rotateX, Space.Self);
        transform.Translate( moveX, moveZ, moveY );
		transform.Rotate(Vector3.up, rotateY, Space.World );
		cam.fieldOfView = Mathf.Clamp( cam.fieldOfView + zoom, minFov, maxFov );
		// Reapplied every frame, so a change to nearClipPlane while flying takes effect on the
		// next frame.
		cam.nearClipPlane = nearClipPlane;
		if ( OutcastBridge.Instance ){
            // If the bridge is disabled, pressing stats enables it, and the same press also
            // toggles the stats further down.
            if ( OutcastBridge.Instance.enabled == false && InputControler.Instance.GetButtonDown(InputControler.ButtonId.FlyCamStats) )
            {
                OutcastBridge.Instance.enabled = true;
            }
            if (InputControler.Instance.GetButtonDown(InputControler.ButtonId.FlyCamScreenshot))
            {
                // Both screenshot kinds share one counter, e.g. screenshot_0.png then
                // screenshotH_1.png.
                Application.CaptureScreenshot("screenshot_" + screenShotNumber + ".png");
                screenShotNumber++;
            }
            if (InputControler.Instance.GetButtonDown(InputControler.ButtonId.FlyCamScreenshotHD))
            {
                Application.CaptureScreenshot("screenshotH_" + screenShotNumber + ".png", superSize);
                screenShotNumber++;
            }
            if (InputControler.Instance.GetButtonDown(InputControler.ButtonId.FlyCamStats))
            {
		        OutcastBridge.Instance.ToggleStats();
            }
            if ( !pauseGame ) {
			    // The pose goes to the bridge with enable = 1 every frame; OnDisable sends a final
			    // pose with enable = 0.
			    OutcastBridge.FlyCameraInfo fci = new OutcastBridge.FlyCameraInfo();
                fci.enable = 1;
			    fci.position = cam.transform.position;
			    fci.rotation = cam.transform.rotation;
			    OutcastBridge.UpdateFlyCamera( ref fci );
            }
		}
	}

	void OnEnable(){
        if( cam ){
		    savedFieldOfView = cam.fieldOfView;
		    savedNearClipPlane = cam.nearClipPlane;
		    cam.nearClipPlane = nearClipPlane;
        }
	}


	void OnDisable(){
        if ( cam ){
		    // Restores the values saved in Start or OnEnable.
		    cam.nearClipPlane = savedNearClipPlane;
		    cam.fieldOfView = savedFieldOfView;
		    if ( OutcastBridge.Instance ){
			    OutcastBridge.FlyCameraInfo  fci = new OutcastBridge.FlyCameraInfo();
                fci.enable = 0;
                fci.position = cam.transform.position;
			    fci.rotation = cam.transform.rotation;
			    OutcastBridge.UpdateFlyCamera( ref fci );
		    }
        }
	}
}
