/*
 * Event arguments that carry the worker's download result and progress to OnRefreshFinished and
 * OnRefreshProgress listeners of local caches such as LocalCache3DModel.
 */
using UnityEngine;

namespace QCARExt {
	public class LocalCacheRefreshFinishedEventArgs : System.EventArgs
	{
		public RemoteFileDownloadWorker.DownloadResult DownloadResult;
		
		public LocalCacheRefreshFinishedEventArgs ( RemoteFileDownloadWorker.DownloadResult downloadResult)
		{
			DownloadResult = downloadResult;
		}
	}
	
	public class LocalCacheRefreshProgressEventArgs : System.EventArgs
	{
		public RemoteFileDownloadWorker.DownloadProgress DownloadProgress;
		
		public LocalCacheRefreshProgressEventArgs (RemoteFileDownloadWorker.DownloadProgress downloadProgress)
		{
			DownloadProgress = downloadProgress;
		}
	}
}
