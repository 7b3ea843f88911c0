// Job 4: content on image targets (videos, 3D models, the loading indicator), loaded by ARSceneLoader from the
// content service stand-in and driven by the tracker stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using EvlaVik;
using QCARExt;
using QCARExt.MiniJSON;
using UnityEngine;
using Vuforia;
using Xunit;
using State = DynamicVideoPlayerHelper.MediaState;

public class ContentTests
{
	// Loads scene 70001 (edited first) with an AR camera, as SampleSightPlus does.
	static void LoadScene(Service s, Action<IDictionary, IDictionary> edit = null)
	{
		string path = s.PathOf("scenes/2013001/70001.json");
		IDictionary scene = Json.Deserialize(File.ReadAllText(path)) as IDictionary;
		IDictionary targets = (IDictionary)((IDictionary)((IList)scene["dataSets"])[0])["targets"];
		edit?.Invoke((IDictionary)targets["VideoTarget"], (IDictionary)targets["ModelTarget"]);
		File.WriteAllText(path, Json.Serialize(scene));
		UnityEngine.Object.Instantiate(Resources.Load("ARCamera"));
		ARSceneLoader loader = (UnityEngine.Object.Instantiate(Resources.Load("ARSceneLoader")) as GameObject).GetComponent<ARSceneLoader>();
		// Load runs as a coroutine on the loader, so nothing is built until frames run.
		loader.StartCoroutine(loader.Load("2013001", "70001"));
	}

	/// <summary>
	/// Retries until the tracker reports that a target took the status, because the target may not
	/// exist yet while the scene loads. Losing a target ends the wait at once. One frame then lets
	/// the handlers react.
	/// </summary>
	static void Find(string target, bool found = true)
	{
		Assert.True(World.RunUntil(() => TrackerHost.SetTargetStatus(target, found) > 0 || !found, 60));
		Host.RunFrame();
	}

	static GameObject Target(string name) { return GameObject.Find("ARSceneManager/Augmented Image Target: sample70001-" + name); }

	/// <summary>
	/// Waits until a video behaviour exists and is PLAYING, then runs one more frame.
	/// </summary>
	static DynamicVideoPlaybackBehaviour PlayingVideo()
	{
		DynamicVideoPlaybackBehaviour video = null;
		Assert.True(World.RunUntil(() => (video = UnityEngine.Object.FindObjectOfType<DynamicVideoPlaybackBehaviour>()) != null && video.CurrentState == State.PLAYING, 60));
		Host.RunFrame();
		return video;
	}

	/// <summary>
	/// The loaded prefab is cloned as a child of the ModelTarget, named root(Clone).
	/// </summary>
	static Transform Model(string name = "root(Clone)")
	{
		Transform model = null;
		Assert.True(World.RunUntil(() => Target("ModelTarget") != null && (model = Target("ModelTarget").transform.Find(name)) != null, 60));
		return model;
	}

	/// <summary>
	/// Vectors match when the length of their difference is under 0.001.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual); }

	[Fact]
	public void VideoPlaysWhenFoundFadesPausesAndUnloadsWhenLostAndResumesWhereItStopped()
	{
		World.Start();
		using Service s = new Service();
		LoadScene(s);
		Find("VideoTarget");
		DynamicVideoPlaybackBehaviour video = PlayingVideo();
		Assert.True(Target("VideoTarget").GetComponent<TrackableStatusHelperBehaviour>().IsARContentActivated);
		// Sized from the video (640x360) at a tenth, mirrored; full volume next to the camera.
		Near(new Vector3(-0.1f, 0.1f, 0.1f * 360 / 640), video.transform.localScale);
		Assert.Equal(1f, video.VideoPlayer.Volume);
		Assert.True(video.renderer.enabled);
		// With the camera 1000 units away, the volume drops to 0.75.
		TrackerHost.SetCameraPose(new Vector3(0, 0, 1000), Quaternion.identity);
		Host.RunFrame();
		Assert.Equal(0.75f, video.VideoPlayer.Volume, 3);

		float lostAt = video.VideoPlayer.GetCurrentPosition();
		// Once lost, the video keeps playing hidden while its volume fades (0.2 to 0.3 after half
		// a second), then unloads to NOT_READY within a further second.
		Find("VideoTarget", false);
		World.RunSeconds(0.5f);
		Assert.False(video.renderer.enabled);
		Assert.Equal(State.PLAYING, video.CurrentState);
		Assert.InRange(video.VideoPlayer.Volume, 0.2f, 0.3f);
		Assert.True(World.RunUntil(() => video.CurrentState == State.NOT_READY, 1));
		World.RunSeconds(1);

		Find("VideoTarget");
		Assert.Equal(State.PLAYING, video.CurrentState);
		Assert.True(video.renderer.enabled);
		// It went on for about a second while fading, then stood still until found again.
		Assert.InRange(video.VideoPlayer.GetCurrentPosition(), lostAt + 1f, lostAt + 1.2f);
	}

