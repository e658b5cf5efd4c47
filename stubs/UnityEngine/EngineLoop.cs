// Stand-in for the Unity engine's player loop (host API, not a Unity name): RunFrame runs one frame -
// Time, pending Starts, Updates, coroutine steps, the queued scene events, then one-frame input is
// cleared. Reset gives a fresh engine. Also holds Time and the lookup of messages by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal class SceneData
        {
            public readonly string name;
            public bool unloaded;
            public SceneData(string name) { this.name = name; }
        }

        internal static List<GameObject> gameObjects;
        internal static List<Component> components;
        internal static List<Coroutine> coroutines;
        internal static List<SceneData> scenes;
        internal static SceneData activeScene;
        internal static int frame;
        internal static UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static UnityAction<Scene> sceneUnloaded;
        static List<KeyValuePair<int, Action>> sceneEvents;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static bool QuitRequested { get; internal set; }

        static EngineLoop() { Reset(); }

        // Forgets every object (marked destroyed, no messages), coroutine, scene and scene event handler;
        // Time, Input and the quality level start over; the first scene "Main" is active.
        public static void Reset()
        {
            if (gameObjects != null)
            {
                foreach (var go in gameObjects) { go.destroyed = true; foreach (var c in go.comps) c.destroyed = true; }
                foreach (var co in coroutines) co.done = true;
            }
            gameObjects = new List<GameObject>();
            components = new List<Component>();
            coroutines = new List<Coroutine>();
            sceneEvents = new List<KeyValuePair<int, Action>>();
            scenes = new List<SceneData> { new SceneData("Main") };
            activeScene = scenes[0];
            sceneLoaded = null;
            sceneUnloaded = null;
            frame = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Input.Clear();
            QualitySettings.level = QualitySettings.defaultLevel;
            QuitRequested = false;
        }

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var c in components.ToArray())
                if (!c.destroyed && c.enabledState && !c.started) { c.started = true; Send(c, "Start"); }
            foreach (var c in components.ToArray())
                if (!c.destroyed && c.enabledState && c.started) Send(c, "Update");
            foreach (var co in coroutines.ToArray()) co.Tick();
            coroutines.RemoveAll(co => co.done);
            var due = sceneEvents.FindAll(e => e.Key < frame);
            sceneEvents.RemoveAll(e => e.Key < frame);
            foreach (var e in due) e.Value();
            Input.EndFrame(frame);
        }

        // Calls the parameterless method of that name (private too, base classes too) if the component
        // has one; an exception is logged. An IEnumerator result (e.g. IEnumerator Start) runs as a coroutine.
        internal static void Send(Component c, string name)
        {
            var key = (c.GetType(), name);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            try
            {
                if (m.Invoke(c, null) is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Raise<TDel>(TDel handlers, Action<TDel> call) where TDel : Delegate
        {
            if (handlers == null) return;
            foreach (TDel h in handlers.GetInvocationList()) Guard(() => call(h));
        }

        // The action runs in the next frame's scene-event phase.
        internal static void Queue(Action a) => sceneEvents.Add(new KeyValuePair<int, Action>(frame, a));

        internal static void StopCoroutines(Component owner)
        {
            foreach (var co in coroutines) if (co.owner == owner) co.done = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }
}
