// The AR viewer (UIManager) on the objects the Player's "ar" scene gives it, loading scenes from the content
// service stand-in: the load, the postponed video, the end show, the cache fallback, the download events, the keys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using QCARExt;
using QCARExt.MiniJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the viewer's UIManager through whole scenarios, driving it by sending LoadData with a scene
/// ID, by target finds from TrackerHost and by keys from Host. Time moves only through RunFrame,
/// RunSeconds and RunUntil, and each bounded wait is asserted. The tests check the event names its
/// fsm received, the children built under image targets, the requests the content service saw, and
/// the host's opened URLs and quit flag. StoreScene writes variants of the stored 70001 scene under
/// new IDs before the viewer asks for them. The cache test carries World.Data from a run with the
/// service into restarted runs without it.
/// </summary>
public class ARViewerTests
{
	// The UIManager of the Player's "ar" scene, after the scene's first frame.
	static UIManager Viewer()
	{
		Scenes.BuildAR();
		Host.RunFrame();
		return UnityEngine.Object.FindObjectOfType<UIManager>();
	}

	// Stores scene ID for the sample app in the service's content: the sample scene, changed by CHANGE.
	internal static void StoreScene(Service service, string id, Action<IDictionary> change)
	{
		// The copy always starts from 70001.json in the same scenes/2013001 folder and is written
		// beside it as ID.json, so it must be stored before LoadData asks for that ID.
		IDictionary scene = Json.Deserialize(File.ReadAllText(service.PathOf("scenes/2013001/70001.json"))) as IDictionary;
		change(scene);
		File.WriteAllText(service.PathOf("scenes/2013001/" + id + ".json"), Json.Serialize(scene));
	}

	internal static IDictionary TargetIn(IDictionary scene, string name)
	{
		// Takes the first data set in dataSets, then its targets map, and indexes that by NAME;
		// the casts throw if the JSON has another shape.
		return (IDictionary)((IDictionary)((IDictionary)((IList)scene["dataSets"])[0])["targets"])[name];
	}

	static Transform ImageTarget(string name)
	{
		// The suffix names the 70001 sample's targets, which StoreScene's copies keep, so this
		// also finds them for 70002 and 70003; it stays null until a load has built them, which
		// the RunUntil waits poll.
		GameObject go = Host.AllObjects().FirstOrDefault(o => o.name.EndsWith("sample70001-" + name));
		return go == null ? null : go.transform;
	}

	static List<string> Events(UIManager viewer) { return viewer.fsm.ReceivedEvents; }

	[Fact]
	public void LoadDataSetsUpTheTargetsAndTheFirstFindAttachesThePlayingVideoThenTheEndShow()
	{
		using Service service = new Service();
		// Scene 70002 is the sample with a redirectUrl on VideoTarget, which OpenRedirectUrl must
		// open at the end.
		StoreScene(service, "70002", s => TargetIn(s, "VideoTarget")["redirectUrl"] = "http://www.example.com/after");
		World.Start();
		Host.SetLocation(31.25f, 121.5f);
		UIManager viewer = Viewer();
		Assert.True(GameObject.Find("ARCamera").GetComponent<QCARBehaviour>().enabled);
		Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.CurrentFocusMode);
		Assert.True(World.RunUntil(() => PlayerPrefs.GetString(Config.LastLatitudePrefKey) == "31.25", 2));

		viewer.SendMessage("LoadData", "70002");
		Assert.True(World.RunUntil(() => ImageTarget("VideoTarget") != null));
		World.RunSeconds(0.5f);
		viewer.SendMessage("LoadData", "70002"); // again: the first loader's handlers stay on the caches
		Host.RunFrame();
		// The repeated load must again end with a VideoTarget, and the find below must still work
		// with both loaders' handlers.
		Assert.True(World.RunUntil(() => ImageTarget("VideoTarget") != null));
		Transform target = ImageTarget("VideoTarget");
		Assert.Contains("CodeCheck", Events(viewer));
		// Before any find the target holds only the loading placeholder, and half a second later
		// the video is still not requested.
		Assert.NotNull(target.Find("loading"));
		World.RunSeconds(0.5f);
		Assert.DoesNotContain(service.Content.Requests, r => r.Contains("v70001.mp4"));

