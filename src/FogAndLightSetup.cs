using UnityEngine;

// The camera's fog distance and main light direction, handed to the shaders as globals.
public class FogAndLightSetup : MonoBehaviour
{
	public static FogAndLightSetup Instance;

	public Transform MainLight;

	public float FogDistance = 100f;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	private void Start()
	{
		updateLight();
	}

	public void updateLight()
	{
		Shader.SetGlobalVector("_FogParams", new Vector4(FogDistance, 1f / Mathf.Max(FogDistance, 0.01f), 0f, 0f));
		if (MainLight)
			Shader.SetGlobalVector("_MainLightDirection", -MainLight.forward);
	}
}
