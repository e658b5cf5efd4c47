// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: the lifecycle state of a
// component (Awake, OnEnable, OnDisable, OnDestroy sent by name) and MonoBehaviour.StartCoroutine.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool awoken, enabledState, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal bool Live => !destroyed && gameObject.activeInHierarchy && !(this is Behaviour b && !b.isEnabled);

        // Brings the messages up to date: Awake once the object is first active in the hierarchy, then
        // OnEnable/OnDisable as the component becomes live (object active and, for a Behaviour, enabled) or not.
        internal void Refresh()
        {
            if (destroyed || gameObject.dying) return;
            if (!gameObject.activeInHierarchy) { Disable(); return; }
            if (!awoken) { awoken = true; EngineLoop.Send(this, "Awake"); }
            if (Live && !enabledState) { enabledState = true; EngineLoop.Send(this, "OnEnable"); }
            else if (!Live) Disable();
        }

        internal void Disable()
        {
            if (!enabledState) return;
            enabledState = false;
            EngineLoop.StopCoroutines(this);
            EngineLoop.Send(this, "OnDisable");
        }

        internal void DestroyComponent()
        {
            Disable();
            if (awoken) EngineLoop.Send(this, "OnDestroy");
            destroyed = true;
            gameObject.comps.Remove(this);
            EngineLoop.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; if (gameObject != null) Refresh(); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // The first step runs now; the coroutine stops when this behaviour is disabled or destroyed.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!Live)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(co);
            co.Step();
            return co;
        }
    }
}
