// Stand-in for the Unity engine's UnityEngine.SceneManagement. Scene files are not written, so loading
// makes an empty scene of that name; sceneLoaded/sceneUnloaded are raised on the next frame.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly EngineLoop.SceneData data;
        internal Scene(EngineLoop.SceneData data) { this.data = data; }

        public string name => data?.name;
        public bool IsValid() => data != null && !data.unloaded;

        public GameObject[] GetRootGameObjects()
        {
            var d = data;
            bool valid = IsValid();
            return EngineLoop.gameObjects.FindAll(g => valid && g.sceneData == d && g.transform.parentT == null).ToArray();
        }

        public override bool Equals(object other) => other is Scene s && s.data == data;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded
        {
            add => EngineLoop.sceneLoaded += value;
            remove => EngineLoop.sceneLoaded -= value;
        }

        public static event UnityAction<Scene> sceneUnloaded
        {
            add => EngineLoop.sceneUnloaded += value;
            remove => EngineLoop.sceneUnloaded -= value;
        }

        // Single unloads every other scene first and makes the new one active.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Any name loads here; Unity logs an error and returns null for a scene not added to
            // the build.
            var d = new EngineLoop.SceneData(sceneName);
            if (mode == LoadSceneMode.Single) foreach (var s in EngineLoop.scenes.ToArray()) Unload(s);
            EngineLoop.scenes.Add(d);
            // The scene is added and made active at once here; Unity makes it active only when
            // loading completes, a frame or more later.
            if (mode == LoadSceneMode.Single || EngineLoop.activeScene == null) EngineLoop.activeScene = d;
            var op = new AsyncOperation();
            EngineLoop.Queue(() =>
            {
                op.done = true;
                EngineLoop.Raise(EngineLoop.sceneLoaded, h => h(new Scene(d), mode));
            });
            return op;
        }

        // Destroys the scene's objects now; null (and an error) for a scene that is not loaded or the last one.
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var d = EngineLoop.scenes.Find(s => s.name == sceneName);
            if (d == null || EngineLoop.scenes.Count == 1)
            {
                Debug.LogError("Scene '" + sceneName + "' can't be unloaded: " + (d == null ? "it is not loaded" : "it is the last loaded scene"));
                return null;
            }
            return Unload(d);
        }

        static AsyncOperation Unload(EngineLoop.SceneData d)
        {
            foreach (var root in new Scene(d).GetRootGameObjects()) Object.Destroy(root);
            d.unloaded = true;
            EngineLoop.scenes.Remove(d);
            if (EngineLoop.activeScene == d) EngineLoop.activeScene = EngineLoop.scenes.Count > 0 ? EngineLoop.scenes[0] : null;
            var op = new AsyncOperation();
            EngineLoop.Queue(() =>
            {
                op.done = true;
                EngineLoop.Raise(EngineLoop.sceneUnloaded, h => h(new Scene(d)));
            });
            return op;
        }

        public static Scene GetSceneByName(string name) => new Scene(EngineLoop.scenes.Find(s => s.name == name));

        // New GameObjects go to the active scene.
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            EngineLoop.activeScene = scene.data;
            return true;
        }
    }
}