	[Fact]
	public void VideoReplaysUpToItsLoopCountThenBroadcastsVideoEndForARedirect()
	{
		World.Start();
		using Service s = new Service();
		// This FSM records the events broadcast to it.
		PlayMakerFSM fsm = new GameObject("fsm").AddComponent<PlayMakerFSM>();
		LoadScene(s, (video, model) => { video["loop"] = "2"; video["redirectUrl"] = "http://example.org/end"; });
		Find("VideoTarget");
		DynamicVideoPlaybackBehaviour player = PlayingVideo();
		// One full Length plus a second: the first play has ended and the second is under way.
		World.RunSeconds(DynamicVideoPlayerHelper.Length + 1);
		Assert.Equal(State.PLAYING, player.CurrentState); // the second play
		Assert.DoesNotContain("VideoEnd", fsm.ReceivedEvents);
		Assert.True(World.RunUntil(() => fsm.ReceivedEvents.Contains("VideoEnd"), DynamicVideoPlayerHelper.Length));
		Assert.Equal(State.REACHED_END, player.CurrentState);
		// More frames must not broadcast VideoEnd a second time.
		Host.RunFrames(3);
		Assert.Single(fsm.ReceivedEvents, e => e == "VideoEnd"); // once an end
	}

	[Fact]
	public void VideoControlsPauseStopResumeSwitchAndTheUserDefinedSize()
	{
		World.Start();
		using Service s = new Service();
		LoadScene(s);
		Find("VideoTarget");
		DynamicVideoPlaybackBehaviour video = PlayingVideo();
		TrackableEventHandlerVideos handler = Target("VideoTarget").GetComponent<TrackableEventHandlerVideos>();
		World.RunSeconds(1);

		// Pausing hides the renderer and disables the collider while keeping the position.
		handler.PauseAndHideVideo();
		float at = video.VideoPlayer.GetCurrentPosition();
		World.RunSeconds(1);
		Assert.Equal(State.PAUSED, video.CurrentState);
		Assert.False(video.renderer.enabled);
		Assert.False(video.collider.enabled);
		handler.ResumeAndShowVideo();
		Assert.Equal(at, video.VideoPlayer.GetCurrentPosition(), 3);
		Assert.True(video.renderer.enabled);
		Host.RunFrame();
		Assert.Equal(State.PLAYING, video.CurrentState);

		handler.StopAndHideVideo();
		Host.RunFrame();
		Assert.Equal(State.STOPPED, video.CurrentState);
		// After a stop, resuming starts from 0.
		handler.ResumeAndShowVideo();
		Assert.Equal(0f, video.VideoPlayer.GetCurrentPosition());

		// On a user-defined target a type-1 transparent video (twice as tall) is sized again at half and turned;
		// a missing file does not load.
		Target("VideoTarget").GetComponent<TrackableStatusHelperBehaviour>().IsUserDefined = true;
		handler.Transparent = 1;
		string other = Path.Combine(World.Data, "other.mp4");
		File.WriteAllText(other, "video");
		handler.SwitchVideo(other);
		Assert.Equal(other, video.m_path);
		Host.RunFrames(2);
		Assert.Equal(State.PLAYING, video.CurrentState);
		// Worked: 0.1 halved gives 0.05 for x and y, and z is 0.05*360/640 doubled for the
		// twice-tall video, 0.05625.
		Near(new Vector3(-0.05f, 0.05f, 0.05f * 360 / 640 * 2), video.transform.localScale);
		Near(new Vector3(0, 270, 0), video.transform.localRotation.eulerAngles);
		// A path with no file leaves the player in ERROR after a frame.
		handler.SwitchVideo(Path.Combine(World.Data, "none.mp4"));
		Host.RunFrame();
		Assert.Equal(State.ERROR, video.CurrentState);
	}

