// Stand-in for the Unity engine's GameObject: its components (a Transform first), activation with the
// lifecycle messages, and its scene (new objects go to the active scene; a child's scene is its root's).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal EngineLoop.SceneData sceneData;
        internal bool active = true, dying;

        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            sceneData = EngineLoop.activeScene;
            EngineLoop.gameObjects.Add(this);
            transform = new Transform { gameObject = this };
            comps.Add(transform);
            EngineLoop.components.Add(transform);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

        internal EngineLoop.SceneData RootScene
        {
            get { var t = transform; while (t.parentT != null) t = t.parentT; return t.gameObject.sceneData; }
        }
        public Scene scene => new Scene(RootScene);

        public void SetActive(bool value)
        {
            // A destroyed object silently ignores SetActive in this stub, unlike Unity, which
            // throws a MissingReferenceException.
            if (active == value || destroyed) return;
            active = value;
            RefreshTree();
        }

        internal void RefreshTree()
        {
            foreach (var c in comps.ToArray()) c.Refresh();
            foreach (var child in transform.children.ToArray()) child.gameObject.RefreshTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // [RequireComponent] types are added first; Awake/OnEnable run now if the object is active.
        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            comps.Add(c);
            EngineLoop.components.Add(c);
            c.Refresh();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in comps) if (!c.destroyed && c is T t) found.Add(t);
            return found.ToArray();
        }

        // Self first, then the children depth-first; active objects only.
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));
        public Component GetComponentInChildren(Type type)
        {
            if (!activeInHierarchy) return null;
            var c = GetComponent(type);
            foreach (var child in transform.children)
                if (c == null) c = child.gameObject.GetComponentInChildren(type);
            return c;
        }

        internal void DestroyTree()
        {
            if (dying) return;
            var all = new List<GameObject>();
            Collect(all);
            foreach (var g in all) g.dying = true;
            foreach (var g in all) foreach (var c in g.comps.ToArray()) c.Disable();
            foreach (var g in all)
                foreach (var c in g.comps.ToArray())
                {
                    if (c.awoken) EngineLoop.Send(c, "OnDestroy");
                    c.destroyed = true;
                    EngineLoop.components.Remove(c);
                }
            foreach (var g in all) { g.destroyed = true; EngineLoop.gameObjects.Remove(g); }
            transform.parentT?.children.Remove(transform);
        }

        void Collect(List<GameObject> all)
        {
            all.Add(this);
            foreach (var child in transform.children) child.gameObject.Collect(all);
        }
    }
}
