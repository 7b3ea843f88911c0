// Stand-in for Unity's engine: Object, the base of engine objects (not the engine; only what src/ and the stand-ins call).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name;
        public virtual string name { get => _name; set => _name = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!Dead(obj)) World.pendingDestroys.Add((obj, Time.t + t));
        }
        public static void DestroyObject(Object obj, float t = 0f) => Destroy(obj, t);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so assets are destroyed too; Unity
        /// refuses to destroy an asset unless it is true and logs an error instead.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => World.Kill(obj);

        public static Object Instantiate(Object original) => Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object[] FindObjectsOfType(Type type) =>
            World.scene.Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => type == typeof(GameObject) ? new Object[] { g } : g.comps.Where(type.IsInstanceOfType).Cast<Object>())
                .Where(o => !o.destroyed).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        // Instantiate: copies the hierarchy as assets first, copies fields, then puts it in the scene and wakes it.
        static Object Clone(Object orig, Vector3? pos, Quaternion? rot)
        {
            if (Dead(orig)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(orig is GameObject) && !(orig is Component))
            {
                // The copy shares every reference field with the original, so a Material copied
                // here shares its colour, texture and float tables with the source, unlike Unity,
                // whose copy is independent.
                var o = (Object)orig.MemberwiseClone();
                o.name = orig.name + "(Clone)";
                return o;
            }
            var src = orig as GameObject ?? ((Component)orig).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, null, map);
            root.name = src.name + "(Clone)";
            foreach (var kv in map.ToList())
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
            root.transform.position = pos ?? src.transform.position;
            root.transform.rotation = rot ?? src.transform.rotation;
            var all = root.Tree(true).ToList();
            foreach (var g in all)
            {
                g.isAsset = false; World.scene.Add(g);
                foreach (var mb in g.comps.OfType<MonoBehaviour>()) World.behaviours.Add(mb);
            }
            foreach (var g in all)
                if (!g.destroyed && g.activeInHierarchy)
                    foreach (var mb in g.comps.OfType<MonoBehaviour>().ToList()) World.Wake(mb);
            return (Object)map[orig];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = GameObject.NewAsset(src.name);
            go.tag = src.tag; go.layer = src.layer; go.active = src.active;
            map[src] = go; map[src.transform] = go.transform;
            var t = go.transform; var st = src.transform;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)World.Create(c.GetType());
                n.go = go; go.comps.Add(n); map[c] = n;
            }
            foreach (var ch in st.children.ToList()) CloneTree(ch.gameObject, t, map);
            return go;
        }

        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            if (src is Behaviour b) ((Behaviour)dst).disabled = b.disabled;
            for (var t = src.GetType(); t != null && t != typeof(object) && !coreTypes.Contains(t); t = t.BaseType)
            {
                bool eng = t.Assembly == engine;
                foreach (var f in t.GetFields(Fields))
                {
                    if (!eng && (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))) continue;
                    if (CopyValue(f.GetValue(src), map, eng, depth, out var v)) f.SetValue(dst, v);
                }
            }
        }

        static bool CopyValue(object v, Dictionary<object, object> map, bool shallowOk, int depth, out object r)
        {
            r = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) r = m; return true; }
            if (depth > 7) return false;
            var vt = v.GetType();
            if (v is Array a && vt.GetArrayRank() == 1)
            {
                var na = Array.CreateInstance(vt.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { if (!CopyValue(a.GetValue(i), map, shallowOk, depth + 1, out var e)) return shallowOk; na.SetValue(e, i); }
                r = na; return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (var x in (IList)v) { if (!CopyValue(x, map, shallowOk, depth + 1, out var e)) return shallowOk; nl.Add(e); }
                r = nl; return true;
            }
            if (vt.IsSerializable && !(v is Delegate) && !(v is IEnumerable))
            {
                var n = World.Create(vt); CopyFields(v, n, map, depth + 1); r = n; return true;
            }
            return shallowOk;
        }
    }
}
