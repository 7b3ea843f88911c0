// Stand-in for Unity's engine: MonoBehaviour (not the engine; only what src/ and the plugin stand-ins call).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCo(this, routine);
        public void StopAllCoroutines() => World.StopCos(this, c => true);
    }
}