		TrackerHost.SetTargetStatus("VideoTarget", true);
		string log = World.Logged(() => Assert.True(World.RunUntil(() => Events(viewer).Contains("ContentLoaded"))));
		// Exactly one log line may report the video download, so the two loads must not fetch it
		// twice.
		Assert.Single(log.Split('\n'), l => l.Contains("Download Video File success"));
		float readyAt = Time.time;
		DynamicVideoPlaybackBehaviour video = target.GetComponentInChildren<DynamicVideoPlaybackBehaviour>();
		Assert.Equal(LocalFileManager.Instance.ComposeVideoFileFullPath("v70001"), video.m_path);
		// The player's path is the one LocalFileManager composes for v70001, and that file must
		// already be on disk.
		Assert.True(File.Exists(video.m_path));
		Assert.True(World.RunUntil(() => video.CurrentState == DynamicVideoPlayerHelper.MediaState.PLAYING, 2));
		Assert.Null(target.Find("loading"));
		// Another target found and lost leaves this one's video playing and shown.
		TrackerHost.SetTargetStatus("ModelTarget", true);
		TrackerHost.SetTargetStatus("ModelTarget", false);
		Host.RunFrame();
		Assert.True(video.CurrentState == DynamicVideoPlayerHelper.MediaState.PLAYING && video.renderer.enabled);

