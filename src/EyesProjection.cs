/*
 * Gives shaders this transform's world-to-local matrix each frame, even in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EyesProjection : MonoBehaviour {

    void LateUpdate() {
        Shader.SetGlobalMatrix("_Head_Matrix", transform.worldToLocalMatrix);
    }
}
