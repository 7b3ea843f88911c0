/*
 * Downloads remote files to disk, keeps JSON metadata for remote images and QCAR datasets, queues
 * report URLs, and loads a remote texture or video onto an AR target. A loader sets up its
 * parameters and starts a coroutine that requests a resource query URL and decrypts the reply into
 * a shared resQueryResponse field. It then parses the reply into an info object and asks a local
 * cache whether the stored copy is obsolete. It either refreshes the cache and finishes setup when
 * the refresh event reports OK, or sets up directly from the cached file. Info objects round-trip
 * through encrypted PlayerPrefs as JSON, keyed by a per-type prefix plus their id.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QCARExt.MiniJSON;
using QCARExt.UtilityTools;
using UnityEngine;

namespace QCARExt{
	/// <summary>
	/// Each worker lives on its own GameObject, runs one Download coroutine, reports the outcome
	/// through a callback and then destroys that GameObject.
	/// </summary>
	public class RemoteFileDownloadWorker : MonoBehaviour
	{
	    /// <summary>
	    /// Url and Pathname are copied from the Download arguments when it starts, so they hold the
	    /// last request this worker handled.
	    /// </summary>
	    public string Url;
	    public string Pathname;
	
	    /// <summary>
	    /// UNKNOWN is the starting value inside Download and is replaced by one of the other codes
	    /// before the completion callback runs.
	    /// </summary>
	    public enum DownloadErrorCode{
	        OK = 0,
	        WWW_ERROR,
	        MD5_NOT_SAME,
	        FILE_WRITE_ERROR,
	        UNKNOWN
	    }

	    /// <summary>
	    /// The parameterless constructor yields UNKNOWN with zero time; Download uses the
	    /// two-argument form with the measured elapsed time.
	    /// </summary>
	    public class DownloadResult{
		public DownloadErrorCode errorCode;
		public float downloadTime;
		public DownloadResult(){
			errorCode = DownloadErrorCode.UNKNOWN;
			downloadTime = 0.0f;
		}
		public DownloadResult(DownloadErrorCode err, float time){
			errorCode = err;
			downloadTime = time;
		}
	    
	    }

	/// <summary>
	/// Download fills only percentage and duration; size, downloadSize and curSpeed stay at their
	/// default of zero in this code.
	/// </summary>
	public class DownloadProgress{
		public int percentage;
		public float duration;
		public int size;
		public int downloadSize;
		public float curSpeed;
	    }

	public delegate void OnDownloadFinished(RemoteFileDownloadWorker caller, string path, DownloadResult downloadResult);
	public delegate void OnDownloadProgress(RemoteFileDownloadWorker caller, DownloadProgress progress);

	    /// <summary>
	    /// The counter only makes GameObject names distinct: the first worker is named
	    /// "RemoteFileDownloadWorker0", the next "RemoteFileDownloadWorker1", and so on.
	    /// </summary>
	    static int workerCount = 0;
	    /// <summary>
	    /// The caller must follow this with DownLoadAsync or DownLoadAsyncWithMd5Check, because
	    /// nothing starts a download on its own.
	    /// </summary>
	    public static RemoteFileDownloadWorker NewWorker() {
			
			RemoteFileDownloadWorker worker = null;
			GameObject go = new GameObject ("RemoteFileDownloadWorker" + workerCount);
			worker = go.AddComponent<RemoteFileDownloadWorker>();
			++workerCount;
			return worker;
	    }
	    /// <summary>
	    /// Waiting one frame before Destroy lets the current frame, including the Download
	    /// coroutine that asked for destruction, finish first.
	    /// </summary>
	    IEnumerator _DestroySelf()
	    {
		yield return 0;
		UnityEngine.Object.Destroy (this.gameObject);
	    }
	    void DestorySelf()
	    {
		StartCoroutine (_DestroySelf());
	    }
	/// <summary>
	/// Polls the request every frame, then checks the MD5 if asked and writes the bytes to
	/// pathname. Finally it calls the completion callback with an error code and the elapsed time,
	/// and schedules its own destruction.
	/// </summary>
	public IEnumerator Download(string url, string md5, string pathname, OnDownloadFinished downloadCompleteCallback, OnDownloadProgress progressCallback, bool checkMd5)
	    {
		if (Config.EnableDebugLog()) UnityEngine.Debug.Log ("Start Download: " + url);
		Url = url;
		Pathname = pathname;
		
		// Time.time is game time at frame start, so durations are measured in whole frames of
		// scaled time.
		float startTime = Time.time;
		
		DownloadErrorCode error = DownloadErrorCode.UNKNOWN;
		WWW request = new WWW (Url);
		
		// Polling instead of yielding the request itself lets progress be reported once per frame;
		// e.g. request.progress 0.456 gives percentage 45 after the int cast truncates.
		while(!request.isDone){
		    if(progressCallback != null){
			DownloadProgress progress = new DownloadProgress();
			progress.percentage = (int)(request.progress * 100);
			progress.duration = Time.time - startTime;
			progressCallback(this, progress);
			
		    }
		    yield return 0;
		}
		
		if(request.error == null){
		    // With checkMd5 false the check is short-circuited, which is why DownLoadAsync can
		    // pass an empty md5.
		    if(checkMd5 &&MD5SumChecker.Check(request.bytes, md5) != MD5SumChecker.Md5SumResult.Same){
			if (Config.EnableDebugLog()) UnityEngine.Debug.Log("MD5 not the same " + Pathname);
			error = DownloadErrorCode.MD5_NOT_SAME;
		    }  
		    else{
			// File.WriteAllBytes does not create missing directories, so the target folder must
			// already exist; any exception here becomes FILE_WRITE_ERROR.
			try{
			    File.WriteAllBytes(Pathname, request.bytes);
			    error = DownloadErrorCode.OK;
			}
			catch{
			    error = DownloadErrorCode.FILE_WRITE_ERROR;
			    if (Config.EnableDebugError()) UnityEngine.Debug.LogError("Write file to " + Pathname + " failed");
			}
		    }
		}
		else{
		    error = DownloadErrorCode.WWW_ERROR;
		    if (Config.EnableDebugError()) UnityEngine.Debug.LogError("www error: " + request.error + " while downloading: " + url);
		}
		
		// The response bytes have already been checked and written by this point, so disposing
		// does not lose anything needed later.
		request.Dispose();

		if (Config.EnableDebugLog()) UnityEngine.Debug.Log ("Download/Save cost " + (Time.time - startTime) + "s " + url + " at time: " + Time.time);
		
		// The callback runs for every outcome, failures included, and its time covers both
		// download and file write.
		if(downloadCompleteCallback != null) downloadCompleteCallback(this, pathname, new DownloadResult(error, Time.time - startTime));
		
		if (error == DownloadErrorCode.OK && Config.EnableDebugLog()) UnityEngine.Debug.Log ("Download success, saved to " + Pathname + " at time: " + Time.time);
		
		// Destruction is requested only after the callback has returned, so the callback still
		// sees a live worker.
		SendMessage("DestorySelf", this);
		yield return null;
		
	    }

	    /// <summary>
	    /// Plain download with no integrity check; the file is written as soon as the request
	    /// succeeds.
	    /// </summary>
	    public void DownLoadAsync(string url, string pathname, OnDownloadFinished callback, OnDownloadProgress progressCallback){
		StartCoroutine (Download (url, string.Empty, pathname, callback, progressCallback, false));
	    }

	    /// <summary>
	    /// Same as DownLoadAsync except that bytes whose MD5 differs from md5 are not written and
	    /// the result is MD5_NOT_SAME.
	    /// </summary>
	    public void DownLoadAsyncWithMd5Check(string url, string md5, string pathname, OnDownloadFinished callback, OnDownloadProgress progressCallback){
		StartCoroutine(Download (url, md5, pathname, callback, progressCallback, true));
	    }
	    
	}
}

namespace QCARExt{
	/// <summary>
	/// Id, Priority and FileSize are set here but declared on DownloadableInfo.
	/// </summary>
	public class RemoteImageInfo : DownloadableInfo{
	    public string Url;
	    public string Ext;
	    public string Md5;
	    public string TimeStamp;
	    
	public RemoteImageInfo(string id, string url, string ext, string md5, string timeStamp, int fileSize){
		Id = id;
		Priority = 0;
		Url = url;
		Ext = ext;
		Md5 = md5;
		TimeStamp = timeStamp;
		FileSize = fileSize;
	}
	    
	public RemoteImageInfo(string id, int priority, string url, string ext, string md5, string timeStamp, int fileSize){
		Id = id;
		Priority = priority;
		Url = url;
		Ext = ext;
		Md5 = md5;
		TimeStamp = timeStamp;
		FileSize = fileSize;
	}
	    
	/// <summary>
	/// Returns null unless id, url, md5 and timeStamp are present and id is a bare file name. Ext
	/// is always derived from the url, e.g. ".../b.png" gives ".png", and any "ext" entry is
	/// ignored.
	/// </summary>
	public static RemoteImageInfo Parse(IDictionary dict){
		if(dict == null) return null;
		RemoteImageInfo info = null;
		
		// these 5 tags are essential
		string id = null;
		string url = null;
		string ext = null;
		string md5 = null;
		string timeStamp = null;
		
		// An exception from a lookup is only logged; the fields not yet read stay null, so the
		// check below rejects the entry.
		try{
		    id = dict["id"] as string;
		    url = dict["url"] as string;
		    ext = Path.GetExtension(url);
		    md5 = dict["md5"] as string;
		    timeStamp = dict["timeStamp"] as string;
		}
		catch(System.Exception e){
		    if (Config.EnableDebugError()) UnityEngine.Debug.LogError(e);
		}

		// These optional values are expected as numeric strings, matching ToDict; a non-numeric or
		// non-string value makes int.Parse throw out of Parse, because it is outside the try.
		int priority = 0;
		if(dict.Contains("priority")){
		    priority = int.Parse(dict["priority"] as string);
		}
		
		// -1 stands for a size the dictionary did not supply.
		int fileSize = -1;
		if(dict.Contains("fileSize")){
		    fileSize = int.Parse(dict["fileSize"] as string);
		}
		
		// Id later becomes a directory name in GenSaveDir and a PlayerPrefs key suffix, which is
		// why it must pass IsPlainName.
		if(id != null && IsPlainName(id) && url != null && ext != null && md5 != null && timeStamp != null){
		    info = new RemoteImageInfo(id, priority, url, ext, md5, timeStamp, fileSize);
		}
		
		return info;
	}

	/// <summary>
	/// True only for a non-empty single path segment: "abc" passes, "a/b" fails because GetFileName
	/// returns "b", and "." or ".." fail explicitly.
	/// </summary>
	private static bool IsPlainName(string name){
		return name.Length > 0 && name != "." && name != ".."
		    && name == Path.GetFileName(name)
		    && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
	}
	    
	/// <summary>
	/// The "Image:" prefix keeps image keys apart from dataset keys, e.g. id "42" maps to
	/// "Image:42".
	/// </summary>
	public static string ComposePrefKey(string id){
		return "Image:" + id;
	}
	    
	/// <summary>
	/// Returns null if no pref exists or the stored JSON is not an object; otherwise the entry goes
	/// through Parse, so a saved record must pass the same checks as a server reply.
	/// </summary>
	public static RemoteImageInfo Load(string id){
		string key = ComposePrefKey(id);
		if(!UnityEngine.PlayerPrefs.HasKey(key)) return null;
		
		string s = Utils.GetEncryptedPlayerPrefString(key);
		
		IDictionary dict = Json.Deserialize(s) as IDictionary;
		return RemoteImageInfo.Parse(dict);
		
	}

	/// <summary>
	/// Returns false only for null; any other info is written under its id key, replacing an
	/// existing entry.
	/// </summary>
	public static bool Save(RemoteImageInfo info){
		if(info == null) return false;

		string key = ComposePrefKey(info.Id);
		
		Utils.SetEncryptedPlayerPrefString(key, info.ToJson());
		
		return true;
	}

	/// <summary>
	/// Numbers are written as strings so that Parse can read them back with int.Parse.
	/// </summary>
	public Dictionary<string, object> ToDict(){
		Dictionary<string, object> dict = new Dictionary<string, object> ();
		dict.Add("id", Id);
		dict.Add ("priority", Priority.ToString());
		dict.Add ("url", Url);
		dict.Add("ext", Ext);
		dict.Add ("md5", Md5);
		dict.Add ("timeStamp", TimeStamp);
		dict.Add ("fileSize", FileSize.ToString ());
		
		return dict;
	}

	public string ToJson(){
		return Json.Serialize(ToDict());
	}
	    
	/// <summary>
	/// Each image gets its own directory named by its id under the image root.
	/// </summary>
	public string GenSaveDir(){
		return Path.Combine(LocalFileManager.Instance.ImageFullPath, Id);
	}
	}
}

namespace QCARExt{
	/// <summary>
	/// Describes a dataset made of an xml file and a dat file, each with its own URL and MD5,
	/// stored together under one id directory.
	/// </summary>
	public class RemoteQCARDataSetInfo : DownloadableInfo{
	    public string XmlUrl;
	    public string DatUrl;
	    public string XmlMd5;
	    public string DatMd5;
	    public string TimeStamp;

	public RemoteQCARDataSetInfo(string id, string xmlUrl, string xmlMd5, string datUrl, string datMd5, string timeStamp, int fileSize){
		Id = id;
		Priority = 0;
		XmlUrl = xmlUrl;
		XmlMd5 = xmlMd5;
		DatUrl = datUrl;
		DatMd5 = datMd5;
		TimeStamp = timeStamp;
		FileSize = fileSize;
	}
	    
	public RemoteQCARDataSetInfo(string id, int priority, string xmlUrl, string xmlMd5, string datUrl, string datMd5, string timeStamp, int fileSize){
		Id = id;
		Priority = priority;
		XmlUrl = xmlUrl;
		XmlMd5 = xmlMd5;
		DatUrl = datUrl;
		DatMd5 = datMd5;
		TimeStamp = timeStamp;
		FileSize = fileSize;
	}
	
	/// <summary>
	/// Returns null unless all six string fields are present and the id is a bare file name.
	/// </summary>
	public static RemoteQCARDataSetInfo Parse(IDictionary dict){
		if(dict == null) return null;
		RemoteQCARDataSetInfo info = null;
		
		// these 6 tags are essential
		string id = null;
		string xmlUrl = null;
		string xmlMd5 = null;
		string datUrl = null;
		string datMd5 = null;
		string timeStamp = null;
		
		try{
		    id = dict["id"] as string;
		    xmlUrl = dict["xmlUrl"] as string;
		    xmlMd5 = dict["xmlMd5"] as string;
		    datUrl = dict["datUrl"] as string;
		    datMd5 = dict["datMd5"] as string;
		    timeStamp = dict["timeStamp"] as string;
		     
		}
		catch(System.Exception e){
		    if (Config.EnableDebugError()) UnityEngine.Debug.LogError(e);
		}

		// Same numeric-string rule as the image info: a malformed priority or fileSize throws
		// rather than returning null.
		int priority = 0;
		if(dict.Contains("priority")){
		    priority = int.Parse(dict["priority"] as string);
		}
		
		int fileSize = -1;
		if(dict.Contains("fileSize")){
		    fileSize = int.Parse(dict["fileSize"] as string);
		}
		
		if(id != null && IsPlainName(id) && xmlUrl != null && xmlMd5 != null && datUrl != null && datMd5 != null && timeStamp != null){
		    info = new RemoteQCARDataSetInfo(id, priority, xmlUrl, xmlMd5, datUrl, datMd5, timeStamp, fileSize);
		}
		
		return info;
	}

	private static bool IsPlainName(string name){
		return name.Length > 0 && name != "." && name != ".."
		    && name == Path.GetFileName(name)
		    && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
	}
	    
	/// <summary>
	/// Prefix "QCARDataSetInfo:" separates dataset records from image records in PlayerPrefs.
	/// </summary>
	public static string ComposePrefKey(string id){
		return "QCARDataSetInfo:" + id;
	}
	
	public static RemoteQCARDataSetInfo Load(string id){
		string key = ComposePrefKey(id);
		if(!UnityEngine.PlayerPrefs.HasKey(key)) return null;
		
		string s = Utils.GetEncryptedPlayerPrefString(key);
		
		IDictionary dict = Json.Deserialize(s) as IDictionary;
		if(dict == null) return null;
		
		return RemoteQCARDataSetInfo.Parse(dict);
		
	}
	
	/// <summary>
	/// info must be non-null, because info.Id is read first; on return the record has been written
	/// and the result is true.
	/// </summary>
	public static bool Save(RemoteQCARDataSetInfo info){
		string key = ComposePrefKey(info.Id);
		
		Utils.SetEncryptedPlayerPrefString(key, info.ToJson());
		
		return true;
	}
	
	public Dictionary<string, object> ToDict(){
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("id", Id);
		dict.Add ("priority", Priority.ToString());
		dict.Add("xmlUrl", XmlUrl);
		dict.Add("xmlMd5", XmlMd5);
		dict.Add("datUrl", DatUrl);
		dict.Add("datMd5", DatMd5);
		dict.Add ("timeStamp", TimeStamp);
		dict.Add ("fileSize", FileSize.ToString ());
		
		return dict;
	}
	
	public string ToJson(){
		return Json.Serialize(ToDict());
	}
	
	public string GenSaveDir(){
		return Path.Combine(LocalFileManager.Instance.QCARDataSetFullPath, Id);
	}
	    
	/// <summary>
	/// For id "d1" this gives &lt;dataset root&gt;/d1/d1.xml; GenSaveDatPath gives the matching
	/// d1.dat beside it.
	/// </summary>
	public string GenSaveXmlPath(){
		return Path.Combine(GenSaveDir(), Id + ".xml");
	}
	    
	public string GenSaveDatPath(){
		return Path.Combine(GenSaveDir(), Id + ".dat");
	}
	}
}

namespace QCARExt{
	/// <summary>
	/// Sends queued report URLs one at a time in first-in order; it is created on first use of
	/// Instance.
	/// </summary>
	public class ReportAgent : MonoBehaviour {
	private List<string> reportPool = new List<string>();

	private static ReportAgent instance;
	    
	/// <summary>
	/// The first access creates a GameObject with this component, and later accesses reuse it while
	/// it exists.
	/// </summary>
	public static ReportAgent Instance{
		get{
		    if(instance == null){
			GameObject go = new GameObject("ReportAgent");
			instance = go.AddComponent<ReportAgent>();
		    }
		    return instance;
		}
	}
	// Use this for initialization
	void Start () {
		
	}
		
	// Update is called once per frame
	void Update () {
		// StartCoroutine runs Report up to its first yield at once, so isInReporting is already
		// true before the next frame's check, which keeps requests from overlapping.
		if(reportPool.Count > 0 && !isInReporting){
		    string url = reportPool[0];
		    StartCoroutine(Report(url));
		    reportPool.RemoveAt(0);
		}
		
	}

	private bool isInReporting = false;
	/// <summary>
	/// A failed report is only logged and is not put back in the queue.
	/// </summary>
	private IEnumerator Report(string url){
		isInReporting = true;
		
		WWW www = new WWW(url);
		yield return www;
		
		if (www.error != null) {
		    if (Config.EnableDebugError())
			Debug.LogError ("report error: " + url);
		}
		isInReporting = false;
	}
	    
	public void Enqueue(string url){
		reportPool.Add(url);
	}
	}
}

namespace QCARExt{
	/// <summary>
	/// Queries the server for an image by ImageId, ensures the local cache holds a current copy,
	/// then loads that file into a texture on Mat.
	/// </summary>
	public class SelfDownloadRemoteTextureLoader : AbstractRemoteTextureBehaviour {

	    public Material Mat; 
	    public string TextureName;
	    public string ImageId;
	    
	/// <summary>
	/// Query writes this field and PrepareTexture reads it after waiting for Query; it is null when
	/// the request failed.
	/// </summary>
	private string resQueryResponse;
	/// <summary>
	/// ParseResQueryResponse sets this field; it stays null on any parse failure, and
	/// PrepareTexture then skips all setup.
	/// </summary>
	private RemoteImageInfo imageInfo;

	private bool isDownloaded;
	    // Use this for initialization
	void Start()
	{
    
	}

	void Update () {
	}

	private IEnumerator Query(string url){
		WWW www = new WWW(url);

		yield return www;

		if(www.error != null){
		    resQueryResponse = null;
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteTextureLoader: Query error : " + www.error);
		}
		else{
		    // The reply body is encrypted, so it is decoded into text before JSON parsing.
		    resQueryResponse = Utils.DecryptNaiveBitEncryptedResponse(www.bytes);
		}
		
		yield return null;
	}
	    
	/// <summary>
	/// Accepts the reply only when errorCode is a string holding 0 and a resInfo object is present.
	/// A JSON number would not pass, because "as string" gives null and TryParse fails.
	/// </summary>
	private void ParseResQueryResponse(string response){
		if (Config.EnableDebugLog())
		    Debug.Log(response);
		
		IDictionary dict = (IDictionary)Json.Deserialize(response);
		if(dict == null){
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteTextureLoader: Json deserialise failed");
		    return;
		}
		
		int errorCode = 0;
		if(!int.TryParse(dict["errorCode"] as string, out errorCode)){
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteTextureLoader: Invalid res info config");
		    return;
		}
		
		if(errorCode != 0){
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteTextureLoader: something wrong: " + errorCode);
		    return;
		}
		
		IDictionary resInfo = dict["resInfo"] as IDictionary;
		if(resInfo == null){
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteTextureLoader: Doesn't contain resInfo");
		    return;
		}
		
		imageInfo = RemoteImageInfo.Parse(resInfo);
	}
	    
	private IEnumerator PrepareTexture(){
		// The stored location falls back to Mainland when no value was saved yet.
		string lastLocationString = PlayerPrefs.GetString(Config.LastLoadLocationPrefKey, Location.Mainland.ToString());
		string resQueryUrl = WebAPI.ComposeResourceQueryUrl("image", ImageId, lastLocationString);
		
		// Report resource query time
		float queryStartTime = Time.time;
		// Waits for the query to finish so that resQueryResponse is set before it is read below;
		// the elapsed time is reported only if statistics are enabled.
		yield return StartCoroutine(Query(resQueryUrl));
		if(Config.EnableReportWebAPIStatistics){
		    string url = WebAPI.ComposeConfigQueryTimeReportUrl("ResourceQuery", resQueryUrl, Time.time - queryStartTime);
		    // report config query time
		    ReportAgent.Instance.Enqueue(url);
		}
		
		if(resQueryResponse != null){
		    ParseResQueryResponse(resQueryResponse);
		}		

		if(imageInfo != null){
		    LocalCacheImage imageLocalCache = LocalCacheManager.Instance.GetLocalCacheImage(ImageId, imageInfo.Ext) as LocalCacheImage;
		    
		    // An obsolete copy is refreshed and the material is set only when the refresh event
		    // reports OK; a current copy is used at once.
		    if(imageLocalCache.IsObsolete(imageInfo)){
			imageLocalCache.Refresh(imageInfo, true, false, true);
			// The handler is attached after Refresh is called, so it only sees completions raised
			// after this line.
			imageLocalCache.OnRefreshFinished  += delegate(object sender, LocalCacheRefreshFinishedEventArgs args) {				
			    if(args.DownloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK){
				if (Config.EnableDebugLog()) Debug.Log ("Download Image File success: " + imageInfo.Url + " at time: " + Time.time);
				
				SetupMat();
				
				isDownloaded = true;
			    }
			    else{
				if (Config.EnableDebugError()) Debug.LogError("Download Video File failed: " + imageInfo.Url);
			    }
			};
		    }
		    else{
			SetupMat();
			isDownloaded = true;
		    }
		}
		
		
    
		yield return 0;
	}
	    
	/// <summary>
	/// Reads the cached file at the path built from ImageId and the extension, so imageInfo must
	/// already be set. LoadImage replaces the 16x16 placeholder size with the image's own size.
	/// </summary>
	private void SetupMat(){
		if(Mat != null){
		    string targetTexFilePath = LocalFileManager.Instance.ComposeImageFileFullPath(ImageId, imageInfo.Ext);
		    byte[] textureData = File.ReadAllBytes(targetTexFilePath);
		    Texture2D tex = new Texture2D(16, 16, TextureFormat.RGB24, false);
		    tex.LoadImage(textureData);
		    // A null or empty TextureName targets the main texture; otherwise the named texture
		    // property is set.
		    if(TextureName == null || TextureName.Equals(string.Empty)){
			Mat.mainTexture = tex;
		    }
		    else{
			Mat.SetTexture(TextureName, tex);

		    }
		}
	}
	    
	/// <summary>
	/// Stores the targets and starts the query, cache check and material setup, which finish over
	/// later frames.
	/// </summary>
	public override void LoadRemoteTexture(Material mat, string textureName, string imageId){
		Mat = mat;
		TextureName = textureName;
		ImageId = imageId;
		StartCoroutine(PrepareTexture());
	}
		
	}
}

namespace QCARExt{
	public class SelfDownloadRemoteVideoPlayer : AbstractRemoteVideoPlayerBehaviour {
	public int LowResVideoId;
	public int HighResVideoId;
	public bool AutoPlay = true;
	public int Loop = 1;
	public int TransparentType;
	public Color Chroma;
	public float Thresh1;
	public float Thresh2;
	public bool FullScreen;

	    /// <summary>
	    /// Stores the settings and starts PrepareVideo; AutoPlay, Loop and the transparency values
	    /// are copied into the event handler only when the video is set up.
	    /// </summary>
	    public override void SetVideoInfo(int lowResVideoId, int highResVideoId, bool autoPlay, int loop, int transparentType, Color chroma, float thresh1, float thresh2, bool fullScreen){
		LowResVideoId = lowResVideoId;
		HighResVideoId = highResVideoId;
		AutoPlay = autoPlay;
		Loop = loop;
		TransparentType = transparentType;
		Chroma = chroma;
		Thresh1 = thresh1; 
		Thresh2 = thresh2;
		FullScreen = fullScreen;

		StartCoroutine(PrepareVideo());
	    }

	
	/// <summary>
	/// Once setup is done the handler already holds its own copy, so this only changes the value
	/// used by a later setup; SetLoopCount behaves the same way.
	/// </summary>
	public override void SetAutoPlay(bool auto)
	{
		AutoPlay = auto;
	}
	    
	public override void SetLoopCount(int loop)
	{
		Loop = loop;
	}
	    
	/// <summary>
	/// Every playback call below does nothing and returns false or zero until isDownloaded is set
	/// and a video component exists.
	/// </summary>
	private bool isDownloaded;
	private bool isPlaying;

	public override bool SetVolume(float value)
	{
		bool ret = false;
		if(isDownloaded && video != null && video.VideoPlayer != null){
		    ret = video.VideoPlayer.SetVolume(value);
		}
		return ret;
	}
	    
	public override int GetVideoWidth(){
		int width = 0;
		if(isDownloaded && video != null && video.VideoPlayer != null){
		    width = video.VideoPlayer.GetVideoWidth();
		}
		return width;
	}
	    
	public override int GetVideoHeight(){
		int height = 0;
		if(isDownloaded && video != null && video.VideoPlayer != null){
		    height = video.VideoPlayer.GetVideoHeight();
		}
		return height;
	}
	    
	public override float GetVideoLength ()
	{
		float ret = 0;
		if(isDownloaded && video != null && video.VideoPlayer != null){
		    ret = video.VideoPlayer.GetLength();
		}
		return ret;
	}
	    
	public override float GetCurrentPosition(){
		float ret = 0;
		if(isDownloaded && video != null && video.VideoPlayer != null){
		    ret = video.VideoPlayer.GetCurrentPosition();
		}
		return ret;
	}
	    
	/// <summary>
	/// Reflects only the results of Play, Pause and Stop on this object, not the player's own
	/// state.
	/// </summary>
	public override bool IsPlaying(){
		return isPlaying;
	}
	    
	public override bool IsDownloaded(){
		return isDownloaded;
	}
	    
	/// <summary>
	/// The event handler is enabled even when playback cannot start yet.
	/// </summary>
	public override bool Play(bool fullscreen, float pos)
	{
		if(trackableEventHandlerVideo != null){
		    trackableEventHandlerVideo.enabled = true;
		}
		
		bool success = false;
		if(isDownloaded && video != null && video.VideoPlayer != null){
		    success = video.VideoPlayer.Play(fullscreen, pos); 
		    isPlaying = success;
		}
		
		return success;
	}
	    
	public override bool Pause(){
		if(trackableEventHandlerVideo != null){
		    trackableEventHandlerVideo.enabled = false;
		}
		bool success = false;
		if(isDownloaded && video != null && video.VideoPlayer != null){
		    success = video.VideoPlayer.Pause();
		    // A successful pause clears isPlaying; Stop uses the same rule.
		    isPlaying = !success;
		}
		
		return success;
	}
	    
	public override bool Stop(){
		if(trackableEventHandlerVideo != null){
		    trackableEventHandlerVideo.enabled = false;
		}
		bool success = false;
		if(isDownloaded && video != null && video.VideoPlayer != null){
		    success = video.VideoPlayer.Stop();		 
		    isPlaying = !success;
		}

		return success;
	}
	    
	public override bool SeekTo(float position){
		bool success = false;
		if(isDownloaded && video != null && video.VideoPlayer != null)
		    success = video.VideoPlayer.SeekTo(position);
		
		return success;
	}

	/// <summary>
	/// These references are filled by SetupVideo; the handler lives on the trackable's GameObject,
	/// not on this one.
	/// </summary>
	private TrackableBehaviour trackableBehaviour;
	private TrackableEventHandlerVideos trackableEventHandlerVideo;
	private GameObject videoGo;
	private DynamicVideoPlaybackBehaviour video;
	    
	/// <summary>
	/// Walks from the parent upward and keeps the nearest ancestor with a TrackableBehaviour; this
	/// object itself is not checked, and the field stays unchanged if none is found.
	/// </summary>
	private void FindTrackableBehaviour(){
		Transform t = gameObject.transform.parent;
		GameObject trackableParent = null;
		while(t != null){
		    if(t.GetComponent<TrackableBehaviour>() != null){
			trackableParent = t.gameObject;
			break;
		    }
		    t = t.parent;
		}
		
		if(trackableParent != null){
		    trackableBehaviour = trackableParent.GetComponent<TrackableBehaviour>();
		}
	}
	    
	string resQueryResponse;
	RemoteARObjectInfo_Video videoInfo;
	string optimalResId;
	/// <summary>
	/// Chooses the low or high resolution id, queries it, checks the cache for that id and sets up
	/// the video. The same optimalResId is used for the query, the cache and the file path, so they
	/// always refer to the same file.
	/// </summary>
	private IEnumerator PrepareVideo(){
		// Determining optimal resource id
		string lastLocationString = PlayerPrefs.GetString(Config.LastLoadLocationPrefKey, Location.Mainland.ToString());
		optimalResId = OptimalVideoResPicker.LowResIdOrHighResId(LowResVideoId.ToString(), HighResVideoId.ToString());
		string resQueryUrl = WebAPI.ComposeResourceQueryUrl("video", optimalResId, lastLocationString);
		
		// Report resource query time
		float queryStartTime = Time.time;
		yield return StartCoroutine(Query(resQueryUrl));
		if(Config.EnableReportWebAPIStatistics){
		    string url = WebAPI.ComposeConfigQueryTimeReportUrl("ResourceQuery", resQueryUrl, Time.time - queryStartTime);
		    // report config query time
		    ReportAgent.Instance.Enqueue(url);
		}
		
		if(resQueryResponse != null){
		    ParseResQueryResponse(resQueryResponse);
		}
		
		// isDownloaded is set even when SetupVideo found no trackable and left video null; the
		// getters still return defaults because they also check video.
		if(videoInfo != null){
		    LocalCacheVideo videoLocalCache = LocalCacheManager.Instance.GetLocalCacheVideo(optimalResId) as LocalCacheVideo;
		    if(videoLocalCache.IsObsolete(videoInfo)){
			videoLocalCache.Refresh(videoInfo, true, false, true);
			videoLocalCache.OnRefreshFinished  += delegate(object sender, LocalCacheRefreshFinishedEventArgs args) {
			    if(args.DownloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK){
				if (Config.EnableDebugLog()) Debug.Log ("Download Video File success: " + videoInfo.Url + " at time: " + Time.time);
				SetupVideo();
				isDownloaded = true;
				
			    }
			    else{
				if (Config.EnableDebugError()) Debug.LogError("Download Video File failed: " + videoInfo.Url);
			    }
			};
		    }
		    else{
			SetupVideo();
			isDownloaded = true;
		    }
		}
		yield return 0;
	}
	    
	private IEnumerator Query(string url){
		WWW www = new WWW(url);
		
		yield return www;

		if(www.error != null){
		    resQueryResponse = null;
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteVideoPlayer: Query error : " + www.error);
		}
		else{
		    resQueryResponse = Utils.DecryptNaiveBitEncryptedResponse(www.bytes);
		}
		
		yield return null;
	}
	    
	/// <summary>
	/// Same acceptance rules as the texture loader: errorCode must be the string "0" and resInfo
	/// must be an object.
	/// </summary>
	private void ParseResQueryResponse(string response){
		if (Config.EnableDebugLog()) Debug.Log(response);
		
		IDictionary dict = (IDictionary)Json.Deserialize(response);
		if(dict == null){
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteVideoPlayer: Json deserialise failed");
		    return;
		}
		
		int errorCode = 0;
		if(!int.TryParse(dict["errorCode"] as string, out errorCode)){
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteVideoPlayer: Invalid res info config");
		    return;
		}
		
		if(errorCode != 0){
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteVideoPlayer: something wrong: " + errorCode);
		    return;
		}
		
		IDictionary resInfo = dict["resInfo"] as IDictionary;
		if(resInfo == null){
		    if (Config.EnableDebugError()) Debug.LogError("SelfDownloadRemoteVideoPlayer: Doesn't contain resInfo");
		    return;
		}
		
		videoInfo = RemoteARObjectInfo_Video.Parse(resInfo);
	}
	    
	/// <summary>
	/// Does nothing without a trackable ancestor; otherwise it builds the video object under this
	/// object and attaches a configured event handler to the trackable.
	/// </summary>
	private void SetupVideo(){
		FindTrackableBehaviour ();
		
		if(trackableBehaviour != null){
		
		// 1 and 2 choose the transparent prefabs; 0 and any other value use the plain DynamicVideo
		// prefab.
		switch(TransparentType){
		    case 0:
			videoGo = Instantiate(Resources.Load("DynamicVideo")) as GameObject;
			break;
		    case 1:
			videoGo = Instantiate(Resources.Load("DynamicTransparentVideo1")) as GameObject;
			break;
		    case 2:
			videoGo = Instantiate(Resources.Load("DynamicTransparentVideo2")) as GameObject;
			break;
		    default:
			videoGo = Instantiate(Resources.Load("DynamicVideo")) as GameObject;
			break;
		}
		
		videoGo.transform.parent = gameObject.transform;
		// The x and y scale start at zero, so the quad draws nothing at this scale.
		videoGo.transform.localScale = new Vector3(0, 0, 0.1f);
		videoGo.transform.localPosition = Vector3.zero;
		videoGo.transform.localRotation = Quaternion.identity;
		
		videoGo.SetActive(true);
		
		video = videoGo.GetComponent<DynamicVideoPlaybackBehaviour>();
		video.m_path = LocalFileManager.Instance.ComposeVideoFileFullPath(optimalResId);
		
				
		// The handler is added to the trackable's GameObject, so it would outlive this object
		// without the Destroy in OnDestroy.
		trackableEventHandlerVideo = trackableBehaviour.gameObject.AddComponent<TrackableEventHandlerVideos>();
		
		trackableEventHandlerVideo.autoScale = false;
		trackableEventHandlerVideo.autoPlay = AutoPlay;
		trackableEventHandlerVideo.MaxLoopCount = Loop;
		
		trackableEventHandlerVideo.Transparent = TransparentType;
		trackableEventHandlerVideo.Chroma = Chroma;
		trackableEventHandlerVideo.Thresh1 = Thresh1;
		trackableEventHandlerVideo.Thresh2 = Thresh2;
		}
	}
	    
	void Start()
	{
	}
	void Update () {
	}
	    
	/// <summary>
	/// Removes the handler that SetupVideo placed on another GameObject when this player is
	/// destroyed.
	/// </summary>
	void OnDestroy(){
		if(trackableEventHandlerVideo != null){
		    Destroy(trackableEventHandlerVideo);
		}
	}
	}
}

namespace QCARExt{
	/// <summary>
	/// Carries the scene loader, the dataset config and the target name for an event raised when a
	/// target is first found.
	/// </summary>
	public class TargetFirstFoundEventArgs : System.EventArgs{
	    public ARSceneLoader SceneLoader;
	    public QCARDataSetConfig DataSetConfig;
	    public string TargetName;

	public TargetFirstFoundEventArgs(ARSceneLoader sceneLoader, QCARDataSetConfig dataSetConfig, string targetName){
		SceneLoader = sceneLoader;
		DataSetConfig = dataSetConfig;
		TargetName = targetName;
	}
	}
}
