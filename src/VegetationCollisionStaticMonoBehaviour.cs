/*
 * Mirrors registered vegetation colliders into a GPU compute buffer that is bound globally for
 * shaders. Register and Unregister only change the list and flag a rebuild. Update first rebuilds
 * the buffer if flagged, then copies each collider's horizontal position, radius, strength and
 * safe distance into it every frame. OnDisable releases the buffer and flags a rebuild for the
 * next enable. The buffer field is static, so every instance shares it.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
[ExecuteInEditMode]
public class VegetationCollisionStaticMonoBehaviour : MonoBehaviour
{
    [HideInInspector]
    public struct CollisionData
    {
        public Vector2 position;
        public float radius;
        public float strength;
        public float safeDistance;

        public static int size
        {
            get
            {
                // position (2 floats) + radius + strength + safeDistance
                return sizeof(float) * 2 + sizeof(float) * 3;
            }
        }
    }

    private CollisionData[] collisionDataArray;
    private static ComputeBuffer collisionDataBuffer;
    private bool isInitialized;
    private bool resizeBuffersNeeded;
    private List<VegetationCollider> collidersList = new List<VegetationCollider>();

    public void Register(VegetationCollider collider)
    {
        // Duplicates are ignored, so no rebuild is flagged for a collider that is already listed.
        if (!collidersList.Contains(collider))
        {
            collidersList.Add(collider);
            resizeBuffersNeeded = true;
        }
    }

    public void Unregister(VegetationCollider collider)
    {
        if (collidersList.Contains(collider))
        {
            collidersList.Remove(collider);
            resizeBuffersNeeded = true;
        }
    }

    private void ResizeBuffers()
    {
        ReleaseBuffers();

        if (collidersList.Count > 0)
        {
            collisionDataArray = new CollisionData[collidersList.Count];

            for (int i = 0; i < collisionDataArray.Length; i++)
            {
                collisionDataArray[i] = default(CollisionData);
            }

            // The buffer is sized exactly to the current collider count, which is why every add or
            // remove forces a rebuild.
            collisionDataBuffer = new ComputeBuffer(collidersList.Count, CollisionData.size);
            Shader.SetGlobalBuffer("vegetationCollisionDataBuffer", collisionDataBuffer);
            isInitialized = true;
        }
        else
        {
            // With no colliders, Update skips the copy and the buffer stays null.
            isInitialized = false;
        }

        resizeBuffersNeeded = false;
    }

    private void Update()
    {
        if (resizeBuffersNeeded)
        {
            ResizeBuffers();
        }

        if (isInitialized)
        {
            for (int i = 0; i < collidersList.Count; i++)
            {
                Vector3 colliderPosition = collidersList[i].transform.position;
                // Only the horizontal plane is kept: x and z go into the Vector2, and height is
                // dropped.
                collisionDataArray[i].position = new Vector2(colliderPosition.x, colliderPosition.z);
                collisionDataArray[i].radius = collidersList[i].radius;
                collisionDataArray[i].strength = collidersList[i].strength;
                collisionDataArray[i].safeDistance = collidersList[i].safeDistance;
            }

            // The whole array is uploaded each frame, even when no collider has moved.
            collisionDataBuffer.SetData(collisionDataArray);
        }
    }

    private void OnDisable()
    {
        ReleaseBuffers();
        resizeBuffersNeeded = true;
    }

    private void ReleaseBuffers()
    {
        collisionDataArray = null;

        if (collisionDataBuffer != null)
        {
            collisionDataBuffer.Release();
        }

        collisionDataBuffer = null;
    }
}
