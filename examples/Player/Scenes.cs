// The Player's scenes: what the editor would have saved in each scene file, built in code on the engine
// stand-in. Prefab references that a scene holds are inactive template objects, as the editor keeps them.
using System;
using System.IO;
using QCARExt;
using UnityEngine;

public static class Scenes
{
	public static void Build(string scene)
	{
		switch (scene)
		{
			case "ar": BuildAR(); break;
			case "sample": BuildSample(); break;
			case "basketball": BuildBasketball(); break;
			case "widgets": BuildWidgets(); break;
			default: throw new ArgumentException("unknown scene " + scene + " (ar, sample, basketball, widgets)");
		}
	}

	static GameObject Template(string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		foreach (Type t in components) go.AddComponent(t);
		go.SetActive(false);
		return go;
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		foreach (Type t in components) go.AddComponent(t);
		if (parent != null) go.transform.parent = parent.transform;
		return go;
	}

	public static void BuildAR()
	{
		GameObject ui = new GameObject("UIManager");
		PlayMakerFSM fsm = ui.AddComponent<PlayMakerFSM>();
		UIManager manager = ui.AddComponent<UIManager>();
		manager.fsm = fsm;
		manager.codeCheckEvent = "CodeCheck";
		manager.codeWrongEvent = "CodeWrong";
		manager.videoTimeOutEvent = "VideoTimeOut";
		manager.codeVideoErrorEvent = "VideoError";
		manager.backEvent = "Back";
		manager.SubmitEvent = "Submit";
		GameObject loading = Template("Loading", typeof(ARContentLoadingController));
		Child(loading, "Spinner", typeof(MeshRenderer), typeof(BoxCollider));
		manager.arContentLoaderPrefab = loading;
		manager.arEndShowPrefab = Template("EndShow", typeof(MeshRenderer));

		LanguageManager language = new GameObject("LanguageManager").AddComponent<LanguageManager>();
		language.word_ZH_Hans = Child(language.gameObject, "word_ZH_Hans");
		language.word_ZH_Hant = Child(language.gameObject, "word_ZH_Hant");
		language.word_EN = Child(language.gameObject, "word_EN");

		ARCameraRespawner respawner = new GameObject("ARCameraRespawner").AddComponent<ARCameraRespawner>();
		respawner.ARCameraPrefab = Resources.Load("ARCamera") as GameObject;
	}

	public static void BuildSample()
	{
		SampleSightPlus sample = new GameObject("SampleSightPlus").AddComponent<SampleSightPlus>();
		sample.ARCameraPrefab = Resources.Load("ARCamera") as GameObject;
		// The scene holds a live AR camera, which "Delete/ReCreate ARCamera" removes and brings back.
		UnityEngine.Object.Instantiate(sample.ARCameraPrefab).name = "ARCamera";
		sample.gameObject.AddComponent<SceneLoaderCalls>();
	}

	// The scene loading API as an app script calls it, on messages the Player sends to SampleSightPlus:
	// QuickView SCENEID | QuickViewWithoutTracking SCENEID | StartPostponedDownload TARGET | StopLoader.
	class SceneLoaderCalls : MonoBehaviour
	{
		ARSceneLoader loader;
		string sceneId;

		ARSceneLoader NewLoader(string id)
		{
			sceneId = id;
			loader = (Instantiate(Resources.Load("ARSceneLoader")) as GameObject).GetComponent<ARSceneLoader>();
			loader.name = "ARSceneLoader" + id;
			return loader;
		}

		void QuickView(string id) { StartCoroutine(NewLoader(id).LoadForQuickViewWithUserDefinedImageTarget(GetComponent<SampleSightPlus>().appId, id)); }
		void QuickViewWithoutTracking(string id) { StartCoroutine(NewLoader(id).LoadForQuickViewWithoutTracking(GetComponent<SampleSightPlus>().appId, id)); }
		void StartPostponedDownload(string target) { loader.StartPostponedDownload(ARSceneConfig.Load(sceneId).GetDataSetConfig(0), target); }
		void StopLoader() { loader.Stop(); Debug.Log("Player: " + loader.name + " stopped"); }
	}

	public static void BuildBasketball()
	{
		GameObject camera = Child(null, "Main Camera", typeof(Camera));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 1.5f, 0);

		BasketBallCtrl game = new GameObject("BasketBallCtrl").AddComponent<BasketBallCtrl>();
		game.timeUI = Digits<RealTimeUI>("TimeUI", 4, out Transform[][] time);
		game.timeUI.minute10 = time[0]; game.timeUI.minute1 = time[1]; game.timeUI.second10 = time[2]; game.timeUI.second1 = time[3];
		game.curScoreUI = Score("CurScoreUI");
		game.topScoreUI = Score("TopScoreUI");

		GameObject trigger = Child(null, "BasketTrigger", typeof(BoxCollider));
		trigger.transform.position = new Vector3(0, 3.05f, 7f);
		Child(null, "Wall", typeof(BoxCollider)).transform.position = new Vector3(0, 0, 10f);
		Child(null, "BasketStand", typeof(BoxCollider)).transform.position = new Vector3(0, 1.5f, 8f);
		Child(null, "reduce01:pTorus1Shape", typeof(BoxCollider)).transform.position = trigger.transform.position; // the rim

