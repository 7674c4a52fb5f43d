// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes by name. A load takes effect
// at the end of the frame: the old scene's objects go (but those kept by DontDestroyOnLoad), then
// the host's builder makes the new scene's objects, which are awoken before the load events.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int index) { this.name = name; buildIndex = index; }
        public string name { get; }
        public int buildIndex { get; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        static Scene active;
        static int loads;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) { EngineLoop.pendingScene = sceneName; }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            var op = new AsyncOperation();
            EngineLoop.Later(op.Complete);
            return op;
        }

        internal static void Load(string name)
        {
            var old = active;
            EngineLoop.UnloadScene();
            active = new Scene(name, loads++);
            Time.LevelLoaded();
            Engine.Print("Scene " + name);
            Engine.Build(() => Engine.SceneBuilder?.Invoke(name));
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            activeSceneChanged?.Invoke(old, active);
        }

        internal static void Reset()
        {
            active = default(Scene);
            loads = 0;
            activeSceneChanged = null;
            sceneLoaded = null;
        }
    }
}
