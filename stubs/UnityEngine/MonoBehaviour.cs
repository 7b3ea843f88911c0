// Stand-in for Unity's engine: MonoBehaviour (not the engine; only what src/ and the plugin stand-ins call).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCo(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = World.FindMethod(GetType(), methodName, value != null);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return World.StartCo(this, (IEnumerator)m.Invoke(this, value != null ? new[] { value } : null), methodName);
        }
        public void StopCoroutine(string methodName) => World.StopCos(this, c => c.method == methodName);
        public void StopCoroutine(IEnumerator routine) => World.StopCos(this, c => c.e == routine);
        public void StopCoroutine(Coroutine routine) => World.StopCos(this, c => c == routine);
        public void StopAllCoroutines() => World.StopCos(this, c => true);

        public void Invoke(string methodName, float time) => World.invokes.Add(new World.Invocation { mb = this, method = methodName, due = Time.t + time, frame = Time.frameCount });
        public void CancelInvoke() => World.invokes.RemoveAll(i => i.mb == (object)this);
        public void CancelInvoke(string methodName) => World.invokes.RemoveAll(i => i.mb == (object)this && i.method == methodName);
        public bool IsInvoking(string methodName) => World.invokes.Exists(i => i.mb == (object)this && i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }
}
