using UnityEngine;

namespace QCARExt
{
	/// <summary>
	/// The network status the platform reports. PerformTest only records the host to watch; nothing is
	/// sent to it.
	/// </summary>
	public class NativeNetworkReachability
	{
		private static NativeNetworkReachability instance;
		
		public static NativeNetworkReachability Instance
		{
			get {
				if (instance == null) {
					instance = new NativeNetworkReachability();
				}
				return instance;
			}
		}
		
		private string testHost;
		
		public void PerformTest(string host)
		{
			testHost = host;
			if (Config.EnableDebugLog())
				Debug.Log("Network reachability test for " + testHost + ": " + GetCurrentNetworkStatus());
		}
		
		public NetworkReachability GetCurrentNetworkStatus()
		{
			return Application.internetReachability;
		}
	}
}
