/*
 * Keeps one downloaded video in the local cache as a fixed .mp4 file in the video subfolder for
 * its Id, tracked by a PlayerPrefs record. Refresh uses force or IsObsolete to decide whether to
 * fetch, makes the per-Id folder and passes the URL, MD5 and path to DownloadManager, queued or at
 * once. Its callbacks pass progress and the finish result on to listeners. On success the
 * completion callback saves the info kept since Refresh as the new local record. Refresh sets the
 * refreshing flag when it starts a download, and the completion callback clears it.
 */
using UnityEngine;
using System;

namespace QCARExt
{
	public class LocalCacheVideo : MonoBehaviour, ILocalCache
	{
		public string Id;
		
		public event EventHandler<LocalCacheRefreshFinishedEventArgs> OnRefreshFinished;
		public event EventHandler<LocalCacheRefreshProgressEventArgs> OnRefreshProgress;
		
		/// <summary>
		/// Replaced by each Refresh whether or not a download starts; the completion callback saves
		/// whatever is held here.
		/// </summary>
		private RemoteARObjectInfo_Video videoInfo;
		private bool downloadCompleted;

		
		private bool isRefreshing;
		
		public LocalCacheVideo(string id)
		{
			Id = id;
		}
		
		public bool IsRecordExist()
		{
			return PlayerPrefs.HasKey(RemoteARObjectInfo_Video.ComposePrefKey(Id));
		}
		
		public bool IsFileExist()
		{
			return LocalFileManager.Instance.IsVideoFileExist(Id);
		}
		
		public bool IsObsolete(DownloadableInfo info)
		{
			RemoteARObjectInfo_Video remoteInfo = (RemoteARObjectInfo_Video)info;
			
			// Check 1: PlayerPrefs Record
			if (!IsRecordExist())
				return true;
			
			// Check 2: Check File 
			if (!IsFileExist())
				return true;
			
			// Check 3: Compare Time Stamp
			// get local timestamp
			RemoteARObjectInfo_Video localInfo = RemoteARObjectInfo_Video.Load(Id);
			if (localInfo==null)	// load local data failed
				return true;
			
			// Only a strictly newer remote stamp counts as obsolete: a remote "5" over a local "4"
			// triggers a fetch, while "4" against "4" keeps the cache.
			int localTimeStamp = int.Parse(localInfo.TimeStamp);
			int remoteTimeStamp = int.Parse(remoteInfo.TimeStamp);
			
			return remoteTimeStamp > localTimeStamp;
		}
		
		public bool CheckSanity()
		{
			// check record
			if (!IsRecordExist())
				return false;
			
			// check file
			if (!IsFileExist())
				return false;
			
			return true;
		}
		
		public bool Clear()
		{
			LocalFileManager.Instance.DeleteVideoData(Id);
			PlayerPrefs.DeleteKey(RemoteARObjectInfo_Video.ComposePrefKey(Id));
			
			return true;
		}
		
		

		private void TaskDownloadCompleteCallback(int taskId, RemoteFileDownloadWorker.DownloadResult downloadResult)
		{
			// update progress
			if (downloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
				downloadCompleted = true;

			// Raised for failures too, carrying the download result. The record is saved only on
			// OK and after listeners run, so a failed download leaves the previous record in
			// place.
			if (OnRefreshFinished != null)
				OnRefreshFinished(this, new LocalCacheRefreshFinishedEventArgs(downloadResult));
			
			// Save to PlayerPrefs
			if (downloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
				RemoteARObjectInfo_Video.Save(videoInfo);
			

			isRefreshing = false;
		}
		
		private void TaskDownloadProgressCallback(int taskId, RemoteFileDownloadWorker.DownloadProgress downloadProgress)
		{
			if (OnRefreshProgress != null)
				OnRefreshProgress(this, new LocalCacheRefreshProgressEventArgs(downloadProgress));
		}
		
		public bool IsRefreshing()
		{
			return isRefreshing;
		}
		
		public void Refresh(DownloadableInfo info, bool checkMd5, bool force, bool now)
		{
			bool needRefresh = false;
			
			if (force == true)
				needRefresh = true;
			else
				needRefresh = IsObsolete(info);
			
			videoInfo = (RemoteARObjectInfo_Video)info;
			
			if (needRefresh)
			{
				// Create Folder
				LocalFileManager.Instance.CreateVideoDir(videoInfo.Id);
				
				// Compose Path
				string videoPath = LocalFileManager.Instance.ComposeVideoFileFullPath(videoInfo.Id);
				
				if (!now)
				{
					// The queued path skips a task already queued for the same info, URL, MD5 and
					// path; the immediate path below has no such check.
					if (!DownloadManager.Instance.IsInQueue(videoInfo, videoInfo.Url, videoInfo.Md5, videoPath))
					{
						DownloadManager.Instance.EnqueueTask(videoInfo, videoInfo.Url, videoInfo.Md5, videoPath, checkMd5,
							TaskDownloadCompleteCallback, TaskDownloadProgressCallback);
					}
				}
				else
				{
					DownloadManager.Instance.DownloadNow(videoInfo, videoInfo.Url, videoInfo.Md5, videoPath, checkMd5,
						TaskDownloadCompleteCallback, TaskDownloadProgressCallback);
				}
						
				isRefreshing = true;
			}
		}
	}
}
