// Stand-in for UnityEngine.AsyncOperation, ResourceRequest, AssetBundleCreateRequest and AssetBundleRequest (Unity engine): see README.md.
namespace UnityEngine
{
    // The player loop steps each operation once a frame, from the frame after its creation; by default it is then done.
    public class AsyncOperation : YieldInstruction
    {
        internal readonly int m_CreatedFrame;
        internal float m_Progress;
        internal bool m_IsDone;

        internal AsyncOperation()
        {
            m_CreatedFrame = PlayerLoop.s_Frame;
            PlayerLoop.s_AsyncOperations.Add(this);
        }

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_Progress; } }
        public bool allowSceneActivation { get; set; } = true;

        internal virtual void EngineStep()
        {
            Complete();
        }

        internal void Complete()
        {
            m_Progress = 1f;
            m_IsDone = true;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
        }

        public Object asset { get; private set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle assetBundle)
        {
            this.assetBundle = assetBundle;
        }

        public AssetBundle assetBundle { get; private set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] allAssets)
        {
            this.allAssets = allAssets;
        }

        public Object[] allAssets { get; private set; }
    }
}
