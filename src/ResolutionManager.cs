/*
 * Builds windowed and fullscreen resolution lists from the desktop size and applies the
 * resolution, fullscreen, quality and vsync values stored in OptionsManager. Start measures the
 * desktop, picks a 16:10 or 16:9 windowed aspect, fills both lists, and matches the current screen
 * to an entry. It then waits for the options to load before applying them.
 * SetResolutionAndQualityFromOptions reapplies only the groups whose changed flag is set and
 * clears those flags. SetFullscreen and the Alt+Enter handler set the flags, and the "Resolution"
 * option value is used as an index into these lists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ResolutionManager : MonoBehaviour{
	public static ResolutionManager Instance;
	private const bool FixedAspectRatio = true;
	/// <summary>
	/// A width is used only when it is below 80% of the desktop width.
	/// </summary>
	private static readonly int[] mAllowedWidht = {1024,1280,1600,1920, 2560, 3840};

	public Resolution DesktopResolution;
	public List<Vector2> WindowedResolutions;
	public List<Vector2> FullscreenResolutions;

	/// <summary>
	/// Set once Start has built both lists, before the options are applied.
	/// </summary>
	[System.NonSerialized]
	public bool Initialized = false;
	[System.NonSerialized]
	public bool ExclusiveFullScreen = false;
	/// <summary>
	/// These flags start true so that the first apply call sets everything.
	/// </summary>
	[System.NonSerialized]
	public bool ResolutionOptionChanged = true;
	[System.NonSerialized]
	public bool FullScreenOptionChanged = true;
	[System.NonSerialized]
	public bool QualityOptionChanged = true;
	[System.NonSerialized]
	public bool VSyncOptionChanged = true;
	[System.NonSerialized]
	public int CurrentWindowedResoltion = 0;
	[System.NonSerialized]
	public int CurrentFullscreenResolution = 0;

	private float mTargetAspectRatio;
	private float mWindowedAspectRatio;

	void Awake () {
		Instance = this;
		// Within this class, the "exclusive" argument only enables the vsync step of
		// SetResolutionAndQualityFromOptions.
		string[] s = System.Environment.GetCommandLineArgs();
		foreach ( string l in s )
		{
			if ( l == "exclusive" )
			{
				ExclusiveFullScreen = true;
			}
		}
	}


	IEnumerator Start () {
        if (Screen.fullScreen)
        {
            Resolution r = Screen.currentResolution;
            // Leaves fullscreen and waits two frames before reading currentResolution, so the size
            // read is the desktop rather than the fullscreen mode r, which is then restored.
            Screen.fullScreen = false;
            yield return null;
            yield return null;
            DesktopResolution = Screen.currentResolution;
            Screen.SetResolution(r.width, r.height, true);
            yield return null;
        }
        else
        {
            DesktopResolution = Screen.currentResolution;
        }
		float screenAspect = DesktopResolution.width*1.0f/DesktopResolution.height;
		// A 1920x1200 desktop gives 1.6 and so 16:10; 1920x1080 or any other shape gives 16:9.
		if ( Mathf.Abs(screenAspect - 1.6f) < 0.01f )
		{
			mTargetAspectRatio = mWindowedAspectRatio = 1.6f;
		}
		else
		{
			mTargetAspectRatio = mWindowedAspectRatio = 16.0f/9.0f;
		}

		WindowedResolutions = new List<Vector2>();
		FullscreenResolutions = new List<Vector2>();


		foreach ( int w in mAllowedWidht ) {
            // The 80% test also implies the first test. On 1920x1080 only 1024 and 1280 pass (<
            // 1536), giving windowed 1024x576 and 1280x720, both under the 864 height limit.
            if (w < DesktopResolution.width && w < DesktopResolution.width * 0.8f)
            {
                Vector2 res = new Vector2( w, Mathf.Round( w/mTargetAspectRatio ));
                if ( res.y < DesktopResolution.height*0.8f ){
                    WindowedResolutions.Add(res);
                }
                // Fullscreen entries use the desktop's own aspect, not the windowed target.
                FullscreenResolutions.Add(new Vector2(w, Mathf.Round(w / screenAspect)));
            }
		}

        FullscreenResolutions.Add(new Vector2(DesktopResolution.width, DesktopResolution.height));
        Vector2 halfNative = new Vector2(DesktopResolution.width * 0.5f, DesktopResolution.height * 0.5f);
        // The half size is added only when wider than the smallest allowed width and not already
        // listed. On 3840x2160, 1920x1080 already came from the loop, so it is not added twice.
        if (halfNative.x > mAllowedWidht[0] && FullscreenResolutions.IndexOf(halfNative) == -1)
        {
            FullscreenResolutions.Add(halfNative);
        }
        // The list is sorted by width only, so native size ends up last and serves as the fallback
        // index.
        FullscreenResolutions = FullscreenResolutions.OrderBy((Vector2 resolution) =>
        {
            return resolution.x;
        }).ToList();
      

		bool found = false;
		if ( Screen.fullScreen ){
			// If the screen matches no fullscreen entry, SetResolution falls back to the last,
			// native entry.
			CurrentWindowedResoltion = WindowedResolutions.Count - 1;
			for (int i = 0; i < FullscreenResolutions.Count; i++) {
				if (FullscreenResolutions [i].x == Screen.width) {
					if ( FullscreenResolutions [i].y == Screen.height ) {
						CurrentFullscreenResolution = i;
						found = true;
						break;
					}
				}
			}
			if ( !found ){
				SetResolution( FullscreenResolutions.Count - 1, true );
			}

		} else {
			CurrentFullscreenResolution = FullscreenResolutions.Count -1;
			for (int i = 0; i < WindowedResolutions.Count; i++) {
				if (WindowedResolutions [i].x == Screen.width) {
					if ( WindowedResolutions [i].y == Screen.height ) {
						found = true;
						CurrentWindowedResoltion = i;
						break;
					}
				}
			}
			if ( !found ){
				// With an empty windowed list this passes -1, and SetResolution then keeps the
				// current window size.
				SetResolution( WindowedResolutions.Count - 1, false );
			}
		}
		Initialized = true;
        // Polls once per frame until OptionsManager exists and has loaded.
        while (OptionsManager.Instance == null || !OptionsManager.Instance.Loaded)
        {
            yield return null;
        }
		OptionsManager.Instance.UpdateOptionDefinitions();
		SetResolutionAndQualityFromOptions();
	}

	public void SetResolutionAndQualityFromOptions(){
		// Resolution and fullscreen are applied together because a single SetResolution call sets
		// both.
		if ( ResolutionOptionChanged || FullScreenOptionChanged ){
			ResolutionOptionChanged = false;
			FullScreenOptionChanged = false;
			SetResolution( OptionsManager.Instance.GetInt("Resolution"), OptionsManager.Instance.GetBool("Fullscreen") );
		}
		if ( QualityOptionChanged ){
			QualityOptionChanged = false;
			QualitySettings.SetQualityLevel( OptionsManager.Instance.GetInt("Quality") ,true);
		}
		if ( ExclusiveFullScreen && VSyncOptionChanged ){
			VSyncOptionChanged = false;
			// With vsync on, a TargetFrameRate option of 1 gives vSyncCount 2 and other values
			// give 1; with vsync off it is 0.
			QualitySettings.vSyncCount = OptionsManager.Instance.GetBool("Vsynch") ?  ( OptionsManager.Instance.GetInt("TargetFrameRate") == 1 ? 2 : 1 ) : 0;
		}
		if (Cameraman.Instance) {
			Cameraman.Instance.SetupDistanceCulling (1.0f);
		}

	}
		
	public void SetResolution( int index, bool fullscreen) 
	{
		Vector2 v = new Vector2 ();
		if ( fullscreen )
		{
			// A fullscreen index is clamped to the last entry at both ends; a windowed index is
			// clamped only at the top.
			if ( index >= FullscreenResolutions.Count || index < 0 ){
				index = FullscreenResolutions.Count -1;
			}
			CurrentFullscreenResolution = index;
			v = FullscreenResolutions [CurrentFullscreenResolution ];
		}
		else 
		{
			if ( index >= WindowedResolutions.Count ){
				index = WindowedResolutions.Count -1;
			}
			CurrentWindowedResoltion =index;
			v = CurrentWindowedResoltion >= 0 ? WindowedResolutions [CurrentWindowedResoltion] : new Vector2 (Screen.width, Screen.height);
		}

		
		bool transitionToWindow = Screen.fullScreen && ! fullscreen;
		Debug.Log("Setting resolution to "+(int)v.x+"x"+(int)v.y);
		Screen.SetResolution((int)v.x, (int)v.y, fullscreen);
	}

    void Update()
    {
        if (OptionsManager.Instance)
        {
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                // Alt+Enter flips the stored fullscreen option, applies it, saves it and asks the
                // options UI to refresh its value text.
                if (Input.GetKeyUp(KeyCode.Return))
                {
                    SetFullscreen(!OptionsManager.Instance.GetBool("Fullscreen"), true);
                    SetResolutionAndQualityFromOptions();
                    OptionsManager.Instance.Save();
                    if (OptionsInterface.Instance)
                    {
                        OptionsInterface.Instance.BroadcastMessage("UpdateValueText", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
    }

    public void SetFullscreen(bool fullscreen, bool assignOption = false)
    {
        if ( assignOption )
        {
            OptionsManager.Instance.GetOption("Fullscreen").Value = fullscreen ? 1 : 0;
        }
        OptionsManager.Option o = OptionsManager.Instance.GetOption("Resolution");
        int i = o.Value;
        // The resolution index is read before the definitions are refreshed and is written back
        // afterwards.
        OptionsManager.Instance.UpdateOptionDefinitions();
        if (!fullscreen)
        {
            CurrentWindowedResoltion = i;
            // A windowed index is clamped to the windowed list here, and a fullscreen index is
            // left for SetResolution to clamp.
            if (CurrentWindowedResoltion >= WindowedResolutions.Count)
            {
                CurrentWindowedResoltion = WindowedResolutions.Count - 1;
            }
            o.Value = CurrentWindowedResoltion;
        }
        else
        {
            CurrentFullscreenResolution = i;
            o.Value = CurrentFullscreenResolution;
        }
        // Both flags are set so the next apply call reapplies the resolution.
        ResolutionOptionChanged = FullScreenOptionChanged = true;
    }


}
