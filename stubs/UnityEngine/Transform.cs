// Stand-in for Unity's engine: Transform (not the engine; only what src/, the stand-ins, the Player and the tests call).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform() { }

        static Quaternion Inv(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? a.x : a.x / b.x, b.y == 0 ? a.y : a.y / b.y, b.z == 0 ? a.z : a.z / b.z);

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        /// <summary>
        /// Scales are multiplied axis by axis and rotation is ignored, so under a rotated,
        /// non-uniformly scaled ancestor this and position differ from Unity, which composes full
        /// transform matrices.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? ls : Mul(parentT.lossyScale, ls);
        public Vector3 position
        {
            get => parentT == null ? lp : parentT.position + parentT.rotation * Mul(parentT.lossyScale, lp);
            set => lp = parentT == null ? value : Div(Inv(parentT.rotation) * (value - parentT.position), parentT.lossyScale);
        }
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Inv(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Transform parent { get => parentT; set => SetParent(value); }
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == parentT) return;
            for (var a = p; a != null; a = a.parentT) if (a == this) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            World.ChangeHierarchy(gameObject, () =>
            {
                parentT?.children.Remove(this);
                parentT = Dead(p) ? null : p;
                parentT?.children.Add(this);
            });
            if (worldPositionStays) { position = wp; rotation = wr; ls = parentT == null ? ws : Div(ws, parentT.lossyScale); }
        }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        // A child by name or path ("a/b"); inactive children too, as in the engine.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (var part in name.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }
        public Transform FindChild(string name) => Find(name);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }
}
