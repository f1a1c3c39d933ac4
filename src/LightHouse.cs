/*
 * Keeps the last awakened lighthouse in a static slot, cleared on destroy, and shows or hides its
 * working effect on request.
 */
using UnityEngine;

public class LightHouse : Prop
{
    public static LightHouse Instance;

    public GameObject WorkingEffectGameObject;

    void Awake()
    {
        Instance = this;
    }
    void OnDestroy()
    {
        Instance = null;
    }
    public void Working(bool working)
    {
        WorkingEffectGameObject.SetActive(working);
    }
}
