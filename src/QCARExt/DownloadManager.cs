/*
 * Queues downloads by priority and runs them through RemoteFileDownloadWorker instances.
 * EnqueueTask inserts into an ordered list. Update starts at most one queued task per frame while
 * fewer than MaxDownloadWorkerNum are running, and DownloadNow starts a task at once, bypassing
 * both the queue and the limit. Each running task is registered under its id in four maps. The
 * worker's finish callback finds the id by worker, forwards the result to the caller, reports
 * statistics if enabled, and clears all four entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace QCARExt
{
	public class DownloadManager : MonoBehaviour
	{
		private static DownloadManager instance;
		/// <summary>
		/// Static, so ids are unique across every instance; EnqueueTask and DownloadNow both draw
		/// from it.
		/// </summary>
		private static int TaskIdCnt = 0;
		
		/// <summary>
		/// Checked only in Update. Tasks started by DownloadNow also occupy slots and can hold back
		/// queued ones.
		/// </summary>
		public int MaxDownloadWorkerNum = 1;
		
		private class DownloadTask
		{
			public DownloadManager.OnDownloadTaskFinish OnDownloadFinish;
			public DownloadManager.OnDownloadTaskProgress OnDownloadProgress;
			public int TaskId;
			public DownloadableInfo Info;
			public int InnerPriority;
			public string Url;
			public string Md5;
			public string Pathname;
			public bool CheckMd5;
			
			public DownloadTask (int taskId, DownloadableInfo info, string url, string md5, string pathname, bool checkMd5,  DownloadManager.OnDownloadTaskFinish onDownloadFinish,  DownloadManager.OnDownloadTaskProgress onDownloadProgress)
			{
				TaskId = taskId;
				Info = info;
				// Copied so that StartPostponedDownload can raise a task's priority without
				// changing the shared info.
				InnerPriority = info.Priority;
				Url = url;
				Md5 = md5;
				Pathname = pathname;
				CheckMd5 = checkMd5;
				OnDownloadFinish = onDownloadFinish;
				OnDownloadProgress = onDownloadProgress;
			}
		}
		
		/// <summary>
		/// EnqueueTask keeps this list ordered by IsPriorityLarger, with dataset tasks ahead of all
		/// others. StartPostponedDownload is the exception: it places its tasks at the front.
		/// </summary>
		private List<DownloadTask> downloadTaskList = new List<DownloadTask>();
		/// <summary>
		/// These four maps are filled together in _PerformDownloadTask and cleared together on
		/// finish, so an id present in one is present in all.
		/// </summary>
		private Dictionary<int, DownloadTask> inDownloadingTasks = new Dictionary<int, DownloadTask>();
		private Dictionary<int, RemoteFileDownloadWorker> downloadWorkerList = new Dictionary<int, RemoteFileDownloadWorker>();
		
		private Dictionary<int, OnDownloadTaskFinish> downloadFinishCallbacks = new Dictionary<int, OnDownloadTaskFinish> ();
		private Dictionary<int, OnDownloadTaskProgress> downloadProgressCallbacks = new Dictionary<int, OnDownloadTaskProgress> ();
		
		public static DownloadManager Instance {
			get {
				if(instance == null)
				{
					GameObject newgo = new GameObject("DownloadManager");
					instance = newgo.AddComponent<DownloadManager>();
				}
				
				return instance;
			}
		}
		
		/// <summary>
		/// Update starts only tasks above 5000, or dataset tasks. Others wait until
		/// StartPostponedDownload adds PriorityVeryBig, e.g. 10 becomes 1000000010.
		/// </summary>
		private static int PreDownloadPriorityThresh = 5000;
		private static int PriorityVeryBig = 1000000000;
		
		public DownloadManager ()
		{
		}
		
		/// <summary>
		/// Dataset infos outrank any other kind whatever the numbers, so a dataset at 0 beats any
		/// other info at 9000. Within one kind, the strictly larger InnerPriority wins.
		/// </summary>
		private bool IsPriorityLarger (DownloadTask first, DownloadTask second)
		{
			if (first.Info is RemoteQCARDataSetInfo) {
				if (second.Info is RemoteQCARDataSetInfo) {
					return first.InnerPriority > second.InnerPriority;
				}
				else
				{
					return true;
				}
			}

			if (second.Info is RemoteQCARDataSetInfo)
				return false;
			
			return first.InnerPriority > second.InnerPriority;
		}
		
		public delegate void OnDownloadTaskFinish (int taskId, RemoteFileDownloadWorker.DownloadResult downloadResult);
		public delegate void OnDownloadTaskProgress (int taskId, RemoteFileDownloadWorker.DownloadProgress downloadProgress);
		
		//progress and error callback
		private void WorkerOnDownloadFinish (RemoteFileDownloadWorker downloadWorker, string path, RemoteFileDownloadWorker.DownloadResult downloadResult)
		{
			int taskId = -1;
			// Workers are matched by reference. A worker not in the map leaves taskId at -1, and
			// its result is dropped.
			foreach (int key in downloadWorkerList.Keys) {
				if (downloadWorker == downloadWorkerList [key]) {
					taskId = key;
				}
			}

			// The stats report reads inDownloadingTasks before the maps are cleared. Removing from
			// downloadWorkerList frees a slot for Update, also for a task without a finish callback.
			if (taskId >= 0) {
				if (downloadFinishCallbacks [taskId] != null)
					downloadFinishCallbacks [taskId] (taskId, downloadResult);

				if (Config.EnableReportDownloadStatistics)
				{
					string url = WebAPI.ComposeDownloadInfoReportUrl(inDownloadingTasks[taskId].Info, downloadWorker.Url, downloadResult);
					ReportAgent.Instance.Enqueue(url);
				}

				inDownloadingTasks.Remove (taskId);
				downloadWorkerList.Remove (taskId);
				downloadFinishCallbacks.Remove (taskId);
				downloadProgressCallbacks.Remove(taskId);
			}
		}
		
		private void WorkerOnDownloadProgress (RemoteFileDownloadWorker downloadWorker, RemoteFileDownloadWorker.DownloadProgress progress)
		{
			int taskId = -1;
			foreach (int key in downloadWorkerList.Keys) {
				if (downloadWorker == downloadWorkerList [key]) {
					taskId = key;
				}
			}
			
			if (taskId >= 0 && downloadProgressCallbacks [taskId] != null) {
				downloadProgressCallbacks [taskId] (taskId, progress);
			}
		}
		
		/// <summary>
		/// Searches only queued tasks, not running ones, and returns the last match; checkMd5 and
		/// the callbacks are not compared.
		/// </summary>
		private int _FindTask (DownloadableInfo info, string url, string md5, string pathname)
		{
			int index = -1;
			
			for (int i = 0; i < downloadTaskList.Count; i++) {
				DownloadTask task = downloadTaskList [i];
				if (task.Info.GetType() == info.GetType() && task.Info.Id == info.Id && task.Url.Equals(url) && task.Md5.Equals(md5) && task.Pathname.Equals(pathname)) {
					index = i;
				}
			}
			
			return index;
		}

		public bool IsInQueue(DownloadableInfo info, string url, string md5, string pathname)
		{
			return _FindTask(info, url, md5, pathname) >= 0;
		}
		
		/// <summary>
		/// Inserts before the first task with strictly lower priority, so equal priorities keep
		/// FIFO order: a new 6000 added to [9000, 6000, 6000] goes to index 3. Duplicates are not
		/// checked.
		/// </summary>
		public int EnqueueTask (DownloadableInfo info, string url, string md5, string pathname, bool checkMd5, OnDownloadTaskFinish onDownloadFinish, OnDownloadTaskProgress onDownloadProgress)
		{
			int taskId = TaskIdCnt++;
			DownloadTask newTask = new DownloadTask (taskId, info, url, md5, pathname, checkMd5, onDownloadFinish, onDownloadProgress);
			int insertPos = -1;

			//find position to insert
			for (int i = 0; i < downloadTaskList.Count; i++) {
				if (IsPriorityLarger (newTask, downloadTaskList [i])) {
					insertPos = i;
					break;
				}
			}

			if (insertPos < 0) {
				insertPos = downloadTaskList.Count;
			}

			//do insertion
			downloadTaskList.Insert (insertPos, newTask);

			if (Config.EnableDebugLog ()) {
				UnityEngine.Debug.Log ("Enqueue Download Task : " + insertPos + " " + newTask.Url);
			}
			
			return taskId;
		}
		
		public int DownloadNow (DownloadableInfo info, string url, string md5, string pathname, bool checkMd5,
			OnDownloadTaskFinish onDownloadFinish, OnDownloadTaskProgress onDownloadProgress)
		{
			int queueIndex = _FindTask (info, url, md5, pathname);
			int retTaskId = -1;
			DownloadTask task = null;
			// A queued match is taken out and run with its own id, checkMd5 and callbacks, so the
			// arguments passed here for those are not used.
			if (queueIndex >= 0) {
				task = downloadTaskList [queueIndex];
				retTaskId = task.TaskId;
				downloadTaskList.RemoveAt (queueIndex);
			} else {
				retTaskId = TaskIdCnt++;
				task = new DownloadTask (retTaskId, info, url, md5, pathname, checkMd5, onDownloadFinish, onDownloadProgress);
			}
			
			StartCoroutine (_PerformDownloadTask (task));
			return retTaskId;
		}

		public void StartPostponedDownload(DownloadableInfo info)
		{
			List<DownloadTask> postponedTasks = new List<DownloadTask> ();
			// Scanning backwards keeps RemoveAt from shifting unvisited items. The matches are
			// therefore collected in reverse, and inserting each at index 0 restores their
			// original order at the head.
			for (int i = downloadTaskList.Count-1; i >= 0; i--)
			{
				if (downloadTaskList[i].Info.GetType() == info.GetType() && downloadTaskList[i].Info.Id == info.Id)
				{
					if (Config.EnableDebugLog())
						Debug.Log ("Postponed download task found: " + downloadTaskList[i].Info.Id);
					postponedTasks.Add(downloadTaskList[i]);
					downloadTaskList.RemoveAt(i);
				}
			}

			for (int i =0; i<postponedTasks.Count; i++)
			{
				postponedTasks[i].InnerPriority += PriorityVeryBig;
				downloadTaskList.Insert(0, postponedTasks[i]);
			}
		}
		
		/// <summary>
		/// Registration comes before the worker starts so that the worker's callbacks can find the
		/// task. Dictionary.Add throws if the id is already running.
		/// </summary>
		private IEnumerator _PerformDownloadTask (DownloadTask task)
		{
			RemoteFileDownloadWorker worker = RemoteFileDownloadWorker.NewWorker ();
			
			inDownloadingTasks.Add (task.TaskId, task);
			downloadWorkerList.Add (task.TaskId, worker);
			downloadFinishCallbacks.Add (task.TaskId, task.OnDownloadFinish);
			downloadProgressCallbacks.Add (task.TaskId, task.OnDownloadProgress);
			
			yield return worker.StartCoroutine (worker.Download (task.Url, task.Md5, task.Pathname, WorkerOnDownloadFinish, WorkerOnDownloadProgress, task.CheckMd5));
		}
		
		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
			if (downloadTaskList.Count > 0 && downloadWorkerList.Count < MaxDownloadWorkerNum) {
				DownloadTask newTask = downloadTaskList [0];
				// Only the head of the list is examined, so when it does not qualify no queued
				// task starts that frame.
				if (newTask.InnerPriority > PreDownloadPriorityThresh || newTask.Info is RemoteQCARDataSetInfo) {
					downloadTaskList.RemoveAt (0);
					StartCoroutine (_PerformDownloadTask (newTask));
					if (Config.EnableDebugLog ()) {
						UnityEngine.Debug.Log ("Start Download Task : " + newTask.Info.Id + " " + newTask.Url);
					}
				}
			}	
		}
	}	
}
