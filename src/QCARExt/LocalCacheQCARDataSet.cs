/*
 * Keeps a tracking data set, made of an .xml and a .dat file, in the local cache under one
 * PlayerPrefs record. Refresh uses force or IsObsolete to decide whether to fetch. It resets both
 * stored results, makes the per-Id folder and starts two separate downloads, each with its own
 * pair of callbacks. Each completion callback stores its own result. Once both results are known,
 * it raises a single OnRefreshFinished for the pair and, only if both succeeded, saves the remote
 * info as the new local record. The record therefore advances only when both files have arrived.
 */
using UnityEngine;
using System;

namespace QCARExt
{
	public class LocalCacheQCARDataSet : MonoBehaviour, ILocalCache
	{
		public string Id;
		
		public event EventHandler<LocalCacheRefreshFinishedEventArgs> OnRefreshFinished;
		public event EventHandler<LocalCacheRefreshProgressEventArgs> OnRefreshProgress;
		
		private RemoteQCARDataSetInfo dataSetInfo;
		private bool xmlDownloadCompleted;
		private bool datDownloadCompleted;
		
		// Val used to combine data
		private RemoteFileDownloadWorker.DownloadResult xmlDownloadResult;
		/// <summary>
		/// Latest result for each half. An errorCode of UNKNOWN is how the completion callbacks
		/// tell that the other file has not reported yet.
		/// </summary>
		private RemoteFileDownloadWorker.DownloadResult datDownloadResult;
		/// <summary>
		/// Latest progress for each file, written only by the two progress callbacks.
		/// </summary>
		private RemoteFileDownloadWorker.DownloadProgress xmlDownloadProgress;
		private RemoteFileDownloadWorker.DownloadProgress datDownloadProgress;
		private bool isRefreshing;

		
		// Callback 
		private System.Action<RemoteFileDownloadWorker.DownloadResult> onDownloadFinish;
		private System.Action<int> onDownloadProgress;
		

		
		public LocalCacheQCARDataSet(string id)
		{
			Id = id;
		}
		
		public bool IsRecordExist()
		{
			return PlayerPrefs.HasKey(RemoteQCARDataSetInfo.ComposePrefKey(Id));
		}
		
		public bool IsFileExist()
		{
			// True only when both the .xml and the .dat file exist, so a data set missing either
			// file counts as absent.
			return LocalFileManager.Instance.IsQCARDataFileExist(Id);
		}
		
		public bool IsObsolete(DownloadableInfo info)
		{
			RemoteQCARDataSetInfo remoteInfo = (RemoteQCARDataSetInfo)info;
			
			// Check 1: PlayerPrefs Record
			if (!IsRecordExist())
				return true;
			
			// Check 2: Check File 
			if (!IsFileExist())
				return true;
			
			// Check 3: Compare Time Stamp
			// get local timestamp
			RemoteQCARDataSetInfo localInfo = RemoteQCARDataSetInfo.Load(Id);
			if (localInfo==null)	// load local data failed
				return true;
			
			// Integer comparison: a remote "120" over a local "100" means obsolete, an equal or
			// older remote stamp does not, and non-numeric text makes int.Parse throw.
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
			LocalFileManager.Instance.DeleteQCARDataSet(Id);
			PlayerPrefs.DeleteKey(RemoteQCARDataSetInfo.ComposePrefKey(Id));
			
			return true;
		}
		
