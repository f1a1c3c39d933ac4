/*
 * Builds an on-screen list of rendering and quality settings at startup and lets a gamepad or
 * joystick change them while the game runs. Start binds each menu entry to a getter and setter
 * lambda over QualitySettings, the camera or its effect components, then adds show/hide toggles
 * for named scene objects. On each GUI call, OnGUI reads two axes: one moves the highlighted row,
 * the other goes to every item. The highlighted item adds that input to its value, clamps it and
 * writes it back through its setter before drawing itself as a labelled button.
 */
using UnityEngine;

public class RuntimeQualitySettings : MonoBehaviour
{
	public string[] gameObjectNames;
	public ReflectionCamera[] reflectionCameras;

	RuntimeMenuItem[] menuItems;
	/// <summary>
	/// Index into menuItems of the highlighted row. OnGUI keeps it between 0 and the last item.
	/// </summary>
	int selected = 0;

	/// <summary>
	/// These are true when the axis read on the previous GUI call was exactly zero. They make
	/// selection moves and integer steps fire once per press instead of once per call.
	/// </summary>
	static bool dpadYNeutral = false;
	static bool dpadXNeutral = false;

	Cameraman cameraman;
	Camera cam;
	FogAndLightSetup fogAndLighSetup;
	PrismEffects prismEffects;
	SSAOPro SSAOPro;

	void Start ()
	{
		// Falls back to the shared Cameraman.Instance when this object has no Cameraman. The
		// effect components are then taken from that camera.
		if (cameraman == null)
		{
			cameraman = GetComponent<Cameraman>();
			if (cameraman == null) {
				cameraman = Cameraman.Instance;
			}
			cam = cameraman.Camera;
			fogAndLighSetup = cam.GetComponent<FogAndLightSetup>();
			prismEffects = cam.GetComponent<PrismEffects>();
			SSAOPro = cam.GetComponent<SSAOPro>();
		}

		// build the menu
		var items = new System.Collections.Generic.List<RuntimeMenuItem>();
			// The lambdas read and write the live setting each time they run, so changes made
			// elsewhere show up in the menu.
			items.Add(new RuntimeMenuItem.IntSlider("Vsync", 0, 2,
				() => QualitySettings.vSyncCount,
				v => {QualitySettings.vSyncCount = v;}
			));

			items.Add(new RuntimeMenuItem.FloatSlider("FarPlane", 20, 200,
				() => cameraman.Camera.farClipPlane,
				v => { cameraman.Camera.farClipPlane = v;}
			));

			items.Add(new RuntimeMenuItem.FloatSlider("FogDistance", 20, 200,
				() => fogAndLighSetup.FogDistance,
				v => {fogAndLighSetup.FogDistance = v; fogAndLighSetup.updateLight(); }
			));

			items.Add(new RuntimeMenuItem.IntSlider("ShadowQuality", 0, 2,
				() => (int)QualitySettings.shadows,
				v => {QualitySettings.shadows = (ShadowQuality)v;}
			));
			items.Add(new RuntimeMenuItem.IntSlider("ShadowResolution", 0, 3,
				() => (int)QualitySettings.shadowResolution,
				v => {QualitySettings.shadowResolution = (ShadowResolution)v;}
			));
			items.Add(new RuntimeMenuItem.FloatSlider("ShadowDistance", 20, 200,
				() => QualitySettings.shadowDistance,
				v => {QualitySettings.shadowDistance = v;}
			));
			items.Add(new RuntimeMenuItem.FloatSlider("ShadowCascade2Split", 0, 1,
				() => QualitySettings.shadowCascade2Split,
				v => {QualitySettings.shadowCascade2Split = v; }
			));
			items.Add(new RuntimeMenuItem.IntSlider("ShadowProjection", 0, 1,
				() => (int)QualitySettings.shadowProjection,
				v => {QualitySettings.shadowProjection = (ShadowProjection)v;}
			));

			items.Add(new RuntimeMenuItem.FloatSlider("LODBias", 0.1f, 2,
				() => QualitySettings.lodBias,
				v => {QualitySettings.lodBias = v;}
			));

			items.Add(new RuntimeMenuItem.IntSlider("MaxLOD", 0, 3,
				() => QualitySettings.maximumLODLevel,
				v => {QualitySettings.maximumLODLevel = v;}
			));

			// Shows MSAA as an index from 0 to 3. For example, 0 or 1 samples read as 0, 2 as 1, 4
			// as 2 and 8 as 3. The setter turns the index back into a sample count with 1 << v, so
			// 3 becomes 8.
			items.Add(new RuntimeMenuItem.IntSlider("MSAA", 0, 3,
				() => QualitySettings.antiAliasing < 2 ? 0 : QualitySettings.antiAliasing == 8 ? 3 : QualitySettings.antiAliasing / 2,
				v => {QualitySettings.antiAliasing = v == 0 ? 0 : 1 << v;}
			));

			items.Add(new RuntimeMenuItem.Toggle("OcclusionCulling",
				() => cam.useOcclusionCulling,
				v => {cam.useOcclusionCulling = v;}
			));

			items.Add(new RuntimeMenuItem.Toggle("PRISM Effect",
				() => prismEffects.enabled,
				v => {prismEffects.enabled = v;}
			));

			items.Add(new RuntimeMenuItem.Toggle("SSAO",
				() => SSAOPro.enabled,
				v => {SSAOPro.enabled = v;}
			));

			// With a scale of 2, this item moves 2 per GUI call for as long as the stick is held,
			// not once per press. That makes the 0 to 1000 range reachable.
			items.Add(new RuntimeMenuItem.IntSlider("Shader.GlobalMaximumLOD", 0, 1000,
				() => Shader.globalMaximumLOD,
				v => {Shader.globalMaximumLOD = v;},
				2
			));

			items.Add(new RuntimeMenuItem.IntSlider("AnisoFiltering", 0, 2,
				() => (int)QualitySettings.anisotropicFiltering,
				v => {QualitySettings.anisotropicFiltering = (AnisotropicFiltering)v;}
			));

		fogAndLighSetup = cam.GetComponent<FogAndLightSetup>();

		// GameObject.Find only returns active objects, so a name whose object is inactive at Start
		// gets no toggle row.
		if (gameObjectNames!=null)
		foreach (var objectName in gameObjectNames)
		{
			var go = GameObject.Find(objectName);
			if (go)
			{
				items.Add(new RuntimeMenuItem.ToggleGameObject(go));
			}
		}

		menuItems = items.ToArray();
	}

