// Stand-in for UnityEngine.Camera (Unity engine): see README.md.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    // Nothing is drawn; the projection maths is real (perspective, from the transform, fieldOfView and aspect).
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> sEnabled = new List<Camera>();

        readonly List<KeyValuePair<CameraEvent, CommandBuffer>> mCommandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();
        Shader mReplacementShader;
        string mReplacementTag;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in sEnabled)
                {
                    if (camera != null && camera.tag == "MainCamera")
                        return camera;
                }
                return null;
            }
        }

        // Set by Unity only while a camera renders, which never happens here.
        public static Camera current { get { return null; } }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        /// <summary>
        /// The getter returns this array itself, so writing an element changes the camera at once,
        /// while Unity's getter returns a copy that must be assigned back.
        /// </summary>
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool useOcclusionCulling { get; set; } = true;
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Read-only here, always the pixel width over the pixel height of the target texture or
        /// the screen, while Unity also lets aspect be set.
        /// </summary>
        public float aspect { get { return (float)PixelWidth / PixelHeight; } }

        int PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0); } }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            mCommandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            mCommandBuffers.Remove(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            mReplacementShader = shader;
            mReplacementTag = replacementTag;
        }

        // Viewport: (0,0) bottom left, (1,1) top right; z is the depth along the camera's forward, in world units.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformDirection(position - transform.position);
            float t = TanHalfFov;
            return new Vector3(0.5f + 0.5f * p.x / (p.z * t * aspect), 0.5f + 0.5f * p.y / (p.z * t), p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float t = TanHalfFov;
            Vector3 p = new Vector3((position.x - 0.5f) * 2f * position.z * t * aspect, (position.y - 0.5f) * 2f * position.z * t, position.z);
            return transform.position + transform.TransformDirection(p);
        }

        internal override void OnEngineEnable()
        {
            if (!sEnabled.Contains(this))
                sEnabled.Add(this);
        }

        internal override void OnEngineDisable()
        {
            sEnabled.Remove(this);
        }
    }
}
