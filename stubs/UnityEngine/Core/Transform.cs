// Stand-in for the engine's Transform (UnityEngine): local position, rotation and scale under a parent, world values
// composed through the parents, the ordered list of children. Scene roots are kept in their own ordered list.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;
        [NonSerialized] internal Transform p;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();

        internal static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        internal static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => p == null ? lp : p.TransformPoint(lp);
            set => lp = p == null ? value : p.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => p == null ? lr : p.rotation * lr;
            set => lr = p == null ? value : Quaternion.Inverse(p.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Scales are multiplied axis by axis and parent rotations are ignored, so under a rotated
        /// parent with non-uniform scale this differs from Unity's lossyScale, which takes the
        /// rotation into account.
        /// </summary>
        public Vector3 lossyScale => p == null ? ls : Mul(p.lossyScale, ls);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 v)
        {
            v = lp + lr * Mul(ls, v);
            return p == null ? v : p.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 v)
        {
            if (p != null) v = p.InverseTransformPoint(v);
            return Div(Quaternion.Inverse(lr) * (v - lp), ls);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);

        void Turn(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) lr = lr * q;
            else rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        // Hierarchy.
        public Transform parent { get => p; set => SetParent(value, true); }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];

        internal Transform Root()
        {
            Transform t = this;
            while (t.p != null) t = t.p;
            return t;
        }

        // The list this transform sits in: its parent's children, or the scene roots (none for a prefab's root).
        internal List<Transform> Siblings() => p != null ? p.kids : go.asset ? null : roots;

        internal void Attach(Transform parent, int index = -1)
        {
            Siblings()?.Remove(this);
            p = parent;
            List<Transform> l = Siblings();
            l?.Insert(index < 0 || index > l.Count ? l.Count : index, this);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        // With worldPositionStays the object keeps its place, turn and size in the world; else its local values.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (Transform t = parent; t != null; t = t.p)
                if (t == this) { Debug.LogError("Can't make '" + name + "' a child of itself or of its own child."); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = go.activeInHierarchy;
            Attach(parent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                ls = p == null ? scale : Div(scale, p.lossyScale);
            }
            go.Changed(was);
        }

        public void DetachChildren() { while (kids.Count > 0) kids[0].SetParent(null); }

        public int GetSiblingIndex() => Siblings()?.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index) => Attach(p, Math.Max(index, 0));
        public void SetAsFirstSibling() => Attach(p, 0);
        public void SetAsLastSibling() => Attach(p);

        // A direct child by name, or a path of names through children ("a/b/c"); inactive ones count.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.kids.Find(k => k.go.nm == part);
                if (t == null) break;
            }
            return t;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < kids.Count; i++) yield return kids[i];
        }

        // Turns this Transform into a RectTransform in place (keeping its values, place and children).
        internal RectTransform ToRect()
        {
            var r = new RectTransform { go = go, lp = lp, lr = lr, ls = ls, p = p, kids = kids };
            foreach (Transform k in kids) k.p = r;
            List<Transform> l = Siblings();
            if (l != null) l[l.IndexOf(this)] = r;
            go.comps[go.comps.IndexOf(this)] = r;
            go.tf = r;
            destroyed = true;
            return r;
        }
    }

    // A Transform for the UI: a rectangle of sizeDelta (plus the stretch between its anchors in the parent's rectangle)
    // around its pivot; anchoredPosition is the pivot's place from the anchors' reference point.
    public class RectTransform : Transform
    {
        /// <summary>
        /// Here the stored value is localPosition and anchoredPosition is worked out from it, so
        /// changing the anchors, the pivot or the parent's size keeps the local position and shifts
        /// anchoredPosition; Unity keeps anchoredPosition and sizeDelta and moves the rectangle
        /// instead.
        /// </summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        Rect Parent => parent is RectTransform r ? r.rect : default;

        Vector2 Size
        {
            get
            {
                Rect r = Parent;
                return new Vector2(r.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, r.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 s = Size;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        // Where in the parent's rectangle a pivot at anchoredPosition zero sits.
        Vector2 Reference
        {
            get
            {
                Rect r = Parent;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector3 l = localPosition; return new Vector2(l.x, l.y) - Reference; }
            set { Vector2 r = Reference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }
    }
}
