/*
 * Runs the AR scene flow. Start creates the AR camera and subscribes to ARSceneManager, and
 * LoadData builds a new ARSceneLoader for a scene id and listens to its download, config and
 * data-set events. Results go out as PlayMaker events, sent to fsm or broadcast to all FSMs, and
 * as analytics events and bug reports. A "loading" placeholder is parented under each ready image
 * target and removed when its video is ready, while OnFound and OnLost show or hide it and control
 * the video of the target kept in imageTarget. HideCamera and ShowCamera tear down and rebuild the
 * camera, and Escape uses arCamera to choose between a back event and quitting.
 */
using UnityEngine;
using System.Collections;
using System;
using QCARExt;

public class UIManager : MonoBehaviour {
	
	public const string Event_AR_Marker_Tracking = "AR_Marker_Tracking";
	public const string Event_InvitationCard_Opening = "InvitationCard_Opening";
	
	public const string Event_AR_Data_Loaded = "AR_Data_Loaded";
	public const string Event_AR_Resource_Loaded = "AR_Resource_Loaded";

    public GameObject arCamera;

	public GameObject imageTarget;

    public string appId = "2013001";
    public string sceneId = "70001";
	
	public PlayMakerFSM fsm;
	public string codeCheckEvent;
	public string codeWrongEvent;
	public string videoTimeOutEvent;
	public string codeVideoErrorEvent;
	public string backEvent;

	public bool isCodeCorrect;

    private bool isVideoLoading;

    /// <summary>
    /// Update sends videoTimeOutEvent when a load has run this many seconds and the last reported
    /// progress is under downloadSlowThres percent.
    /// </summary>
    public float downloadSpeedTestTime = 10;
    public int downloadSlowThres = 20;

    public bool isAutoFocus;
	
	//---------------------------------------
	private string _lastCode;
    private float _time;
    private ARSceneLoader _loader;
    private int videoDownloadProgress = 0;
	//---------------------------------------

	//---------------------------------------
	public GameObject arContentLoaderPrefab;
	private GameObject arContentLoader = null;
	
	public GameObject arEndShowPrefab;
	
	private string _redirectUrl;
	
	public string SubmitEvent;

	//---------------------------------------
	void Start () {
        BugReporter.Instance.GetGPS();
        // isVideoLoading stays false until LoadData sets _time to 0, so this value is replaced
        // before the timeout check runs.
        _time = downloadSpeedTestTime + 1;

        ARSceneManager.Instance.OnImageTargetWithVideoReady += OnVideoReady;
        ARSceneManager.Instance.OnImageTargetReady += OnImageTargetReady;
		// OnVideoReady and OnImageTargetWithVideoReady are both added to the same event, so each
		// ready video runs both handlers.
		ARSceneManager.Instance.OnImageTargetWithVideoReady += OnImageTargetWithVideoReady;

        arCamera = Instantiate(Resources.Load("ARCamera")) as GameObject;
        arCamera.name = "ARCamera";

        // Keeps whether continuous autofocus was accepted. ForceFocus uses it to request a single
        // autofocus only where it was not.
        isAutoFocus = CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
    }
	