		GameObject screenBall = new GameObject("ScreenBall");
		ScreenBallCtrl control = screenBall.AddComponent<ScreenBallCtrl>();
		control.anim = screenBall.AddComponent<Animator>();
		GameObject ball = Template("Basketball", typeof(Rigidbody), typeof(BoxCollider), typeof(RealBallCtrl));
		ball.transform.parent = screenBall.transform;
		RealBallCtrl real = ball.GetComponent<RealBallCtrl>();
		real.m_BasketTrigger = trigger;
		real.shadow = Child(ball, "Shadow").transform;
		Child(real.shadow.gameObject, "ShadowQuad", typeof(MeshRenderer));
		real.ballAudio = Child(ball, "BallAudio", typeof(AudioSource), typeof(AutoDestroy)).transform;
		real.ballAudio.gameObject.SetActive(false);
		real.ballShort = new AudioClip("ballShort"); real.ballLong = new AudioClip("ballLong");
		real.ballInBasket = new AudioClip("ballInBasket"); real.basketShort = new AudioClip("basketShort");
		real.basketLong = new AudioClip("basketLong");
		control.ball = ball.transform;
	}

	static RealNumberUI Score(string name)
	{
		RealNumberUI ui = Digits<RealNumberUI>(name, 3, out Transform[][] digits);
		ui.number100 = digits[0]; ui.number10 = digits[1]; ui.number1 = digits[2];
		return ui;
	}

	// A digit display: one child a place, each holding the ten glyphs 0..9 of which one is shown.
	static T Digits<T>(string name, int places, out Transform[][] glyphs) where T : Component
	{
		GameObject go = new GameObject(name);
		go.AddComponent<PlayMakerFSM>();
		glyphs = new Transform[places][];
		for (int p = 0; p < places; p++)
		{
			GameObject place = Child(go, "place" + p);
			glyphs[p] = new Transform[10];
			for (int d = 0; d < 10; d++) glyphs[p][d] = Child(place, d.ToString(), typeof(MeshRenderer)).transform;
			for (int d = 1; d < 10; d++) glyphs[p][d].gameObject.SetActive(false); // saved showing 0
		}
		return go.AddComponent<T>();
	}

	public static void BuildWidgets()
	{
		// The proxies sit under an image target, as in the scenes they were made for: one the camera tracks (built
		// from the camera frame, out of view until `find ImageTarget`), with the status helper the scene loader adds.
		UnityEngine.Object.Instantiate(Resources.Load("ARCamera")).name = "ARCamera";
		ImageTracker tracker = TrackerManager.Instance.GetTracker<ImageTracker>();
		tracker.ImageTargetBuilder.Build("ImageTarget", 240f);
		DataSet targets = tracker.CreateDataSet();
		GameObject target = Child(null, "ImageTarget", typeof(TrackableStatusHelperBehaviour));
		targets.CreateTrackable(tracker.ImageTargetBuilder.GetTrackableSource(), target);
		tracker.ActivateDataSet(targets);
		TrackerHost.SetTargetStatus("ImageTarget", false);
		RemoteTextureProxyV1 texture = Child(target, "RemoteTexture", typeof(MeshRenderer)).AddComponent<RemoteTextureProxyV1>();
		texture.Mat = texture.renderer.material;
		texture.AndroidImageId = texture.IOSImageId = "5001";
		GameObject videoGo = new GameObject("RemoteVideo");
		videoGo.SetActive(false);
		videoGo.transform.parent = target.transform;
		RemoteVideoPlayerProxyV1 video = videoGo.AddComponent<RemoteVideoPlayerProxyV1>();
		video.lowResVideoId = video.highResVideoId = 6001;
		videoGo.SetActive(true);

		GameObject gif = new GameObject("Gif");
		gif.SetActive(false);
		gif.AddComponent<zneGifAnimation>();
		gif.AddComponent<GifAnimatorTextAssetLoaderV1>().gifAsset = Gif();
		gif.AddComponent<GifAnimatorMessageAdaptorV1>().fsm = gif.AddComponent<PlayMakerFSM>();
		gif.SetActive(true);

		// The generator's texture shows on a quad, as the editor wires it.
		QRTextureGenerator qr = Child(null, "QR", typeof(MeshRenderer)).AddComponent<QRTextureGenerator>();
		qr.tex = new Texture2D(256, 256);
		qr.renderer.material.mainTexture = qr.tex;

		// Tweens are saved disabled (an enabled one plays at once), fading from opaque to clear.
		GameObject panel = new GameObject("Panel");
		Fade(panel, 0);
		panel.AddComponent<UIPanelFadeTween>();
		GameObject tweened = new GameObject("Tweened");
		Fade(tweened, 1);
		Fade(tweened, 0);
		tweened.AddComponent<DoTweenerScript>();

		// The Return key clicks the button that hides the panel.
		GameObject button = new GameObject("ActivateButton");
		UIButtonActivate activate = button.AddComponent<UIButtonActivate>();
		activate.target = panel;
		activate.state = false;
		button.AddComponent<UIButtonKeyBinding>().keyCode = KeyCode.Return;

		GameObject popup = new GameObject("Language");
		popup.AddComponent<UIPopupList>();
		Localization localization = popup.AddComponent<Localization>();
		localization.languages = new[] { new TextAsset("English"), new TextAsset("Chinese") };
		popup.AddComponent<LanguageSelection>();
	}

	static void Fade(GameObject go, int group)
	{
		TweenAlpha tween = go.AddComponent<TweenAlpha>();
		tween.from = 1f; tween.to = 0f; tween.tweenGroup = group;
		tween.enabled = false;
	}

	static TextAsset Gif()
	{
		string path = Path.Combine(Application.dataPath, "..", "stubs", "ContentServer", "content", "sample.gif");
		return File.Exists(path) ? new TextAsset(Path.GetFileNameWithoutExtension(path), File.ReadAllBytes(path)) : null;
	}
}
