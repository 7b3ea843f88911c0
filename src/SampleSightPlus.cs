/*
 * Sample driver for the loader. Start subscribes to ARSceneManager's data set and image target
 * events, creates an ARSceneLoader from a Resources prefab, runs its Load for the configured app
 * and scene, and starts a reachability test. OnGUI lets the ids be edited and reloaded, deletes
 * cached files or all PlayerPrefs, reads the network status and toggles the ARCamera.
 */
using QCARExt;
using UnityEngine;
using System;
using QCARExt.MiniJSON;



public class SampleSightPlus : MonoBehaviour {

	// Camera Prefab
	public GameObject ARCameraPrefab;

	private NetworkReachability status; 

	private GameObject arContentLoader;
	public string appId = "YOUR_APP_ID"; 
	public string sceneId = "70031";
	void Start () {

		register ();
		Load ();
		QCARExt.NativeNetworkReachability.Instance.PerformTest ("www.baidu.com");

	}

	// Update is called once per frame
	void Update () {
	}

	private void register()
	{
		ARSceneManager.Instance.OnDataSetLoaded += OnDatasetLoaded;
		ARSceneManager.Instance.OnImageTargetReady +=OnImageTargetReady;
	}

	/// <summary>
	/// Each call instantiates a new loader object; pressing Load again leaves earlier loaders and
	/// their event handlers in place. The Load coroutine runs on this component, not on the loader.
	/// </summary>
	private void Load()
	{
		GameObject loaderObject = Instantiate (Resources.Load ("ARSceneLoader")) as GameObject;
		
		ARSceneLoader sceneLoader = loaderObject.GetComponent<ARSceneLoader> ();
		sceneLoader.name = "ARSceneLoader " + sceneId;
		sceneLoader.OnDownloadProgress += OnDownloadProgress;
		StartCoroutine (sceneLoader.Load(appId, sceneId));
		
	}
	
	
	public void OnDownloadProgress(object sender, DownloadProgressArgs args)
	{
		Debug.Log ("Asset progress corresponding to marker : " + args.MarkerName + " Progress : " + args.DownloadProgress.percentage);
	}

	public void OnDatasetLoaded(object sender, DataSetLoadedEventArgs args)
	{
		Debug.Log ("Dataset: " + args.Id + " loaded");
	}

	/// <summary>
	/// Subscribes found and lost logging to each new image target's TrackableStatusHelperBehaviour.
	/// </summary>
	public void OnImageTargetReady(object sender, ImageTargetReadyEventArgs args)
	{
		TrackableStatusHelperBehaviour statusHelper = args.ImageTargetGo.GetComponent <TrackableStatusHelperBehaviour> ();
		statusHelper.OnFound += OnFound;
		statusHelper.OnLost += OnLost;
	}
	
	
	public void OnFound(GameObject  sender)
	{
		Debug.Log ("Image Target: "+ sender.name + " found");
	}
	
	public void OnLost(GameObject  sender)
	{
		Debug.Log ("Image Target: "+ sender.name + " lost");
	}

	void OnGUI () {

		GUILayout.BeginArea (new Rect(0,0, Screen.width, Screen.height));
		GUILayout.BeginVertical ();

		GUILayout.BeginHorizontal ();

		GUILayout.Button("TestLoadRemoteScene");
		GUILayout.EndHorizontal ();


		GUILayout.BeginHorizontal ();

		GUILayout.Label ("appId");
		appId = GUILayout.TextField (appId);
		GUILayout.Label ("sceneId");
		sceneId = GUILayout.TextField (sceneId);
		if (GUILayout.Button ("Load")) {
			Load();
		}

		GUILayout.EndHorizontal ();
		
		
		GUILayout.BeginHorizontal ();
		
		
		if (GUILayout.Button ("Clean QCAR Data Set")) {

			QCARExt.LocalFileManager.Instance.DeleteAllQCARDataSet();

		}
		
		if (GUILayout.Button ("Clean Video")) {

			QCARExt.LocalFileManager.Instance.DeleteAllVideoData();
			
		}
		if (GUILayout.Button ("Clean Model")) {

			QCARExt.LocalFileManager.Instance.DeleteAllModelData();
			
		}
		if (GUILayout.Button ("Clean All")) {
			
			QCARExt.LocalFileManager.Instance.DeleteAllRemoteData();
			
		}
		
		GUILayout.EndHorizontal ();
		

		GUILayout.BeginHorizontal ();
		if (GUILayout.Button ("Clean All Prefs")) {
			
			// Also clears cached scene configs and the last-load keys, since ARSceneConfig and
			// ARSceneLoader keep both in PlayerPrefs.
			PlayerPrefs.DeleteAll ();
			
		}
		GUILayout.EndHorizontal ();
		
		

		GUILayout.BeginHorizontal ();
		if (GUILayout.Button ("GetCurrentNetStatus")) {
			
			// status changes only on this button; until then the labels show the enum's default
			// value.
			status = NativeNetworkReachability.Instance.GetCurrentNetworkStatus();
			
		}
		GUILayout.Label (status.ToString ());
		GUILayout.EndHorizontal ();
		

		GUILayout.BeginHorizontal ();
		if (GUILayout.Button ("Delete/ReCreate ARCamera")) {

			// Mirrors ARCameraRespawner: QCARBehaviour is disabled before the object is destroyed,
			// and a new instance is renamed "ARCamera" so GameObject.Find locates it on the next
			// press.
			if (GameObject.Find("ARCamera") != null) {

				GameObject.Find("ARCamera").GetComponent<QCARBehaviour>().enabled = false;
				DestroyObject (GameObject.Find("ARCamera"));
			} else {

				GameObject go = Instantiate(ARCameraPrefab) as GameObject;
				go.name = "ARCamera";
			}

		}
		GUILayout.Label (status.ToString ());
		GUILayout.EndHorizontal ();

		GUILayout.EndVertical ();
		GUILayout.EndArea ();
	}
}
