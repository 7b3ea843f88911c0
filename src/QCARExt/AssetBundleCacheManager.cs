using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace QCARExt
{
	/// <summary>
	/// One pool entry. Status moves from UNKNOWN to IN_LOADING as soon as the entry is added, and
	/// to LOADED once Bundle is set.
	/// </summary>
	public class AssetBundleCache
	{
		public string Path;
		public AssetBundle Bundle;
		public GameObject RootPrefab;
		public AssetBundleCacheStatus Status;
		public AssetBundleCache (string path)
		{
			Path = path;
			Status = AssetBundleCacheStatus.UNKNOWN;
		}
	}

	public class AssetBundleCacheManager : MonoBehaviour
	{
		private static AssetBundleCacheManager instance;
		/// <summary>
		/// Insertion order matters: eviction removes the first LOADED entry, which is the oldest
		/// one.
		/// </summary>
		public List<AssetBundleCache> assetBundlePool = new List<AssetBundleCache>();

		public static AssetBundleCacheManager Instance {
			get {
				// Created lazily on a new GameObject; the coroutines below run on this component.
				if(instance == null)
				{
					GameObject newgo = new GameObject("AssetBundleCacheManager");
					instance = newgo.AddComponent<AssetBundleCacheManager>();
				}
				
				return instance;
			}
		}
		
		public AssetBundleCacheManager ()
		{
		}
		
		private AssetBundleCache GetAssetBundleCache(string path)
		{
			AssetBundleCache found = null;
			for(int i=0;i<assetBundlePool.Count;i++)
			{
				if (assetBundlePool[i].Path.Equals(path))
				{
					found = assetBundlePool[i];
					break;
				}
			}
			
			return found;
		}
		
		private bool ContainsAssetBundleInPool (string path)
		{
			bool ret = false;
			
			for(int i=0;i<assetBundlePool.Count;i++)
			{
				if (assetBundlePool[i].Path.Equals(path))
				{
					ret = true;
					break;
				}
			}
			
			return ret;
		}
		
		/// <summary>
		/// Eviction is first-in, first-out among loaded entries. With the limit at 2, adding a third
		/// path unloads the oldest loaded one; an entry still loading stays, so its load can finish
		/// and call back. A path already in the pool is ignored and returns false.
		/// </summary>
		private bool AddAssetBundle (AssetBundleCache cache)
		{
			if (!ContainsAssetBundleInPool(cache.Path))
			{
				assetBundlePool.Add(cache);
				
				if (assetBundlePool.Count > Config.MaximumAssetBundleKeepInMemory)
				{
					// FindIndex gives -1 when no entry is LOADED. RemoveAssetBundle ignores that
					// index, and the pool stays above the limit until a later add.
					RemoveAssetBundle(assetBundlePool.FindIndex(c => c.Status == AssetBundleCacheStatus.LOADED));
				}
				return true;
			}
			else
				return false;
		}
		
		private void RemoveAssetBundle (int idx)
		{
			if (idx >= 0 && idx < assetBundlePool.Count)
			{
				if (Config.EnableDebugLog())
					Debug.Log ("Remove cached bundle: " + assetBundlePool[idx].Path);
				
				if (assetBundlePool[idx].Bundle != null)
					assetBundlePool[idx].Bundle.Unload(true);
				assetBundlePool.RemoveAt(idx);
			}
		}
		
		private void RemoveAssetBundle(string path)
		{
			for(int i =0;i<assetBundlePool.Count;i++)
			{
				if (assetBundlePool[i].Path.Equals(path))
				{
					RemoveAssetBundle(i);
					break;
				}
			}
		}
		
		public AssetBundleCacheStatus GetAssetBundleStatus(string path)
		{
			if (ContainsAssetBundleInPool(path))
			{
				return GetAssetBundleCache(path).Status;
			}
			else
			{
				return AssetBundleCacheStatus.NOT_IN_CACHE;
			}
		}
		
		public class DecryptionThreadArgs
		{
			public byte[] srcBytes = null;
			public byte[] dstBytes = null;
		}

		private void UnpackThreadRunner(object args)
		{
			DecryptionThreadArgs threadArgs = args as DecryptionThreadArgs;
			// The engine's runtime logs an exception on a worker thread and ends only that thread
			// (dstBytes stays null, so the load fails); .NET would end the process, hence the catch.
			try {
				threadArgs.dstBytes = EvlaVik.BundleCryptography.UnpackAssetBundle (threadArgs.srcBytes);
			} catch (Exception e) {
				Debug.LogError (e);
			}
		}
		
		public delegate void UnpackDataThreadFinishCallback(byte[] data);
		
		/// <summary>
		/// Polling IsAlive once per frame keeps the main thread free. The callback then runs on the
		/// main thread, where Unity calls such as CreateFromMemory are allowed, and it is called
		/// even when dstBytes is null.
		/// </summary>
		private IEnumerator UnpackDataAsync(byte[] rawBytes, UnpackDataThreadFinishCallback callback)
		{
			DecryptionThreadArgs args = new DecryptionThreadArgs ();
			args.srcBytes = rawBytes;
			Thread thread = new Thread (UnpackThreadRunner);
			thread.Start (args);
			
			while (thread.IsAlive) {
				yield return 0;
			}
			
			// The thread has already ended, so Join returns at once.
			thread.Join ();
			
			callback (args.dstBytes);
		}
		
		private IEnumerator LoadAssetBundleAndCallback (string assetBundlePathName, string ext, OnAssetBundleReady onAssetBundleReady)
		{
			// For a path already in the pool, Add returns false; the existing entry is reused and
			// relabelled IN_LOADING.
			AddAssetBundle( new AssetBundleCache(assetBundlePathName));
			GetAssetBundleCache (assetBundlePathName).Status = AssetBundleCacheStatus.IN_LOADING;
			
			WWW www = new WWW (assetBundlePathName);
			
			yield return www;
			
			AssetBundle bundle = null;
			
			if (www.error == null) {
				//assetbunlde is encrypted
				if (ext.ToLower ().Equals (".easyarbundle")) {
					AssetBundleCreateRequest request = null;
					float startTime = Time.time;
					// The delegate stores the request in the captured local. Yielding on
					// StartCoroutine waits until the unpack has finished and the delegate has run.
					yield return StartCoroutine (UnpackDataAsync (www.bytes, delegate(byte[] data) {
						if (Config.EnableDebugLog ())
							Debug.Log ("unpack data takes: " + (Time.time - startTime));
						
						System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew ();
						request = AssetBundle.CreateFromMemory (data);
						if (Config.EnableDebugLog ())
							Debug.Log ("create from memory cost: " + stopWatch.ElapsedMilliseconds / 1000f);
					}));
					
					if (request != null) {
						System.Diagnostics.Stopwatch stopWatch = System.Diagnostics.Stopwatch.StartNew ();
						yield return request;
						
						if (Config.EnableDebugLog ())
							Debug.Log ("yield return CreateRequest takes: " + stopWatch.ElapsedMilliseconds / 1000f);
						
						bundle = request.assetBundle;
					}
				} else {
					bundle = www.assetBundle;
				}	
			} else {
				if (Config.EnableDebugError ())
					Debug.LogError ("www read assetbunlde failed : " + www.error);
			}
			www.Dispose ();
			
			UnityEngine.Object rootPrefab = null;
			if (bundle != null) {
				// Looks for an asset named "root" and, if there is none, falls back to the first
				// object in the bundle. An empty bundle throws inside the try and leaves
				// rootPrefab null.
				AssetBundleRequest assetBundleRequest = bundle.LoadAsync ("root", typeof(GameObject));
				yield return assetBundleRequest;
				rootPrefab = assetBundleRequest.asset;
				if (rootPrefab == null) {
					try {
						rootPrefab = bundle.LoadAll () [0];
					} catch (Exception e) {
						if (Config.EnableDebugError ())
							Debug.LogError ("Fail to load the first object in assetbundle: " + e.ToString ());
					}
				}
			
				if (rootPrefab != null && Config.EnableDebugLog ())
					Debug.Log ("Load assetbundle success: " + assetBundlePathName);
			}
			
			// A bundle without a usable root still counts as LOADED, with RootPrefab null. The
			// same happens when the first object is not a GameObject, so callbacks must check
			// RootPrefab.
			if (bundle != null) {
				GetAssetBundleCache(assetBundlePathName).Bundle = bundle;
				if (rootPrefab != null)
					GetAssetBundleCache(assetBundlePathName).RootPrefab = rootPrefab as GameObject;
				
				GetAssetBundleCache(assetBundlePathName).Status = AssetBundleCacheStatus.LOADED;
				onAssetBundleReady(GetAssetBundleCache(assetBundlePathName));
			}
			else
			{
				// Removing the failed entry lets the next request start a fresh load. Pollers in
				// WaitAndCallback then see NOT_IN_CACHE and receive null.
				RemoveAssetBundle(assetBundlePathName);
				onAssetBundleReady(null);
			}
			
			yield return 0;
		}
		
		private IEnumerator WaitAndCallback(string path, OnAssetBundleReady onAssetBundleReady)
		{
			float startTime = Time.time;
			
			// Checks every 0.3 s for up to 10 s of Time.time. A load still running after that ends
			// the wait without any callback.
			while(Time.time - startTime < 10.0f)
			{
				AssetBundleCacheStatus bundleStatus = GetAssetBundleStatus(path);
				if (bundleStatus == AssetBundleCacheStatus.LOADED)
				{
					onAssetBundleReady(GetAssetBundleCache(path));
					break;
				}
				else if (bundleStatus == AssetBundleCacheStatus.IN_LOADING)
				{
					yield return new WaitForSeconds(0.3f);
				}
				else
				{
					onAssetBundleReady(null);
					break;
				}
			}
			
			yield return 0;
		}
		
		public delegate void OnAssetBundleReady (AssetBundleCache assetBundleCache); 
		
		/// <summary>
		/// The callback runs synchronously for a LOADED path and on a later frame otherwise; ext
		/// matters only when a new load starts.
		/// </summary>
		public void GetRootPrefabOfAssetBundle(string path, string ext, OnAssetBundleReady onAssetBundleReady)
		{
			AssetBundleCacheStatus status = GetAssetBundleStatus (path);
			if (status == AssetBundleCacheStatus.LOADED)
			{
				onAssetBundleReady(GetAssetBundleCache(path));
			}
			else if (status == AssetBundleCacheStatus.IN_LOADING)
			{
				StartCoroutine(WaitAndCallback(path, onAssetBundleReady));
			}
			else // status = NOT_IN_CACHE // status.UNKNOWN
			{
				StartCoroutine(LoadAssetBundleAndCallback(path, ext, onAssetBundleReady));
			}
		}

		// Use this for initialization
		void Start ()
		{
			
		}
		
		// Update is called once per frame
		void Update ()
		{
			
		}
	}
}