	void Update()
	{
	}

	void OnGUI ()
	{
		if (menuItems==null) return;

		float deadZone = 0.5f;
		float v = Input.GetAxis("0.6");
		float h = Input.GetAxis("0.7");

		if (dpadYNeutral)
		{
			// Pushing this axis positive gives -1 and moves the highlight up the list; pushing it
			// negative gives +1. The move only happens if the axis was at zero on the previous
			// call.
			int delta = (h>deadZone?-1:0) + (h<-deadZone?1:0);
			selected = Mathf.Clamp(selected + delta, 0, menuItems.Length-1);
		}
		// hh is the ungated -1/0/+1 direction that continuous sliders use. h2 is the same
		// direction, but only on the first call after the axis leaves zero.
		float hh = (v>deadZone?1:0)+(v<-deadZone?-1:0);
		int h2 = dpadXNeutral?(int)hh:0;
		dpadXNeutral = (v==0);
		dpadYNeutral = (h==0);

		UnityEngine.GUILayout.BeginVertical();

		UnityEngine.GUILayout.Space(30);
		for (int i=0; i<menuItems.Length; ++i)
		{
			// Every item is drawn, but only the one whose index matches selected acts on the
			// input.
			menuItems[i].Update(selected==i, hh, h2);
		}

		UnityEngine.GUILayout.EndVertical();
	}
}

/// <summary>
/// Menu rows share one contract: Update gets focus and both increment forms, applies any change,
/// and draws the row through GUILayout.
/// </summary>
public abstract class RuntimeMenuItem
{
	public static Color defaultColor;

	public abstract void Update(bool selected, float incrementFloat, int incrementInt);

	/* Slider int */
	public class IntSlider : RuntimeMenuItem
	{
		public delegate int getValueFunc();
		public delegate void setValueFunc(int value);
		string name;
		int value;
		int mini;
		int maxi;
		/// <summary>
		/// When scale is 0, the value steps by one per press. Otherwise it steps by scale on every
		/// call while the axis is held.
		/// </summary>
		int scale; // digital scaling 0:auto 1 2..
		bool atomic;
		setValueFunc setValue;
		getValueFunc getValue;

