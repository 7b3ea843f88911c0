/*
 * Builds an AR scene from a remote configuration. Load runs GetARSceneConfig, which reads the
 * cached ARSceneConfig, queries the web API through QuerySceneConfig and ParseSceneResponse, and
 * keeps the remote result when it parses, else the cache. It then records the last load in
 * PlayerPrefs, raises OnSceneConfigParseFinish and walks the data sets and their targets, checking
 * each local cache. Current files raise the ready event at once; obsolete ones are refreshed and
 * raise it, with progress and finish events, from the refresh callback. The quick view loaders
 * take the same path but handle only the first data set.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using QCARExt.UtilityTools;

namespace QCARExt
{
    public class ARSceneLoader : MonoBehaviour
    {
        /*----------------------------------------------
        * Utilities Variables
        -----------------------------------------------*/

        private ARSceneConfig arSceneConfig;
        /// <summary>
        /// Read from PlayerPrefs at the start of every GetARSceneConfig, and compared by reference
        /// with arSceneConfig to fill SceneConfigParseFinishArgs.UseLocal.
        /// </summary>
        private ARSceneConfig cachedSceneConfig;

        /// <summary>
        /// Cleared at the start of each query and set only when the whole response parses, so null
        /// after QuerySceneConfig means the remote config is unusable.
        /// </summary>
        private ARSceneConfig queriedSceneConfig;

        /// <summary>
        /// Set only when a data set download fails. Nothing reads it or resets it.
        /// </summary>
        private bool isSomethingWrongInPrepare = false;

        /// <summary>
        /// Passed by the Load and quick view overloads that take no location.
        /// </summary>
        private Location defaultLocation;

        /// <summary>
        /// Raised by Load and LoadForQuickViewWithUserDefinedImageTarget;
        /// LoadForQuickViewWithoutTracking does not raise it.
        /// </summary>
        public event EventHandler<SceneConfigParseFinishArgs> OnSceneConfigParseFinish;

        /// <summary>
        /// The ready events are raised either inside the Prepare call, when the cache is current,
        /// or later from the cache's refresh callback; OnWebPageReady is always raised inside the
        /// call.
        /// </summary>
        public event EventHandler<DataSetReadyArgs> OnDataSetReady;

        public event EventHandler<VideoReadyArgs> OnVideoReady;

        public event EventHandler<ModelReadyArgs> OnModelReady;

        public event EventHandler<DownloadFinishArgs> OnDownloadFinish;

        public event EventHandler<DownloadProgressArgs> OnDownloadProgress;

        public event EventHandler<WebPageReadyArgs> OnWebPageReady;

        /*---------------------------------------------
        * Utility Functions
        ----------------------------------------------*/

        void ParseSceneResponse(string response)
        {
            if (Config.EnableDebugLog())
            {
                Debug.Log(response);
            }
            // Each failure below only logs and returns, leaving queriedSceneConfig null. The
            // caller treats that as "use the cached config".
            IDictionary queryResult = (IDictionary)QCARExt.MiniJSON.Json.Deserialize(response);

            if (queryResult == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("Json deserialise failed");
                }
                return;
            }

            int errorCode = 0;
            // errorCode must arrive as a string such as "0"; any other JSON type makes the cast
            // null, TryParse return false and the response be rejected.
            if (!int.TryParse(queryResult["errorCode"] as string, out errorCode))
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("Invalid config");

                }
                return;
            }

            if (errorCode != 0)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("something wrong: " + errorCode);
                }
                return;
            }

            // The config sits under "scene"; ARSceneConfig.Parse then requires timeStamp, version
            // and dataSets inside it.
            IDictionary sceneConfigData = queryResult["scene"] as IDictionary;
            if (sceneConfigData == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("Doesn't constain scene config");
                }
                return;
            }

            queriedSceneConfig = ARSceneConfig.Parse(sceneConfigData);

            if (queriedSceneConfig == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("Parse scene config failed");
                }
                return;
            }
        }

        /// <summary>
        /// Fetches and parses the remote config. Network errors are logged and never thrown, so the
        /// caller only checks queriedSceneConfig.
        /// </summary>
        IEnumerator QuerySceneConfig(string url)
        {
            queriedSceneConfig = null;
            WWW www = new WWW(url);

            // Suspends this coroutine until the request finishes, with or without an error.
            yield return www;

            if (www.error != null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("http query error: " + www.error);
                }
            }
            else
            {
                string sceneQueryResponse = null;
                // With the encrypted API the raw bytes go to Utils for decoding; otherwise the
                // body is read as text. Both paths feed the same JSON parsing.
                if (Config.IsUseEncryptedSceneQueryAPI)
                {
                    sceneQueryResponse = Utils.DecryptNaiveBitEncryptedResponse(www.bytes);
                }
                else
                {
                    sceneQueryResponse = www.text;
                }

                ParseSceneResponse(sceneQueryResponse);
            }

            yield return null;
        }

        IEnumerator GetARSceneConfig(string appId, string sceneId, Location location)
        {
            // Stays null while the query runs, so a config from an earlier call is not read as
            // this call's result.
            arSceneConfig = null;

            // load cached config
            cachedSceneConfig = ARSceneConfig.Load(sceneId);

            // query for remote config
            float queryStartTime = Time.time;
            string queryUrl = WebAPI.ComposeSceneQueryUrl(appId, sceneId, location.ToString());
            // Waiting on the nested coroutine means queriedSceneConfig is final when execution
            // continues.
            yield return StartCoroutine(QuerySceneConfig(queryUrl));

            if (Config.EnableDebugLog())
            {
                Debug.Log("Query for remote config cost: " + (Time.time - queryStartTime) + "s");
            }

            // The report carries the query URL and the elapsed seconds measured with Time.time, so
            // it includes the time spent waiting for the response.
            if (Config.EnableReportWebAPIStatistics)
            {
                // report count for query scene
                string reportUrl = WebAPI.ComposeConfigQueryTimeReportUrl("SceneConfigQuery",
                                                                        queryUrl, Time.time - queryStartTime);
                ReportAgent.Instance.Enqueue(reportUrl);
            }

            // Remote wins whenever it parsed. Example: a network error with a cached copy gives
            // the cache and UseLocal true; a good response gives the new config, which is saved so
            // the next offline load finds it.
            if (queriedSceneConfig == null)
            {
                arSceneConfig = cachedSceneConfig;
            }
            else
            {
                arSceneConfig = queriedSceneConfig;
                ARSceneConfig.Save(arSceneConfig, sceneId);
            }

            // With neither config, arSceneConfig stays null; callers then report IsSuccess false
            // or skip setup.
            if (arSceneConfig == null)
            {
                if (Config.EnableDebugLog())
                    Debug.Log("neither local config nor remote config exists");
            }

            yield return null;
        }


        // Prepare to load : Pop a dataset downloading request
        void PrepareDataSet(QCARDataSetConfig dataSetConfig, bool now)
        {
            // The data set's id selects its cache entry, and the same info object is passed to
            // IsObsolete and Refresh.
            RemoteQCARDataSetInfo info = dataSetConfig.dataSetInfo;

            LocalCacheQCARDataSet localCache =
                LocalCacheManager.Instance.GetLocalCacheQCARDataSet(info.Id) as LocalCacheQCARDataSet;
            // An obsolete cache is refreshed and reports through OnRefreshFinished; a current one
            // raises OnDataSetReady at once, inside this call.
            if (localCache.IsObsolete(info))
            {
                // The handler is attached after Refresh. If Refresh can finish synchronously, the
                // finish event is missed. A new handler is added on every call and stays on the
                // cache; once this loader is destroyed, it and the others below do nothing.
                localCache.Refresh(info, true, false, now);
                localCache.OnRefreshFinished += (sender, args) =>
                {
                    if (this == null) return;
                    if (args.DownloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
                    {
                        if (Config.EnableDebugLog())
                        {
                            Debug.Log("Download QCARDataSet success: " + dataSetConfig.dataSetInfo.Id);
                        }

                        // raise the event on downloaded data
                        if (OnDataSetReady != null)
                        {
                            OnDataSetReady(this, new DataSetReadyArgs(this, dataSetConfig));
                        }
                    }
                    else
                    {
                        isSomethingWrongInPrepare = true;

                        if (Config.EnableDebugError())
                        {
                            Debug.LogError("Download QCARDataSet failed: " + dataSetConfig.dataSetInfo.Id);
                        }
                    }

                    if (OnDownloadFinish != null)
                    {
                        // Raised after either outcome, with the success flag and the remote data
                        // set info.
                        OnDownloadFinish(this, new DownloadFinishArgs(
                            (args.DownloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK), info));
                    }
                };
            }
            else
            {
                if (OnDataSetReady != null)
                {
                    OnDataSetReady(this, new DataSetReadyArgs(this, dataSetConfig));
                }
            }
        }

        /// <summary>
        /// The 200 is passed straight through as sceneSizeWidth by PrepareDataSetAndARObjects.
        /// </summary>
        void PrepareUserDefinedDataSet(string targetName, int sceneSizeWidth)
        {
            // Hands the target name and width to UserDefinedImageTargetBuilder, the same builder
            // ARCameraRespawner stops before clearing user-defined targets.
            UserDefinedImageTargetBuilder.Instance.Build(targetName, sceneSizeWidth);
        }


        /// <summary>
        /// Resolves the target, picks one video name, looks up its remote info and checks that
        /// file's cache; the picked name travels in VideoReadyArgs so the handler knows which file
        /// was chosen.
        /// </summary>
        void PrepareARObjectVideo(QCARDataSetConfig dataSetConfig, string targetName, bool now)
        {
            ARTargetConfig targetConfig = dataSetConfig.GetTargetConfig(targetName);
            if (targetConfig == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("target : " + targetName + " doesn't exist in this dataset : " + dataSetConfig.dataSetInfo.Id);
                }
                return;
            }

            // The as cast yields null for a non-video target; PrepareRemoteAssets only calls this
            // for type "video", matched without regard to case.
            ARTargetConfigVideo videoConfig = targetConfig as ARTargetConfigVideo;

            string videoName = OptimalVideoResPicker.Pick(videoConfig.GetAllVideoNames());

            RemoteARObjectInfo_Video videoInfo = videoConfig.GetRemoteVideoInfo(videoName);

            // An unknown name ends here, so no ready or finish event reaches listeners for this
            // target.
            if (videoInfo == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("No available video configure.");

                }
                return;
            }

            LocalCacheVideo localCache =
                LocalCacheManager.Instance.GetLocalCacheVideo(videoInfo.Id) as LocalCacheVideo;
            if (localCache.IsObsolete(videoInfo))
            {
                // now is forwarded unchanged; PrepareRemoteAssets passes true only for
                // user-defined data sets.
                localCache.Refresh(videoInfo, true, false, now);
                localCache.OnRefreshFinished += (sender, args) =>
                {
                    if (this == null) return;
                    if (args.DownloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
                    {
                        if (Config.EnableDebugLog())
                        {
                            Debug.Log("Download Video File success: " + videoInfo.Url + " at time: " + Time.time);
                        }

                        // raise event to notify app the video is ready
                        if (OnVideoReady != null)
                        {
                            OnVideoReady(this, new VideoReadyArgs(this, dataSetConfig, targetName, videoConfig, videoName));
                        }
                    }
                    else
                    {
                        if (Config.EnableDebugError())
                        {
                            Debug.LogError("Download Video File failed: " + videoInfo.Url);
                        }
                    }

                    if (OnDownloadFinish != null)
                    {
                        OnDownloadFinish(this, new DownloadFinishArgs(
                            (args.DownloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK), videoInfo));
                    }
                };

                // Progress is reported with the target name, so a listener can tell which marker
                // the download belongs to.
                localCache.OnRefreshProgress += (sender, args) =>
                {
                    if (this == null) return;
                    if (OnDownloadProgress != null)
                    {
                        OnDownloadProgress(this, new DownloadProgressArgs(this, dataSetConfig, targetName,
                            args.DownloadProgress));
                    }
                };
            }
            else
            {
                // raise event to notify app the video is ready
                if (OnVideoReady != null)
                {
                    OnVideoReady(this, new VideoReadyArgs(this, dataSetConfig, targetName, videoConfig, videoName));
                }
            }
        }

        /// <summary>
        /// Starts a download that was set up with now false. It repeats the Pick call of
        /// PrepareARObjectVideo, so both name the same file only while Pick returns the same name
        /// for the same list.
        /// </summary>
        public void StartPostponedDownload(QCARDataSetConfig dataSetConfig, string targetName)
        {
            ARTargetConfig targetConfig = dataSetConfig.GetTargetConfig(targetName);
            if (targetConfig == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("target : " + targetName
                        + " doesn't exist in this DataSetConfig : " + dataSetConfig.dataSetInfo.Id);
                }
                return;
            }

            // Both sides are lower-cased, so "VIDEO", "Video" and "video" all match; the same
            // holds for "3DModel" below and in PrepareRemoteAssets.
            if (targetConfig.type.ToLower() == "Video".ToLower())
            {
                ARTargetConfigVideo videoConfig = targetConfig as ARTargetConfigVideo;
                string videoName = OptimalVideoResPicker.Pick(videoConfig.GetAllVideoNames());
                RemoteARObjectInfo_Video videoInfo = videoConfig.GetRemoteVideoInfo(videoName);

                DownloadManager.Instance.StartPostponedDownload(videoInfo);
            }
            else if (targetConfig.type.ToLower() == "3DModel".ToLower())
            {
                ARTargetConfig3DModel modelConfig = targetConfig as ARTargetConfig3DModel;
                RemoteARObjectInfo_3DModel modelInfo = modelConfig.ModelInfo;

                DownloadManager.Instance.StartPostponedDownload(modelInfo);
            }
            else
            {
                if (Config.EnableDebugLog())
                {
                    Debug.Log("This target has no downloadable info");
                }
            }
        }

        /// <summary>
        /// Same flow as PrepareARObjectVideo, for a single model file; its cache entry is keyed by
        /// both the model id and its extension.
        /// </summary>
        void PrepareARObject3DModel(QCARDataSetConfig dataSetConfig, string targetName, bool now)
        {
            ARTargetConfig targetConfig = dataSetConfig.GetTargetConfig(targetName);
            if (targetConfig == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("target : " + targetName + " doesn't exist in this dataset : " + dataSetConfig.dataSetInfo.Id);
                }
                return;
            }

            // As in PrepareARObjectVideo, the cast relies on PrepareRemoteAssets having matched
            // type "3dmodel".
            ARTargetConfig3DModel modelConfig = targetConfig as ARTargetConfig3DModel;
            RemoteARObjectInfo_3DModel modelInfo = modelConfig.ModelInfo;

            LocalCache3DModel localCache =
                LocalCacheManager.Instance.GetLocalCache3DModel(modelInfo.Id, modelInfo.Ext) as LocalCache3DModel;
            if (localCache.IsObsolete(modelInfo))
            {
                localCache.Refresh(modelInfo, true, false, now);
                localCache.OnRefreshFinished += (sender, args) =>
                {
                    if (this == null) return;
                    if (args.DownloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
                    {
                        if (Config.EnableDebugLog())
                        {
                            Debug.Log("Download 3DModel File success: " + modelInfo.Url);
                        }

                        // raise event to notify app the 3D model is ready
                        if (OnModelReady != null)
                        {
                            OnModelReady(this, new ModelReadyArgs(this, dataSetConfig, targetName, modelConfig));
                        }
                    }
                    else
                    {
                        if (Config.EnableDebugError())
                        {
                            Debug.LogError("Download Video File failed: " + modelInfo.Url);
                        }
                    }

                    if (OnDownloadFinish != null)
                    {
                        OnDownloadFinish(this, new DownloadFinishArgs(
                            (args.DownloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK), modelInfo));
                    }
                };

                localCache.OnRefreshProgress += (sender, args) =>
                {
                    if (this == null) return;
                    if (OnDownloadProgress != null)
                    {
                        OnDownloadProgress(this, new DownloadProgressArgs(this, dataSetConfig,
                            targetName, args.DownloadProgress));
                    }
                };
            }
            else
            {
                // raise event to notify app the 3D model is ready
                if (OnModelReady != null)
                {
                    OnModelReady(this, new ModelReadyArgs(this, dataSetConfig, targetName, modelConfig));
                }
            }
        }


        void PrepareARObjectWebPage(QCARDataSetConfig dataSetConfig, string targetName, bool now)
        {
            ARTargetConfig targetConfig = dataSetConfig.GetTargetConfig(targetName);
            if (targetConfig == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("target : " + targetName + " doesn't exist in this dataset : " + dataSetConfig.dataSetInfo.Id);
                }
                return;
            }

            // A web page has nothing to download, so its ready event is raised at once, with no
            // cache check and no finish event.
            ARTargetConfigWebPage webPageConfig = targetConfig as ARTargetConfigWebPage;
            
            OnWebPageReady(this, new WebPageReadyArgs(this, dataSetConfig, targetName, webPageConfig));
        }

        void PrepareRemoteAssets(QCARDataSetConfig dataSetConfig, string targetName, bool now)
        {
            ARTargetConfig targetConfig = dataSetConfig.GetTargetConfig(targetName);
            if (targetConfig == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("target : " + targetName + " doesn't exist in this dataset : " + dataSetConfig.dataSetInfo.Id);
                }
                return;
            }

            // Types other than these three are ignored, with no event and no log.
            if (targetConfig.type.ToLower() == "Video".ToLower())
            {
                PrepareARObjectVideo(dataSetConfig, targetName, now);
            }
            else if (targetConfig.type.ToLower() == "3DModel".ToLower())
            {
                PrepareARObject3DModel(dataSetConfig, targetName, now);
            }
            else if (targetConfig.type.ToLower() == "WebPage".ToLower())
            {
                PrepareARObjectWebPage(dataSetConfig, targetName, now);
            }
        }


        /// <summary>
        /// For a normal data set the data set file is prepared and every target's assets are
        /// prepared with now false. For a user-defined one the data set download is skipped, only
        /// the first target from GetAllTargetNames is handled, its assets are fetched with now
        /// true, and it is built as an image target. Example: a user-defined set with targets a and
        /// b prepares and builds a only.
        /// </summary>
        void PrepareDataSetAndARObjects(QCARDataSetConfig dataSetConfig, string sceneId)
        {
            // prepare the downloading request of dataset
            if (!dataSetConfig.IsUserDefined)
            {
                PrepareDataSet(dataSetConfig, false);
            }

            foreach (string targetName in dataSetConfig.GetAllTargetNames())
            {
                PrepareRemoteAssets(dataSetConfig, targetName, dataSetConfig.IsUserDefined);

                if (dataSetConfig.IsUserDefined)
                {
                    PrepareUserDefinedDataSet(targetName, 200);
                    // The break stops after the first target, so a user-defined data set builds
                    // exactly one image target.
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing without a config; otherwise prepares each data set in index order.
        /// </summary>
        void SetupScene()
        {
            if (arSceneConfig == null)
                return;


            for (int i = 0; i < arSceneConfig.DataSetCount; i++)
            {
                QCARDataSetConfig dataSetConfig = arSceneConfig.GetDataSetConfig(i);
                PrepareDataSetAndARObjects(dataSetConfig, null);
            }
        }

        /// <summary>
        /// Called even when no config was found, so the keys always hold the most recent request;
        /// the location is stored as its ToString text.
        /// </summary>
        void SaveLastLoadConfig(string appId, string sceneId, Location location)
        {
            PlayerPrefs.SetString(Config.LastLoadAppIdPrefKey, appId);
            PlayerPrefs.SetString(Config.LastLoadScenePrefKey, sceneId);
            PlayerPrefs.SetString(Config.LastLoadLocationPrefKey, location.ToString());
        }


        public IEnumerator Load(string appId, string sceneId, Location location)
        {
            // Waiting for GetARSceneConfig first guarantees arSceneConfig is final before the
            // event and SetupScene.
            yield return StartCoroutine(GetARSceneConfig(appId, sceneId, location));

            // remeber load record for quickview
            SaveLastLoadConfig(appId, sceneId, location);
            
            if (OnSceneConfigParseFinish != null)
            {
                OnSceneConfigParseFinish(this, new SceneConfigParseFinishArgs(
                    (arSceneConfig != null), (arSceneConfig == cachedSceneConfig), sceneId, arSceneConfig));
            }

            // SetupScene runs after the event, so parse-finish handlers see the config before any
            // ready event of this load.
            SetupScene();
        }

        public IEnumerator Load(string appId, string sceneId)
        {
            yield return StartCoroutine(Load(appId, sceneId, defaultLocation));
        }

        /// <summary>
        /// Same as Load, but the first data set is forced to user-defined before preparation, so
        /// its data set file is not downloaded and its first target is built with
        /// UserDefinedImageTargetBuilder.
        /// </summary>
        public IEnumerator LoadForQuickViewWithUserDefinedImageTarget(string appId, string sceneId, Location location)
        {
            yield return StartCoroutine(GetARSceneConfig(appId, sceneId, location));

            // remember load record for quickview
            SaveLastLoadConfig(appId, sceneId, location);

            if (OnSceneConfigParseFinish != null)
            {
                OnSceneConfigParseFinish(this, new SceneConfigParseFinishArgs(
                    (arSceneConfig != null), (arSceneConfig == cachedSceneConfig), sceneId, arSceneConfig));
            }

            if (arSceneConfig == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("Parse scene config for quick view with user defined image target failed.");
                }
                yield break;
            }

            // The break limits this to index 0; with no data sets the loop body never runs.
            for (int i = 0; i < arSceneConfig.DataSetCount; i++)
            {
                QCARDataSetConfig dataSetConfig = arSceneConfig.GetDataSetConfig(i);
                // The flag is set on the config object itself, so it stays true on that object
                // afterwards, including when it is the cached instance.
                dataSetConfig.IsUserDefined = true;
                PrepareDataSetAndARObjects(dataSetConfig, sceneId);
                break;
            }
            yield return 0;
        }

        public IEnumerator LoadForQuickViewWithUserDefinedImageTarget(string appId, string sceneId)
        {
            yield return StartCoroutine(LoadForQuickViewWithUserDefinedImageTarget(appId, sceneId, defaultLocation));
        }

        /// <summary>
        /// Like Load, but without the parse-finish event and limited to the first data set, whose
        /// IsUserDefined flag is left as the config gives it.
        /// </summary>
        public IEnumerator LoadForQuickViewWithoutTracking(string appId, string sceneId, Location location)
        {
            yield return StartCoroutine(GetARSceneConfig(appId, sceneId, location));

            // remeber load record for quickview
            SaveLastLoadConfig(appId, sceneId, location);

            if (arSceneConfig == null)
            {
                if (Config.EnableDebugError())
                {
                    Debug.LogError("Parse scene config for quick view without tracking failed.");
                }
                yield break;
            }

            for (int i = 0; i < arSceneConfig.DataSetCount; i++)
            {
                QCARDataSetConfig dataSetConfig = arSceneConfig.GetDataSetConfig(i);
                PrepareDataSetAndARObjects(dataSetConfig, sceneId);
                break;
            }
            yield return 0;
        }

        public IEnumerator LoadForQuickViewWithoutTracking(string appId, string sceneId)
        {
            yield return StartCoroutine(LoadForQuickViewWithoutTracking(appId, sceneId, defaultLocation));
        }

        /// <summary>
        /// StopAllCoroutines ends coroutines running on this component, such as GetARSceneConfig
        /// and QuerySceneConfig; handlers already attached to local caches are not removed and can
        /// still raise events.
        /// </summary>
        public void Stop()
        {
            StopAllCoroutines();
        }

        // Use this for initialization
        void Start()
        {
            // Only five of the seven events are routed to ARSceneManager; OnSceneConfigParseFinish
            // and OnDownloadFinish reach only other subscribers.
            OnDataSetReady += ARSceneManager.Instance.OnDataSetReady;
            OnVideoReady += ARSceneManager.Instance.OnVideoReady;
            OnModelReady += ARSceneManager.Instance.OnModelReady;
            OnDownloadProgress += ARSceneManager.Instance.OnDownloadProgress;
            OnWebPageReady += ARSceneManager.Instance.OnWebPageReady;
        }

        // Update is called once per frame
        void Update()
        {
        }
    }

}
