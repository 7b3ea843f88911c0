// The scene loading API (ARSceneLoader, from its prefab, with ARSceneManager and the caches) against the content
// service stand-in: both quick views, StartPostponedDownload, Stop; then the loader's answer rules, its fallback
// to the cached config, and the postponed download that the first find of a target starts.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EvlaVik;
using QCARExt;
using QCARExt.MiniJSON;
using UnityEngine;
using Xunit;

public class SceneLoaderTests
{
	static ARSceneLoader NewLoader()
	{
		ARSceneLoader loader = (UnityEngine.Object.Instantiate(Resources.Load("ARSceneLoader")) as GameObject).GetComponent<ARSceneLoader>();
		Host.RunFrame(); // its Start joins it to ARSceneManager
		return loader;
	}

	static GameObject Camera() { return UnityEngine.Object.Instantiate(Resources.Load("ARCamera")) as GameObject; }

	/// <summary>
	/// Substring match on any recorded URL, so a short part such as m70001 catches any request for
	/// that name.
	/// </summary>
	static bool Requested(Service service, string part) { return service.Content.Requests.Any(r => r.Contains(part)); }

	static GameObject Target(string name)
	{
		// Data-set targets are found by a name ending in sample70001- plus the target name;
		// FirstOrDefault gives null until one exists, which RunUntil polls for.
		return Host.AllObjects().FirstOrDefault(o => o.name.EndsWith("sample70001-" + name));
	}

	[Fact]
	public void QuickViewWithAUserDefinedTargetBuildsItFromTheCameraFrameAndAttachesItsVideo()
	{
		using Service service = new Service();
		World.Start();
		Camera();
		ARSceneLoader loader = NewLoader();
		// The load methods are coroutines and advance only while frames are stepped by
		// World.RunUntil.
		loader.StartCoroutine(loader.LoadForQuickViewWithUserDefinedImageTarget("2013001", "70001"));
		// Waits for both the user-defined target and the video player under it, since the player
		// is attached after the target is built.
		Assert.True(World.RunUntil(() => ARSceneManager.Instance.GetUserDefinedImageTarget("VideoTarget") != null
			&& ARSceneManager.Instance.GetUserDefinedImageTarget("VideoTarget").GetComponentInChildren<DynamicVideoPlaybackBehaviour>() != null));
		GameObject target = ARSceneManager.Instance.GetUserDefinedImageTarget("VideoTarget");
		Assert.True(target.GetComponent<TrackableStatusHelperBehaviour>().IsUserDefined);
		Assert.Equal(LocalFileManager.Instance.ComposeVideoFileFullPath("v70001"),
			target.GetComponentInChildren<DynamicVideoPlaybackBehaviour>().m_path);
		Assert.False(Requested(service, "sample70001.xml")); // no data set download for a user-defined target
		Assert.False(Requested(service, "m70001")); // the first target only

		// Unloading another data set leaves the user-defined target active.
		ARSceneLoader other = NewLoader();
		// A second loader loads the same scene normally, only so that there is a data set to
		// unload.
		other.StartCoroutine(other.Load("2013001", "70001"));
		Assert.True(World.RunUntil(() => Target("VideoTarget") != null));
		// Unloading sample70001 must leave the target built from the camera frame active.
		Assert.True(ARSceneManager.Instance.UnloadDataSet("sample70001"));
		Assert.True(target.activeSelf);
	}

