/*
 * Keeps the AR scene in step with downloaded content. The event handlers only queue download and
 * tracking events, and Update takes one event per frame to load a dataset, attach a video or 3D
 * model to an image target, or start a postponed download. A loaded dataset is identified by the
 * file name of its path. Each of its targets gets helper components, a parent under the manager
 * and an entry in allImageTargets keyed "datasetId-markerName"; augmentedImageTargets holds the
 * targets that later receive content. Unloading a dataset removes its behaviours and map entries
 * before the tracker destroys it, and a lazily created user defined dataset is deactivated around
 * every change to its trackables.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace QCARExt
{
	public class ARSceneManager : MonoBehaviour 
	{	
		/// <summary>
		/// Each callback is invoked only when not null, from Update or the methods it calls:
		/// OnDataSetLoaded after a successful load, OnImageTargetReady once per target wired up in
		/// LoadDataSet, and the video and model callbacks after content is attached.
		/// </summary>
		public EventHandler<DataSetLoadedEventArgs> OnDataSetLoaded;
		public EventHandler<ImageTargetReadyEventArgs> OnImageTargetReady;
		public EventHandler<ImageTargetWithVideoReadyEventArgs> OnImageTargetWithVideoReady;
		public EventHandler<ImageTargetWithModelReadyEventArgs> OnImageTargetWithModelReady;
		
		private static ARSceneManager instance;
		
		// maintain all image targets, key is dataset_id-marker_name, value is GameObject of IT
		private Hashtable allImageTargets = new Hashtable();
		
		// for back compatible issue since CreateUserDefinedTarget need this field
		private DataSet userDefinedDataSet = null;
		
		/// <summary>
		/// Uses the same key format as allImageTargets, but holds only targets of downloaded
		/// datasets that received a video or model; user defined targets are never added.
		/// </summary>
		private Hashtable augmentedImageTargets = new Hashtable();

		public UnityEngine.GameObject ImageTargetInTracking = null;
		public UnityEngine.GameObject ImageTargetWithARContentActivated = null;
		/// <summary>
		/// The first read creates a GameObject named "ARSceneManager" carrying this component; the
		/// static field is assigned only here.
		/// </summary>
		public static ARSceneManager Instance
		{
			get {
				if(instance == null) {
					GameObject arsmGameObject = new GameObject("ARSceneManager");
					instance = arsmGameObject.AddComponent<ARSceneManager>();
				}
				
				return instance;
			}
		}
		
		/// <summary>
		/// Goes through GetDataSet, so a dataset counts as loaded when the file name (without
		/// extension) of any tracker dataset equals the id.
		/// </summary>
		private bool IsDataSetAlreadyLoaded(ImageTracker imageTracker, string id)
		{
			return GetDataSet(id) != null;
		}
		
		/// <summary>
		/// Loads the file at dataSetPath, optionally activates it, and wires up every trackable
		/// behaviour the new dataset contains. When loading fails it destroys the half-created
		/// dataset and returns false.
		/// </summary>
		private bool LoadDataSet(ImageTracker imageTracker, DataSetReadyArgs args, string dataSetPath, QCARUnity.StorageType storageType, bool activateDataSet)
		{
			// Unload it first if data set is loaded already to avoid exception problem
			if (true == IsDataSetAlreadyLoaded(imageTracker, IdFromPath(dataSetPath)))
			{
				// Reloading an id goes through UnloadDataSet, whose DestroyDataSet drops the old
				// map entries, so the allImageTargets.Add below does not meet an existing key;
				// Hashtable.Add throws on a duplicate.
				UnloadDataSet(IdFromPath(dataSetPath));
			}

			// create dataset
			DataSet ds = imageTracker.CreateDataSet();
			if (!ds.Load(dataSetPath, storageType)) {
				if(Config.EnableDebugError()) {
					Debug.LogError("Failed to load data set " + dataSetPath + ".");
				}
				imageTracker.DestroyDataSet (ds, true);
				ds = null;
				
				return false;
			}
			
			if(Config.EnableDebugLog()) {
				Debug.Log("Load QCAR DataSet: " + dataSetPath + " Success");
			}
			
			if (activateDataSet == true)
			{
				imageTracker.ActivateDataSet (ds);
				if(Config.EnableDebugLog()) {
					Debug.Log("Activate QCAR DataSet: " + dataSetPath + " Success");
				}
			}
			
			StateManager stateManager = TrackerManager.Instance.GetStateManager ();
			// The state manager lists behaviours from every dataset, so ds.Contains narrows the
			// loop to this dataset's targets.
			foreach (TrackableBehaviour tb in stateManager.GetTrackableBehaviours()) {
				if(Config.EnableDebugLog()) {
					Debug.Log("setting up trackable: " + tb.Trackable.Name);
				}
				if (ds.Contains (tb.Trackable)) {
					GameObject imgTarget = tb.gameObject;
					// The key uses the file name of ds.Path, while the helper's dataSetId below
					// stores the config id; both must agree for later lookups by id to work.
					imgTarget.name = "Empty Image Target: " + ComposeImageTargetKey(IdFromPath(ds.Path), tb.Trackable.Name);
					imgTarget.transform.parent = gameObject.transform;
					
					// These components report target status and defer content download until the
					// target is first seen. The OnTargetFirstFound subscription only queues an
					// event, and Update later asks the SceneLoader to start the postponed
					// download.
					imgTarget.AddComponent<TrackableStatusHelperBehaviour>();
					imgTarget.GetComponent<TrackableStatusHelperBehaviour>().IsUserDefined = false;
					imgTarget.GetComponent<TrackableStatusHelperBehaviour>().dataSetId = args.DataSetConfig.dataSetInfo.Id;
					imgTarget.GetComponent<TrackableStatusHelperBehaviour>().markerName = tb.Trackable.Name;
					imgTarget.AddComponent<LazyDownloadTrackableEventHandler>();
					imgTarget.GetComponent<LazyDownloadTrackableEventHandler>().SceneLoader = args.SceneLoader;
					imgTarget.GetComponent<LazyDownloadTrackableEventHandler>().DataSetConfig = args.DataSetConfig;
					imgTarget.GetComponent<LazyDownloadTrackableEventHandler>().TargetName = tb.Trackable.Name;
					imgTarget.GetComponent<LazyDownloadTrackableEventHandler>().OnTargetFirstFound += OnTargetFirstFound;

					// give more abstract data structure and more convenient API
					string dataSetId = IdFromPath(ds.Path);
					allImageTargets.Add(ComposeImageTargetKey(dataSetId, tb.Trackable.Name), imgTarget);
					if (OnImageTargetReady != null) {
						OnImageTargetReady(this, new ImageTargetReadyEventArgs(imgTarget, dataSetId, tb.Trackable.Name));
					}
				}
			}
			
			return true;
		}
		
		// event handler when dataset xml and dat file ready
		public void OnDataSetReady(object sender, DataSetReadyArgs args) {
			// All six handlers only enqueue, so the work runs later inside Update, one event per
			// frame, rather than inside the call that raised the event.
			events.Enqueue(args);
		}
		
		// event handler when video ready
		public void OnVideoReady(object sender, VideoReadyArgs args) {
			events.Enqueue(args);
		}
		
		// event handler when 3d model ready
		public void OnModelReady(object sender, ModelReadyArgs args) 
		{
			events.Enqueue(args);
		}
		
		// event handler when webpage ready
		public void OnWebPageReady(object sender, WebPageReadyArgs args) 
		{
			events.Enqueue(args);
		}
		
		// event handler for download progress
		public void OnDownloadProgress(object sender, DownloadProgressArgs args)
		{
			events.Enqueue(args);
		}

		// event handler for first time found
		public void OnTargetFirstFound(object sender, TargetFirstFoundEventArgs args)
		{
			events.Enqueue(args);
		}
		
		// event queue
		public Queue<EventArgs> events = new Queue<EventArgs>();

		/// <summary>
		/// The dataset is created and activated on first read, so callers of this property get an
		/// active dataset. DestroyUserDefinedDataSet clears the field, so the next read builds a
		/// new one.
		/// </summary>
		public DataSet UserDefinedDataSet
		{
			get {
				if (userDefinedDataSet == null) {
					ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
					userDefinedDataSet = imageTracker.CreateDataSet();
					imageTracker.ActivateDataSet(userDefinedDataSet);
				}
				
				return userDefinedDataSet;
			}
		}

		/// <summary>
		/// Returns the first tracker dataset whose path has id as its file name without extension;
		/// for example, a path "/data/abc.xml" matches "abc". Returns null when there is no
		/// ImageTracker or no match.
		/// </summary>
		public DataSet GetDataSet(string id)
		{			
			ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
			if (imageTracker == null) {
				if (Config.EnableDebugLog()) {
					Debug.Log("Cannot find ImageTracker");
				}
				return null;
			}
			
			foreach (DataSet ds in imageTracker.GetDataSets()) {
				if (id == IdFromPath(ds.Path)) {
					return ds;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// The dataset itself is destroyed last because owners are found through
		/// imageTracker.GetDataSets(), which must still list this dataset for map keys to be
		/// rebuilt from its path. Returns false when there is no tracker or state manager,
		/// otherwise the tracker's result.
		/// </summary>
		private bool DestroyDataSet(DataSet dataSet)
		{
			ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
			if (imageTracker == null) {
				if (Config.EnableDebugLog()) {
					Debug.Log("Cannot find ImageTracker");
				}	
				return false;
			}
			
			imageTracker.DeactivateDataSet(dataSet);
			
			StateManager stateManager = TrackerManager.Instance.GetStateManager ();
			if (stateManager == null) {
				return false;
			}
			
			// destroy all trackable behavior for targets in trackable
			List<TrackableBehaviour> toDestroy = new List<TrackableBehaviour>();
			// Only this dataset's trackable behaviours are hidden, and the list is copied first
			// because destroying behaviours changes the collection being enumerated.
			foreach (TrackableBehaviour tb in stateManager.GetTrackableBehaviours()) {
				if (!dataSet.Contains(tb.Trackable))
					continue;
				toDestroy.Add(tb);
				tb.gameObject.SetActive(false);
			}			
			
			foreach (TrackableBehaviour tb in toDestroy) {
				// The owner is the first tracker dataset containing the trackable. If another
				// dataset that also contains it comes first, the behaviour is hidden but not
				// destroyed.
				DataSet ownerDataSet = null;
				foreach (DataSet dataSetIt in imageTracker.GetDataSets()) {
					if (dataSetIt.Contains(tb.Trackable)) {
						ownerDataSet = dataSetIt;
						break;
					}
				}
				
				// this is an additional check since we use the same StateMachine for both 
				// userdefined and dynamic dataset
				if (ownerDataSet == dataSet) {
					stateManager.DestroyTrackableBehavioursForTrackable(tb.Trackable, true);
				}
				
				// update maps
				if (augmentedImageTargets.ContainsValue(tb.gameObject)) {
					// Keys are rebuilt from the owner's file name, which matches the keys
					// LoadDataSet and the attach methods built for downloaded datasets.
					augmentedImageTargets.Remove(ComposeImageTargetKey(IdFromPath(ownerDataSet.Path), tb.Trackable.Name));
				}
				if (allImageTargets.ContainsValue(tb.gameObject)) {
					allImageTargets.Remove(ComposeImageTargetKey(IdFromPath(ownerDataSet.Path), tb.Trackable.Name));
				}
			}
			
			return imageTracker.DestroyDataSet(dataSet, false);
		}
		
		/// <summary>
		/// Returns false when there is no ImageTracker or no dataset with this id; otherwise
		/// returns what DestroyDataSet reports.
		/// </summary>
		public bool UnloadDataSet(string id)
		{
			ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
			if (imageTracker == null) {
				if (Config.EnableDebugLog()) {
					Debug.Log("Cannot find ImageTracker");
				}
				return false;
			}
			
			DataSet dataSet = GetDataSet (id);
			
			if (dataSet == null) {
				return false;
			}
			
			return DestroyDataSet (dataSet);
		}
		
		public bool DestroyUserDefinedDataSet()
		{
			ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
			if (imageTracker == null) {
				if (Config.EnableDebugLog()) {
					Debug.Log("Cannot find ImageTracker");
				}
				return false;
			}
			
			bool retVal = true;
			if (UserDefinedDataSet != null) {
				imageTracker.DeactivateDataSet(userDefinedDataSet);
				retVal = imageTracker.DestroyDataSet(userDefinedDataSet, true);
				// The field is cleared whatever the destroy result, so a later UserDefinedDataSet
				// read creates a fresh dataset.
				userDefinedDataSet = null;
			}
			
			return retVal;
		}

		public void UnloadAllDataSets()
		{
			ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
			if (imageTracker == null) {
				if (Config.EnableDebugLog()) {
					Debug.Log("Cannot find ImageTracker");
				}
				return;
			}
			
			IEnumerable<DataSet> dataSets = imageTracker.GetDataSets();
			// The datasets are copied into a list because DestroyDataSet removes them from the
			// tracker while iterating.
			List<DataSet> activeDataSets = new List<DataSet>();
			foreach (DataSet dataSet in dataSets) {
				// Failures of individual DestroyDataSet calls are not reported; each dataset still
				// loses its behaviours and map entries through that method.
				activeDataSets.Add(dataSet);
			}
			
			foreach (DataSet dataSet in activeDataSets) {
				DestroyDataSet(dataSet);
			}
		}
		
		/// <summary>
		/// The key is "dataSetId-markerName", for example ("abc","m1") gives "abc-m1", and
		/// forceAugmented picks the map of targets with content. A missing key yields null, because
		/// both the Hashtable indexer and the cast give null.
		/// </summary>
		public GameObject GetImageTarget(string dataSetId, string markerName, bool forceAugmented)
		{
			if (forceAugmented) {
				return augmentedImageTargets[ComposeImageTargetKey(dataSetId, markerName)] as GameObject;
			}
			else {
				return allImageTargets[ComposeImageTargetKey(dataSetId, markerName)] as GameObject;
			}
		}
		
		/// <summary>
		/// Reads the field rather than the property, so it never creates the dataset. Returns null
		/// when the dataset does not exist or has no behaviour with this name; otherwise returns
		/// the first match.
		/// </summary>
		public GameObject GetUserDefinedImageTarget(string markerName)
		{
			StateManager stateManager = TrackerManager.Instance.GetStateManager ();
			GameObject retVal = null;
			
			if(userDefinedDataSet != null) {
				foreach (TrackableBehaviour tb in stateManager.GetTrackableBehaviours()) {
					if(Config.EnableDebugLog()) {
						Debug.Log("setting up trackable: " + tb.Trackable.Name);
					}
					if (userDefinedDataSet.Contains (tb.Trackable)) {
						if (tb.Trackable.Name == markerName) {
							retVal = tb.gameObject;
							break;
						}
					}
				}
			}
			
			return retVal;
		}
		
		public void DestroyUserDefinedImageTarget(string markerName)
		{
			GameObject imgTarget = GetUserDefinedImageTarget(markerName);
			// Nothing happens when no user defined target has this name.
			if(imgTarget != null) {
				// OK, we seem to have to reactivate and deactivate the dataset to unload the target properly, if not the target will 
				// be found but will not be recognized as recognized.
				ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
				imageTracker.DeactivateDataSet(userDefinedDataSet);
				userDefinedDataSet.Destroy(imgTarget.GetComponent<TrackableBehaviour>().Trackable, true);
				imageTracker.ActivateDataSet(userDefinedDataSet);	
			}
		}
		
		/// <summary>
		/// When deactivation fails, the trackables stay in place and only an error is logged; the
		/// caller gets no result.
		/// </summary>
		public void DestroyAllUserDefinedImageTarget()
		{
			if(userDefinedDataSet != null) {
				// OK, we seem to have to reactivate and deactivate the dataset to unload the target properly, if not the target will 
				// be found but will not be recognized as recognized.
				ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
				bool success = imageTracker.DeactivateDataSet(userDefinedDataSet);
				if(success) {
					userDefinedDataSet.DestroyAllTrackables(true);
					imageTracker.ActivateDataSet(userDefinedDataSet);	
				}
				else {
					if(Config.EnableDebugError()) {
						Debug.LogError("Failed to destory all user defined image targets");
					}	
				}
			}	
		}
		
		/// <summary>
		/// For each behaviour, the owner is the first tracker dataset that contains it, so the cost
		/// grows with behaviours times datasets. Returns the first behaviour IsTheRightImageTarget
		/// accepts, or null.
		/// </summary>
		private GameObject FindImageTarget(ImageTracker imageTracker, QCARDataSetConfig dataSetConfig, string markerName)
		{
			TrackableBehaviour tbResult = null;
			
			StateManager stateManager = TrackerManager.Instance.GetStateManager ();
			foreach (TrackableBehaviour tb in stateManager.GetTrackableBehaviours()) {
				DataSet ownerDataSet = null;
				foreach (DataSet dataSetIt in imageTracker.GetDataSets()) {
					if (dataSetIt.Contains(tb.Trackable)) {
						ownerDataSet = dataSetIt;
						break;
					}
				}
				if(IsTheRightImageTarget(dataSetConfig, markerName, ownerDataSet, tb)) {
					tbResult = tb;
					break;
				}
			}
			
			if (tbResult != null) {
				return tbResult.gameObject;
			}
			
			return null;
		}
		
		/// <summary>
		/// Uses the same match as FindImageTarget but skips matching targets with no
		/// DynamicVideoPlaybackBehaviour on themselves or their children. Returns the GameObject
		/// holding that behaviour, not the target.
		/// </summary>
		private GameObject FindAttachedVideo(ImageTracker imageTracker, QCARDataSetConfig dataSetConfig, string markerName, string videoId)
		{
			StateManager stateManager = TrackerManager.Instance.GetStateManager ();
			DynamicVideoPlaybackBehaviour resultDynVideoPlayback = null;

			foreach (TrackableBehaviour tb in stateManager.GetTrackableBehaviours()) {
				DataSet ownerDataSet = null;
				foreach (DataSet dataSetIt in imageTracker.GetDataSets()) {
					if (dataSetIt.Contains(tb.Trackable)) {
						ownerDataSet = dataSetIt;
						break;
					}
				}
				if(IsTheRightImageTarget(dataSetConfig, markerName, ownerDataSet, tb)) {
					DynamicVideoPlaybackBehaviour dynVideoPlayback = tb.gameObject.GetComponentInChildren<DynamicVideoPlaybackBehaviour>();
					if (dynVideoPlayback != null)
					{ 
						resultDynVideoPlayback = dynVideoPlayback;
						break;
					}
				}
			}

			if (resultDynVideoPlayback != null) {
				return resultDynVideoPlayback.gameObject;
			}
			
			return null;
		}

		private bool IsTheRightImageTarget(QCARDataSetConfig dataSetConfig, string markerName, DataSet ownerDataSet, TrackableBehaviour tb)
		{
			// Normal targets match by dataset id and marker name; user defined targets are
			// recognized by a dataset with an empty path. A trackable whose dataset is gone matches nothing.
			if (ownerDataSet == null) {
				return false;
			}
			if(!dataSetConfig.IsUserDefined) {
				return (dataSetConfig.dataSetInfo.Id == IdFromPath(ownerDataSet.Path) && markerName == tb.Trackable.Name);
			}
			else {
				return ((ownerDataSet.Path == String.Empty) && markerName == tb.Trackable.Name);
			}
		}
		
		/// <summary>
		/// Finds the target with the same test as FindImageTarget, renames it and parents it under
		/// the manager. It then adds a TrackableEventHandlerVideos built from the video config and
		/// instantiates a video prefab under the target. With no match it changes nothing and
		/// returns false, which makes Update queue the event again.
		/// </summary>
		private bool AttachVideoToImageTarget(ImageTracker imageTracker, VideoReadyArgs args)
		{
			bool foundTarget = false;
				
			StateManager stateManager = TrackerManager.Instance.GetStateManager ();
			DataSet ownerDataSet = null;
			TrackableBehaviour tbResult = null;
			bool matchFound = false;
			foreach (TrackableBehaviour tb in stateManager.GetTrackableBehaviours()) {
				ownerDataSet = null;
				foreach (DataSet dataSetIt in imageTracker.GetDataSets()) {
					if (dataSetIt.Contains(tb.Trackable)) {
						ownerDataSet = dataSetIt;
						break;
					}
				}
				
				// An orphaned trackable is skipped and the search goes on with the next one.
				if (ownerDataSet == null) {
					if(Config.EnableDebugWarning()) {
						Debug.LogWarning("Trackable exists but DataSet has been destroyed");
					}
					continue;
				}
				
				if (IsTheRightImageTarget(args.DataSetConfig, args.MarkerName, ownerDataSet, tb)) {
					tbResult = tb;
					matchFound = true;
					break;
				}
			}
				
			if (matchFound) {
				if(Config.EnableDebugLog()) {
					Debug.Log("Attach video to trackable: " + tbResult.Trackable.Name);
				}
					
				String dataSetId = args.DataSetConfig.dataSetInfo.Id;
				// User defined targets get the fixed "UserDefinedDataSet" name prefix and stay out
				// of augmentedImageTargets. For downloaded targets the key equals LoadDataSet's,
				// because the match required the config id to equal the dataset's file name.
				String datasetNameUsedInMap = (args.DataSetConfig.IsUserDefined) ? "UserDefinedDataSet" : dataSetId;
				GameObject imgTarget = tbResult.gameObject;
				imgTarget.name = "Augmented Image Target: " + ComposeImageTargetKey(datasetNameUsedInMap, tbResult.Trackable.Name);
				imgTarget.transform.parent = gameObject.transform;
				if (!args.DataSetConfig.IsUserDefined) {
					// Hashtable.Add throws if the key is already present, so a marker can enter
					// this map only once while its dataset stays loaded.
					augmentedImageTargets.Add(ComposeImageTargetKey(datasetNameUsedInMap, args.MarkerName), imgTarget);
				}
					
				TrackableEventHandlerVideos tehVideo = imgTarget.AddComponent<TrackableEventHandlerVideos>();
				tehVideo.autoScale = true;
				// A negative Loop becomes 100000000 and 0 or more is used as is; for example, Loop
				// = 3 gives 3 and Loop = -1 gives 100000000.
				tehVideo.MaxLoopCount = args.VideoConfig.Loop >= 0 ? args.VideoConfig.Loop : 100000000;
				tehVideo.Transparent = args.VideoConfig.Transparent;
				tehVideo.Chroma = args.VideoConfig.GetRemoteVideoInfo(args.VideoName).Chroma;
				tehVideo.Thresh1 = args.VideoConfig.GetRemoteVideoInfo(args.VideoName).Thresh1;
				tehVideo.Thresh2 = args.VideoConfig.GetRemoteVideoInfo(args.VideoName).Thresh2;
				tehVideo.RedirectUrl = args.VideoConfig.RedirectUrl;
				// Relies on the TrackableStatusHelperBehaviour added by LoadDataSet or
				// CreateUserDefinedTrackable, since GetComponent returns null without it.
				imgTarget.GetComponent<TrackableStatusHelperBehaviour>().IsARContentDownloaded = true;
					
				GameObject video = null;
					
				// Transparent values 0, 1 and 2 each choose their own Resources prefab; any other
				// value falls back to "DynamicVideo", as 0 does.
				switch(args.VideoConfig.GetRemoteVideoInfo(args.VideoName).Transparent) {
				case 0:
						video = Instantiate(Resources.Load("DynamicVideo")) as GameObject;
						break;
				case 1:
						video = Instantiate(Resources.Load("DynamicTransparentVideo1")) as GameObject;
						break;
				case 2:
						video = Instantiate(Resources.Load("DynamicTransparentVideo2")) as GameObject;
						break;
				default:
						video = Instantiate(Resources.Load("DynamicVideo")) as GameObject;
						break;					
				}
				
				DynamicVideoPlaybackBehaviour dynamicVideo = video.GetComponent<DynamicVideoPlaybackBehaviour>();
				// The playback path is the local file that LocalFileManager composes from the
				// remote video's id.
				dynamicVideo.m_path = LocalFileManager.Instance.ComposeVideoFileFullPath(args.VideoConfig.GetRemoteVideoInfo(args.VideoName).Id);
				
				// The video is parented first, so the configured position and rotation below are
				// local to the image target.
				video.transform.parent = imgTarget.transform;
				video.transform.localScale = new Vector3(0.0f, 0.0f, 0.1f);	
				video.transform.localPosition = args.VideoConfig.Position;
				video.transform.localRotation = Quaternion.Euler(args.VideoConfig.Rotation);
				video.SetActive(true);
				
				tbResult.gameObject.SetActive(true);
				foundTarget = true;
			}
				
			return foundTarget;
		}
		
		/// <summary>
		/// Matches and renames the target as AttachVideoToImageTarget does, then adds
		/// TrackableEventHandler3DModel with the model config and activates the target. Update
		/// calls it only after FindImageTarget passed the same test in the same frame, so a match
		/// is expected.
		/// </summary>
		private void Attach3DModelToImageTarget(ImageTracker imageTracker, ModelReadyArgs args)
		{
			StateManager stateManager = TrackerManager.Instance.GetStateManager ();
			DataSet ownerDataSet = null;
			TrackableBehaviour tbResult = null;
			bool matchFound = false;
			foreach (TrackableBehaviour tb in stateManager.GetTrackableBehaviours()) {
				ownerDataSet = null;
				foreach (DataSet dataSetIt in imageTracker.GetDataSets()) {
					if (dataSetIt.Contains(tb.Trackable)) {
						ownerDataSet = dataSetIt;
						break;
					}
				}
					
				if (ownerDataSet == null) {
					if(Config.EnableDebugLog()) {
						Debug.Log("Trackable exists but DataSet has been destroyed");
					}		
					continue;
				}
					
				if(Config.EnableDebugLog()) {
					Debug.Log("########## " + ownerDataSet.Path);
				}
				if (IsTheRightImageTarget(args.DataSetConfig, args.MarkerName, ownerDataSet, tb)) {
					tbResult = tb;
					matchFound = true;
					break;
				}
			}

			if (matchFound) {
				String dataSetId = args.DataSetConfig.dataSetInfo.Id;
				String datasetNameUsedInMap = (args.DataSetConfig.IsUserDefined) ? "UserDefinedDataSet" : dataSetId;
				GameObject imgTarget = tbResult.gameObject;
				imgTarget.name = "Augmented Image Target: " + ComposeImageTargetKey(datasetNameUsedInMap, tbResult.Trackable.Name);
				imgTarget.transform.parent = gameObject.transform;
				if(Config.EnableDebugLog()) {
					Debug.Log("##### 3DModel attached to ImageTarget: " + imgTarget.name);
				}
				
				if (!args.DataSetConfig.IsUserDefined) {
					augmentedImageTargets.Add(ComposeImageTargetKey(datasetNameUsedInMap, args.MarkerName), imgTarget);
				}

				if (args.ModelConfig.EnableExtendedTracking) {
					// A failure to start extended tracking is only logged; the model is attached
					// anyway.
					if(!tbResult.gameObject.GetComponent<ImageTargetBehaviour>().ImageTarget.StartExtendedTracking()) {
						if(Config.EnableDebugError()) {
							Debug.LogError("Enable extended tracking failed: " + tbResult.gameObject);
						}
					}
				}
				
				imgTarget.AddComponent<TrackableEventHandler3DModel>();
				imgTarget.GetComponent<TrackableEventHandler3DModel>().ModelConfig = args.ModelConfig;
				imgTarget.GetComponent<TrackableStatusHelperBehaviour>().IsARContentDownloaded = true;
				tbResult.gameObject.SetActive(true);
				if (OnImageTargetWithModelReady != null) {
					OnImageTargetWithModelReady(this, new ImageTargetWithModelReadyEventArgs(tbResult.gameObject));	
				}
			}
		}
		
		private void CreateDummyImageTarget()
		{
		}
		
		/// <summary>
		/// Uses the property, so the first call creates and activates the dataset; the dataset is
		/// deactivated while the trackable is created. The target gets only a helper marked user
		/// defined and no allImageTargets entry, so GetUserDefinedImageTarget is the way to find
		/// it.
		/// </summary>
		public void CreateUserDefinedTrackable(TrackableSource trackableSource, GameObject go, string markerName)
		{
			ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
			imageTracker.DeactivateDataSet(UserDefinedDataSet);
			UserDefinedDataSet.CreateTrackable(trackableSource, go);

			go.AddComponent<TrackableStatusHelperBehaviour>();
			go.GetComponent<TrackableStatusHelperBehaviour>().IsUserDefined = true;
			go.GetComponent<TrackableStatusHelperBehaviour>().markerName = markerName;
			
			imageTracker.ActivateDataSet(UserDefinedDataSet);		
		}

		/// <summary>
		/// For example, ("abc", "m1") gives "abc-m1".
		/// </summary>
		private string ComposeImageTargetKey(string dataSetId, string markerName)
		{
			return dataSetId + "-" + markerName;
		}

		private bool LoadDownloadedDataSet(ImageTracker imageTracker, DataSetReadyArgs args)
		{
			String dataSetId = args.DataSetConfig.dataSetInfo.Id;
			String dataSetPath = LocalFileManager.Instance.ComposeQCARDataXmlFileFullPath(dataSetId);
			// When loading fails, the local cache for this dataset id is cleared and false is
			// returned.
			if (!LoadDataSet(imageTracker, args, dataSetPath, QCARUnity.StorageType.STORAGE_ABSOLUTE, true)) {
				ILocalCache localCache = LocalCacheManager.Instance.GetLocalCacheQCARDataSet(dataSetId);
				localCache.Clear();
				return false;
			}
			
			return true;
		}

		private string IdFromPath(string path)
		{
			// For example, "/data/abc.xml" gives "abc"; GetDataSet and the map keys compare
			// against this file-name id.
			return Path.GetFileNameWithoutExtension(path);
		}
		void Start()
		{
			Debug.Log("Current AR Extension Version: " + Version.Ver);
		}

		/// <summary>
		/// Processes at most one event per frame, and only while an ImageTracker exists; an event
		/// that is not handled goes to the back of the queue.
		/// </summary>
		void Update()
		{
			ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
			if (imageTracker == null) {
				return;
			}
			
			if (events.Count > 0) {
				EventArgs ea = events.Dequeue();
				bool eventProcessed = false;
					
				if (ea is DataSetReadyArgs) {
					DataSetReadyArgs args = ea as DataSetReadyArgs;
					if (LoadDownloadedDataSet(imageTracker, args)) {
						if (OnDataSetLoaded != null) {
							OnDataSetLoaded(this, new DataSetLoadedEventArgs(args.DataSetConfig.dataSetInfo.Id));
						}					
					}
					// DataSetReady counts as handled even when loading failed, so it is never
					// retried.
					eventProcessed = true;
				}
					
				// A video waits for its target. With [VideoReady, DataSetReady] queued, frame 1
				// moves the video behind the dataset, frame 2 loads the dataset, and frame 3
				// attaches the video.
				if (ea is VideoReadyArgs) {
					VideoReadyArgs args = ea as VideoReadyArgs;
					if(AttachVideoToImageTarget(imageTracker, args)) {
						if (OnImageTargetWithVideoReady != null) {
							// The callback arguments come from searching again for the target and
							// for the video just attached under it.
							OnImageTargetWithVideoReady(this, new ImageTargetWithVideoReadyEventArgs( 
									FindImageTarget(imageTracker, args.DataSetConfig, args.MarkerName),
									args.DataSetConfig.dataSetInfo.Id,
									args.MarkerName,
									FindAttachedVideo(imageTracker, args.DataSetConfig, args.MarkerName, args.VideoConfig.GetRemoteVideoInfo(args.VideoName).Id)));
						}						
						
						eventProcessed = true;
					}
				}
				
				if (ea is ModelReadyArgs) {
					ModelReadyArgs args = ea as ModelReadyArgs;
					if (FindImageTarget(imageTracker, args.DataSetConfig, args.MarkerName) != null) {
						Attach3DModelToImageTarget(imageTracker, args);
						eventProcessed = true;
					}	
				}
				
				if (ea is WebPageReadyArgs) {
					if(Config.EnableDebugLog()) {
						Debug.Log("TODO: implement WebPage AR content binding");
					}
					eventProcessed = true;
				}
					
				if (ea is DownloadProgressArgs) {
					// WebPage and DownloadProgress events are simply dropped once dequeued.
					eventProcessed = true;
				}
					
				if (ea is TargetFirstFoundEventArgs) {
					TargetFirstFoundEventArgs args = ea as TargetFirstFoundEventArgs;
					// A first sighting asks the target's SceneLoader to start the download
					// postponed for it.
					args.SceneLoader.StartPostponedDownload(args.DataSetConfig, args.TargetName);
					eventProcessed = true;
				}

				if (!eventProcessed) {
					events.Enqueue(ea);
				}
			}
		}
	}
} // namespace QCARExt
