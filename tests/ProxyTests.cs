/*
 * Exercises the remote texture and video proxies end to end. Each test resets the world with
 * World.Start, opens a Service whose Content.Requests records every URL the proxies ask for,
 * builds a proxy and steps frames with World.RunUntil or RunSeconds until the asynchronous load
 * settles. The texture tests check that an image is downloaded once into RemoteData/Images and
 * reused on a later run, and that an error code in the resource answer leaves the material empty.
 * The video tests check the player built under an image target, its Play, Pause, Stop and Restart
 * control, and the choice between the low and high resolution ids.
 */
using System;
using System.IO;
using System.Linq;
using QCARExt;
using UnityEngine;
using Xunit;

public class ProxyTests
{
	// A quad with a RemoteTextureProxyV1, as a scene holds it; it starts loading at its first frame.
	static Material TextureProxy(string imageId, string textureName = null)
	{
		GameObject quad = new GameObject("RemoteTexture");
		quad.AddComponent<MeshRenderer>();
		RemoteTextureProxyV1 proxy = quad.AddComponent<RemoteTextureProxyV1>();
		// The proxy is given the renderer's own material instance, so the returned material is the
		// one the loaded texture ends up on.
		proxy.Mat = quad.renderer.material;
		proxy.TextureName = textureName;
		// Both platform ids get the same value, so the test gives the same result whichever
		// platform branch the proxy takes.
		proxy.AndroidImageId = proxy.IOSImageId = imageId;
		return proxy.Mat;
	}

	// A RemoteVideoPlayerProxyV1 saved with its ids under the parent: they are set before it wakes.
	static RemoteVideoPlayerProxyV1 VideoProxy(GameObject parent, int low, int high)
	{
		GameObject go = new GameObject("RemoteVideo");
		// Deactivating first keeps the component's Awake from running inside AddComponent, so the
		// ids set below are already in place when it runs at SetActive(true).
		go.SetActive(false);
		if (parent != null) go.transform.parent = parent.transform;
		RemoteVideoPlayerProxyV1 proxy = go.AddComponent<RemoteVideoPlayerProxyV1>();
		proxy.lowResVideoId = low;
		proxy.highResVideoId = high;
		go.SetActive(true);
		return proxy;
	}

	[Fact]
	public void CachedImageIsNotDownloadedAgainAndFillsTheNamedTexture()
	{
		World.Start();
		using var service = new Service();
		Material first = TextureProxy("5001");
		Assert.True(World.RunUntil(() => first.mainTexture != null, 60));
		Assert.Equal(4, first.mainTexture.width); // files/images/5001.png is 4x4
		Assert.True(File.Exists(Path.Combine(World.Data, "RemoteData", "Images", "5001", "5001.png")));

		// The data directory is kept but the objects are fresh; the same Service instance keeps
		// its request log across both runs.
		World.Start(World.Data); // the next run finds the cached file
		Material mat = TextureProxy("5001", "_DetailTex");
		Assert.True(World.RunUntil(() => mat.GetTexture("_DetailTex") != null, 60));
		// With a texture name given, the image goes to that slot only and mainTexture stays unset.
		Assert.Null(mat.mainTexture);
		// There are two resource queries (one per run) but a single file download, so the second
		// run takes the image from the cache.
		Assert.Equal(2, service.Content.Requests.Count(r => r.Contains("QueryRes&type=image&id=5001")));
		Assert.Single(service.Content.Requests, r => r.EndsWith("/files/images/5001.png"));
	}

	[Fact]
	public void ResourceAnswerWithAnErrorCodeLeavesTextureAndVideoUnset()
	{
		World.Start();
		using var service = new Service();
		Material mat = null;
		RemoteVideoPlayerProxyV1 video = null;
		string log = World.Logged(() =>
		{
			mat = TextureProxy("9999");
			video = VideoProxy(null, 9998, 0);
			// Waits until both loaders have logged error code 1, then runs one more second so that
			// any late file download would show in the requests.
			World.RunUntil(() => World.Log.ToString().Split('\n').Count(l => l.Contains("something wrong: 1")) == 2, 60);
			World.RunSeconds(1);
		});
		Assert.Contains("[Error] SelfDownloadRemoteTextureLoader: something wrong: 1", log);
		Assert.Contains("[Error] SelfDownloadRemoteVideoPlayer: something wrong: 1", log);
		Assert.Null(mat.mainTexture);
		Assert.False(video.RemoteVideo.IsDownloaded());
		Assert.DoesNotContain(service.Content.Requests, r => r.Contains("/files/"));
	}

