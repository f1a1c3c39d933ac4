// Stand-in for UnityEngine.ParticleSystem, its modules and ParticleSystemShapeType (Unity engine): see README.md.
namespace UnityEngine
{
    // Holds its settings; no particles are simulated. It plays from the start (playOnAwake) and stays alive.
    // The modules are structs that write through to their system, as in Unity.
    public sealed class ParticleSystem : Component
    {
        bool mPlaying = true;
        bool mEmissionEnabled = true;
        bool mLoop = true;
        MinMaxCurve mStartLifetime = 5f;
        MinMaxCurve mStartSpeed = 5f;
        Color mStartColor = Color.white;
        ParticleSystemShapeType mShapeType = ParticleSystemShapeType.Cone;
        SkinnedMeshRenderer mShapeSkinnedMeshRenderer;
        Transform[] mCollisionPlanes = new Transform[0];

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }

        public bool enableEmission { get { return mEmissionEnabled; } set { mEmissionEnabled = value; } }
        public Color startColor { get { return mStartColor; } set { mStartColor = value; } }
        /// <summary>
        /// Reads the curve's constant only.
        /// </summary>
        public float startSpeed { get { return mStartSpeed.mConstant; } set { mStartSpeed = value; } }

        public void Play() { mPlaying = true; }
        /// <summary>
        /// Nothing here ever sets mPlaying to false, so this is always true, while Unity reports
        /// whether the system still emits or has live particles.
        /// </summary>
        public bool IsAlive() { return mPlaying; }

        /// <summary>
        /// Holds a constant only, while Unity's MinMaxCurve also holds curves and random ranges,
        /// with a mode choosing among them.
        /// </summary>
        public struct MinMaxCurve
        {
            internal float mConstant;

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve { mConstant = constant }; }
        }

        public struct MainModule
        {
            readonly ParticleSystem mSystem;

            internal MainModule(ParticleSystem system) { mSystem = system; }

            public bool loop { get { return mSystem.mLoop; } set { mSystem.mLoop = value; } }
            public MinMaxCurve startLifetime { get { return mSystem.mStartLifetime; } set { mSystem.mStartLifetime = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem mSystem;

            internal EmissionModule(ParticleSystem system) { mSystem = system; }

            public bool enabled { get { return mSystem.mEmissionEnabled; } set { mSystem.mEmissionEnabled = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem mSystem;

            internal ShapeModule(ParticleSystem system) { mSystem = system; }

            public ParticleSystemShapeType shapeType { get { return mSystem.mShapeType; } set { mSystem.mShapeType = value; } }
            public SkinnedMeshRenderer skinnedMeshRenderer { get { return mSystem.mShapeSkinnedMeshRenderer; } set { mSystem.mShapeSkinnedMeshRenderer = value; } }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem mSystem;

            internal CollisionModule(ParticleSystem system) { mSystem = system; }

            // A plane the scene did not set is a blank placeholder object, kept from then on.
            public Transform GetPlane(int index)
            {
                if (index >= mSystem.mCollisionPlanes.Length)
                {
                    Transform[] planes = new Transform[index + 1];
                    System.Array.Copy(mSystem.mCollisionPlanes, planes, mSystem.mCollisionPlanes.Length);
                    mSystem.mCollisionPlanes = planes;
                }
                if (mSystem.mCollisionPlanes[index] == null)
                    mSystem.mCollisionPlanes[index] = new GameObject("Collision Plane " + index).transform;
                return mSystem.mCollisionPlanes[index];
            }
        }
    }

    public enum ParticleSystemShapeType
    {
        Cone = 4,
        SkinnedMeshRenderer = 14
    }
}
