using UnityEngine;

public class ElectricBarrier : MonoBehaviour
{
    const float CullingDistance = 80.0f;

    public GameObject EnablingGameObject;
    public MeshRenderer Renderer;

    Material material;
    int		 colorStrengthId;

    void Awake()
    {
        if (colorStrengthId == 0)
        {
            colorStrengthId = Shader.PropertyToID("_ColorStrength");
        }

        // Renderer.material gives this renderer its own material instance, so the strength set in
        // Update changes only this barrier.
        material = Renderer.material;
    }

    void Start()
    {
        // Keeps only the yaw of the first child collider, zeroing pitch and roll so it stands
        // upright.
        var col = GetComponentInChildren<Collider>().transform;
        var euler = col.eulerAngles;
        euler.x = 0f;
        euler.z = 0f;
        col.eulerAngles = euler;

        EnablingGameObject.SetActive(false);
    }

    void Update()
    {
        var dist = (transform.position-Cameraman.Instance.Camera.transform.position).magnitude;
        if (EffectManager.Instance && EffectManager.Instance.ElectricBarrierActive &&
            dist < CullingDistance)
        {
            EnablingGameObject.SetActive(true);
            // Strength fades from 5 at the camera to 0 at 80 units; at 40 units, 0.5^0.7 ≈ 0.62
            // gives about 3.1.
            material.SetFloat(colorStrengthId, Mathf.Pow(1.0f -  dist/CullingDistance, 0.7f)*5.0f);
        }
        else
        {
            EnablingGameObject.SetActive(false);
        }
    }
}
