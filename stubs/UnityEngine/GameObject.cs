// Stand-in for Unity's engine: GameObject (not the engine; only what src/, the stand-ins, the Player and the tests call).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool isAsset, active = true;
        readonly Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        GameObject(string name, bool asset)
        {
            this.name = name; isAsset = asset;
            _transform = new Transform { go = this };
            comps.Add(_transform);
            if (!asset) World.scene.Add(this);
        }
        // A GameObject that is not in the scene: a prefab or bundle asset (no messages, not found by Find).
        internal static GameObject NewAsset(string name) => new GameObject(name, true);

        public Transform transform => _transform;
        /// <summary>
        /// Any string is taken as a tag in this stub, while Unity rejects a tag that is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any integer is taken as a layer here, while Unity accepts only 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (_transform.parentT == null || _transform.parentT.gameObject.activeInHierarchy);
        internal bool InScene => !isAsset && !destroyed;

        public void SetActive(bool value)
        {
            if (active == value) return;
            World.ChangeHierarchy(this, () => active = value);
        }

        // The subtree in preorder; inactive objects (and their children) only when asked.
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var c in _transform.children.ToList())
                foreach (var g in c.gameObject.Tree(includeInactive)) yield return g;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent: " + componentType + " is not a component class.");
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)World.Create(componentType);
            c.go = this; comps.Add(c);
            if (c is MonoBehaviour mb && !isAsset)
            {
                World.behaviours.Add(mb);
                if (activeInHierarchy) World.Wake(mb);
            }
            return c;
        }

        public Component GetComponent(Type type) => comps.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component[] GetComponents(Type type) => comps.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type).FirstOrDefault();
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Renderer renderer => GetComponent<Renderer>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Collider collider => GetComponent<Collider>();

        // Active scene objects by name, or by a path of names ("a/b/c", "/root/child").
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var g in World.scene.ToList())
            {
                if (g.destroyed || !g.activeInHierarchy || g.name != parts[0]) continue;
                if (name.StartsWith("/") && g.transform.parentT != null) continue;
                if (parts.Length == 1) return g;
                var t = g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options, false);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            SendMessage(methodName, value, options, true);
        void SendMessage(string methodName, object value, SendMessageOptions options, bool hasValue)
        {
            if (InScene && !activeInHierarchy) return; // messages are not sent to inactive objects
            bool got = false;
            foreach (var c in comps.OfType<MonoBehaviour>().ToList())
                if (!c.destroyed) got |= World.Deliver(c, methodName, value, hasValue);
            if (!got && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
