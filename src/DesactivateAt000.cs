/*
 * Each frame, deactivates the target object while this transform sits exactly at the world origin.
 */
using UnityEngine;

public class DesactivateAt000 : MonoBehaviour
{
    public GameObject GameObjectToDesactivate;

    private void Update()
    {
        GameObjectToDesactivate.SetActive(transform.position != Vector3.zero);
    }
}
