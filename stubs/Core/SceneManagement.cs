// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes registered by the player) and AsyncOperation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's allowSceneActivation, priority and completed event are absent from this stub.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal float m_progress;
        internal bool m_done;
        internal Action m_activate;

        public bool isDone
        {
            get { return m_done; }
        }

        public float progress
        {
            get { return m_progress; }
        }

        // One frame of loading: progress rises to 0.9, then the scene is activated when allowed.
        internal void Step()
        {
            if (m_done) return;
            if (m_progress < 0.9f)
            {
                m_progress = Math.Min(0.9f, m_progress + 0.3f);
                return;
            }
            // Nothing here holds the scene back: once progress is at 0.9, the next step activates
            // it, where Unity stays at 0.9 while allowSceneActivation is false. From zero,
            // progress reads 0.3, 0.6, 0.9 and then 1 on the fourth step.
            m_activate();
            m_progress = 1f;
            m_done = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    sealed class SceneData
    {
        internal string name;

        internal SceneData(string name)
        {
            this.name = name;
        }
    }

    public struct Scene
    {
        internal SceneData m_data;

        internal Scene(SceneData data)
        {
            m_data = data;
        }

        public string name
        {
            get { return m_data == null ? null : m_data.name; }
        }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> s_build = new List<KeyValuePair<string, Action>>();
        static readonly List<KeyValuePair<int, LoadSceneMode>> s_pendingLoads = new List<KeyValuePair<int, LoadSceneMode>>();
        static readonly List<AsyncOperation> s_async = new List<AsyncOperation>();
        static SceneData s_active;
        static SceneData s_building;

        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad");
        // Objects registered as assets (Resources.Register) belong to no loaded scene.
        internal static readonly SceneData AssetScene = new SceneData("");

        // Registers a scene in build order ("Assets/Scenes/<name>.unity") with the code that
        // creates its objects.
        public static void Register(string name, Action build)
        {
            s_build.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static string NameOf(int buildIndex)
        {
            return s_build[buildIndex].Key;
        }

        internal static string PathOf(string name)
        {
            return "Assets/Scenes/" + name + ".unity";
        }

        public static int sceneCountInBuildSettings
        {
            get { return s_build.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Active());
        }

        static SceneData Active()
        {
            if (s_active == null) s_active = new SceneData("");
            return s_active;
        }

        internal static SceneData SceneForNewObject()
        {
            return s_building ?? Active();
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || scene.m_data == null) return;
            go.transform.root.gameObject.SetSceneOfTree(scene.m_data);
        }

        static int IndexOf(string sceneName)
        {
            for (int i = 0; i < s_build.Count; i++)
            {
                if (s_build[i].Key == sceneName || PathOf(s_build[i].Key) == sceneName) return i;
            }
            return -1;
        }

        // A load asked for during a frame happens at the end of that frame.
        public static void LoadScene(string sceneName)
        {
            int index = Registered(sceneName);
            if (index < 0) return;
            if (PlayerLoop.InFrame) s_pendingLoads.Add(new KeyValuePair<int, LoadSceneMode>(index, LoadSceneMode.Single));
            else DoLoad(index, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = Registered(sceneName);
            if (index < 0) return null;
            AsyncOperation op = new AsyncOperation();
            op.m_activate = () => DoLoad(index, mode);
            s_async.Add(op);
            return op;
        }

        static int Registered(string sceneName)
        {
            int index = IndexOf(sceneName);
            if (index < 0) Debug.LogError("LoadScene: no scene named '" + sceneName + "' is registered.");
            return index;
        }

        static void DoLoad(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Lifecycle.AllObjects().ToArray())
                {
                    if (go.m_destroyed || go.transform.m_parent != null) continue;
                    if (go.m_scene == DontDestroyScene || go.m_scene == AssetScene) continue;
                    Lifecycle.DestroyNow(go);
                }
                s_active = null;
            }
            SceneData scene = new SceneData(s_build[index].Key);
            if (s_active == null || mode == LoadSceneMode.Single) s_active = scene;
            SceneData previous = s_building;
            s_building = scene;
            Lifecycle.BeginDefer();
            try
            {
                s_build[index].Value?.Invoke();
            }
            finally
            {
                s_building = previous;
                Lifecycle.EndDefer();
            }
        }

        internal static void StepAsync()
        {
            foreach (AsyncOperation op in s_async.ToArray()) op.Step();
            s_async.RemoveAll(op => op.isDone);
        }

        internal static void ProcessPendingLoads()
        {
            while (s_pendingLoads.Count > 0)
            {
                KeyValuePair<int, LoadSceneMode> load = s_pendingLoads[0];
                s_pendingLoads.RemoveAt(0);
                DoLoad(load.Key, load.Value);
            }
        }

        internal static void ResetAll()
        {
            s_build.Clear();
            s_pendingLoads.Clear();
            s_async.Clear();
            s_active = null;
            s_building = null;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= SceneManager.sceneCountInBuildSettings) return "";
            return SceneManager.PathOf(SceneManager.NameOf(buildIndex));
        }
    }
}
