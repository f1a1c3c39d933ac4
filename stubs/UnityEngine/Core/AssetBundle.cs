// Stand-in for UnityEngine.AssetBundle (Unity engine): see README.md.
using System.IO;

namespace UnityEngine
{
    // The bundles' contents cannot be read: a bundle file that is there loads as an empty bundle, one that is not loads null.
    public class AssetBundle : Object
    {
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
            return new AssetBundleRequest(new Object[0]);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
