// Stand-in for Unity's engine: the player loop, and the host's handle on it (not the engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public static partial class Host
    {
        public static float FrameStep { get; set; } = 1f / 30f;
        public static bool Paced { get; set; }
        public static event Action Resetting;
        internal static event Action BeforeFrame, BeforeGui, AfterFrame;

        public static GameObject[] AllObjects() => World.scene.Where(g => !g.destroyed).ToArray();

        // Destroys the whole world (without messages), sets time to 0, then lets the other parts reset.
        public static void Reset()
        {
            for (int pass = 0; pass < 3 && (World.scene.Count > 0 || Resources.cache.Count > 0); pass++)
            {
                var gos = World.scene.Concat(Resources.cache.Values).ToList();
                World.scene.Clear(); Resources.cache.Clear();
                foreach (var g in gos)
                    foreach (var x in g.Tree(true).ToList()) { x.destroyed = true; foreach (var c in x.comps) c.destroyed = true; }
            }
            World.behaviours.Clear(); World.coroutines.Clear(); World.pendingDestroys.Clear();
            Time.t = 0; Time.frameCount = 0; Time.timeScale = 1f;
            World.phase = World.Phase.None;
            Resetting?.Invoke();
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

        public static void RunFrame()
        {
            var sw = Stopwatch.StartNew();
            Time.frameCount++;
            World.phase = World.Phase.Update;
            BeforeFrame?.Invoke();
            var mbs = World.behaviours.ToList();
            foreach (var mb in mbs)
                if (World.Live(mb) && !mb.started) { mb.started = true; World.Call(mb, "Start", true); }
            // No FixedUpdate or physics step runs in this loop, unlike Unity, which calls
            // FixedUpdate at fixed time steps before Update.
            foreach (var mb in mbs) if (World.Live(mb) && mb.started) World.Call(mb, "Update");
            World.ResumeCoroutines(false);
            foreach (var mb in World.behaviours.ToList()) if (World.Live(mb) && mb.started) World.Call(mb, "LateUpdate");
            // Rendering: each enabled camera tells the scripts on its GameObject before it renders.
            foreach (var cam in Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToList())
                foreach (var mb in cam.gameObject.GetComponents<MonoBehaviour>()) if (World.Live(mb) && mb.started) World.Call(mb, "OnPreRender");
            BeforeGui?.Invoke();
            World.phase = World.Phase.Gui;
            // OnGUI is called once a frame here, whereas Unity calls it once per GUI event, so
            // several times a frame (layout, repaint and each input event).
            foreach (var mb in World.behaviours.ToList()) if (World.Live(mb)) World.Call(mb, "OnGUI");
            World.phase = World.Phase.EndOfFrame;
            World.ResumeCoroutines(true);
            // Destroy calls that have come due are carried out only here, after OnPreRender and
            // OnGUI, so those objects still take part in both for that frame; Unity finishes such
            // destruction before rendering.
            World.RunDestroys();
            AfterFrame?.Invoke();
            World.phase = World.Phase.None;
            Time.t += Time.deltaTime;
            if (Paced)
            {
                var left = TimeSpan.FromSeconds(FrameStep) - sw.Elapsed;
                if (left > TimeSpan.Zero) Thread.Sleep(left);
            }
        }
    }

    // The engine's state: the scene, its scripts, coroutines, and the messages it sends.
    static partial class World
    {
        internal enum Phase { None, Update, Gui, EndOfFrame }
        internal static Phase phase;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();

        internal static bool Live(MonoBehaviour mb) => !mb.destroyed && !mb.disabled && mb.awoken && mb.go.activeInHierarchy;

        // Makes a component: with its parameterless constructor if it has one, otherwise without a constructor.
        internal static object Create(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) return RuntimeHelpers.GetUninitializedObject(t);
            try { return ctor.Invoke(null); }
            catch (TargetInvocationException ex) { throw ex.InnerException; }
        }

        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        // The most derived instance method of that name (any access) with no parameter, or with one when asked.
        internal static MethodInfo FindMethod(Type type, string name, bool oneArg)
        {
            if (methods.TryGetValue((type, name, oneArg), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (oneArg ? 1 : 0) && !x.IsGenericMethodDefinition);
            return methods[(type, name, oneArg)] = m;
        }

        static object Run(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
        }

        internal static void Call(MonoBehaviour mb, string name, bool mayBeCoroutine = false)
        {
            var m = FindMethod(mb.GetType(), name, false);
            if (m == null) return;
            if (Run(mb, m, null) is IEnumerator e && mayBeCoroutine && !mb.destroyed) StartCo(mb, e);
        }

        // SendMessage to one script: a method with the one argument, or without any.
        internal static bool Deliver(MonoBehaviour mb, string name, object value, bool hasValue)
        {
            MethodInfo m = null;
            if (hasValue)
            {
                m = FindMethod(mb.GetType(), name, true);
                var p = m?.GetParameters()[0].ParameterType;
                if (m != null && !(value == null ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(value))) m = null;
            }
            m ??= FindMethod(mb.GetType(), name, false);
            if (m == null) return false;
            var r = Run(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            if (r is IEnumerator e && !mb.destroyed) StartCo(mb, e);
            return true;
        }

        // Awake (once) and OnEnable of a script on an active scene object.
        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (!mb.destroyed && !mb.disabled && mb.go.activeInHierarchy) Call(mb, "OnEnable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.go.InScene || !mb.go.activeInHierarchy) return;
            if (!mb.awoken) Wake(mb);
            else Call(mb, mb.disabled ? "OnDisable" : "OnEnable");
        }

        // Runs a change to activity or parenting and sends Awake/OnEnable/OnDisable where activeInHierarchy changed.
        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            var tree = root.Tree(true).ToList();
            var was = tree.Select(g => g.activeInHierarchy).ToList();
            change();
            if (!root.InScene) return;
            for (int i = 0; i < tree.Count; i++)
            {
                var g = tree[i];
                if (g.destroyed || was[i] == g.activeInHierarchy) continue;
                foreach (var mb in g.comps.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed) continue;
                    if (g.activeInHierarchy) Wake(mb);
                    else { if (mb.awoken && !mb.disabled) Call(mb, "OnDisable"); StopCos(mb, c => true); }
                }
            }
        }

        // DestroyImmediate: OnDisable, then OnDestroy, for the object and all its children.
        internal static void Kill(Object o)
        {
            if (Object.Dead(o)) return;
            if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            if (o is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.disabled && mb.go.InScene && mb.go.activeInHierarchy) Call(mb, "OnDisable");
                KillComponent(c);
                c.go?.comps.Remove(c);
                return;
            }
            if (!(o is GameObject g)) { o.destroyed = true; return; }
            var tree = g.Tree(true).ToList();
            if (g.InScene)
                foreach (var x in tree.Where(x => x.activeInHierarchy).ToList())
                    foreach (var mb in x.comps.OfType<MonoBehaviour>().Where(m => m.awoken && !m.disabled && !m.destroyed).ToList()) Call(mb, "OnDisable");
            // As in the engine, every OnDestroy runs while the objects and their components are still alive.
            foreach (var mb in tree.SelectMany(x => x.comps.OfType<MonoBehaviour>()).Where(m => m.awoken && !m.destroyed).ToList()) Call(mb, "OnDestroy");
            foreach (var x in tree) { x.destroyed = true; foreach (var comp in x.comps.ToList()) KillComponent(comp, false); scene.Remove(x); }
            g.transform.parentT?.children.Remove(g.transform);
            g.transform.parentT = null;
        }

        static void KillComponent(Component c, bool onDestroy = true)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken && onDestroy) Call(mb, "OnDestroy");
                StopCos(mb, x => true);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        internal static void RunDestroys()
        {
            while (true)
            {
                var due = pendingDestroys.Where(p => p.due <= Time.t + 1e-5).ToList();
                if (due.Count == 0) return;
                pendingDestroys.RemoveAll(p => p.due <= Time.t + 1e-5);
                foreach (var p in due) Kill(p.obj);
            }
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        // A type by full or simple name in the loaded assemblies (and the ones they reference).
        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var t)) return t;
            for (int round = 0; round < 2 && t == null; round++)
            {
                if (round == 1)
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies().ToList())
                        foreach (var r in a.GetReferencedAssemblies()) try { Assembly.Load(r); } catch { }
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try { all = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { all = ex.Types.Where(x => x != null).ToArray(); }
                    t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                    if (t != null) break;
                }
            }
            return types[name] = t;
        }
    }
}
