// Stand-in for UnityEngine.Resources (Unity engine): see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    // The game's Resources folder is not here: a path loads null unless the host or a test registered an object under it.
    public sealed class Resources
    {
        private static readonly Dictionary<string, Object> s_Registry = new Dictionary<string, Object>();

        // Stand-in only.
        public static void Register(string path, Object asset)
        {
            s_Registry[path] = asset;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            Object asset;
            s_Registry.TryGetValue(path.Replace('\\', '/'), out asset);
            return new ResourceRequest(asset as T);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        internal static void Clear()
        {
            s_Registry.Clear();
        }
    }
}
