// The language scripts, the QR texture, the GIF loader and its frame messages, the NGUI glue and the AR camera
// respawner, each on the objects its scene gives it.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ContentServer;
using QCARExt;
using UnityEngine;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using JavaLanguageManager = UnityEngine.JavaStandIns.LanguageManager;

public class WidgetTests
{
	// The Player's "widgets" scene; its remote proxies ask the content service stand-in, as the Player's do.
	static Service Widgets()
	{
		Service service = new Service();
		World.Start();
		Scenes.BuildWidgets();
		return service;
	}

	static string[] Shown(LanguageManager m)
	{
		// Names of the active word objects in the fixed order Hans, Hant, EN; for example, only
		// the simplified word shown gives { "word_ZH_Hans" }.
		return new[] { m.word_ZH_Hans, m.word_ZH_Hant, m.word_EN }.Where(w => w.activeSelf).Select(w => w.name).ToArray();
	}

	[Fact]
	public void TheMachinesLanguageShowsItsWordAndGivesUIManagerItsLocation()
	{
		// The UI culture is shared by the whole process, so it is restored in finally to leave
		// other tests unaffected.
		CultureInfo before = CultureInfo.CurrentUICulture;
		try
		{
			CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
			using Service service = new Service();
			World.Start();
			Scenes.BuildAR();
			Host.RunFrame();
			LanguageManager words = Object.FindObjectOfType<LanguageManager>();
			GameObject ui = GameObject.Find("UIManager");
			Assert.Equal(new[] { "word_ZH_Hans" }, Shown(words));
			// zh-CN is stored as Mainland, and the later scene query carries this as its location
			// parameter.
			Assert.Equal("Mainland", PlayerPrefs.GetString("language"));

			// UIManager is asked to load scene 70001, which makes the scene query whose URL is
			// checked below.
			ui.SendMessage("LoadData", "70001");
			Assert.True(World.RunUntil(() => service.Content.Requests.Any(r => r.Contains("QueryScene"))));
			Assert.Contains("location=Mainland", service.Content.Requests.First(r => r.Contains("QueryScene")));
		}
		finally { CultureInfo.CurrentUICulture = before; }
	}

	[Fact]
	public void WhenTheJavaSideFailsTheFallbackWordShowsAndABugIsReported()
	{
		using Service service = new Service();
		World.Start();
		// A static switch that makes the Java-side language lookup fail; it is reset in finally so
		// that later tests are not affected.
		JavaLanguageManager.Failing = true;
		try
		{
			Scenes.BuildAR();
			Host.RunFrame();
			LanguageManager words = Object.FindObjectOfType<LanguageManager>();
			// On failure the traditional word and TaiWan are used, and a request containing Bug is
			// sent to the service.
			Assert.Equal(new[] { "word_ZH_Hant" }, Shown(words));
			Assert.Equal("TaiWan", PlayerPrefs.GetString("language"));
			Assert.True(World.RunUntil(() => service.Content.Requests.Any(r => r.Contains("Bug"))));
		}
		finally { JavaLanguageManager.Failing = false; }
	}

	[Fact]
	public void LanguageSelectionListsLocalizationsLanguagesAndSwitchesOnAChange()
	{
		using Service service = Widgets();
		GameObject go = GameObject.Find("Language");
		UIPopupList popup = go.GetComponent<UIPopupList>();
		// A stale item checks that the list is rebuilt, not appended to.
		popup.items.Add("stale");
		// The null entry checks that missing assets are skipped: three entries give two items.
		go.GetComponent<Localization>().languages = new[] { new TextAsset("English"), null, new TextAsset("Chinese") };
		Host.RunFrame();
		Assert.Equal(new List<string> { "English", "Chinese" }, popup.items);
		// The first listed language becomes the selected value.
		Assert.Equal("English", popup.value);
		popup.value = "Chinese";
		Assert.Equal("Chinese", Localization.instance.currentLanguage);
	}

