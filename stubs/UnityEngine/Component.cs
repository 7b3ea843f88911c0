// Stand-in for Unity's engine: Component and Behaviour (not the engine; only what src/, the stand-ins, the Player and the tests call).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            go.SendMessage(methodName, value, options);

        public Renderer renderer => go.renderer;
        public AudioSource audio => go.audio;
        public Rigidbody rigidbody => go.rigidbody;
        public Collider collider => go.collider;
    }

    public class Behaviour : Component
    {
        internal bool disabled; // so that components made without a constructor start enabled
        public bool enabled
        {
            get => !disabled;
            set
            {
                if (value != disabled) return;
                disabled = !value;
                if (this is MonoBehaviour mb) World.EnabledChanged(mb);
            }
        }
    }
}
