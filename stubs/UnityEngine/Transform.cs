// Stand-in for the Unity engine's Transform: local position/rotation/scale, the parent link, and world
// values composed through the parents.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentT;

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value); }

        // Keeps the local values; the object's activation follows its new parent. Unparented, it stays
        // in the scene of its former root.
        public void SetParent(Transform p)
        {
            if (ReferenceEquals(p, parentT)) return;
            for (var t = p; t is object; t = t.parentT)
                if (ReferenceEquals(t, this)) { Debug.LogError("Can't parent a transform to itself or its child"); return; }
            // Both this and the parent setter keep the local values; Unity's parent setter and
            // one-argument SetParent keep the world position instead.
            var formerScene = gameObject.RootScene;
            parentT?.children.Remove(this);
            parentT = p;
            if (p is object) p.children.Add(this); else gameObject.sceneData = formerScene;
            gameObject.RefreshTree();
        }

        internal Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.rotation * Vector3.Scale(parentT.lossyScale, localPosition) + parentT.position;
            set
            {
                if (parentT == null) { localPosition = value; return; }
                var l = Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
                var s = parentT.lossyScale;
                localPosition = new Vector3(s.x == 0 ? 0 : l.x / s.x, s.y == 0 ? 0 : l.y / s.y, s.z == 0 ? 0 : l.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value.x, value.y, value.z);
        }
    }
}