	[Fact]
	public void ModelIsPlacedShownHiddenAndUnloadedFiveSecondsAfterLoss()
	{
		World.Start();
		using Service s = new Service();
		// Position, rotation and scale are lists of strings, and the loader sets the model's local
		// transform from them.
		LoadScene(s, (video, model) => { model["position"] = new List<object> { "0", "1", "0" }; model["rotation"] = new List<object> { "0", "90", "0" }; model["scale"] = new List<object> { "2", "2", "2" }; });
		Find("ModelTarget");
		Transform model = Model();
		Near(new Vector3(0, 1, 0), model.localPosition);
		Near(new Vector3(2, 2, 2), model.localScale);
		Near(new Vector3(0, 90, 0), model.localRotation.eulerAngles);
		// The added renderer shows when the handler hides or shows the model.
		Renderer look = model.gameObject.AddComponent<MeshRenderer>();
		TrackableStatusHelperBehaviour helper = Target("ModelTarget").GetComponent<TrackableStatusHelperBehaviour>();
		// Lost and found again at once, as tracking jitter does, while another target comes and goes: the model
		// stays shown and active, and its target the tracked one.
		TrackerHost.SetTargetStatus("VideoTarget", true);
		TrackerHost.SetTargetStatus("ModelTarget", false);
		TrackerHost.SetTargetStatus("ModelTarget", true);
		TrackerHost.SetTargetStatus("VideoTarget", false);
		Host.RunFrames(3);
		Assert.True(look.enabled && helper.IsARContentActivated);
		Assert.Same(Target("ModelTarget"), ARSceneManager.Instance.ImageTargetInTracking);

		Find("ModelTarget", false); // and found, then lost at once: it ends hidden and inactive
		Find("ModelTarget");
		Find("ModelTarget", false);
		Host.RunFrames(2);
		Assert.False(look.enabled || helper.IsARContentActivated);
		// The model still exists 4.5 s after loss and is gone by 5.5 s.
		World.RunSeconds(4.5f);
		// UnityEngine.Object overloads ==, so a destroyed model compares equal to null although
		// the reference is kept.
		Assert.True(model != null);
		World.RunSeconds(1);
		Assert.True(model == null);
		Assert.False(Target("ModelTarget").GetComponent<TrackableEventHandler3DModel>().IsInTracking()); // still lost

		Find("ModelTarget");
		Assert.True(Model() != null); // again, from the bundle kept in memory
		Assert.Equal(AssetBundleCacheStatus.LOADED, AssetBundleCacheManager.Instance.GetAssetBundleStatus(
			"file://" + LocalFileManager.Instance.ComposeModelFileFullPath("m70001", ".easyarbundle")));
	}

	[Fact]
	public void AModelLoadStillWaitingWhenItsTargetIsFoundAgainGivesOneModel()
	{
		World.Start();
		using Service s = new Service();
		LoadScene(s);
		Find("ModelTarget");
		Model();
		TrackableEventHandler3DModel handler = Target("ModelTarget").GetComponent<TrackableEventHandler3DModel>();
		handler.DismissARContent();
		Find("ModelTarget", false);
		// The bundle leaves memory and its file becomes a pipe, which gives the bytes only once they are written.
		AssetBundleCacheManager.Instance.assetBundlePool.Clear();
		string file = LocalFileManager.Instance.ComposeModelFileFullPath("m70001", ".easyarbundle");
		byte[] bytes = File.ReadAllBytes(file);
		File.Delete(file);
		// mkfifo puts a named pipe in place of the file, so a read blocks until a writer opens it.
		Process.Start("mkfifo", file).WaitForExit();

		Find("ModelTarget");
		Find("ModelTarget", false);
		// Six seconds passes the five-second unload while the earlier load is still blocked.
		World.RunSeconds(6); // unloaded while the load still waits
		Find("ModelTarget");
		// A background thread writes the bytes so the blocked read can finish. Join fails the test
		// if the pipe is not read within 10000 ms.
		System.Threading.Thread writer = new System.Threading.Thread(() => File.WriteAllBytes(file, bytes)) { IsBackground = true };
		writer.Start();
		Assert.True(writer.Join(10000)); // the load reads the pipe
		Model();
		World.RunSeconds(1);
		// Exactly one clone is under the target: the stale load added no second model.
		Assert.Single(Target("ModelTarget").transform.Cast<Transform>(), t => t.name == "root(Clone)");
	}