	[Fact]
	public void QuickViewWithoutTrackingPreparesTheFirstDataSetOnlyAndStartPostponedDownloadFetchesItsVideo()
	{
		using Service service = new Service();
		// Scene 70004 gets a second data set, second70004, copied from the first, so the quick
		// view must choose the first one and skip the other.
		ARViewerTests.StoreScene(service, "70004", s =>
		{
			// The JSON round trip makes a deep copy, so renaming its dataSetInfo leaves the first
			// entry unchanged.
			IDictionary second = Json.Deserialize(Json.Serialize(((IList)s["dataSets"])[0])) as IDictionary;
			IDictionary info = (IDictionary)second["dataSetInfo"];
			info["id"] = "second70004";
			info["xmlUrl"] = "http://res.contentserver.example/files/datasets/second70004.xml";
			((IList)s["dataSets"]).Add(second);
		});
		World.Start();
		Camera();
		ARSceneLoader loader = NewLoader();
		QCARDataSetConfig ready = null;
		// The config handed over here is the one passed back to StartPostponedDownload later.
		loader.OnDataSetReady += (sender, args) => ready = args.DataSetConfig;
		loader.StartCoroutine(loader.LoadForQuickViewWithoutTracking("2013001", "70004"));
		Assert.True(World.RunUntil(() => Target("VideoTarget") != null));
		Assert.Equal("sample70001", ready.dataSetInfo.Id);
		// Half a second more gives any unwanted request time to appear before the checks.
		World.RunSeconds(0.5f);
		Assert.False(Requested(service, "second70004"));
		Assert.False(Requested(service, "v70001.mp4")); // postponed

		// Fetches VideoTarget's video only; the model bundle of the other target stays postponed.
		loader.StartPostponedDownload(ready, "VideoTarget");
		Assert.True(World.RunUntil(() => Target("VideoTarget").GetComponentInChildren<DynamicVideoPlaybackBehaviour>() != null));
		Assert.True(File.Exists(LocalFileManager.Instance.ComposeVideoFileFullPath("v70001")));
		Assert.False(Requested(service, "m70001")); // still postponed
	}

	[Fact]
	public void StopEndsALoadBeforeItsAnswerIsUsed()
	{
		using Service service = new Service();
		World.Start();
		ARSceneLoader loader = NewLoader();
		bool parsed = false;
		loader.OnSceneConfigParseFinish += (sender, args) => parsed = true;
		loader.StartCoroutine(loader.Load("2013001", "70001"));
		// Stop comes right after starting, before any frame runs: the scene query still goes out,
		// but its answer is never parsed or cached.
		loader.Stop();
		Assert.True(World.RunUntil(() => Requested(service, "QueryScene")));
		World.RunSeconds(1);
		Assert.False(parsed);
		Assert.False(Requested(service, "sample70001.xml"));
		Assert.Null(ARSceneConfig.Load("70001"));
	}

	// Answers every request with the given body, naive-bit encrypted as the service answers its queries.
	sealed class Answering : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system pick a free port, which is read back from LocalEndpoint once the
		/// listener has started.
		/// </summary>
		readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		/// <summary>
		/// The previous value is kept so that Dispose can put it back.
		/// </summary>
		readonly string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");

