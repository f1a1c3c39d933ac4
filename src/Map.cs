/*
 * Draws a mini-map and a full-screen map through the Cameraman's MapCamera into render textures
 * shown by two RawImages. While its world id differs from OutcastBridge's, LateUpdate loads that
 * world's map material asynchronously. While the map is visible it places the camera each frame,
 * retries deferred show requests, and swaps the mini-map for a scanning text. Show defers
 * appearing for 0.5 s after a camera state change or pie menu hide, and SwitchToFullscreen
 * retargets the camera to the full-screen texture. Marker adds and removes are queued and merged
 * by a coroutine that updates one marker per frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Map : MonoBehaviour
{
	/// <summary>
	/// The map quad is SizePerWorld pixels times 0.25 m, so 1024 px maps to 256 m. The y scale is
	/// negated.
	/// </summary>
	private const float MetersPerPixels = 0.25f;

	/// <summary>
	/// The mini-map texture is a square with a side of 40% of screen height, so a 1080 px screen
	/// gives 432 × 432.
	/// </summary>
	private const float NormalizedMiniMapHeight = 0.4f;

	private const float MinimumTimeBetweenShowAndCameraStateChanges = 0.5f;

	/// <summary>
	/// Indexed by the world id cast to int, as are SizePerWorld and PositionPerWorld.
	/// </summary>
	private static string[] MapNames = new string[8] { string.Empty, "ShamazaarMap", "OkasankaarMap", "MotazaarMap", "TalanzaarMap", "OkaarMap", "RanzaarMap", "RanzaarMap" };

	public static Map Instance;

	public InOutAnimation MiniMapInOutAnimation;

	public InOutAnimation FullScreenMapInOutAnimation;

	public RawImage MiniMapRawImage;

	public RawImage FullScreenMapRawImage;

	public RenderTexture MiniMapRenderTexture;

	public RenderTexture FullMapRenderTexture;

	public Text ScanningText;

	public Vector2[] SizePerWorld;

	public Vector3[] PositionPerWorld;

	public float MiniMapCameraYOffset;

	public float FullScreenMapCameraYOffset;

	public float FullScreenMapCameraXAngle;

	public float FullScreenCameraDistanceFromTarget;

	[HideInInspector]
	public bool IsVisible;

	[HideInInspector]
	public bool FullScreen;

	/// <summary>
	/// 0 means no pending request; otherwise it holds the time a Show call was deferred.
	/// </summary>
	private float mDifferedShowRequestTime;

	/// <summary>
	/// Callers add and remove through these queues because the coroutine may be partway through a
	/// foreach over ExtendedMapMarkers, and changing a List during enumeration throws.
	/// </summary>
	[HideInInspector]
	public List<ExtendedMapMarker> ExtendedMapMarkersToAdd;

	[HideInInspector]
	public List<ExtendedMapMarker> ExtendedMapMarkersToRemove;

	[HideInInspector]
	public List<ExtendedMapMarker> ExtendedMapMarkers;

	/// <summary>
	/// Updated only when the material load completes, so LateUpdate keeps calling
	/// WorldDependentSetup each frame until then.
	/// </summary>
	private OutcastBridge.WorldId mCurrentWorldId;

	private ResourceRequest mLoadMapRequest;

	public bool FullScreenMapVisible
	{
		get
		{
			if (IsVisible)
			{
				return FullScreen;
			}
			return false;
		}
	}

	private void Awake()
	{
		Instance = this;
		ExtendedMapMarkers = new List<ExtendedMapMarker>();
		ExtendedMapMarkersToAdd = new List<ExtendedMapMarker>();
		ExtendedMapMarkersToRemove = new List<ExtendedMapMarker>();
	}

	private void Start()
	{
		StartCoroutine("DilutedExtendedMapMarkersUpdate");
	}

	/// <summary>
	/// Works in two phases across frames: the first call starts LoadAsync, and later calls poll
	/// isDone before applying the material, scale and position and recording the world id.
	/// </summary>
	private void WorldDependentSetup()
	{
		if (mLoadMapRequest != null)
		{
			if (mLoadMapRequest.isDone)
			{
				mCurrentWorldId = OutcastBridge.Instance.worldId;
				GetComponent<MeshRenderer>().material = mLoadMapRequest.asset as Material;
				base.transform.localScale = new Vector3(SizePerWorld[(int)mCurrentWorldId].x * MetersPerPixels, (0f - SizePerWorld[(int)mCurrentWorldId].y) * MetersPerPixels, 1f);
				base.transform.position = PositionPerWorld[(int)mCurrentWorldId];
				mLoadMapRequest = null;
			}
		}
		else
		{
			mLoadMapRequest = Resources.LoadAsync<Material>("Maps/" + MapNames[(int)OutcastBridge.Instance.worldId]);
		}
	}

	private void TextureSetup()
	{
		// Both textures are recreated, with a 16-bit depth buffer, only when the screen size
		// changes. The old ones are released first and the RawImages are repointed.
		if (FullMapRenderTexture == null || FullMapRenderTexture.width != Screen.width || FullMapRenderTexture.height != Screen.height)
		{
			if (FullMapRenderTexture != null)
			{
				FullMapRenderTexture.Release();
			}
			if (MiniMapRenderTexture != null)
			{
				MiniMapRenderTexture.Release();
			}
			FullMapRenderTexture = new RenderTexture(Screen.width, Screen.height, 16);
			MiniMapRenderTexture = new RenderTexture((int)(Screen.height * NormalizedMiniMapHeight), (int)(Screen.height * NormalizedMiniMapHeight), 16);
			MiniMapRawImage.texture = MiniMapRenderTexture;
			FullScreenMapRawImage.texture = FullMapRenderTexture;
		}
	}

	private void LateUpdate()
	{
		if (Cameraman.Instance == null || Actor.Cutter == null)
		{
			return;
		}
		if (mCurrentWorldId != OutcastBridge.Instance.worldId)
		{
			WorldDependentSetup();
		}
		if (IsVisible)
		{
			if (FullScreen)
			{
				// Full-screen mode pitches by FullScreenMapCameraXAngle and takes the main
				// camera's yaw. It sits at a fixed distance from the player toward the main
				// camera, at the player's height plus an offset.
				Cameraman.Instance.MapCamera.transform.eulerAngles = new Vector3(FullScreenMapCameraXAngle, Cameraman.Instance.transform.eulerAngles.y, 0f);
				Vector3 mapCameraPosition = Actor.Cutter.FilteredPhysicsPosition + (Cameraman.Instance.Camera.transform.position - Actor.Cutter.FilteredPhysicsPosition).normalized * FullScreenCameraDistanceFromTarget;
				mapCameraPosition.y = Actor.Cutter.FilteredPhysicsPosition.y + FullScreenMapCameraYOffset;
				Cameraman.Instance.MapCamera.transform.position = mapCameraPosition;
			}
			else
			{
				// Angles are wrapped to -180..180 before the 60° extra tilt, so a pitch of 350
				// becomes -10 and then 50.
				Vector3 eulerAngles = Cameraman.Instance.transform.eulerAngles;
				if (eulerAngles.x > 180f)
				{
					eulerAngles.x -= 360f;
				}
				eulerAngles.x += 60f;
				if (eulerAngles.y > 180f)
				{
					eulerAngles.y -= 360f;
				}
				eulerAngles.z = 0f;
				Cameraman.Instance.MapCamera.transform.eulerAngles = eulerAngles;
				Cameraman.Instance.MapCamera.transform.localPosition = new Vector3(0f, 0f - Actor.Cutter.FilteredPhysicsPosition.y + MiniMapCameraYOffset, -30f);
			}
		}
		// A deferred Show is retried after 0.5 s without force, so it may be deferred again if
		// still blocked.
		if (mDifferedShowRequestTime != 0f && Time.time - mDifferedShowRequestTime > 0.5f)
		{
			mDifferedShowRequestTime = 0f;
			Show(visible: true, scanning: false);
		}
		// The scanning text replaces the mini-map image only when MapScanLerperTarget is exactly 1
		// outside full-screen. It is toggled only on change.
		bool scanning = Cameraman.Instance.MapScanLerperTarget == 1f && !FullScreen;
		if (ScanningText.gameObject.activeSelf != scanning)
		{
			ScanningText.gameObject.SetActive(scanning);
			MiniMapRawImage.gameObject.SetActive(!scanning);
		}
	}

	/// <summary>
	/// force skips the 0.5 s guard against camera state changes and pie menu hides.
	/// </summary>
	public void Show(bool visible, bool scanning, bool force = false)
	{
		if (visible)
		{
			if (!force && (Time.time - Cameraman.Instance.LastStateChangeTime < MinimumTimeBetweenShowAndCameraStateChanges || Time.time - PieMenu.Instance.LastHideTime < 0.5f))
			{
				mDifferedShowRequestTime = Time.time;
				return;
			}
			FullScreen = false;
			TextureSetup();
			MiniMapInOutAnimation.gameObject.SetActive(false);
			FullScreenMapInOutAnimation.gameObject.SetActive(false);
			if (scanning)
			{
				Cameraman.Instance.StartMapScanningEffect();
			}
		}
		else
		{
			mDifferedShowRequestTime = 0f;
			FullScreen = false;
			DesactivateAllExtendedMarkers();
		}
		// Showing or hiding always ends in mini-map mode with the mini-map texture as the camera
		// target.
		MiniMapInOutAnimation.MustBeVisible = visible;
		FullScreenMapInOutAnimation.MustBeVisible = false;
		Cameraman.Instance.MapCamera.targetTexture = MiniMapRenderTexture;
		Cameraman.Instance.MapCamera.gameObject.SetActive(visible);
		// The click sound plays only when visibility actually changes.
		if (IsVisible != visible)
		{
			GUIManager.Instance.PlayClickSound();
		}
		IsVisible = visible;
	}

	public void SwitchToFullscreen()
	{
		FullScreen = true;
		TextureSetup();
		MiniMapInOutAnimation.MustBeVisible = false;
		FullScreenMapInOutAnimation.MustBeVisible = true;
		DesactivateAllExtendedMarkers();
		if (Cameraman.Instance)
		{
			Cameraman.Instance.MapCamera.targetTexture = FullMapRenderTexture;
		}
		GUIManager.Instance.PlayClickSound();
	}

	/// <summary>
	/// Each cycle applies queued adds, then removes, then visits one marker per frame.
	/// DilutedUpdate runs only while the full-screen map is visible, so a cycle over N markers
	/// takes N + 1 frames.
	/// </summary>
	private IEnumerator DilutedExtendedMapMarkersUpdate()
	{
		while (true)
		{
			foreach (ExtendedMapMarker extendedMapMarker in ExtendedMapMarkersToAdd)
			{
				ExtendedMapMarkers.Add(extendedMapMarker);
			}
			foreach (ExtendedMapMarker extendedMapMarker in ExtendedMapMarkersToRemove)
			{
				ExtendedMapMarkers.Remove(extendedMapMarker);
			}
			ExtendedMapMarkersToAdd.Clear();
			ExtendedMapMarkersToRemove.Clear();
			foreach (ExtendedMapMarker extendedMapMarker in ExtendedMapMarkers)
			{
				if (FullScreenMapVisible && extendedMapMarker != null)
				{
					extendedMapMarker.DilutedUpdate();
				}
				yield return 0;
			}
			yield return 0;
		}
	}

	private void DesactivateAllExtendedMarkers()
	{
		foreach (ExtendedMapMarker extendedMapMarker in ExtendedMapMarkers)
		{
			if (extendedMapMarker != null)
			{
				extendedMapMarker.gameObject.SetActive(false);
			}
		}
	}
}
