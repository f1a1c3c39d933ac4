/*
 * Lazily creates a hidden helper object holding a VegetationCollisionStaticMonoBehaviour, reusing
 * one already present, and routes collider registration to it through static methods.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VegetationCollisionStatic {
    private VegetationCollisionStaticMonoBehaviour m_monoBehaviour;


    private static VegetationCollisionStatic m_instance;
    protected VegetationCollisionStatic() {
        // Looks for an existing component first, so a scene that already has one gets no second
        // helper.
        VegetationCollisionStaticMonoBehaviour monoBehaviour = Object.FindObjectOfType<VegetationCollisionStaticMonoBehaviour>();
        if (monoBehaviour == null) {
            GameObject go = new GameObject("VegetationCollisionGameObject");
            monoBehaviour = go.AddComponent<VegetationCollisionStaticMonoBehaviour>();
            go.hideFlags = HideFlags.HideInHierarchy;
            // DontDestroyOnLoad is only valid in play mode, so in the editor the object stays with
            // its scene.
            if (Application.isPlaying) {
                Object.DontDestroyOnLoad(go);
            }
        }
        m_monoBehaviour = monoBehaviour;
    }

    #region public static methods

    static void CheckForInstance() {
        // Also rebuilds when the helper component has been destroyed, so calls reach a live
        // component.
        if (m_instance == null || m_instance.m_monoBehaviour == null) {
            m_instance = new VegetationCollisionStatic();
        }
    }

    static VegetationCollisionStatic instance {
        get {
            CheckForInstance();
            return m_instance;
        }
    }

    public static void Register(VegetationCollider collider) {
        instance.m_monoBehaviour.Register(collider);
    }

    public static void Unregister(VegetationCollider collider) {
        instance.m_monoBehaviour.Unregister(collider);
    }


    #endregion
}
