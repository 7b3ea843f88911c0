/*
 * Base info for downloads; Priority seeds DownloadManager's queue order.
 */
using UnityEngine;

namespace QCARExt {
	public class DownloadableInfo 
	{
		public string Id;
		public int Priority = 0;
		
		public int FileSize;
		
		public DownloadableInfo ()
		{
		}
	}
}