		public IntSlider(string _name, int _mini, int _maxi, getValueFunc get, setValueFunc set, int _scale = 0)
		{
			name = _name;
			mini = _mini;
			maxi = _maxi;
			scale = _scale;
			setValue = set;
			getValue = get;
			value = getValue();
		}

		public override void Update(bool focus, float incrementFloat, int incrementInt)
		{
			// The value is re-read every call, so the label and the next increment start from the
			// current setting.
			value = getValue();
			UnityEngine.GUI.backgroundColor = focus? new Color(1,0,0,1) : new Color(0.5f,0.5f,0.5f,1.0f);


			if (focus) 
			{
				int deltaInt = 0;
				if (scale==0) {
					deltaInt = incrementInt;
				} else {
					deltaInt = ((int)incrementFloat)*scale;
				}

				if (deltaInt!=0) {
					value = Mathf.Clamp(value + deltaInt, mini, maxi);
					setValue(value);
				}
			}
			UnityEngine.GUILayout.Button(name + " " + value.ToString());
		}
	}

	/* Slider float */
	public class FloatSlider : RuntimeMenuItem
	{
		public delegate float getValueFunc();
		public delegate void setValueFunc(float value);
		string name;
		float value;
		float mini;
		float maxi;
		float scale; // frame scaling
		setValueFunc setValue;
		getValueFunc getValue;

		public FloatSlider(string _name, float _mini, float _maxi, getValueFunc get, setValueFunc set, float _scale = 4)
		{
			name = _name;
			mini = _mini;
			maxi = _maxi;
			setValue = set;
			getValue = get;
			value = getValue();
			// scale is measured in units per second. The default divisor of 4 means that holding
			// the axis sweeps the full range in about four seconds; for example, 20 to 200 gives
			// 45 per second.
			scale = (maxi-mini) / _scale; // Delta seconds * delta range
		}

		public override void Update(bool focus, float incrementFloat, int incrementInt)
		{
			value = getValue();
			UnityEngine.GUI.backgroundColor = focus? new Color(1,0,0,1) : new Color(0.5f,0.5f,0.5f,1.0f);
			if (focus && incrementFloat!=0) 
			{
				// Scaling by Time.deltaTime makes the speed independent of frame rate, and the
				// result is clamped to mini..maxi.
				value = Mathf.Clamp(
					value + incrementFloat * UnityEngine.Time.deltaTime * scale,
					mini, maxi);
				setValue(value);
			}
			UnityEngine.GUILayout.Button(name + " " + value.ToString("0.00"));
		}
	}

	/* Toggle button */
	public class Toggle : RuntimeMenuItem
	{
		public delegate bool getValueFunc();
		public delegate void setValueFunc(bool value);
		string name;
		bool value;
		setValueFunc setValue;
		getValueFunc getValue;

		public Toggle(string _name, getValueFunc get, setValueFunc set)
		{
			name = _name;
			setValue = set;
			getValue = get;
			value = getValue();
		}

		public override void Update(bool focus, float incrementFloat, int incrementInt)
		{
			value = getValue();
			UnityEngine.GUI.backgroundColor = focus? new Color(1,0,0,1) : new Color(0.5f,0.5f,0.5f,1.0f);
			// Any nonzero step, in either direction, flips the value once.
			if (focus && incrementInt!=0) 
			{
				value = !value;
				setValue(value);
			}
			UnityEngine.GUILayout.Button(name + (value?" ON":" OFF"));
		}
	}

	/* Toggle button */
	public class ToggleGameObject : RuntimeMenuItem
	{
		UnityEngine.GameObject go;

		public ToggleGameObject(UnityEngine.GameObject _go)
		{
			go = _go;
		}

		public override void Update(bool focus, float incrementFloat, int incrementInt)
		{
			UnityEngine.GUI.backgroundColor = focus? new Color(1,0,0,1) : new Color(0.5f,0.5f,0.5f,1.0f);
			if (focus && incrementInt!=0) 
			{
				// The label is read from activeSelf after the change, so it shows the new state on
				// the same call.
				go.SetActive(!go.activeSelf);
			}
			UnityEngine.GUILayout.Button(go.name + (go.activeSelf?" ON":" OFF"));
		}
	}
}
