/*
 * Static settings read across the module. Debug logs appear only in development builds, while
 * warnings and errors are always enabled; callers gate each log call on these methods.
 */
using UnityEngine;

namespace QCARExt {
	public class Config
	{
		public static EvlaVik.BundleGeneration CurrentBundleGeneration;
		public static string SceneQueryAPIVer = "1_0_0";

		public static bool IsUseEncryptedSceneQueryAPI = true;
		public static bool EnableReportWebAPIStatistics = true;
		public static bool EnableReportDownloadStatistics = true;
		
		public static string LastLoadAppIdPrefKey = "lastLoadAppId";
		public static string LastLoadScenePrefKey = "lastLoadSceneId";

		public static string LastLoadLocationPrefKey = "lastLoadLocation";
		public static string LastLatitudePrefKey = "lastLatitude";
		public static string LastLongitudePrefKey = "lastLongitude";

		public static string VersionPrefKey = "version";

		/// <summary>
		/// AssetBundleCacheManager evicts the oldest loaded bundle when its pool grows past this
		/// count.
		/// </summary>
		public static int MaximumAssetBundleKeepInMemory = 2;
		
		public static bool EnableDebugLog()
		{
			return UnityEngine.Debug.isDebugBuild;
		}
		
		public static bool EnableDebugWarning()
		{
			return true;
		}
		
		public static bool EnableDebugError()
		{
			return true;
		}
	}
}
