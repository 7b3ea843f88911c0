using System.Collections;
using System.Globalization;
using UnityEngine;
using QCARExt;

/// <summary>
/// Sends problem reports to the web service through ReportAgent, with the last known position of
/// the device when there is one.
/// </summary>
public class BugReporter : MonoBehaviour {

	private static BugReporter instance;

	public static BugReporter Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("BugReporter");
				instance = go.AddComponent<BugReporter>();
			}
			return instance;
		}
	}

	/// <summary>
	/// Reads the position in the background; nothing is stored when location is off or unavailable.
	/// </summary>
	public void GetGPS()
	{
		StartCoroutine(ReadGPS());
	}

	private IEnumerator ReadGPS()
	{
		if (!Input.location.isEnabledByUser)
			yield break;

		Input.location.Start();
		// The service takes a while to get its first fix; give up after 20 seconds.
		for (int i = 0; i < 20 && Input.location.status == LocationServiceStatus.Initializing; i++)
		{
			yield return new WaitForSeconds(1);
		}

		if (Input.location.status == LocationServiceStatus.Running)
		{
			PlayerPrefs.SetString(Config.LastLatitudePrefKey, Input.location.lastData.latitude.ToString(CultureInfo.InvariantCulture));
			PlayerPrefs.SetString(Config.LastLongitudePrefKey, Input.location.lastData.longitude.ToString(CultureInfo.InvariantCulture));
		}
		Input.location.Stop();
	}

	/// <summary>
	/// kind names the kind of problem, such as "Bug" or "Connect".
	/// </summary>
	public void Report(string appId, string sceneId, string kind, string message)
	{
		string url = WebAPI.ComposeBugReportUrl(appId, sceneId, kind, message,
			PlayerPrefs.GetString(Config.LastLatitudePrefKey, string.Empty),
			PlayerPrefs.GetString(Config.LastLongitudePrefKey, string.Empty));
		ReportAgent.Instance.Enqueue(url);
	}
}
