// Stand-in for the Unity engine's SceneManagement. A load completes on the next frame: a Single
// load destroys every root object not marked DontDestroyOnLoad, then raises sceneLoaded; whoever
// plays the engine (host or test) builds the scene's objects in that handler.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public Scene(string path)
        {
            this.path = path ?? "";
        }

        // The path the game asked for, e.g. "Scenes/MainMenu".
        public string path { get; }
    }

    public static class SceneManager
    {
        class Pending
        {
            public string m_path;
            public LoadSceneMode m_mode;
            public AsyncOperation m_op;
            public int m_frame;
        }

        static readonly List<Pending> s_pending = new List<Pending>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Pending p = new Pending { m_path = sceneName, m_mode = mode, m_op = new AsyncOperation(), m_frame = Time.frameCount };
            s_pending.Add(p);
            return p.m_op;
        }

        internal static void ProcessPending()
        {
            foreach (Pending p in s_pending.Where(p => p.m_frame < Time.frameCount).ToList())
            {
                s_pending.Remove(p);
                Load(p.m_path, p.m_mode);
                p.m_op.Complete();
            }
        }

        static void Load(string path, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in EngineLoop.LiveObjects(typeof(GameObject), false).Cast<GameObject>().ToList())
                {
                    if (!go.m_destroyed && go.transform.parent == null && !go.m_dontDestroyOnLoad)
                    {
                        EngineLoop.DestroyNow(go);
                    }
                }
            }
            try
            {
                sceneLoaded?.Invoke(new Scene(path), mode);
            }
            catch (Exception e)
            {
                EngineLoop.LogException(e);
            }
        }

        internal static void Reset()
        {
            s_pending.Clear();
        }
    }
}