	[Fact]
	public void VideoProxySetsUpItsPlayerUnderTheImageTargetAndDrivesIt()
	{
		World.Start();
		using var service = new Service();
		UnityEngine.Object.Instantiate(Resources.Load("ARCamera"));
		ImageTracker tracker = TrackerManager.Instance.GetTracker<ImageTracker>();
		DataSet dataSet = tracker.CreateDataSet();
		// Loading and activating the sample data set creates the VideoTarget object that
		// GameObject.Find picks up below.
		Assert.True(dataSet.Load(service.PathOf("files/datasets/sample70001.xml"), QCARUnity.StorageType.STORAGE_ABSOLUTE));
		Assert.True(tracker.ActivateDataSet(dataSet));
		GameObject target = GameObject.Find("VideoTarget");
		target.AddComponent<TrackableStatusHelperBehaviour>(); // as ARSceneManager gives its targets

		RemoteVideoPlayerProxyV1 proxy = VideoProxy(target, 6001, 0);
		// The RemoteVideo child already exists right after the proxy wakes, before any frame runs.
		Assert.Same(proxy.transform, proxy.RemoteVideo.transform.parent);
		Assert.True(World.RunUntil(() => proxy.RemoteVideo.IsDownloaded(), 60));
		DynamicVideoPlaybackBehaviour video = proxy.GetComponentInChildren<DynamicVideoPlaybackBehaviour>();
		Assert.Equal(Path.Combine(World.Data, "RemoteData", "Videos", "6001", "6001.mp4"), video.m_path);
		Assert.NotNull(target.GetComponent<TrackableEventHandlerVideos>());

		// Marking the target as found is all that starts playback; no Play call comes before the
		// PLAYING check.
		TrackerHost.SetTargetStatus("VideoTarget", true);
		Assert.True(World.RunUntil(() => video.CurrentState == DynamicVideoPlayerHelper.MediaState.PLAYING)); // auto play
		World.RunSeconds(2);
		proxy.Pause();
		World.RunSeconds(1);
		Assert.Equal(DynamicVideoPlayerHelper.MediaState.PAUSED, video.CurrentState);
		float pausedAt = proxy.RemoteVideo.GetCurrentPosition();
		// After about 2 s of play, the paused position is expected to fall between 1.5 and 2.5 s.
		Assert.InRange(pausedAt, 1.5f, 2.5f);
		proxy.Play();
		World.RunSeconds(1);
		Assert.Equal(DynamicVideoPlayerHelper.MediaState.PLAYING, video.CurrentState);
		Assert.True(proxy.RemoteVideo.GetCurrentPosition() > pausedAt);
		proxy.Stop();
		World.RunSeconds(1);
		Assert.Equal(DynamicVideoPlayerHelper.MediaState.STOPPED, video.CurrentState);
		Assert.False(proxy.RemoteVideo.IsPlaying());
		// Restart plays from the beginning, so one second later the position is near 1 s rather
		// than carrying on from pausedAt.
		proxy.Restart();
		World.RunSeconds(1);
		Assert.Equal(DynamicVideoPlayerHelper.MediaState.PLAYING, video.CurrentState);
		Assert.InRange(proxy.RemoteVideo.GetCurrentPosition(), 0.5f, 1.5f);
	}

	[Theory]
	[InlineData(NetworkReachability.ReachableViaLocalAreaNetwork, 6001, 6002, "6002")]
	[InlineData(NetworkReachability.ReachableViaCarrierDataNetwork, 6001, 6002, "6001")]
	public void VideoIdIsTheHighOneOnALocalNetworkTheLowOneElse(NetworkReachability network, int low, int high, string chosen)
	{
		World.Start();
		using var service = new Service();
		// Only 6001 has a resource answer; a copy with the id changed gives 6002 one too, so
		// either choice can complete its download.
		File.WriteAllText(service.PathOf("resources/video/6002.json"), File.ReadAllText(service.PathOf("resources/video/6001.json")).Replace("\"6001\"", "\"6002\""));
		Host.Reachability = network;
		RemoteVideoPlayerProxyV1 proxy = VideoProxy(null, low, high);
		Assert.True(World.RunUntil(() => proxy.RemoteVideo.IsDownloaded(), 60));
		// Exactly one video query is made: the proxy picks one id by reachability and never asks
		// for the other.
		Assert.Single(service.Content.Requests, r => r.Contains("QueryRes&type=video"));
		// The trailing & keeps a longer id that starts with the chosen digits from matching.
		Assert.Contains(service.Content.Requests, r => r.Contains("QueryRes&type=video&id=" + chosen + "&"));
		Assert.True(File.Exists(Path.Combine(World.Data, "RemoteData", "Videos", chosen, chosen + ".mp4")));
	}
}
