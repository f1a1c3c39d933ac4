// Stand-in for UnityEngine.AssetBundle (Unity engine): see README.md.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // The bundles' contents cannot be read: a bundle file that is there loads as an empty bundle (or with the assets the host or a
    // test registered under its file name), one that is not loads null.
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, Object[]> s_Contents = new Dictionary<string, Object[]>();

        static AssetBundle()
        {
            PlayerLoop.EngineReset += () => s_Contents.Clear();
        }

        // Stand-in only.
        public static void Register(string bundleName, params Object[] assets)
        {
            s_Contents[bundleName] = assets;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundle bundle = null;
            if (File.Exists(path))
            {
                bundle = new AssetBundle();
                bundle.name = Path.GetFileName(path);
            }
            return new AssetBundleCreateRequest(bundle);
        }

        public AssetBundleRequest LoadAllAssetsAsync<T>()
        {
            Object[] assets;
            s_Contents.TryGetValue(name, out assets);
            return new AssetBundleRequest(assets == null ? new Object[0] : System.Array.FindAll(assets, a => a is T));
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