		private void TaskXmlDownloadCompleteCallback(int taskId, RemoteFileDownloadWorker.DownloadResult downloadResult)
		{
			// update progress
			if (downloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
				xmlDownloadCompleted = true;
			
			xmlDownloadResult = downloadResult;
			
			// Passes only once both halves have reported; the first to finish just stores its
			// result. An xml failure is reported ahead of a dat failure. On success the two
			// download times are added, so 2 and 3 give 5.
			if (xmlDownloadResult.errorCode != RemoteFileDownloadWorker.DownloadErrorCode.UNKNOWN && 
				datDownloadResult.errorCode != RemoteFileDownloadWorker.DownloadErrorCode.UNKNOWN )
			{
				if (xmlDownloadResult.errorCode != RemoteFileDownloadWorker.DownloadErrorCode.OK)
				{
					if (OnRefreshFinished != null)
						OnRefreshFinished(this, new LocalCacheRefreshFinishedEventArgs(xmlDownloadResult));
				}
				else if (datDownloadResult.errorCode != RemoteFileDownloadWorker.DownloadErrorCode.OK)
				{
					if (OnRefreshFinished != null)
						OnRefreshFinished(this, new LocalCacheRefreshFinishedEventArgs(datDownloadResult));
				}
				else	// Refresh success
				{
					if (OnRefreshFinished != null)
						OnRefreshFinished(this, new LocalCacheRefreshFinishedEventArgs(new RemoteFileDownloadWorker.DownloadResult(
							RemoteFileDownloadWorker.DownloadErrorCode.OK,
							xmlDownloadResult.downloadTime + datDownloadResult.downloadTime
							)));
					
					// Save to PlayerPrefs
					RemoteQCARDataSetInfo.Save(dataSetInfo);
				}
				// Cleared only after both halves are in, so IsRefreshing stays true while either
				// file is still pending.
				isRefreshing = false;
			}
		}
		
		private void TaskDatDownloadCompleteCallback(int taskId, RemoteFileDownloadWorker.DownloadResult downloadResult)
		{
			// update progress
			if (downloadResult.errorCode == RemoteFileDownloadWorker.DownloadErrorCode.OK)
				datDownloadCompleted = true;

			datDownloadResult = downloadResult;
			
			// Same combining logic as the xml callback, so whichever file finishes second raises
			// the single finish event.
			if (xmlDownloadResult.errorCode != RemoteFileDownloadWorker.DownloadErrorCode.UNKNOWN && 
				datDownloadResult.errorCode != RemoteFileDownloadWorker.DownloadErrorCode.UNKNOWN )
			{
				if (xmlDownloadResult.errorCode != RemoteFileDownloadWorker.DownloadErrorCode.OK)
				{
					if (OnRefreshFinished != null)
						OnRefreshFinished(this, new LocalCacheRefreshFinishedEventArgs(xmlDownloadResult));
				}
				else if (datDownloadResult.errorCode != RemoteFileDownloadWorker.DownloadErrorCode.OK)
				{
					if (OnRefreshFinished != null)
						OnRefreshFinished(this, new LocalCacheRefreshFinishedEventArgs(datDownloadResult));
				}
				else	// Refresh success
				{
					if (OnRefreshFinished != null)
						OnRefreshFinished(this, new LocalCacheRefreshFinishedEventArgs(new RemoteFileDownloadWorker.DownloadResult(
							RemoteFileDownloadWorker.DownloadErrorCode.OK, 
							xmlDownloadResult.downloadTime + datDownloadResult.downloadTime)));
					
					// Save to PlayerPrefs
					RemoteQCARDataSetInfo.Save(dataSetInfo);
				}
				isRefreshing = false;
			}
		}
		
		private void TaskXmlDownloadProgressCallback(int taskId, RemoteFileDownloadWorker.DownloadProgress downloadProgress)
		{
			xmlDownloadProgress = downloadProgress;
		}
		
		private void TaskDatDownloadProgressCallback(int taskId, RemoteFileDownloadWorker.DownloadProgress downloadProgress)
		{
			datDownloadProgress = downloadProgress;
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
			
			dataSetInfo = (RemoteQCARDataSetInfo)info;
			// Reset on every call, even when no download follows, so results from an earlier
			// refresh do not count towards the callbacks' check that both halves have reported.
			xmlDownloadResult = new RemoteFileDownloadWorker.DownloadResult();
			datDownloadResult = new RemoteFileDownloadWorker.DownloadResult();
			
			if (needRefresh)
			{
				// Create Folder
				LocalFileManager.Instance.CreateQCARDataSetDir(dataSetInfo.Id);
				
				// Compose Path
				string xmlPath = LocalFileManager.Instance.ComposeQCARDataXmlFileFullPath(dataSetInfo.Id);
				string datPath = LocalFileManager.Instance.ComposeQCARDataDatFileFullPath(dataSetInfo.Id);
				
				if (!now)
				{
					// Each file is checked and queued on its own, so if one is already queued only
					// the other is added.
					if (!DownloadManager.Instance.IsInQueue(dataSetInfo, dataSetInfo.XmlUrl, dataSetInfo.XmlMd5, xmlPath))
					{
						DownloadManager.Instance.EnqueueTask(dataSetInfo, dataSetInfo.XmlUrl, dataSetInfo.XmlMd5, xmlPath, checkMd5,
						                         	TaskXmlDownloadCompleteCallback, TaskXmlDownloadProgressCallback);
					}

					if (!DownloadManager.Instance.IsInQueue(dataSetInfo, dataSetInfo.DatUrl, dataSetInfo.DatMd5, datPath))
					{
						DownloadManager.Instance.EnqueueTask(dataSetInfo, dataSetInfo.DatUrl, dataSetInfo.DatMd5, datPath, checkMd5,
						                         	TaskDatDownloadCompleteCallback, TaskDatDownloadProgressCallback);
					}
				}
				else
				{
					// The immediate path starts both downloads without any queue check.
					DownloadManager.Instance.DownloadNow(dataSetInfo, dataSetInfo.XmlUrl, dataSetInfo.XmlMd5, xmlPath, checkMd5, 
						TaskXmlDownloadCompleteCallback, TaskXmlDownloadProgressCallback);
					DownloadManager.Instance.DownloadNow(dataSetInfo, dataSetInfo.DatUrl, dataSetInfo.DatMd5, datPath, checkMd5, 
						TaskDatDownloadCompleteCallback, TaskDatDownloadProgressCallback);
				}
						
				isRefreshing = true;
			}
		}
	}
}