		// Steps to exactly readyAt + 2.8 seconds, where endShow must not exist yet; RunUntil then
		// allows it until readyAt + 3.3.
		World.RunSeconds(readyAt + 2.8f - Time.time);
		Assert.Null(target.Find("endShow"));
		Assert.True(World.RunUntil(() => target.Find("endShow") != null, 0.5f));
		viewer.OpenRedirectUrl();
		Assert.Equal(new[] { "http://www.example.com/after" }, Host.OpenedUrls);
	}

	[Fact]
	public void EscapeGoesBackWhileTheCameraLivesAndQuitsOnceHideCameraRemovedIt()
	{
		World.Start();
		UIManager viewer = Viewer();
		Host.HoldKey(KeyCode.Escape);
		Host.RunFrames(3);
		Host.ReleaseKey(KeyCode.Escape);
		Assert.Single(Events(viewer), e => e == "Back"); // once a press, however long it is held
		Assert.False(Host.QuitRequested);

		viewer.SendMessage("LoadData", "70001"); // and hidden at once: the load ends with its loader
		viewer.HideCamera();
		Host.RunFrame();
		// One frame after HideCamera the ARCamera object is gone; a second later the cut-off load
		// has sent no CodeWrong and no SetBGCameraLayerBehaviour remains.
		Assert.Null(GameObject.Find("ARCamera"));
		World.RunSeconds(1);
		Assert.DoesNotContain("CodeWrong", Events(viewer));
		Assert.Null(UnityEngine.Object.FindObjectOfType<SetBGCameraLayerBehaviour>());
		viewer.ShowCamera();
		Host.RunFrame();
		Assert.True(GameObject.Find("ARCamera").GetComponent<QCARBehaviour>().enabled);
		Host.PressKey(KeyCode.Escape);
		Host.RunFrames(2);
		Assert.False(Host.QuitRequested);

		viewer.HideCamera();
		Host.RunFrame();
		// Only once HideCamera has removed the camera does Escape request a quit.
		Host.PressKey(KeyCode.Escape);
		Host.RunFrames(2);
		Assert.True(Host.QuitRequested);

		// A one-shot focus only where continuous autofocus was refused.
		viewer.ForceFocus();
		Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, CameraDevice.Instance.CurrentFocusMode);
		viewer.isAutoFocus = false;
		viewer.ForceFocus();
		Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO, CameraDevice.Instance.CurrentFocusMode);
	}

	[Fact]
	public void WithTheServiceDownTheCachedSceneIsShownAndWithoutACacheCodeWrongIsSent()
	{
		string data;
		// The using block disposes the service after the first run; data keeps what that run
		// stored, for the runs below without the service.
		using (Service service = new Service())
		{
			World.Start();
			UIManager first = Viewer();
			first.SendMessage("LoadData", "70001");
			TrackerHost.SetTargetStatus("VideoTarget", true);
			Assert.True(World.RunUntil(() => Events(first).Contains("ContentLoaded")));
			data = World.Data;
		}

		// Restarted on that data, the load is answered from the cache: CodeCheck and ContentLoaded
		// arrive, and no CodeWrong.
		World.Start(data);
		UIManager viewer = Viewer();
		viewer.SendMessage("LoadData", "70001");
		TrackerHost.SetTargetStatus("VideoTarget", true);
		Assert.True(World.RunUntil(() => Events(viewer).Contains("ContentLoaded")));
		Assert.Contains("CodeCheck", Events(viewer));
		Assert.DoesNotContain("CodeWrong", Events(viewer));

		// Started without data there is neither cache nor service, so the load must end in
		// CodeWrong and never reach CodeCheck.
		World.Start();
		viewer = Viewer();
		viewer.SendMessage("LoadData", "70001");
		Assert.True(World.RunUntil(() => Events(viewer).Contains("CodeWrong")));
		Assert.DoesNotContain("CodeCheck", Events(viewer));
	}

	[Fact]
	public void AVideoDownloadSlowerThanTheThresholdSendsVideoTimeOutAndAFailedOneCodeWrong()
	{
		using Service service = new Service();
		StoreScene(service, "70003", s =>
		{
			IDictionary res = (IDictionary)((IDictionary)TargetIn(s, "VideoTarget")["res"])["480p"];
			res["id"] = "v70003";
			res["url"] = "http://res.contentserver.example/files/videos/missing70003.mp4";
		});
		World.Start();
		UIManager viewer = Viewer();
		// The timeout is measured from here: with downloadSpeedTestTime 10, VideoTimeOut must be
		// absent at 9 seconds and present by 11.
		float loadedAt = Time.time;
		viewer.SendMessage("LoadData", "70001");
		Assert.True(World.RunUntil(() => ImageTarget("VideoTarget") != null));
		string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0); // takes the request and never answers
		silent.Start();
		try
		{
			// WWW reads HTTP_PROXY at each request and keeps one client per value, so the video
			// request made after the find goes to the silent listener.
			Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
			TrackerHost.SetTargetStatus("VideoTarget", true);
			World.RunSeconds(loadedAt + viewer.downloadSpeedTestTime - 1 - Time.time);
			Assert.DoesNotContain("VideoTimeOut", Events(viewer));
			Assert.True(World.RunUntil(() => Events(viewer).Contains("VideoTimeOut"), 2));
			Assert.DoesNotContain("ContentLoaded", Events(viewer));
		}
		finally
		{
			// The variable is process-wide, so it is restored even when an assertion fails.
			silent.Stop();
			Environment.SetEnvironmentVariable("HTTP_PROXY", proxy);
		}

		World.Start();
		viewer = Viewer();
		viewer.SendMessage("LoadData", "70003");
		Assert.True(World.RunUntil(() => ImageTarget("VideoTarget") != null));
		TrackerHost.SetTargetStatus("VideoTarget", true);
		// The failed download must end in CodeWrong after the file was requested, with no
		// ContentLoaded and the loading placeholder left in place.
		Assert.True(World.RunUntil(() => Events(viewer).Contains("CodeWrong")));
		Assert.Contains(service.Content.Requests, r => r.Contains("missing70003.mp4"));
		Assert.DoesNotContain("ContentLoaded", Events(viewer));
		Assert.NotNull(ImageTarget("VideoTarget").Find("loading"));
		// Later finds still reach the targets' other handlers: the model's postponed download starts.
		TrackerHost.SetTargetStatus("ModelTarget", true);
		Assert.True(World.RunUntil(() => service.Content.Requests.Any(r => r.Contains("m70001"))));
	}
}
