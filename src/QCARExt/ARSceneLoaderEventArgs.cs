using UnityEngine;
using System;
using QCARExt.MiniJSON;

namespace QCARExt
{
    // One event argument for parse scene config.
	public class SceneConfigParseFinishArgs : EventArgs {
		
		// if parse scene config successfully 
		public bool IsSuccess;
		
		// if we downloaded scene config at this time or use local scene config direclty
		public bool UseLocal;
		
		// the id of the scene
		public string Id;
		
		// the scene config
		public ARSceneConfig sceneConfig;
		
		// Constructor
		public SceneConfigParseFinishArgs (bool success, bool useLocal, string id, ARSceneConfig config)
		{
			IsSuccess = success;
			UseLocal = useLocal;
			Id = id;
			sceneConfig = config;
		}
	}
	
		// One event argument DownloadFinish event
	public class DownloadFinishArgs : EventArgs {
	
	// is Success
	public bool IsSuccess;
	
	// remote file info
	public DownloadableInfo RemoteFileInfo;

	// constructor
	public DownloadFinishArgs (bool isSuccess, DownloadableInfo info)
	{
		IsSuccess = isSuccess;
		RemoteFileInfo = info;
	}
}

	// One event argument for DataSetReady event
	public class DataSetReadyArgs : EventArgs {
		// ARSceneLoader object
		public ARSceneLoader SceneLoader;

		// DataSet config object
		public QCARDataSetConfig DataSetConfig;
		
		// Constructor
		public DataSetReadyArgs (ARSceneLoader sceneLoader,  QCARDataSetConfig dataSetConfig)
		{
			SceneLoader = sceneLoader;
			DataSetConfig = dataSetConfig;
		}
	}
	
	// One Event argument for VideoReady event
	public class VideoReadyArgs : EventArgs {
		// ARSceneLoader object
		public ARSceneLoader SceneLoader;

		// DataSet config object
		public QCARDataSetConfig DataSetConfig;
		
		// Marker name
		public string MarkerName;

		// Video config
		public ARTargetConfigVideo VideoConfig;

		// Video name (local path)
		public string VideoName;

		
		// Constructor
		public VideoReadyArgs (ARSceneLoader sceneLoader,  QCARDataSetConfig dataSetConfig, string markerName, ARTargetConfigVideo videoConfig, string videoName)
		{
			SceneLoader = sceneLoader;
			DataSetConfig = dataSetConfig;
			MarkerName = markerName;
			VideoConfig = videoConfig;
			VideoName = videoName;

		}
	}
	
	
	// One Event argument for ModelReady event
	public class ModelReadyArgs : EventArgs {
		// ARSceneLoader object
		public ARSceneLoader SceneLoader;

		// DataSet config object
		public QCARDataSetConfig DataSetConfig;

		// Marker name
		public string MarkerName;

		// Model config
		public ARTargetConfig3DModel ModelConfig;
		
		
		// Constructor
		public ModelReadyArgs (ARSceneLoader sceneLoader, QCARDataSetConfig dataSetConfig, string markerName, ARTargetConfig3DModel modelConfig)
		{
			SceneLoader = sceneLoader;
			DataSetConfig = dataSetConfig;
			MarkerName = markerName;
			ModelConfig = modelConfig;
		}
	}
	
	
	// One Event argument for WebPageReady event
	public class WebPageReadyArgs : EventArgs {
		// ARSceneLoader object
		public ARSceneLoader SceneLoader;

		// DataSet config object
		public QCARDataSetConfig DataSetConfig;
		
		// Marker name
		public string MarkerName;

		// WebPage config
		public ARTargetConfigWebPage WebPageConfig;
		
		
		// Constructor
		public WebPageReadyArgs (ARSceneLoader sceneLoader, QCARDataSetConfig dataSetConfig,  string markerName, ARTargetConfigWebPage webPageConfig)
		{
			SceneLoader = sceneLoader;
			DataSetConfig = dataSetConfig;
			MarkerName = markerName;
			WebPageConfig = webPageConfig;
		}
	}
	
	
	// One Event argument for DownloadProgress event
	public class DownloadProgressArgs : EventArgs {
		// ARSceneLoader object
		public ARSceneLoader SceneLoader;

		// DataSet config object
		public QCARDataSetConfig DataSetConfig;
		
		// Marker name
		public string MarkerName;

		// Download progress
		public RemoteFileDownloadWorker.DownloadProgress DownloadProgress;

		// Constructor
		public DownloadProgressArgs (ARSceneLoader sceneLoader,  QCARDataSetConfig dataSetConfig, string markerName, RemoteFileDownloadWorker.DownloadProgress downloadProgress)
		{
			SceneLoader = sceneLoader;
			DataSetConfig = dataSetConfig;
			MarkerName = markerName;
			DownloadProgress = downloadProgress;
		}
	}
	
	// One event argument for SceneResourceAllReady event
	public class SceneResourceAllReadyArgs : EventArgs {
		public ARSceneLoader SceneLoader;
		
		public bool IsSuccess;
		public string Id;
		public ARSceneConfig sceneConfig;
		
		public SceneResourceAllReadyArgs (ARSceneLoader sceneLoader, bool success, string id, ARSceneConfig config)
		{
			SceneLoader = sceneLoader;
			IsSuccess = success;
			Id = id;
			sceneConfig = config;
		}
	}
}
