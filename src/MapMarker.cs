/*
 * Shows a billboard marker on the map camera's view. Start reparents every marker under one shared
 * root, created lazily under the GUIManager. Non-player markers start at zero scale. Update
 * destroys the marker once its target transform or the Cameraman is gone. It faces the map camera
 * and sits above the target. The player marker takes a fixed size per map mode, and other markers
 * scale in or out over 0.3 s as their target actor becomes active or inactive.
 */
using UnityEngine;

public class MapMarker : MonoBehaviour
{
	public enum Types
	{
		Player,
		WateEssence,
		WindEssence,
		FireEssence,
		EarthEssence,
		Grey,
		Green
	}

	private const float MiniMapScale = 6f;

	private const float FullScreenMapScale = 10f;

	private const float TransitionTime = 0.3f;

	[HideInInspector]
	public Transform TargetTransform;

	[HideInInspector]
	public Actor TargetActor;

	private Types mType;

	private bool mWasTargetActive;

	private bool mIsDisapearing;

	private float mLastStateChangeTime;

	/// <summary>
	/// Shared by every marker and created by the first one to start.
	/// </summary>
	private static Transform Root;

	/// <summary>
	/// The setter assigns the renderer's material from GUIManager for the chosen type. Start reads
	/// Type, so it should be set before then.
	/// </summary>
	public Types Type
	{
		get
		{
			return mType;
		}
		set
		{
			mType = value;
			switch (mType)
			{
			case Types.Player:
				GetComponent<Renderer>().material = GUIManager.Instance.PlayerMarkerMaterial;
				break;
			case Types.WateEssence:
				GetComponent<Renderer>().material = GUIManager.Instance.BlueMarkerMaterial;
				break;
			case Types.WindEssence:
				GetComponent<Renderer>().material = GUIManager.Instance.LightBlueMarkerMaterial;
				break;
			case Types.FireEssence:
				GetComponent<Renderer>().material = GUIManager.Instance.RedMarkerMaterial;
				break;
			case Types.EarthEssence:
				GetComponent<Renderer>().material = GUIManager.Instance.BrownMarkerMaterial;
				break;
			case Types.Grey:
				GetComponent<Renderer>().material = GUIManager.Instance.GreyMarkerMaterial;
				break;
			case Types.Green:
				GetComponent<Renderer>().material = GUIManager.Instance.GreenMarkerMaterial;
				break;
			}
		}
	}

	private void Start()
	{
		if (Root == null)
		{
			Root = new GameObject("MapMarkers Instances").transform;
			Root.parent = GUIManager.Instance.transform;
		}
		base.transform.SetParent(Root, worldPositionStays: false);
		if (Type != Types.Player)
		{
			base.transform.localScale = Vector3.zero;
		}
		mLastStateChangeTime = Time.time;
	}

	private void Update()
	{
		if (TargetTransform == null || Cameraman.Instance == null)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		base.transform.rotation = Cameraman.Instance.MapCamera.transform.rotation;
		// The player marker follows Actor.Cutter rather than TargetTransform.
		Vector3 position = ((Type != Types.Player) ? TargetTransform.position : Actor.Cutter.transform.position);
		// Raised by half its own scale, so a marker of scale 6 sits at y = 3.
		position.y = base.transform.localScale.y * 0.5f;
		base.transform.position = position;
		if (Type == Types.Player && !(TargetTransform.position == Vector3.zero))
		{
			// The player marker is 10 wide on the full-screen map and 6 on the mini-map.
			base.transform.localScale = new Vector3(Map.Instance.FullScreen ? FullScreenMapScale : MiniMapScale, Map.Instance.FullScreen ? FullScreenMapScale : MiniMapScale, 1f);
			return;
		}
		// Active only if the actor is alive and its root container's game object is active in the
		// hierarchy.
		bool targetActive = !TargetActor.IsDead && TargetActor.ObjectInstance != null && TargetActor.ObjectInstance.rootContainer != null && TargetActor.ObjectInstance.rootContainer.gameObject != null && TargetActor.ObjectInstance.rootContainer.gameObject.activeInHierarchy;
		// Each change of activity restarts the 0.3 s transition from the current time.
		if (!mWasTargetActive && targetActive)
		{
			mIsDisapearing = false;
			mLastStateChangeTime = Time.time;
		}
		if (mWasTargetActive && !targetActive)
		{
			mIsDisapearing = true;
			mLastStateChangeTime = Time.time;
		}
		mWasTargetActive = targetActive;
		// For example, 0.15 s after a change the progress is 0.5, so the scale is 3. When
		// disappearing this is inverted, giving 0 once 0.3 s have passed.
		float progress = (Time.time - mLastStateChangeTime) / TransitionTime;
		if (progress < 0f)
		{
			progress = 0f;
		}
		if (progress > 1f)
		{
			progress = 1f;
		}
		if (mIsDisapearing)
		{
			progress = 1f - progress;
		}
		base.transform.localScale = new Vector3(MiniMapScale * progress, MiniMapScale * progress, 1f);
	}
}
