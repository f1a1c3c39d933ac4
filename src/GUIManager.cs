/*
 * Persistent GUI singleton. Awake registers Instance, keeps it across scene loads, resets the HUD
 * timers, builds a lower-case lookup from name to icon sprite and gives the HUD camera to the 3D
 * canvas. Each frame, Update finds the nearest active prop HUD in front of the HUD camera,
 * deactivates the ones out of range and sets the canvas reference resolution from the screen
 * aspect. The click and select sounds share one cooldown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class GUIManager : MonoBehaviour
{
	public static GUIManager Instance;
	
	public StandaloneInputModule LinkedStandaloneInputModule;
	[NonSerialized]
	public Camera HUDCamera;
	public GameObject HUDCameraGameObject;
	
	public IntroMovie IntroMovie;
	public GameObject MainMenuGameObject;
	public GameObject ActorHUDPrefab;
	public GameObject SoldierHUDPrefab;
    public GameObject ActorDebugConsolePrefab;
    public GameObject PropHUDPrefab;
    public GameObject MapMarkerPrefab;
    public GameObject ExtendedMapMarkerPrefab;
	public GameObject ActorHUDRoot;
	public GameObject SystemText;
    public GameObject EngagementText;
	public InOutAnimation OptionsInOutAnimation;

    public Material PlayerMarkerMaterial;
    public Material RedMarkerMaterial;
    public Material BlueMarkerMaterial;
    public Material LightBlueMarkerMaterial;
    public Material BrownMarkerMaterial;
    public Material GreenMarkerMaterial;
    public Material GreyMarkerMaterial;
    public Canvas Canvas3D;
    public Canvas OverlayCanvas;
    public Sprite[] IconesSprites;
    public Sprite SmileyHappy;
    public Sprite SmileyNeutral;
    public Sprite SmileyAngry;

    public AudioListener HudCameraAudioListener;
    public AudioSource SelectAudioSource;
    public AudioSource ClickAudioSource;

	/// <summary>
	/// These timers start at Single.MinValue, far earlier than any real time value.
	/// </summary>
	[NonSerialized]
	public float LastGlobalActorHUDCreationTime;
	[NonSerialized]
	public float LastGlobalImportantActorHUDCreationTime;
	[NonSerialized]
	public float[] LastGlobalActorHUDCreationTimePerType;

    /// <summary>
    /// Rebuilt by every Update, and null when no prop HUD qualifies.
    /// </summary>
    [NonSerialized]
    public PropHUD ClosestPropHUD;
    [NonSerialized]
    public List<PropHUD> PropHUDs = new List<PropHUD>();
	
	[NonSerialized]
	public Vector3 ReferenceResolution;

    private CanvasScaler mCanvasScaler;
    private Dictionary<string, Sprite> mIconesSpritesByNames;

    /// <summary>
    /// PlaySelectSound stays silent until Time.time passes this value.
    /// </summary>
    private float mDisableSelectSoundTill;
	
	private void Awake()
	{
		Instance = this;
		DontDestroyOnLoad(Instance);

		GUIAnimSystem.Instance.m_AutoAnimation = false;

		// Holds 30 slots, so any type index used must be below 30.
		LastGlobalActorHUDCreationTimePerType = new float[30];
		for (int i = 0; i < 30; ++i)
		{
			LastGlobalActorHUDCreationTimePerType[i] = Single.MinValue;
		}
		LastGlobalActorHUDCreationTime = LastGlobalImportantActorHUDCreationTime = Single.MinValue;
        mCanvasScaler = GetComponentInChildren<CanvasScaler>();
		LinkedStandaloneInputModule.enabled = true;

        mIconesSpritesByNames = new Dictionary<string, Sprite>();
        foreach (var sprite in IconesSprites)
        {
            string name = sprite.name.ToLower();
            // When two sprite names differ only by case, the first sprite is kept.
            if (!mIconesSpritesByNames.ContainsKey(name))
            {
                mIconesSpritesByNames.Add(name, sprite);
            }
        }
		
		HUDCamera = HUDCameraGameObject.GetComponent<Camera>();
        Canvas3D.worldCamera = HUDCamera;
	}

    public Sprite GetIconeSprite(string iconeName)
    {
        // Lookup is case-insensitive because both sides are lower-cased; a name that is missing
        // throws KeyNotFoundException.
        return mIconesSpritesByNames[iconeName.ToLower()];
    }

    private void Update()
    {
        // The HUD camera listens only when no Cameraman exists.
        HudCameraAudioListener.enabled = Cameraman.Instance == null;

        bool needToResetPropHUD = ClosestPropHUD != null;
        ClosestPropHUD = null;
        float closestPropHUDDepth = float.MaxValue;

        foreach (PropHUD candidate in PropHUDs)
        {
            if (candidate && candidate.gameObject.activeInHierarchy && candidate.LinkedProp)
            {
                // Depth is Z in HUD camera space; a prop HUD deeper than 50 or at or behind the
                // near plane is deactivated, and inactive ones are skipped on later scans.
                float candidateDepth = HUDCamera.transform.InverseTransformPoint(candidate.LinkedProp.transform.position).z;
                if (candidateDepth > 50f || candidateDepth <= HUDCamera.nearClipPlane)
                {
                    candidate.gameObject.SetActive(false);
                }
                else if (candidateDepth < closestPropHUDDepth)
                {
                    closestPropHUDDepth = candidateDepth;
                    ClosestPropHUD = candidate;
                }
            }
        }

        // At or above this aspect, height is fixed at 1080 and width follows, so 1920x1080 (1.78)
        // gives 1920x1080; below it, height is 1200, so 1600x1200 (1.33) gives 1600x1200.
        const float minAspectRatio = 1.6842105f;
        float aspectRatio = (float)Screen.width / (float)Screen.height;
        if (aspectRatio >= minAspectRatio)
        {          
            ReferenceResolution = new Vector2(1080f * aspectRatio, 1080f);
            mCanvasScaler.referenceResolution = ReferenceResolution;
        }
        else
        {          
            ReferenceResolution = new Vector2(1200f * aspectRatio, 1200f);
            mCanvasScaler.referenceResolution = ReferenceResolution;
        }
    }

    public void Show(bool visible)
	{
		Canvas3D.enabled = visible;
	}

    public void ShowOverlay(bool visible)
    {
        OverlayCanvas.enabled = visible;
    }

    /// <summary>
    /// A click plays only if the previous click has finished, and it mutes the select sound for 0.2
    /// s.
    /// </summary>
    public void PlayClickSound()
    {
        if (!ClickAudioSource.isPlaying)
        {
            ClickAudioSource.Play();
            mDisableSelectSoundTill = Time.time + 0.2f;
        }
    }

    public void PlaySelectSound()
    {
        // Select plays at most once every 0.1 s.
        if (Time.time > mDisableSelectSoundTill)
        {
            SelectAudioSource.Play();
            mDisableSelectSoundTill = Time.time + 0.1f;
        }
    }
}
