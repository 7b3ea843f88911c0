// Stand-in for Unity's engine: AndroidJavaObject, played by UnityEngine.JavaStandIns.<last name segment>.
// Without such a class it throws, as off a device.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly Type type;
        protected readonly object instance;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = FindStandIn(className) ?? throw new Exception("AndroidJavaObject: no Java class " + className + " (not running on an Android device)");
            instance = Activator.CreateInstance(type, args ?? new object[0]);
        }

        static Type FindStandIn(string className)
        {
            string full = "UnityEngine.JavaStandIns." + className.Substring(className.LastIndexOf('.') + 1);
            Type Search() => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full, false)).FirstOrDefault(t => t != null);
            var found = Search();
            if (found != null) return found;
            // Referenced assemblies that no code has touched yet are not loaded: load them and look again.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft") || r.Name == "netstandard" || r.Name == "mscorlib") continue;
                    try { Assembly.Load(r); } catch (Exception) { }
                }
            return Search();
        }

        protected static object Invoke(Type type, object target, string methodName, object[] args, BindingFlags kind)
        {
            args ??= new object[0];
            // Picks the first method matching name and argument count; Unity resolves overloads by
            // a JNI signature built from the argument types.
            var method = type.GetMethods(BindingFlags.Public | kind).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
                ?? throw new Exception("AndroidJavaObject: no method " + methodName + " on " + type.Name);
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public T Call<T>(string methodName, params object[] args) => (T)Invoke(type, instance, methodName, args, BindingFlags.Instance);

        public void Dispose() => (instance as IDisposable)?.Dispose();
    }
}