	[Fact]
	public void TheQRTextureDecodesBackToItsText()
	{
		using Service service = Widgets();
		QRTextureGenerator qr = Object.FindObjectOfType<QRTextureGenerator>();
		qr.GenTexture("http://example.com/scene?id=70001");

		// Read as the screen shows it (texture rows run bottom-up), with a white quiet zone around.
		Color32[] px = qr.tex.GetPixels32();
		// A 256 pixel texture with 16 pixels of padding on each side gives a 288 pixel square.
		const int size = 256, pad = 16, full = size + 2 * pad;
		byte[] gray = Enumerable.Repeat((byte)255, full * full).ToArray();
		for (int y = 0; y < size; y++)
			for (int x = 0; x < size; x++)
				gray[(y + pad) * full + x + pad] = px[(size - 1 - y) * size + x].g;
		var bitmap = new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(gray, full, full, RGBLuminanceSource.BitmapFormat.Gray8)));
		Result result = new QRCodeReader().decode(bitmap);
		Assert.NotNull(result);
		Assert.Equal("http://example.com/scene?id=70001", result.Text);
	}

	[Fact]
	public void TheGifLoadsAndEachNewFrameReachesTheFsmAndDestroyReleasesTheTextures()
	{
		using Service service = Widgets();
		Host.RunFrame();
		GameObject go = GameObject.Find("Gif");
		zneGifAnimation gif = go.GetComponent<zneGifAnimation>();
		PlayMakerFSM fsm = go.GetComponent<PlayMakerFSM>();
		zneGIF.Frame[] frames = gif.Clip._frames;
		Assert.Equal(3, frames.Length);
		Assert.All(frames, f => Assert.NotNull(f._texture));

		var seen = new List<int>();
		for (int i = 0; i < 12; i++)   // 0.1 s a frame
		{
			int events = fsm.ReceivedEvents.Count;
			Host.RunFrame();
			// The FSM's frame index is recorded only on frames where a new event arrived.
			if (fsm.ReceivedEvents.Count > events) seen.Add(fsm.FsmVariables.GetFsmInt("curGifFrameIdx").Value);
		}
		// The three-frame clip starts at index 0, so the changes run 1, 2, then wrap to 0 and 1.
		Assert.Equal(new[] { 1, 2, 0, 1 }, seen);
		Assert.All(fsm.ReceivedEvents, e => Assert.Equal("NewGifFrame", e));

		Object.Destroy(go);
		// Destroy takes effect at the end of a frame, so one frame runs before the textures are
		// checked.
		Host.RunFrame();
		Assert.All(frames, f => Assert.Null(f._texture));
	}

	// Records the button messages that reach its object.
	class PressRecorder : MonoBehaviour
	{
		/// <summary>
		/// Keeps messages in arrival order, so the asserts can check down, then up, then click.
		/// </summary>
		public readonly List<string> Got = new List<string>();
		void OnPress(bool down) { Got.Add(down ? "down" : "up"); }
		void OnClick() { Got.Add("click"); }
	}

	[Fact]
	public void AKeyPressesAndReleasesItsButtonWhichHidesItsTargetButNotWhileAnInputHasFocus()
	{
		using Service service = Widgets();
		GameObject panel = GameObject.Find("Panel");
		PressRecorder recorder = GameObject.Find("ActivateButton").AddComponent<PressRecorder>();
		try
		{
			// While an input has focus the key is ignored: no messages arrive and the panel stays
			// visible.
			UICamera.inputHasFocus = true;
			Host.PressKey(KeyCode.Return);
			Host.RunFrames(3);
			Assert.Empty(recorder.Got);
			Assert.True(panel.activeSelf);

			UICamera.inputHasFocus = false;
			// Holding the key gives only down; releasing it gives up and then click, and the click
			// hides Panel.
			Host.HoldKey(KeyCode.Return);
			Host.RunFrames(3);
			Assert.Equal(new[] { "down" }, recorder.Got);
			Assert.True(panel.activeSelf);
			Host.ReleaseKey(KeyCode.Return);
			Host.RunFrames(2);
			Assert.Equal(new[] { "down", "up", "click" }, recorder.Got);
			Assert.False(panel.activeSelf);
		}
		finally { UICamera.inputHasFocus = false; }
	}

	[Fact]
	public void ThePanelFadesOutInAndResetsAndTheTweenerPlaysGroupOneOnly()
	{
		using Service service = Widgets();
		GameObject panel = GameObject.Find("Panel");
		TweenAlpha alpha = panel.GetComponent<TweenAlpha>();
		UIPanelFadeTween fade = panel.GetComponent<UIPanelFadeTween>();
		fade.FadeOut();
		World.RunSeconds(0.5f);
		// 1.1 s in all, after which the fade must have reached 0.
		World.RunSeconds(0.6f);
		Assert.Equal(0f, alpha.value);
		fade.FadeIn();
		World.RunSeconds(0.2f);
		World.RunSeconds(0.9f);
		Assert.Equal(1f, alpha.value);
		fade.FadeOut();
		World.RunSeconds(0.5f);
		// Reset during a fade-out restores full alpha and disables the tween.
		fade.Reset();
		World.RunSeconds(0.5f);
		Assert.Equal(1f, alpha.value);
		Assert.False(alpha.enabled);

		GameObject tweened = GameObject.Find("Tweened");
		TweenAlpha[] fades = tweened.GetComponents<TweenAlpha>();
		// Two TweenAlpha components on one object, told apart by tweenGroup; Play must move group
		// 1 and leave group 0 at 1 and disabled.
		TweenAlpha one = fades.Single(t => t.tweenGroup == 1), other = fades.Single(t => t.tweenGroup == 0);
		tweened.GetComponent<DoTweenerScript>().Play();
		World.RunSeconds(1.1f);
		Assert.Equal(0f, one.value);
		Assert.Equal(1f, other.value);
		Assert.False(other.enabled);
	}

	[Fact]
	public void TheRespawnerMakesOneCameraAndItsDestroyClearsTargetsDataSetsAndCameras()
	{
		World.Start();
		Scenes.BuildAR();
		Host.RunFrame();   // the viewer makes the scene's camera
		ARCameraRespawner respawner = Object.FindObjectOfType<ARCameraRespawner>();
		respawner.RespawnARCamera();
		// Called twice, yet only one ARCamera exists afterwards, so a second respawn adds no extra
		// camera.
		respawner.RespawnARCamera();
		Host.RunFrames(2);
		Assert.Single(Host.AllObjects(), o => o.name == "ARCamera");
		Assert.NotNull(Object.FindObjectOfType<SetBGCameraLayerBehaviour>());

		// A user-defined target and a loaded data set give the destroy both kinds of target to
		// clear.
		UserDefinedImageTargetBuilder.Instance.Build("MyTarget", 320);
		Assert.True(World.RunUntil(() => ARSceneManager.Instance.GetUserDefinedImageTarget("MyTarget") != null, 5));
		ImageTracker tracker = TrackerManager.Instance.GetTracker<ImageTracker>();
		DataSet downloaded = tracker.CreateDataSet();
		Assert.True(downloaded.Load(Path.Combine(ContentService.SampleDir, "files", "datasets", "sample70001.xml"), QCARUnity.StorageType.STORAGE_ABSOLUTE));
		Assert.True(tracker.ActivateDataSet(downloaded));
		Host.RunFrame();
		Assert.NotEmpty(TrackerManager.Instance.GetStateManager().GetTrackableBehaviours());

		// Destroying the camera must also remove the data sets and every trackable behaviour from
		// the state manager.
		respawner.DestroyARCamera();
		Host.RunFrames(3);
		Assert.Null(GameObject.Find("ARCamera"));
		Assert.Null(Object.FindObjectOfType<SetBGCameraLayerBehaviour>());
		Assert.Empty(tracker.GetDataSets());
		Assert.Empty(TrackerManager.Instance.GetStateManager().GetTrackableBehaviours());

		// A respawn after a destroy makes exactly one new camera again.
		respawner.RespawnARCamera();
		Host.RunFrame();
		Assert.Single(Host.AllObjects(), o => o.name == "ARCamera");
	}
}