		public Answering(string body)
		{
			// Encrypted once here and sent unchanged on every connection.
			byte[] data = DataCryptography.NaiveBitEncryptData(Encoding.UTF8.GetBytes(body), BundleCryptoConfig.Naive_Bit_Crypto_Key_Ver2_0_0);
			listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient client;
					// AcceptTcpClientAsync throws once Dispose stops the listener, which ends the
					// loop.
					try { client = await listener.AcceptTcpClientAsync(); } catch { return; }
					using (client)
					{
						NetworkStream stream = client.GetStream();
						StreamReader reader = new StreamReader(stream, Encoding.ASCII);
						// Reads and discards request lines up to the blank line that ends the
						// headers; any request body is ignored.
						while (!string.IsNullOrEmpty(reader.ReadLine())) { }
						// Connection: close together with the using block ends each exchange after
						// a single answer.
						byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
						stream.Write(head, 0, head.Length);
						stream.Write(data, 0, data.Length);
					}
				}
			});
			// Set after Start, since the bound port is only known then.
			Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
		}

		public void Dispose()
		{
			listener.Stop();
			// Putting back a null removes the variable, as if it had never been set.
			Environment.SetEnvironmentVariable("HTTP_PROXY", proxy);
		}
	}

	/// <summary>
	/// Reads the sample file fresh on each call, so every change works on its own copy.
	/// </summary>
	static string Sample(Action<IDictionary> change)
	{
		IDictionary scene = Json.Deserialize(File.ReadAllText(Path.Combine(ContentServer.ContentService.SampleDir, "scenes", "2013001", "70001.json"))) as IDictionary;
		change(scene);
		return Json.Serialize(scene);
	}

	// A scene answer is used only with errorCode the string "0" and a scene that parses; otherwise the cached
	// config is used, and stays as it was.
	[Theory]
	[InlineData("{\"errorCode\":\"0\",\"scene\":SCENE}", true)]
	[InlineData("{\"errorCode\":\"1\",\"scene\":SCENE}", false)]
	[InlineData("{\"errorCode\":0,\"scene\":SCENE}", false)]
	[InlineData("{\"errorCode\":\"0\",\"scenes\":SCENE}", false)]
	[InlineData("{\"errorCode\":\"0\",\"scene\":NO_VERSION}", false)]
	[InlineData("{\"errorCode\":\"0\",\"scene\":BAD_TARGET}", false)]
	[InlineData("{\"errorCode\":\"0\",\"scene\":", false)]
	public void ASceneAnswerIsUsedAndCachedOnlyWhenGoodElseTheCachedConfigIsUsedAndKept(string answer, bool used)
	{
		World.Start();
		// The cached and remote configs differ only in VideoTarget's redirectUrl, which the last
		// assert reads to tell which one was saved.
		ARSceneConfig cached = ARSceneConfig.Parse(Json.Deserialize(Sample(s => TargetRedirect(s, "http://www.example.com/cached"))) as IDictionary);
		Assert.True(ARSceneConfig.Save(cached, "70001"));
		string remote = Sample(s => TargetRedirect(s, "http://www.example.com/remote"));
		// SCENE is replaced first; NO_VERSION and BAD_TARGET appear only in their own rows, and
		// the last row is cut off so that it can't parse.
		answer = answer.Replace("SCENE", remote)
			.Replace("NO_VERSION", Sample(s => s.Remove("version")))
			.Replace("BAD_TARGET", Sample(s => ARViewerTests.TargetIn(s, "VideoTarget")["type"] = "Hologram"));

		using (new Answering(answer))
		{
			ARSceneLoader loader = NewLoader();
			SceneConfigParseFinishArgs finish = null;
			loader.OnSceneConfigParseFinish += (sender, args) => finish = args;
			loader.StartCoroutine(loader.Load("2013001", "70001"));
			Assert.True(World.RunUntil(() => finish != null));
			Assert.True(finish.IsSuccess);
			// IsSuccess holds in every row, because a rejected answer falls back to the cache;
			// UseLocal tells the two cases apart.
			Assert.Equal(!used, finish.UseLocal);
		}
		string expected = used ? "http://www.example.com/remote" : "http://www.example.com/cached";
		Assert.Equal(expected, ((ARTargetConfigVideo)ARSceneConfig.Load("70001").GetDataSetConfig(0).GetTargetConfig("VideoTarget")).RedirectUrl);
	}

	static void TargetRedirect(IDictionary scene, string url) { ARViewerTests.TargetIn(scene, "VideoTarget")["redirectUrl"] = url; }

	[Fact]
	public void TheFirstFindOfATargetStartsItsPostponedDownloadAndLaterFindsDoNot()
	{
		using Service service = new Service();
		World.Start();
		Camera();
		ARSceneLoader loader = NewLoader();
		loader.StartCoroutine(loader.Load("2013001", "70001"));
		Assert.True(World.RunUntil(() => Target("ModelTarget") != null && Target("VideoTarget") != null));
		int firstFinds = 0;
		// Subscribes only once the targets exist, since the handler sits on the target object.
		Target("ModelTarget").GetComponent<LazyDownloadTrackableEventHandler>().OnTargetFirstFound += (sender, args) => firstFinds++;
		World.RunSeconds(0.5f);
		Assert.False(Requested(service, "m70001"));
		Assert.False(Requested(service, "v70001.mp4"));

		// Found, lost and found again: only the first find counts and starts the model bundle
		// download, while VideoTarget's video stays postponed.
		TrackerHost.SetTargetStatus("ModelTarget", true);
		Assert.True(World.RunUntil(() => Requested(service, "m70001.easyarbundle")));
		TrackerHost.SetTargetStatus("ModelTarget", false);
		TrackerHost.SetTargetStatus("ModelTarget", true);
		World.RunSeconds(0.5f);
		Assert.Equal(1, firstFinds);
		Assert.False(Requested(service, "v70001.mp4"));
	}
}
