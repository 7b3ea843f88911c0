/*
 * Downloads an asset bundle from a URL and hands it to the caller's callback, decrypting it first
 * when the file name ends in .easyarbundle. All loads run as coroutines on one shared scene
 * component obtained through GetInstance. An encrypted payload is unpacked on a worker thread
 * while the coroutine waits frame by frame, and then it becomes an AssetBundle back on the
 * coroutine. The callback runs exactly once per load, with null on a download error or an unknown
 * extension, and the bundle is unloaded as soon as the callback returns.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using UnityEngine;

namespace EvlaVik
{
	public class AsyncLoadEasyARBundle : MonoBehaviour {


		private static AsyncLoadEasyARBundle mInstance = null;

		public class DecryptionThreadArgs
		{
			public byte[] srcBytes = null;
			public byte[] dstBytes = null;
		}

		public delegate void LoadCallback(AssetBundle assetBundle);

		public static AsyncLoadEasyARBundle GetInstance()
		{
			if(mInstance != null)
			{
				return mInstance;
			}

			mInstance = FindObjectOfType<AsyncLoadEasyARBundle>();
			if(mInstance != null)
			{
				return mInstance;
			}

			// The new component is not stored in mInstance here; a later call finds it again
			// through FindObjectOfType.
			return new GameObject("AsyncLoad").AddComponent<AsyncLoadEasyARBundle>();
		}

		public static void LoadAsset(string url, LoadCallback callback)
		{
			GetInstance().StartLoadAsset(url, callback);
		}

		public void StartLoadAsset(string url, LoadCallback callback)
		{
			StartCoroutine(OnLoadAsset(url, callback));
		}

		private void UnpackWorker(object args) {
			DecryptionThreadArgs threadArgs = args as DecryptionThreadArgs;
			threadArgs.dstBytes = BundleCryptography.UnpackAssetBundle(threadArgs.srcBytes);
		}

		private IEnumerator UnpackDataAsync(byte[] rawBytes, LoadCallback callback) 
		{
			DecryptionThreadArgs args = new DecryptionThreadArgs();
			args.srcBytes = rawBytes;
            Thread thread = new Thread(new ParameterizedThreadStart(UnpackWorker));
            thread.Start(args);
			// Yields once per frame so the main thread keeps running; the worker touches only the
			// byte arrays in args, and the AssetBundle is created afterwards on this coroutine.
			while(thread.IsAlive) {
				yield return 0;
			}
			thread.Join();
			AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(args.dstBytes);
			yield return request;
			callback(request.assetBundle);
			// Unload(false) frees the bundle but keeps assets already loaded from it, so the
			// callback must load whatever it needs before it returns.
			request.assetBundle.Unload(false);
		}

		private IEnumerator OnLoadAsset(string url, LoadCallback callback) {
			using (WWW www = new WWW(url)) 
			{
				yield return www;
				if (www.error == null) 
				{
					if(Path.GetExtension(url).Equals(".easyarbundle"))
					{
						yield return StartCoroutine(UnpackDataAsync(www.bytes, callback));
					}
					else if(Path.GetExtension(url).Equals(".assetbundle"))
					{
						callback(www.assetBundle);
						www.assetBundle.Unload(false);
					}
					else
					{
						Debug.LogError("Wrong bundle!");
						callback(null);
					}
				}
				else
				{
					callback(null);
				}
			}
		}
	}
}
