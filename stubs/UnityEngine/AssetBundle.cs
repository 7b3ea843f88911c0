// Stand-in for Unity's engine: AssetBundle (plain format: UTF-8 text, first line "UnityFS", one GameObject name a line) and its requests.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();
        bool unloaded;

        // Bytes that are not a bundle give null, as corrupt data does in the engine.
        internal static AssetBundle FromBytes(byte[] data)
        {
            string[] lines = null;
            if (data != null)
            {
                try { lines = new UTF8Encoding(false, true).GetString(data).TrimStart('\uFEFF').Split('\n'); }
                catch (ArgumentException) { }
            }
            if (lines == null || lines[0].Trim() != "UnityFS")
            {
                Debug.LogError("AssetBundle: the data is not an asset bundle (corrupt or of another format)");
                return null;
            }
            var bundle = new AssetBundle();
            for (int i = 1; i < lines.Length; i++)
                if (lines[i].Trim().Length > 0) bundle.assets.Add(GameObject.NewAsset(lines[i].Trim()));
            return bundle;
        }

        /// <summary>
        /// The bundle is read from plain text at once, and the returned request is already finished
        /// because isDone is always true; Unity reads its binary bundle format and may finish the
        /// request only on a later frame.
        /// </summary>
        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) => new AssetBundleCreateRequest(FromBytes(binary));

        public Object Load(string name, Type type)
        {
            if (unloaded) { Debug.LogError("AssetBundle.Load: the bundle has been unloaded"); return null; }
            return assets.Find(a => a != null && a.name == name && type.IsInstanceOfType(a));
        }

        public AssetBundleRequest LoadAsync(string name, Type type) => new AssetBundleRequest(Load(name, type));

        public Object[] LoadAll() => LoadAll(typeof(Object));
        public Object[] LoadAll(Type type) => unloaded ? new Object[0] : assets.FindAll(a => a != null && type.IsInstanceOfType(a)).ToArray();

        // true also destroys the objects loaded from the bundle.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in assets) if (a != null) DestroyImmediate(a);
            unloaded = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }
        public AssetBundle assetBundle { get; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; }
        public Object asset { get; }
    }
}
