// Stand-in for GUIAnimSystem (GUI Animator for Unity UI): see README.md.
using UnityEngine;

// No tween plays headless: MoveIn shows the element, MoveOut hides it at once.
public class GUIAnimSystem : MonoBehaviour
{
    static GUIAnimSystem sInstance;

    public bool m_AutoAnimation = true;

    // The scene's GUIAnimSystem, or one made on first use when the scene has none.
    public static GUIAnimSystem Instance
    {
        get
        {
            if (sInstance == null)
            {
                sInstance = new GameObject("GUIAnimSystem").AddComponent<GUIAnimSystem>();
            }
            return sInstance;
        }
    }

    void Awake()
    {
        sInstance = this;
    }

    public void MoveIn(Transform trans, bool isRecursive)
    {
        trans.gameObject.SetActive(true);
    }

    public void MoveOut(Transform trans, bool isRecursive)
    {
        trans.gameObject.SetActive(false);
    }
}
