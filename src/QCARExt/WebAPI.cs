using System;
using System.Globalization;

namespace QCARExt
{
	/// <summary>
	/// URLs of the content web service. Every value is escaped; the answers to the two queries are
	/// naive-bit encrypted JSON.
	/// </summary>
	public static class WebAPI
	{
		private const string SceneAPI = "http://scene.contentserver.example/index.php?r=SceneAPI/";
		private const string ResAPI = "http://res.contentserver.example/index.php?r=ResAPI/";
		private const string StatAPI = "http://stat.contentserver.example/index.php?r=StatAPI/";

		private static string Param(string name, string value)
		{
			return "&" + name + "=" + Uri.EscapeDataString(value ?? string.Empty);
		}

		private static string Seconds(float seconds)
		{
			return seconds.ToString("0.####", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The API version and bundle generation let the service answer in a form this build reads.
		/// </summary>
		public static string ComposeSceneQueryUrl(string appId, string sceneId, string location)
		{
			return SceneAPI + "QueryScene" + Param("appId", appId) + Param("sceneId", sceneId) + Param("location", location)
				+ Param("apiVer", Config.SceneQueryAPIVer) + Param("genVer", ((int)Config.CurrentBundleGeneration).ToString());
		}

		/// <summary>
		/// type is "image" or "video".
		/// </summary>
		public static string ComposeResourceQueryUrl(string type, string id, string location)
		{
			return ResAPI + "QueryRes" + Param("type", type) + Param("id", id) + Param("location", location);
		}

		public static string ComposeConfigQueryTimeReportUrl(string name, string url, float seconds)
		{
			return StatAPI + "QueryTime" + Param("name", name) + Param("url", url) + Param("time", Seconds(seconds));
		}

		public static string ComposeDownloadInfoReportUrl(DownloadableInfo info, string url, RemoteFileDownloadWorker.DownloadResult result)
		{
			string type = "other";
			if (info is RemoteQCARDataSetInfo)
				type = "dataset";
			else if (info is RemoteARObjectInfo_Video)
				type = "video";
			else if (info is RemoteARObjectInfo_3DModel)
				type = "3dmodel";
			else if (info is RemoteImageInfo)
				type = "image";
			return StatAPI + "DownloadInfo" + Param("type", type) + Param("id", info == null ? null : info.Id) + Param("url", url)
				+ Param("result", result.errorCode.ToString()) + Param("time", Seconds(result.downloadTime));
		}

		/// <summary>
		/// kind is a short category such as "Bug" or "Connect"; lat and lng are empty when unknown.
		/// </summary>
		public static string ComposeBugReportUrl(string appId, string sceneId, string kind, string message, string lat, string lng)
		{
			return "http://stat.contentserver.example/index.php?r=BugReportAPI/Report" + Param("appId", appId) + Param("sceneId", sceneId)
				+ Param("kind", kind) + Param("msg", message) + Param("lat", lat) + Param("lng", lng)
				+ Param("platform", UnityEngine.Application.platform.ToString()) + Param("ver", Version.Ver);
		}
	}
}
