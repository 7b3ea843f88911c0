using System.Collections;
using UnityEngine;
using QCARExt;

/// <summary>
/// Builds an image target from what the camera sees, with the tracker's image target builder, and
/// hands it to ARSceneManager as a user-defined target.
/// </summary>
public class UserDefinedImageTargetBuilder : MonoBehaviour {

	private static UserDefinedImageTargetBuilder instance;

	public static UserDefinedImageTargetBuilder Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("UserDefinedImageTargetBuilder");
				instance = go.AddComponent<UserDefinedImageTargetBuilder>();
			}
			return instance;
		}
	}

	private ImageTargetBuilder Builder
	{
		get
		{
			ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
			return imageTracker == null ? null : imageTracker.ImageTargetBuilder;
		}
	}

	/// <summary>
	/// Scans until the camera frame is good enough, then builds the target named targetName with
	/// sceneSizeWidth as its width in scene units. A build already running is replaced.
	/// </summary>
	public void Build(string targetName, int sceneSizeWidth)
	{
		Stop();
		StartCoroutine(BuildWhenFrameIsGood(targetName, sceneSizeWidth));
	}

	private IEnumerator BuildWhenFrameIsGood(string targetName, int sceneSizeWidth)
	{
		ImageTargetBuilder builder = Builder;
		if (builder == null)
		{
			if (Config.EnableDebugError()) Debug.LogError("Cannot find ImageTracker to build " + targetName);
			yield break;
		}

		builder.StartScan();
		while (builder.GetFrameQuality() != ImageTargetBuilder.FrameQuality.FRAME_QUALITY_MEDIUM &&
		       builder.GetFrameQuality() != ImageTargetBuilder.FrameQuality.FRAME_QUALITY_HIGH)
		{
			yield return null;
		}

		if (!builder.Build(targetName, sceneSizeWidth))
		{
			if (Config.EnableDebugError()) Debug.LogError("Build user defined target failed: " + targetName);
			builder.StopScan();
			yield break;
		}

		// The source is made from the camera frame and may take some frames.
		while (builder.GetTrackableSource() == null)
		{
			yield return null;
		}

		GameObject go = new GameObject(targetName);
		ARSceneManager.Instance.CreateUserDefinedTrackable(builder.GetTrackableSource(), go, targetName);
		builder.StopScan();
		if (Config.EnableDebugLog()) Debug.Log("User defined target built: " + targetName);
	}

	/// <summary>
	/// Ends the scan and drops any build in progress.
	/// </summary>
	public void Stop()
	{
		StopAllCoroutines();
		ImageTargetBuilder builder = Builder;
		if (builder != null)
		{
			builder.StopScan();
		}
	}
}
