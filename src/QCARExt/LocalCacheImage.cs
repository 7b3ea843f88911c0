/*
 * Keeps one downloaded image in the local cache, tracked by a PlayerPrefs record and by a file in
 * the image subfolder for its Id. Refresh uses force or IsObsolete to decide whether to fetch,
 * then makes the per-Id folder and passes the URL, MD5 and target path to DownloadManager, either
 * queued or at once. The download callbacks pass progress and the finish result on to listeners.
 * On success the completion callback saves the remote info kept since Refresh as the new local
 * record, which later IsObsolete calls compare against. Refresh sets the refreshing flag when it
 * starts a download, and the completion callback clears it.
 */
using UnityEngine;
using System;

namespace QCARExt
{
	public class LocalCacheImage : MonoBehaviour, ILocalCache
	{
		public string Id;
		/// <summary>
		/// Appended straight after Id to form the file name, so it must carry its own dot: Id "7"
		/// with Ext ".png" gives 7.png.
		/// </summary>
		public string Ext;
		
		public event EventHandler<LocalCacheRefreshFinishedEventArgs> OnRefreshFinished;
		public event EventHandler<LocalCacheRefreshProgressEventArgs> OnRefreshProgress;
		
		/// <summary>
		/// Replaced on every Refresh, even when nothing is downloaded; the completion callback
		/// saves whatever this holds, so it must still describe the file being fetched.
		/// </summary>
		private RemoteImageInfo imageInfo;
		private bool downloadCompleted;

		private bool isRefreshing;
		
		public LocalCacheImage (string id, string ext)
		{
			Id = id;
			Ext = ext;
		}
		
		public bool IsRecordExist()
		{
			return PlayerPrefs.HasKey(RemoteImageInfo.ComposePrefKey(Id));
		}
		
		public bool IsFileExist()
		{
			return LocalFileManager.Instance.IsImageFileExist(Id, Ext);
		}
		
		public bool IsObsolete(DownloadableInfo info)
		{
			RemoteImageInfo remoteInfo = (RemoteImageInfo)info;
			
			// Check 1: PlayerPrefs Record
			if (!IsRecordExist())
				return true;
			
			// Check 2: Check File 
			if (!IsFileExist())
				return true;
			
			// Check 3: Compare Time Stamp
			// get local timestamp
			RemoteImageInfo localInfo = RemoteImageInfo.Load(Id);
			if (localInfo==null)	// load local data failed
				return true;
			
			// Both stamps are parsed as integers. A remote "120" against a local "100" makes the
			// cache obsolete, equal stamps do not, and non-numeric text makes int.Parse throw.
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
			LocalFileManager.Instance.DeleteImageData(Id);
			PlayerPrefs.DeleteKey(RemoteImageInfo.ComposePrefKey(Id));
			
			return true;
		}
		
		private void TaskDownloadCompleteCallback(int taskId, RemoteFileDownloadWorker.DownloadResult downloadResult)
		{
			// update progress
			if (downloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
				downloadCompleted = true;

			// Listeners run before the record is saved, so a handler that calls IsObsolete inside
			// the event still sees the previous timestamp.
			if (OnRefreshFinished != null)
				OnRefreshFinished(this, new LocalCacheRefreshFinishedEventArgs(downloadResult));
			
			// Save to PlayerPrefs
			if (downloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
				RemoteImageInfo.Save(imageInfo);
			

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
			
			imageInfo = (RemoteImageInfo)info;
			
			if (needRefresh)
			{
				// Create Folder

				LocalFileManager.Instance.CreateImageDir(imageInfo.Id);
				
				// Compose Path
				string imagePath = LocalFileManager.Instance.ComposeImageFileFullPath(imageInfo.Id, Ext);
				
				if (!now)
				{	
					// Skips a task already queued for the same info, URL, MD5 and path, so
					// repeated refreshes do not queue the file twice.
					if (!DownloadManager.Instance.IsInQueue(imageInfo, imageInfo.Url, imageInfo.Md5, imagePath))	
					{
						DownloadManager.Instance.EnqueueTask(imageInfo, imageInfo.Url, imageInfo.Md5, imagePath, checkMd5,
							TaskDownloadCompleteCallback, TaskDownloadProgressCallback);
					}
				}
				else
				{
					DownloadManager.Instance.DownloadNow(imageInfo, imageInfo.Url, imageInfo.Md5, imagePath, checkMd5,
						TaskDownloadCompleteCallback, TaskDownloadProgressCallback);
				}
						
				isRefreshing = true;
			}
		}
	}
}
