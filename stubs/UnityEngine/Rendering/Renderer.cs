// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and LineRenderer (Unity engine): see README.md.
using System;

namespace UnityEngine
{
    // Simplified: material and sharedMaterial are the same object (no per-renderer instance copy);
    // a renderer that was given none gets one default material on first read.
    public class Renderer : Component
    {
        Material[] mMaterials;

        public bool enabled { get; set; } = true;
        public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public Material sharedMaterial
        {
            get
            {
                Material[] slots = Slots();
                return slots.Length > 0 ? slots[0] : null;
            }
            set
            {
                // A new array each time: a clone made by Instantiate may share the old one.
                Material[] slots = mMaterials == null || mMaterials.Length == 0 ? new Material[1] : (Material[])mMaterials.Clone();
                slots[0] = value;
                mMaterials = slots;
            }
        }

        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }

        public Material[] sharedMaterials
        {
            get { return (Material[])Slots().Clone(); }
            set { mMaterials = value == null ? null : (Material[])value.Clone(); }
        }

        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }

        Material[] Slots()
        {
            if (mMaterials == null)
                mMaterials = new Material[] { new Material(Shader.Find("Standard")) { name = "Default-Material" } };
            return mMaterials;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        Color mStartColor = Color.white;
        Color mEndColor = Color.white;
        Vector3[] mPositions = new Vector3[0];

        public void SetColors(Color start, Color end)
        {
            mStartColor = start;
            mEndColor = end;
        }

        public void SetVertexCount(int count)
        {
            Vector3[] positions = new Vector3[count];
            Array.Copy(mPositions, positions, Math.Min(count, mPositions.Length));
            mPositions = positions;
        }

        public void SetPositions(Vector3[] positions)
        {
            Vector3[] copy = (Vector3[])mPositions.Clone();
            Array.Copy(positions, copy, Math.Min(positions.Length, copy.Length));
            mPositions = copy;
        }
    }
}