	// Update is called once per frame
	void Update () {
        if (isVideoLoading)
        {
            _time += Time.deltaTime;
            // With the defaults, a load that is 10 seconds old and last reported 15 percent fires
            // the timeout, and one at 25 percent does not. _time then restarts, so a load that
            // stays slow fires again every downloadSpeedTestTime seconds.
            if (_time >= downloadSpeedTestTime && videoDownloadProgress < downloadSlowThres)
            {
                fsm.SendEvent(videoTimeOutEvent);
                BugReporter.Instance.Report(appId, sceneId, "Connect", "Video load time out.");
                _time = 0;
            }
        }
		
		// GetKeyDown is true only on the frame the key is pressed: one back event or quit a press.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// HideCamera sets arCamera to null. Escape therefore sends backEvent while the AR view
			// is open and quits the app once it is closed.
			if (arCamera != null)
			{
				PlayMakerFSM.BroadcastEvent(backEvent);
			}
			else
			{
				Application.Quit();
			}
		}
	}

    void LoadData(string id)
    {
        Debug.Log("LoadData: " + id);

        // Clears the data sets and destroys any earlier loader, which also ends the load running
        // on it, before the new scene starts.
        ARSceneManager.Instance.UnloadAllDataSets();

        sceneId = id;

        if (_loader != null)
        {
            Destroy(_loader.gameObject);
        }

        GameObject go = Instantiate(Resources.Load("ARSceneLoader")) as GameObject;
        _loader = go.GetComponent<ARSceneLoader>();
        _loader.name = "ARSceneLoader " + sceneId;

        _loader.OnDownloadFinish += OnDownloadFinish;
        _loader.OnSceneConfigParseFinish += OnSceneConfigParseFinish;
        _loader.OnDataSetReady += OnDataSetReady;
        _loader.OnDownloadProgress += OnDownloadProgress;
        // Run on the loader, so destroying it ends the load as well.
        _loader.StartCoroutine(_loader.Load(appId, sceneId, LanguageManager.GetLocation()));
        isVideoLoading = true;
        // Progress starts at 100, so the timeout cannot fire until the loader reports a figure
        // below the threshold.
        videoDownloadProgress = 100;
        _time = 0;
    }
	
	public void OnDownloadProgress(object sender, DownloadProgressArgs args)
    {
         // Every asset's progress writes this one value, so the timeout check sees the latest
         // report from whichever download sent it.
         videoDownloadProgress = args.DownloadProgress.percentage;
        Debug.Log("Asset progress corresponding to marker : " + args.MarkerName + " Progress : " + args.DownloadProgress.percentage);
    }

    private void OnDataSetReady(object sender, DataSetReadyArgs e)
    {
		// Ready data sets move the FSM on to its code check, and the analytics event keyed by
		// sceneId ends here.
		fsm.SendEvent(codeCheckEvent);
		
		//Umeng start
		Umeng.Analytics.EventEndWithPrimarykey(Event_AR_Resource_Loaded,sceneId);
		//Umeng end
    }

    private void OnSceneConfigParseFinish(object sender, SceneConfigParseFinishArgs args)
    {
        if (args.IsSuccess)
        {
            if (args.UseLocal)
            {
                Debug.Log("Use local cached scene config");
            }
            else
            {
                Debug.Log("Use remote scene config");
            }
        }
        else
        {
            Debug.Log("No valid scene config exists");
            // A failed config parse is handled like a wrong code.
            fsm.SendEvent(codeWrongEvent);
        }
    }

    public void OnImageTargetReady(object sender, ImageTargetReadyEventArgs args)
    {
        Debug.Log("######################## " + args.DataSetId + "  " + args.MarkerName);

        TrackableStatusHelperBehaviour statusHelper = args.ImageTargetGo.GetComponent<TrackableStatusHelperBehaviour>();
        statusHelper.OnFound += OnFound;
        statusHelper.OnLost += OnLost;

        // The name "loading" matters: OnImageTargetWithVideoReady, OnFound and OnLost look the
        // placeholder up by that name among the target's direct children.
        GameObject loading = Instantiate(arContentLoaderPrefab) as GameObject;
        loading.name = "loading";
        loading.transform.parent = args.ImageTargetGo.transform;
        loading.transform.localScale = Vector3.one;
        loading.transform.localPosition = new Vector3(0, -0.01f, 0);
        loading.transform.localRotation = Quaternion.identity;
        loading.SetActive(true);
    }

	public void OnImageTargetWithVideoReady(object sender, ImageTargetWithVideoReadyEventArgs args)
	{
		// Runs alongside OnVideoReady for the same event and removes the placeholder once the
		// video object exists.
		Transform loading = args.ImageTargetGo.transform.FindChild("loading");
        if (loading != null)
        {
            Destroy(loading.gameObject);
        }
    }

	IEnumerator AddEndShow(Transform target)
	{
		// The end show appears 3 seconds after the video is ready, placed like the loading
		// placeholder just below the target's origin.
		yield return new WaitForSeconds(3f);
		
		GameObject showObj = Instantiate(arEndShowPrefab) as GameObject;
        showObj.name = "endShow";
        showObj.transform.parent = target;
        showObj.transform.localScale = Vector3.one;
        showObj.transform.localPosition = new Vector3(0, -0.01f, 0);
        showObj.transform.localRotation = Quaternion.identity;
        showObj.SetActive(true);
		
		Debug.Log("AddEndShow... ");
	}

	public void OpenRedirectUrl()
	{
		Application.OpenURL(_redirectUrl);
        Debug.Log("OpenRedirectUrl: " + _redirectUrl);
	}

    void OnVideoReady(object sender, ImageTargetWithVideoReadyEventArgs args)
    {
        Debug.Log("Video Loaded:  ImagetTarget GameObject Name: " + args.ImageTargetGo.name + " Video GameObject Name " + args.VideoGo.name);

        if (arContentLoader != null)
        {
            Destroy(arContentLoader);
            arContentLoader = null;
        }

        // Clearing the flag stops the timeout check and lets ShowTarget and HideTarget control
        // this target's video.
        isVideoLoading = false;

        fsm.SendEvent("ContentLoaded");

        imageTarget = args.ImageTargetGo;

        TrackableEventHandlerVideos videoHandler = imageTarget.GetComponent<TrackableEventHandlerVideos>();

        _redirectUrl = videoHandler.RedirectUrl;
        Debug.Log("RedirectUrl: " + _redirectUrl);

        // An end show is added only when the target has a non-empty redirect URL, which
        // OpenRedirectUrl opens later.
        if (_redirectUrl != null && _redirectUrl != string.Empty)
        {
			StartCoroutine(AddEndShow(imageTarget.transform));
        }
    }

    public void OnFound(GameObject sender)
    {
        Transform loading = sender.transform.FindChild("loading");
        if (loading != null)
        {
            // Renderers are switched instead of deactivating the placeholder, so it stays in place
            // but is seen only while its target is tracked.
            Renderer[] renderers = loading.gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                r.enabled = true;
            }
        }

        if (sender == imageTarget)
            ShowTarget();
        
        Debug.Log("Image Target: " + sender.name + " found");
        PlayMakerFSM.BroadcastEvent("OnFound");
    }

    public void OnLost(GameObject sender)
    {
        Transform loading = sender.transform.FindChild("loading");
        if (loading != null)
        {
            Renderer[] renderers = loading.gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                r.enabled = false;
            }
        }

        if (sender == imageTarget)
            HideTarget();

        Debug.Log("Image Target: " + sender.name + " lost");

        PlayMakerFSM.BroadcastEvent("OnLost");
    }

    void OnDownloadFinish(object sender, DownloadFinishArgs args)
    {
        string url = null;
        // The URL is used only in the log lines below. Video and model downloads also end their
        // analytics event, keyed by the asset id.
        if (args.RemoteFileInfo is RemoteQCARDataSetInfo)
        {
            url = (args.RemoteFileInfo as RemoteQCARDataSetInfo).XmlUrl;
        }
        else if (args.RemoteFileInfo is RemoteARObjectInfo_Video)
        {
            RemoteARObjectInfo_Video videoInfo = (args.RemoteFileInfo as RemoteARObjectInfo_Video);
            url = videoInfo.Url;
            Debug.Log("________________OnDownloadFinish Video success : " + videoInfo.Id);
			
			//Umeng start
			Umeng.Analytics.EventEndWithPrimarykey(Event_AR_Resource_Loaded,videoInfo.Id);
			//Umeng end
        }
        else if (args.RemoteFileInfo is RemoteARObjectInfo_3DModel)
        {
            RemoteARObjectInfo_3DModel modelInfo = (args.RemoteFileInfo as RemoteARObjectInfo_3DModel);
            url = modelInfo.Url;
            Debug.Log("Download 3DModel success : " + modelInfo.Id);
			
			//Umeng start
			Umeng.Analytics.EventEndWithPrimarykey(Event_AR_Resource_Loaded,modelInfo.Id);
			//Umeng end
        }

        if (args.IsSuccess) Debug.Log("Download success : " + url);
        else
        {
            Debug.Log("Download failed : " + url);
            // A failed download is handled like a wrong code. Clearing isVideoLoading also stops
            // the timeout check for this load.
            fsm.SendEvent(codeWrongEvent);
            isVideoLoading = false;
            BugReporter.Instance.Report(appId, sceneId, "Connect", "Download failed : " + url);
        }
    }

	public void OnSubmit()
	{
		PlayMakerFSM.BroadcastEvent(SubmitEvent);
	}

    public void HideCamera()
    {
        if (arCamera != null)
        {
            if (_loader != null)
            {
                Destroy(_loader.gameObject);
            }

            ARSceneManager.Instance.UnloadAllDataSets();

            // Destroy takes effect at the end of the frame, so disabling QCARBehaviour first stops
            // it within this frame.
            arCamera.GetComponent<QCARBehaviour>().enabled = false;
            Destroy(arCamera);
            SetBGCameraLayerBehaviour bgCamera = UnityEngine.Object.FindObjectOfType<SetBGCameraLayerBehaviour>();
            if (bgCamera != null)
                Destroy(bgCamera.gameObject);
            // A null arCamera makes Escape quit and makes ShowCamera build a new camera from
            // Resources.
            arCamera = null;
            isVideoLoading = false;
        }
    }

    public void ShowCamera()
    {
        if (arCamera == null)
        {
            arCamera = Instantiate(Resources.Load("ARCamera")) as GameObject;
            arCamera.name = "ARCamera";
        }
        arCamera.GetComponent<QCARBehaviour>().enabled = true;
    }

    /// <summary>
    /// While a video is still loading, or after a failed load, imageTarget may not be set, so video
    /// control is skipped.
    /// </summary>
    public void HideTarget()
    {
        if (!isVideoLoading && imageTarget != null)
        {
            imageTarget.GetComponent<TrackableEventHandlerVideos>().StopAndHideVideo();
        }
    }

    public void ShowTarget()
    {
        if (!isVideoLoading && imageTarget != null)
        {
            imageTarget.GetComponent<TrackableEventHandlerVideos>().ResumeAndShowVideo();
        }
    }
	
	public void OpenUrl(string url)
	{
		Application.OpenURL(url);
	}
	
	public void ForceFocus()
	{
		// TRIGGERAUTO is requested only when Start's request for continuous autofocus returned
		// false.
		if(!isAutoFocus)
			CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);
	}
}
