/*
 * Tracks one locally cached 3D model file, named by Id and Ext. The cache counts as valid when
 * both its saved record and its file exist. It counts as obsolete when either is missing or the
 * remote timestamp is newer. Refresh queues or starts the download through DownloadManager, and
 * the callbacks forward progress and completion as events. The model info record is saved only
 * after a successful download.
 */
using System;
using UnityEngine;

namespace QCARExt
{
	public class LocalCache3DModel : MonoBehaviour, ILocalCache
	{
		public string Id;
		public string Ext;
		private RemoteARObjectInfo_3DModel modelInfo;

		private bool downloadCompleted = false;
		private bool isRefreshing = false;
		
		public  LocalCache3DModel (string id, string ext)
		{
			Id = id;
			Ext = ext;
		}
		
		public event EventHandler<LocalCacheRefreshFinishedEventArgs> OnRefreshFinished;
		
		private Action<RemoteFileDownloadWorker.DownloadResult> onDownloadFinish;
		
		
		public event EventHandler<LocalCacheRefreshProgressEventArgs> OnRefreshProgress;
		
		private Action<RemoteFileDownloadWorker.DownloadProgress> onDownloadProgress;
		
		public bool IsRecordExist ()
		{
			return PlayerPrefs.HasKey (RemoteARObjectInfo_3DModel.ComposePrefKey (Id));
		}
		
		public bool IsFileExist ()
		{
			return LocalFileManager.Instance.IsModelFileExist (Id, Ext);
		}
		
		/// <summary>
		/// The cast throws for any info that is not a 3D model info, and timestamps that do not
		/// parse as Int32 raise a FormatException that escapes. Example: saved "100" and remote
		/// "120" give true, while equal values give false.
		/// </summary>
		public bool IsObsolete (DownloadableInfo info)
		{
			RemoteARObjectInfo_3DModel remoteInfo = (RemoteARObjectInfo_3DModel)info;
			
			if (!IsRecordExist ())
				return true;
			
			if (!IsFileExist ())
				return true;
			
			RemoteARObjectInfo_3DModel prefInfo = RemoteARObjectInfo_3DModel.Load (Id);
			if (prefInfo == null)
				return true;
			
			int prefTimeStamp = Int32.Parse (prefInfo.TimeStamp);
			int remoteTimeStamp = Int32.Parse (remoteInfo.TimeStamp); 
			
			return remoteTimeStamp > prefTimeStamp;
		}
		
		public bool CheckSanity ()
		{
			if (!IsRecordExist ())
				return false;
			
			if (!IsFileExist ())
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Also removes the saved record, so the next IsObsolete call reports true; the method
		/// always returns true.
		/// </summary>
		public bool Clear ()
		{
			LocalFileManager.Instance.DeleteModelData (Id);
			PlayerPrefs.DeleteKey (RemoteARObjectInfo_3DModel.ComposePrefKey (Id));
			return true;
		}

		private void TaskDownloadCompleteCallback(int taskId, RemoteFileDownloadWorker.DownloadResult downloadResult)
		{

			if (downloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
			{
					downloadCompleted = true;
			}
			
			// Listeners run before the record is saved, so during OnRefreshFinished the cache can
			// still look obsolete.
			if (OnRefreshFinished != null)
			{
				OnRefreshFinished(this, new LocalCacheRefreshFinishedEventArgs(downloadResult));
			}
			
			if (downloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
			{
				// modelInfo is the info from the latest Refresh call; a second call before this
				// download finishes replaces it.
				RemoteARObjectInfo_3DModel.Save(modelInfo);
			}
			isRefreshing = false;
		}

		private void TaskDownloadProgressCallback (int taskId, RemoteFileDownloadWorker.DownloadProgress downloadProgress)
		{
			if (OnRefreshProgress != null)
			{
				OnRefreshProgress(this, new LocalCacheRefreshProgressEventArgs(downloadProgress));
			}
		}
		
		
		public bool IsRefreshing ()
		{
			return isRefreshing;
		}
		
		public void Refresh (DownloadableInfo info, bool checkMd5, bool force, bool now)
		{
			// With force set, IsObsolete is skipped, so neither its cast nor its timestamp parsing
			// runs.
			bool needRefresh = force || IsObsolete (info);
			modelInfo = (RemoteARObjectInfo_3DModel)info;
			if (needRefresh) {
				LocalFileManager.Instance.CreateModelDir (modelInfo.Id);
				
				string modelFullPath = LocalFileManager.Instance.ComposeModelFileFullPath(modelInfo.Id, modelInfo.Ext);

				if (!now)
				{
					// Only queued tasks are checked; a task that is already downloading is not
					// seen.
					if (! DownloadManager.Instance.IsInQueue(modelInfo, modelInfo.Url, modelInfo.Md5, modelFullPath))
					{
						DownloadManager.Instance.EnqueueTask(modelInfo, modelInfo.Url, modelInfo.Md5, modelFullPath, checkMd5, TaskDownloadCompleteCallback, TaskDownloadProgressCallback);
					}
				}
				else
				{
					DownloadManager.Instance.DownloadNow(modelInfo, modelInfo.Url, modelInfo.Md5, modelFullPath, checkMd5, TaskDownloadCompleteCallback, TaskDownloadProgressCallback);
				}
				
				isRefreshing = true;
			}
		}
	}
}
