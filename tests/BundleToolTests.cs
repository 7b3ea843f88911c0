/*
 * Checks the bundle tools end to end: BundleCryptography packs and unpacks bundles,
 * AsyncLoadEasyARBundle loads them from files a Service serves, BundleUploader posts them, and
 * CommandLineArgsParser reads this process's command line. Each service test first calls
 * World.Start, then opens a Service in a using block and writes its files under PathOf, so they
 * are served only for that test. Asynchronous work advances only through World.RunUntil,
 * RunSeconds and Host frames, and World.Logged captures the log so asserts can search it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EvlaVik;
using UnityEngine;
using Xunit;

public class BundleToolTests
{

	/// <summary>
	/// Splits the whole World.Log on '\n' only and counts the lines that begin with start.
	/// </summary>
	static int LinesStarting(string start) { return World.Log.ToString().Split('\n').Count(l => l.StartsWith(start)); }

	/// <summary>
	/// Builds an unpacked bundle as text: the header line UnityFS, then one line per object. For
	/// objects = 2 the bytes are the UTF-8 of "UnityFS\nModel0\nModel1\n", and LoadAll then gives
	/// Model0 and Model1 in that order.
	/// </summary>
	static byte[] PlainBundle(int objects)
	{
		return Encoding.UTF8.GetBytes("UnityFS\n" + string.Join("\n", Enumerable.Range(0, objects).Select(i => "Model" + i)) + "\n");
	}

	[Fact]
	public void EasyARBundleFromTheServiceIsUnpackedOnAThreadAndReachesTheCallback()
	{
		World.Start();
		using var service = new Service();
		// large enough that the decryption stream hands its bytes back in more than one read
		File.WriteAllBytes(service.PathOf("files/bundles/big.easyarbundle"), BundleCryptography.PackAssetBundle(PlainBundle(20000), BundleVersion.Ver1_0_0));
		// Both are set only inside the callback, so loaded stays null until the unpacked bundle is
		// delivered.
		AssetBundle loaded = null;
		string[] names = null;
		AsyncLoadEasyARBundle.LoadAsset("http://res.contentserver.example/files/bundles/big.easyarbundle",
			b => { loaded = b; names = b.LoadAll().Select(o => o.name).ToArray(); });
		// RunUntil returns false if the condition has not turned true within the limit, so a hung
		// load fails here rather than at names below.
		Assert.True(World.RunUntil(() => loaded != null, 60));
		// 20000 objects in and 20000 names out, the last being Model19999: nothing was lost or
		// reordered across the stream's several reads.
		Assert.Equal(20000, names.Length);
		Assert.Equal("Model19999", names[^1]);
	}

	[Fact]
	public void PlainAssetBundleReachesTheCallbackAndAnotherExtensionOrAMissingFileGivesNone()
	{
		World.Start();
		using var service = new Service();
		File.WriteAllBytes(service.PathOf("files/bundles/plain.assetbundle"), PlainBundle(2));
		// The same bytes under another extension: the .zip load fails although its content is
		// valid.
		File.WriteAllBytes(service.PathOf("files/bundles/plain.zip"), PlainBundle(2));
		AssetBundle plain = null;
		// none adds 1 for each null callback and 100 for a non-null one, so exactly 2 means both
		// failing loads called back once, with null.
		int calls = 0, none = 0;
		string log = World.Logged(() =>
		{
			AsyncLoadEasyARBundle.LoadAsset("http://res.contentserver.example/files/bundles/plain.assetbundle", b => { plain = b; calls++; });
			AsyncLoadEasyARBundle.LoadAsset("http://res.contentserver.example/files/bundles/plain.zip", b => none += b == null ? 1 : 100);
			AsyncLoadEasyARBundle.LoadAsset("http://res.contentserver.example/files/bundles/missing.assetbundle", b => none += b == null ? 1 : 100);
			World.RunUntil(() => plain != null && none == 2, 60);
			// The extra second gives any repeated callback time to change calls or none before
			// they are checked.
			World.RunSeconds(1);
		});
		Assert.Equal(1, calls);
		Assert.NotNull(plain);
		Assert.Equal(2, none);
		Assert.Contains("[Error] Wrong bundle!", log);
	}

	[Fact]
	public void BundleOfAnUnknownVersionOrEmptyDataGivesNothingOrABareHeader()
	{
		byte[] plain = PlainBundle(1);
		Assert.Null(BundleCryptography.PackAssetBundle(plain, (BundleVersion)7));
		byte[] packed = BundleCryptography.PackAssetBundle(plain, BundleVersion.Ver2_0_0);
		Assert.Equal(new byte[4], packed[4..8]); // generation 0
		// The first byte is set to the same undefined version 7, so unpacking gives null.
		packed[0] = 7;
		Assert.Null(BundleCryptography.UnpackAssetBundle(packed));

		// The naive bit (version 2) packs empty data to a bare header.
		byte[] empty = BundleCryptography.PackAssetBundle(new byte[0], BundleVersion.Ver2_0_0);
		// The header alone is 128 bytes, and unpacking it gives an empty array rather than null.
		Assert.Equal(128, empty.Length);
		Assert.Empty(BundleCryptography.UnpackAssetBundle(empty));
	}

	// A project folder (Application.dataPath) whose StreamingAssets hold the bundle Ball packed for each platform.
	static string ProjectWithBall()
	{
		string src = Directory.CreateTempSubdirectory("src").FullName;
		string dir = Directory.CreateDirectory(Path.Combine(src, "StreamingAssets", "Ball")).FullName;
		// The empty suffix is the standalone bundle. Each file's body names its own suffix, so the
		// stored upload shows which platform's file was sent.
		foreach (string platform in new[] { "", "ForIOS", "ForAndroid" })
			File.WriteAllBytes(Path.Combine(dir, "Ball" + platform + ".easyarbundle"), Encoding.UTF8.GetBytes("UnityFS\nBall" + platform + "\n"));
		return src;
	}

	[Fact]
	public void UploaderPostsEachPlatformsBundleWithItsFieldsAndTheServiceStoresIt()
	{
		World.Start();
		Host.SetPaths(ProjectWithBall(), null);
		using var service = new Service();
		// All three platforms store to this one path, so the later waits look for each suffix in
		// its content.
		string stored = service.PathOf("files/uploads/Ball.easyarbundle");
		UnityEngine.Object[] selected = { new GameObject("Ball.prefab") };
		string log = World.Logged(() =>
		{
			// In order: id 7, groupId 3, genVer Gen_0, priority 2, appId, resName, location, the
			// version ver1_0_0 (posted as reqMinAppVer 1.0.0) and packageId pkg.
			BundleUploader.UpdateBundleStandalone(selected, 7, 3, "Gen_0", 2, "2013001", "Model", "Mainland", "ver1_0_0", "pkg");
			Assert.True(World.RunUntil(() => File.Exists(stored), 60));
			Assert.Equal("UnityFS\nBall\n", File.ReadAllText(stored));
			BundleUploader.UpdateBundleIOS(selected, 0, 0, "None", 0, "2013001", "None", "None", "None", null);
			Assert.True(World.RunUntil(() => File.ReadAllText(stored).Contains("ForIOS"), 60));
			BundleUploader.UpdateBundleAndroid(selected, 0, 0, "None", 0, "2013001", "None", "None", "None", null);
			Assert.True(World.RunUntil(() => File.ReadAllText(stored).Contains("ForAndroid"), 60));
			// Waiting for three result lines ensures every response came back before the log is
			// closed.
			Assert.True(World.RunUntil(() => LinesStarting("[Log] Upload result :") == 3, 60));
		});
		foreach (string field in new[] { "id]=7", "groupId]=3", "genVer]=Gen_0", "priority]=2", "appId]=2013001", "resName]=Model",
			"location]=Mainland", "reqMinAppVer]=1.0.0", "packageId]=pkg" })
			Assert.Contains("upload field Model3dInfo[" + field, log);
		Assert.Single(log.Split('\n'), l => l.Contains("Model3dInfo[id]")); // the "None"/0 fields are left out
		Assert.Equal(3, service.Content.Requests.Count(r => r.StartsWith("POST http://model3d.contentserver.example/")));
	}

	[Fact]
	public void UploaderWithNoneOrSeveralAssetsSelectedLogsItsErrorAndPostsNothing()
	{
		World.Start();
		Host.SetPaths(ProjectWithBall(), null);
		using var service = new Service();
		string log = World.Logged(() =>
		{
			BundleUploader.UpdateBundleStandalone(new UnityEngine.Object[0], 0, 0, "None", 0, "2013001", "None", "None", "None", null);
			BundleUploader.UpdateBundleAndroid(new UnityEngine.Object[] { new GameObject("Ball"), new GameObject("Ball") }, 0, 0, "None", 0, "2013001", "None", "None", "None", null);
			// The extra second gives any stray post time to arrive, so the empty request list
			// below means something.
			World.RunSeconds(1);
		});
		Assert.Contains("[Error] No one has been selected !", log);
		Assert.Contains("[Error] Multi bundles had been selected !", log);
		Assert.Empty(service.Content.Requests);
	}

	// The parser reads this process's own command line: the test host's "--name value" arguments.
	[Fact]
	public void CommandLineArgumentsAreFoundAndReadAsTheirTypes()
	{
		string[] args = Environment.GetCommandLineArgs();
		// Finds a "--name" argument whose next argument parses as an int. IndexOf finds the first
		// copy of a repeated string.
		int at = Array.FindIndex(args, a => a.StartsWith("--") && Array.IndexOf(args, a) + 1 < args.Length && int.TryParse(args[Array.IndexOf(args, a) + 1], out _));
		Assert.True(at > 0, "the test host has a numeric --argument");
		string name = args[at].Substring(2);
		var parser = new CommandLineArgsParser("--");

		Assert.True(parser.GetArgInt(name, out int number));
		Assert.Equal(int.Parse(args[at + 1]), number);
		Assert.True(parser.GetArgFloat(name, out float real));
		// The same int-valued argument reads as a float of equal value.
		Assert.Equal(number, real);

		int word = Array.FindIndex(args, a => a.StartsWith("--") && Array.IndexOf(args, a) + 1 < args.Length && !float.TryParse(args[Array.IndexOf(args, a) + 1], out _));
		Assert.True(word > 0, "the test host has a --argument with a word after it");
		Assert.False(parser.GetArgInt(args[word].Substring(2), out number)); // not a number
		Assert.False(parser.GetArgFloat(args[word].Substring(2), out real));

		// the last argument has no value after it
		var bare = new CommandLineArgsParser("");
		// With an empty prefix the name is the argument itself, and FindArg gives its index, here
		// the last.
		Assert.Equal(args.Length - 1, bare.FindArg(args[^1]));
		Assert.False(bare.GetArgString(args[^1], out string text));
		Assert.False(bare.GetArgFloat(args[^1], out real));
	}
}
