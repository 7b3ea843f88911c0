// Stand-in for Unity's engine: Resources, loading the plain-text prefab files of src/Resources (not the engine).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!cache.TryGetValue(path, out var go) || go == null)
            {
                var file = Path.Combine(Application.dataPath, "Resources", path + ".prefab");
                if (!File.Exists(file)) return null;
                go = GameObject.NewAsset(Path.GetFileName(path));
                foreach (var raw in File.ReadAllLines(file))
                {
                    var line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("tag:")) { go.tag = line.Substring(4).Trim(); continue; }
                    var t = World.FindType(line);
                    if (t == null) Debug.LogError("Prefab " + path + ": no component type " + line);
                    else if (t == typeof(Transform)) continue;
                    else go.AddComponent(t);
                }
                cache[path] = go;
            }
            return systemTypeInstance == null || systemTypeInstance.IsInstanceOfType(go) ? go : null;
        }

        /// <summary>
        /// Unloads nothing and keeps the cache, unlike Unity, which frees assets that are no longer
        /// referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}
