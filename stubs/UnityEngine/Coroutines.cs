// Stand-in for Unity's engine: coroutines and yield instructions (not the engine; only what src/ and the stand-ins call).
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float s; public WaitForSeconds(float seconds) { s = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone is always true here unless a subclass overrides it, so yielding such a request
        /// resumes on the next frame; in Unity it stays false until the operation has finished.
        /// </summary>
        public virtual bool isDone => true;
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator e;
        internal object wait;
        internal int frame;
        internal bool atEndOfFrame, done;
        internal double until;
    }

    static partial class World
    {
        internal static Coroutine StartCo(MonoBehaviour mb, IEnumerator e)
        {
            if (e == null) throw new NullReferenceException("routine is null");
            if (mb.go == null || !mb.go.InScene || !mb.go.activeInHierarchy || mb.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, e = e };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        // Runs the coroutine until it waits for something that is not ready yet, or ends.
        static void Step(Coroutine c)
        {
            while (true)
            {
                bool more;
                try { more = c.e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); more = false; }
                if (c.done) return;
                if (!more) { Finish(c); return; }
                var y = c.e.Current;
                if (y is IEnumerator nested) y = StartCo(c.owner, nested);
                c.wait = y; c.frame = Time.frameCount; c.atEndOfFrame = phase == Phase.EndOfFrame;
                c.until = Time.t + (y is WaitForSeconds w ? w.s : 0);
                if (y is Coroutine inner && inner.done) continue;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true; coroutines.Remove(c);
            foreach (var w in coroutines.Where(x => x.wait == c && !x.done).ToList()) Step(w);
        }

        internal static void StopCos(MonoBehaviour mb, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)mb && which(c)).ToList()) { c.done = true; coroutines.Remove(c); }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.wait)
            {
                case Coroutine inner: return inner.done;
                case WaitForEndOfFrame _: return endOfFrame && (c.frame < Time.frameCount || !c.atEndOfFrame);
            }
            if (endOfFrame || c.frame >= Time.frameCount) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.t + 1e-5 >= c.until;
                case AsyncOperation a: return a.isDone;
                case WWW www: return www.isDone;
                default: return true;
            }
        }

        internal static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
                if (!c.done && Ready(c, endOfFrame)) Step(c);
        }
    }
}