	// A trackable whose data set was destroyed without it stands first in the tracker; content still finds its own.
	[Fact]
	public void ContentFindsItsTargetPastATrackableWhoseDataSetIsGone()
	{
		World.Start();
		using Service s = new Service();
		string xml = Path.Combine(World.Data, "gone.xml");
		File.Copy(s.PathOf("files/datasets/sample70001.xml"), xml);
		File.Copy(s.PathOf("files/datasets/sample70001.dat"), Path.ChangeExtension(xml, ".dat"));
		ImageTracker tracker = TrackerManager.Instance.GetTracker<ImageTracker>();
		DataSet gone = tracker.CreateDataSet();
		// This copy of the sample data set is loaded, activated and deactivated, then destroyed
		// with false, so its trackables stay in the tracker ahead of the scene's own.
		Assert.True(gone.Load(xml, QCARUnity.StorageType.STORAGE_ABSOLUTE) && tracker.ActivateDataSet(gone) && tracker.DeactivateDataSet(gone));
		Assert.True(tracker.DestroyDataSet(gone, false));

		LoadScene(s);
		Find("VideoTarget");
		DynamicVideoPlaybackBehaviour video = PlayingVideo();
		// The video hangs under the scene's own VideoTarget, not under the leftover trackable.
		Assert.Same(Target("VideoTarget"), video.transform.parent.gameObject);
		Find("ModelTarget");
		Model();
	}

	[Fact]
	public void ModelStaysWithTargetLostDisplayWhileTheCameraTweensToTheFixedView()
	{
		World.Start();
		using Service s = new Service();
		// With targetLostDisplay 1 the model is neither hidden nor unloaded when its target is
		// lost.
		LoadScene(s, (video, model) => model["targetLostDisplay"] = "1");
		Find("ModelTarget");
		Transform model = Model();
		Renderer look = model.gameObject.AddComponent<MeshRenderer>();

		Find("ModelTarget", false);
		World.RunSeconds(6);
		Assert.True(model != null && look.enabled);
		Transform camera = UnityEngine.Object.FindObjectOfType<QCARBehaviour>().transform;
		// The fixed view is straight above the target, at twice its x scale, looking down at 90
		// degrees about x.
		Near(new Vector3(0, 2 * Target("ModelTarget").transform.localScale.x, 0), camera.position);
		Near(new Vector3(90, 0, 0), camera.rotation.eulerAngles);

		// Found again: the camera moves from the fixed view to the tracked pose over 0.5 s.
		TrackerHost.SetCameraPose(new Vector3(0, 0, -3), Quaternion.Euler(0, 30, 0));
		Find("ModelTarget");
		Assert.NotNull(camera.GetComponent<ARCameraTweenBehaviour>());
		Assert.True(model != null && look.enabled);
		Near(new Vector3(0, 2 * Target("ModelTarget").transform.localScale.x, 0), camera.position);
		// After 8 frames the camera is between the two poses, its z between -2.9 and -0.1 on the
		// way to -3.
		Host.RunFrames(8);
		Assert.InRange(camera.position.z, -2.9f, -0.1f);
		// By the end of the 0.5 s tween the camera holds the tracked pose.
		World.RunSeconds(0.5f);
		Near(new Vector3(0, 0, -3), camera.position);
		Near(new Vector3(0, 30, 0), camera.rotation.eulerAngles);
	}

	[Fact]
	public void ExtendedTrackingKeepsTheModelUntilDismissedAndAUserDefinedTargetGetsAQuarterSize()
	{
		World.Start();
		using Service s = new Service();
		// enableExtendedTracking 1 keeps the target EXTENDED_TRACKED after loss, so the model
		// outlives the five seconds. Scale 4 makes the quartering checked later visible.
		LoadScene(s, (video, model) => { model["enableExtendedTracking"] = "1"; model["scale"] = new List<object> { "4", "4", "4" }; });
		Find("ModelTarget");
		Transform model = Model();
		Find("ModelTarget", false);
		World.RunSeconds(6);
		Assert.Equal(TrackableBehaviour.Status.EXTENDED_TRACKED, Target("ModelTarget").GetComponent<TrackableBehaviour>().CurrentStatus);
		Assert.True(model != null);

		// Only an explicit dismiss removes the model here.
		Target("ModelTarget").GetComponent<TrackableEventHandler3DModel>().DismissARContent();
		Host.RunFrame();
		Assert.True(model == null);

		Target("ModelTarget").GetComponent<TrackableStatusHelperBehaviour>().IsUserDefined = true;
		Find("ModelTarget");
		model = Model();
		// On a user-defined target the scale is quartered, 4 to 1, and the model is turned to 270
		// about y.
		Near(new Vector3(1, 1, 1), model.localScale);
		Near(new Vector3(0, 270, 0), model.localRotation.eulerAngles);
	}

