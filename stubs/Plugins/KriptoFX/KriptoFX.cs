// Stand-in for the KriptoFX effect scripts PSMeshRendererUpdater and WFX_MeshMaterialEffect (KriptoFX effects): see README.md.
using UnityEngine;

// Fits an effect's particles to a mesh: nothing is emitted headless.
public class PSMeshRendererUpdater : MonoBehaviour
{
    public void UpdateMeshEffect(GameObject go)
    {
    }

    public void UpdatePSMesh(GameObject go)
    {
    }
}

public class WFX_MeshMaterialEffect : MonoBehaviour
{
    Material mMaterial;

    // The effect's material asset is not here: a blank one.
    public Material Material
    {
        get
        {
            if (mMaterial == null)
            {
                mMaterial = new Material((Shader)null);
            }
            return mMaterial;
        }
    }
}
