// Stand-in for UnityEngine.SceneManagement.SceneManager and LoadSceneMode (Unity engine): see README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    // Scenes are not assets here: loading one runs the builder the host registered under its name.
    public class SceneManager
    {
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();

        // Stand-in only.
        public static void RegisterScene(string name, Action build)
        {
            s_Builders[name] = build;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return new SceneLoadOperation(sceneName, mode, Known(sceneName));
        }

        // The host's start: builds the scene at once.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Known(sceneName))
            {
                Load(sceneName, mode);
            }
        }

        private static bool Known(string sceneName)
        {
            if (sceneName != null && s_Builders.ContainsKey(sceneName))
            {
                return true;
            }
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        // Single mode first destroys every root object not marked DontDestroyOnLoad; the scene's Awake/OnEnable run once it is built.
        internal static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                PlayerLoop.DestroyScene();
            }
            PlayerLoop.BeginDefer();
            try
            {
                s_Builders[sceneName]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                PlayerLoop.EndDefer();
            }
        }

        internal static void Clear()
        {
            s_Builders.Clear();
        }

        // Progress climbs to 0.9 over two frames and holds there until allowSceneActivation.
        private sealed class SceneLoadOperation : AsyncOperation
        {
            private readonly string m_Name;
            private readonly LoadSceneMode m_Mode;
            private readonly bool m_Known;

            internal SceneLoadOperation(string name, LoadSceneMode mode, bool known)
            {
                m_Name = name;
                m_Mode = mode;
                m_Known = known;
            }

            internal override void EngineStep()
            {
                if (!m_Known)
                {
                    Complete();
                    return;
                }
                if (m_Progress < 0.9f)
                {
                    m_Progress = Math.Min(0.9f, m_Progress + 0.45f);
                    return;
                }
                if (allowSceneActivation)
                {
                    Load(m_Name, m_Mode);
                    Complete();
                }
            }
        }
    }
}
