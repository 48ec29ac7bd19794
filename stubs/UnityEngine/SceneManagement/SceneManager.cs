// Stand-in for UnityEngine.SceneManagement (Unity engine): Scene handles, the active scene and LoadScene from builders the host registered.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        public int handle => _handle;

        public string name => SceneManager.s_names.TryGetValue(_handle, out string n) ? n : null;

        public bool isLoaded => SceneManager.s_loaded.Contains(_handle);

        public bool IsValid() => SceneManager.s_names.ContainsKey(_handle);

        public bool Equals(Scene other) => _handle == other._handle;

        public override bool Equals(object obj) => obj is Scene other && Equals(other);

        public override int GetHashCode() => _handle;

        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;

        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();
        internal static readonly HashSet<int> s_loaded = new HashSet<int>();
        internal static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        private static int s_nextHandle;
        private static int s_activeHandle;
        private static int s_buildingHandle;
        private static string s_pending;

        static SceneManager()
        {
            Reset();
        }

        // New GameObjects belong to the scene being built, else to the active scene.
        internal static int CreationSceneHandle => s_buildingHandle != 0 ? s_buildingHandle : s_activeHandle;

        public static Scene GetActiveScene() => new Scene(s_activeHandle);

        // Never while the caller runs: at the end of the current frame (or of the next one when called between frames).
        // Single is the only mode the game names.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!s_builders.ContainsKey(sceneName ?? string.Empty))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }

            s_pending = sceneName;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || go._transform._parent != null || !scene.isLoaded)
            {
                Debug.LogError("MoveGameObjectToScene needs a root GameObject and a loaded scene.");
                return;
            }

            go._sceneHandle = scene.handle;
        }

        internal static void RunPendingLoad()
        {
            if (s_pending is { } pending)
            {
                s_pending = null;
                LoadNow(pending);
            }
        }

        internal static void LoadNow(string sceneName)
        {
            foreach (GameObject go in UnityHost.s_objects.ToArray())
            {
                bool dontSave = (go.hideFlags & HideFlags.DontSave) == HideFlags.DontSave;
                if (!go._destroyed && go._transform._parent == null && !go._isPrefabAsset && !dontSave)
                {
                    UnityHost.DestroyNow(go);
                }
            }

            foreach (int unloaded in s_loaded)
            {
                s_names.Remove(unloaded);
            }

            s_loaded.Clear();
            int handle = ++s_nextHandle;
            s_names[handle] = sceneName;
            s_loaded.Add(handle);
            s_activeHandle = handle;

            s_buildingHandle = handle;
            UnityHost.s_suspend++;
            try
            {
                // Unity loads the scene's saved contents from the build; here the builder the host
                // registered creates its objects in code. While it runs, s_buildingHandle sends
                // each new GameObject to the new scene.
                s_builders[sceneName]();
            }
            finally
            {
                UnityHost.s_suspend--;
                s_buildingHandle = 0;
            }

            UnityHost.SyncAll();
        }

        internal static void Reset()
        {
            s_names.Clear();
            s_loaded.Clear();
            s_builders.Clear();
            s_pending = null;
            s_buildingHandle = 0;
            s_activeHandle = ++s_nextHandle;
            s_names[s_activeHandle] = "Untitled";
            s_loaded.Add(s_activeHandle);
        }
    }
}
