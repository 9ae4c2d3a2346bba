// Stand-in for Unity's UnityEngine.SceneManagement (engine core): scenes are built in code by UnityStandIn.Runtime.SceneBuilders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal string m_Name;
        public string name => m_Name ?? "";
        /// <summary>
        /// This stub always builds the path from the name under Assets/Scenes, while Unity returns
        /// the scene asset's actual path.
        /// </summary>
        public string path => m_Name == null ? "" : "Assets/Scenes/" + m_Name + ".unity";
        public int handle => m_Name?.GetHashCode() ?? 0;
        /// <summary>
        /// This stub takes the build index from the name's position among the Runtime.SceneBuilders
        /// keys, or -1 when absent, while Unity reads it from the build settings list.
        /// </summary>
        public int buildIndex => m_Name == null ? -1 : Runtime.SceneBuilders.Keys.ToList().IndexOf(m_Name);
        public bool isLoaded => m_Name != null && (SceneManager.s_Loaded.Contains(m_Name) || m_Name == SceneManager.DontDestroyName);
        public bool isDirty => false;
        public bool IsValid() => m_Name != null;
        public int rootCount => GetRoots().Count();
        IEnumerable<GameObject> GetRoots()
        {
            string n = m_Name;
            return Registry.Roots.Where(g => n == SceneManager.DontDestroyName ? g.m_DontDestroyOnLoad : !g.m_DontDestroyOnLoad && g.m_SceneName == n);
        }
        public GameObject[] GetRootGameObjects() => GetRoots().ToArray();
        public void GetRootGameObjects(List<GameObject> roots) { roots.Clear(); roots.AddRange(GetRoots()); }
        public static bool operator ==(Scene a, Scene b) => a.m_Name == b.m_Name;
        public static bool operator !=(Scene a, Scene b) => a.m_Name != b.m_Name;
        public bool Equals(Scene o) => this == o;
        public override bool Equals(object o) => o is Scene s && this == s;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal const string DontDestroyName = "DontDestroyOnLoad";
        internal static string s_ActiveName = "";
        internal static float s_LoadTime;
        internal static readonly List<string> s_Loaded = new List<string> { "" };
        static readonly List<Action> s_Pending = new List<Action>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => s_Loaded.Count;
        public static int sceneCountInBuildSettings => Runtime.SceneBuilders.Count;
        public static Scene GetActiveScene() => new Scene { m_Name = s_ActiveName };
        public static Scene GetSceneAt(int index) => new Scene { m_Name = s_Loaded[index] };
        public static Scene GetSceneByName(string name) =>
            name == DontDestroyName || s_Loaded.Contains(name) ? new Scene { m_Name = name } : default;
        public static Scene GetSceneByBuildIndex(int index) => GetSceneByName(Runtime.SceneBuilders.Keys.ElementAtOrDefault(index));
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            s_ActiveName = scene.name;
            return true;
        }

        // Inside a frame the load happens at the end of the frame, as in Unity; outside (from the start) at once.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (Runtime.InFrame) s_Pending.Add(() => Load(sceneName, mode)); else Load(sceneName, mode);
        }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(Runtime.SceneBuilders.Keys.ElementAtOrDefault(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// This stub runs the whole load in one step when RunPending next runs, even when called
        /// outside a frame, and completes the operation then, while Unity spreads an async load
        /// over later frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Runtime.SceneBuilders.ContainsKey(sceneName)) { NotInBuild(sceneName); return null; }
            var op = new AsyncOperation();
            s_Pending.Add(() => { Load(sceneName, mode); op.Complete(); });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(Runtime.SceneBuilders.Keys.ElementAtOrDefault(sceneBuildIndex) ?? "#" + sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(Runtime.SceneBuilders.Keys.ElementAtOrDefault(sceneBuildIndex) ?? "#" + sceneBuildIndex, mode);
        static void NotInBuild(string name) =>
            Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");

        // Runs the loads asked for during the frame (called at the end of each frame).
        internal static void RunPending()
        {
            while (s_Pending.Count > 0)
            {
                var a = s_Pending[0];
                s_Pending.RemoveAt(0);
                a();
            }
        }

        static void Unload(string name)
        {
            foreach (var g in Registry.Roots.ToArray())
                if (!g.m_DontDestroyOnLoad && g.m_SceneName == name) Lifecycle.DestroyNow(g);
            s_Loaded.Remove(name);
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (name == null || !Runtime.SceneBuilders.TryGetValue(name, out var build)) { NotInBuild(name); return; }
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in s_Loaded.ToArray()) Unload(s);
                s_Loaded.Clear();
            }
            if (!s_Loaded.Contains(name)) s_Loaded.Add(name);
            string keep = s_ActiveName;
            s_ActiveName = name;
            if (mode == LoadSceneMode.Single) s_LoadTime = Time.time;
            Runtime.Build(() =>
            {
                try { build(mode); }
                catch (Exception e) { Debug.LogException(e); }
            });
            if (mode == LoadSceneMode.Additive) s_ActiveName = keep;
            var scene = new Scene { m_Name = name };
            try { sceneLoaded?.Invoke(scene, mode); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ResetScenes()
        {
            s_Pending.Clear();
            s_Loaded.Clear(); s_Loaded.Add("");
            s_ActiveName = ""; s_LoadTime = 0f;
        }
    }
}