	[Fact]
	public void BundleCacheLoadsPlainAndEncryptedBundlesKeepsTwoAndDropsACorruptOne()
	{
		World.Start();
		string dir = Directory.CreateTempSubdirectory("bundles").FullName;
		string Bundle(string name, string text, bool packed = false)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			File.WriteAllBytes(Path.Combine(dir, name), packed ? BundleCryptography.PackAssetBundle(bytes, BundleVersion.Ver2_0_0) : bytes);
			return "file://" + Path.Combine(dir, name);
		}
		string plain = Bundle("a.assetbundle", "UnityFS\nfirst\nsecond\n"), packed = Bundle("b.easyarbundle", "UnityFS\nmesh\nroot\n", true);
		// corrupt has the .easyarbundle extension but is not packed, so unpacking it fails.
		string third = Bundle("c.assetbundle", "UnityFS\nroot\n"), corrupt = Bundle("d.easyarbundle", "UnityFS\nroot\n");
		AssetBundleCacheManager cache = AssetBundleCacheManager.Instance;
		var got = new Dictionary<string, List<AssetBundleCache>>();
		void Get(string path, string ext)
		{
			if (!got.ContainsKey(path)) got[path] = new List<AssetBundleCache>();
			cache.GetRootPrefabOfAssetBundle(path, ext, c => got[path].Add(c));
		}

		Get(plain, ".assetbundle");
		Assert.Equal(AssetBundleCacheStatus.IN_LOADING, cache.GetAssetBundleStatus(plain));
		// A second request for a bundle that is IN_LOADING waits for that load and gets the same
		// cache entry.
		Get(plain, ".assetbundle"); // waits for the first load
		Assert.True(World.RunUntil(() => got[plain].Count == 2));
		Assert.Same(got[plain][0], got[plain][1]);
		GameObject first = got[plain][0].RootPrefab;
		Assert.Equal("first", first.name); // no "root": the first object

		Get(packed, ".easyarbundle");
		Assert.True(World.RunUntil(() => got[packed].Count == 1));
		Assert.Equal("root", got[packed][0].RootPrefab.name);
		Get(third, ".assetbundle");
		Assert.True(World.RunUntil(() => got[third].Count == 1));
		// Two kept: the oldest went, with the objects loaded from it.
		Assert.Equal(AssetBundleCacheStatus.NOT_IN_CACHE, cache.GetAssetBundleStatus(plain));
		Assert.True(first == null);
		Assert.Equal(AssetBundleCacheStatus.LOADED, cache.GetAssetBundleStatus(packed));
		// The pool holds at most two bundles.
		Assert.Equal(2, cache.assetBundlePool.Count);

		Get(corrupt, ".easyarbundle");
		Assert.True(World.RunUntil(() => got[corrupt].Count == 1));
		// A failed load calls back with null, keeps nothing, and leaves third loaded.
		Assert.Null(got[corrupt][0]);
		Assert.Equal(AssetBundleCacheStatus.NOT_IN_CACHE, cache.GetAssetBundleStatus(corrupt));
		Assert.Equal(AssetBundleCacheStatus.LOADED, cache.GetAssetBundleStatus(third));

		// Three asked for at once: none still loading is dropped, so each reaches its callback.
		string[] quick = { Bundle("e.assetbundle", "UnityFS\nroot\n"), Bundle("f.assetbundle", "UnityFS\nroot\n"), Bundle("g.assetbundle", "UnityFS\nroot\n") };
		foreach (string path in quick) Get(path, ".assetbundle");
		Assert.True(World.RunUntil(() => quick.All(p => got[p].Count == 1), 10));
		Assert.All(quick, p => Assert.NotNull(got[p][0].Bundle));
	}

	[Fact]
	public void LoadingIndicatorShowsOnlyWhileItsTargetIsTracked()
	{
		World.Start();
		using Service s = new Service();
		LoadScene(s);
		GameObject target = null;
		// The target already exists under its Empty Image Target name before any content is on it.
		Assert.True(World.RunUntil(() => (target = GameObject.Find("ARSceneManager/Empty Image Target: sample70001-VideoTarget")) != null, 60));
		GameObject loading = new GameObject("loading");
		loading.transform.parent = target.transform;
		GameObject spinner = new GameObject("Spinner");
		spinner.transform.parent = loading.transform;
		Renderer look = spinner.AddComponent<MeshRenderer>();
		Collider touch = spinner.AddComponent<BoxCollider>();
		// The controller is added after its child's renderer and collider exist, and after one
		// frame both are off while the target is untracked.
		loading.AddComponent<ARContentLoadingController>();
		Host.RunFrame();
		Assert.False(look.enabled || touch.enabled);

		TrackerHost.SetTargetStatus("VideoTarget", true);
		Host.RunFrame();
		Assert.True(look.enabled && touch.enabled);
		TrackerHost.SetTargetStatus("VideoTarget", false);
		Host.RunFrame();
		Assert.False(look.enabled || touch.enabled);
	}
}
