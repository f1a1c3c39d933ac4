// Stand-in for UnityEngine.AssetBundle (Unity engine): see README.md.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // The bundles' contents cannot be read: a bundle file that is there loads with the assets the host or a test registered
    // under its file name, else as a bundle of blank assets, one per name the file lists (one a line; an empty file is an
    // empty bundle); one that is not there loads null.
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, Object[]> s_Contents = new Dictionary<string, Object[]>();

        string mPath;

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
                bundle.mPath = path;
            }
            return new AssetBundleCreateRequest(bundle);
        }

        public AssetBundleRequest LoadAllAssetsAsync<T>()
        {
            Object[] registered;
            if (s_Contents.TryGetValue(name, out registered))
            {
                return new AssetBundleRequest(System.Array.FindAll(registered, a => a is T));
            }
            List<Object> assets = new List<Object>();
            foreach (string line in File.ReadAllLines(mPath))
            {
                if (line.Trim().Length > 0)
                {
                    Object asset = (Object)System.Activator.CreateInstance(typeof(T), true);
                    asset.name = line.Trim();
                    assets.Add(asset);
                }
            }
            return new AssetBundleRequest(assets.ToArray());
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }
}
