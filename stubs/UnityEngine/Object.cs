// Stand-in for the Unity engine's Object: name, Unity-style null (a destroyed object == null), the
// finds over active objects, Destroy, and Instantiate (copies a hierarchy and its serialized fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // Equals stays reference equality; == is Unity's null check
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get => this is Component c && c.gameObject is GameObject go ? go.name : objectName;
            set { if (this is Component c && c.gameObject is GameObject go) go.name = value; else objectName = value; }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            if (type.IsAssignableFrom(typeof(GameObject)))
                foreach (var go in EngineLoop.gameObjects) if (go.activeInHierarchy) found.Add(go);
            foreach (var c in EngineLoop.components)
                if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy && !(c is Behaviour b && !b.enabled)) found.Add(c);
            var result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));
        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        // Immediate: OnDisable (if enabled) then OnDestroy (if awoken), on the object and its children.
        public static void Destroy(Object obj)
        {
            // Unity only marks the object and destroys it at the end of the current frame; here it
            // compares equal to null as soon as this returns.
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform) Debug.LogError("Can't destroy a Transform; destroy its GameObject instead.");
            else if (obj is Component c) c.DestroyComponent();
            else obj.destroyed = true;
        }

        // Clones the GameObject hierarchy (a new root in the active scene) and its components' serialized
        // fields; references into the original hierarchy point to their clones. Awake/OnEnable then run.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("Instantiate needs a live GameObject or Component");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            root.transform.position = position;
            root.transform.rotation = rotation;
            root.RefreshTree();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject g, Transform parent, Dictionary<object, object> map)
        {
            var clone = new GameObject(g.name) { active = g.active };
            map[g] = clone;
            map[g.transform] = clone.transform;
            clone.transform.localPosition = g.transform.localPosition;
            clone.transform.localRotation = g.transform.localRotation;
            clone.transform.localScale = g.transform.localScale;
            if (parent != null) { clone.transform.parentT = parent; parent.children.Add(clone.transform); }
            foreach (var c in g.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = clone;
                clone.comps.Add(n);
                EngineLoop.components.Add(n);
                map[c] = n;
                if (c is Behaviour b) ((Behaviour)n).isEnabled = b.isEnabled;
            }
            foreach (var child in g.transform.children) CloneTree(child.gameObject, clone.transform, map);
            return clone;
        }

        static bool IsEngine(Type t) => t.Namespace is string n && (n.StartsWith("UnityEngine") || n == "TMPro");

        // Unity copies serialized fields: public or [SerializeField], not readonly or [NonSerialized];
        // the engine's own components copy all their state.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsEngine(t) || IsSerialized(f))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate || v.GetType().IsValueType) return v;
            // A reference met again maps to the same copy, so a list or serializable object shared
            // by two fields stays shared in the clone. Unity's plain serialization gives each
            // field its own copy.
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object) return v;
            var t = v.GetType();
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (var x in (IList)v) n.Add(CopyValue(x, map));
                return n;
            }
            // The clone shares the original's instance for a type without [Serializable]. Unity
            // does not serialize such a field, so a Unity clone keeps the value its own
            // construction gave.
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return v;
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
