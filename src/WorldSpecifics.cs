using UnityEngine;

// The world scene's own data: the texture variations of its inhabitants.
public class WorldSpecifics : MonoBehaviour
{
    public static WorldSpecifics Instance;

    public OutcastBridge.TextureVariations ActorTextureVariations = new OutcastBridge.TextureVariations();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
