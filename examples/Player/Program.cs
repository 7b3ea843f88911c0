// The Player: the host that plays Unity's part for the project's scripts. It reads its arguments with the
// project's own EvlaVik.CommandLineArgsParser, builds the named scene as the editor would have saved it, runs
// frames paced to real time and takes typed commands on standard input (see Help below).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using EvlaVik;
using QCARExt;
using UnityEngine;

/// <summary>
/// Holds every command the Player accepts and the helpers that read objects' state back out to
/// standard output.
/// </summary>
public static class Program
{
	/// <summary>
	/// Commands are split on spaces, so an argument written last, such as LABEL, TEXT or ARG, may
	/// contain spaces, while OBJECT is a single word except in content and move.
	/// </summary>
	const string Help = "commands: run N | wait SECONDS | send OBJECT METHOD [ARG] | find TARGET | lose TARGET | click LABEL | type INDEX TEXT | key KEYCODE | swipe X1 Y1 X2 Y2 | hit OBJECT COLLIDER | trigger OBJECT COLLIDER | move OBJECT X Y Z | pick POPUP ITEM | show OBJECT | content OBJECT | list | gui | save OBJECT FILE | pack IN OUT [1|2] | upload ASSET standalone|ios|android | load URL | quit";

	public static int Main(string[] args)
	{
		// Each option keeps a default when it is absent from the command line.
		CommandLineArgsParser parser = new CommandLineArgsParser("+");
		string scene, data, root;
		if (!parser.GetArgString("scene", out scene)) scene = "ar";
		if (!parser.GetArgString("data", out data)) data = Path.Combine(Path.GetTempPath(), "player-data");
		// Without a src option, the sources folder is looked for upward from the executable.
		if (!parser.GetArgString("src", out root)) root = FindSrc();
		Host.Paced = !parser.GetArgBool("unpaced");
		// The host is reset before paths are set and the scene is built, so nothing from a
		// previous state leaks into the new scene.
		Host.Reset();
		Host.SetPaths(Path.GetFullPath(root), Path.GetFullPath(data));
		Scenes.Build(scene);
		Host.RunFrame(); // the scene's first frame (Awake, Start) runs before any command, as in the engine
		Debug.Log("Player: scene " + scene + " loaded. " + Help);

		var commands = new BlockingCollection<string>();
		// The reader thread is a background thread, so it does not keep the process alive after
		// quit; CompleteAdding at end of input lets the loop below finish.
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) commands.Add(l); commands.CompleteAdding(); }) { IsBackground = true }.Start();
		// Game time before which no further command is taken; frames keep running meanwhile.
		float resumeAt = 0;
		while (!Host.QuitRequested)
		{
			string line;
			// After a command the loop continues without running a frame, so consecutive commands
			// act on the same frame.
			if (Time.time >= resumeAt && commands.TryTake(out line))
			{
				// A missing word, a bad number or an unknown object throws here; the error is
				// logged and the loop goes on.
				try { resumeAt = Execute(line.Trim(), resumeAt); }
				catch (Exception e) { Debug.LogError("Player: " + e.Message); }
				continue;
			}
			// When input has ended, a pending wait still runs its frames before the loop stops;
			// for example, a final "wait 2" gives two more seconds of play.
			if (commands.IsCompleted && Time.time >= resumeAt) break;
			Host.RunFrame();
		}
		return 0;
	}

	static string FindSrc()
	{
		// The first ancestor folder that holds src/Resources wins; if none does, the relative path
		// "src" is used.
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources"))) return Path.Combine(d.FullName, "src");
		return "src";
	}

	static float Execute(string line, float resumeAt)
	{
		// Empty entries are removed so that repeated spaces do not produce empty words.
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return resumeAt;
		switch (w[0])
		{
			case "run": Host.RunFrames(int.Parse(w[1])); break;
			// With Time.time at 3.5, "wait 2" returns 5.5, and Main takes no command until then.
			case "wait": return Time.time + float.Parse(w[1], CultureInfo.InvariantCulture);
			case "send":
				GameObject go = Find(w[1]);
				// Words after the method are rejoined, so "send Ball Say hi there" passes "hi
				// there" as one string argument.
				if (w.Length > 3) go.SendMessage(w[2], string.Join(" ", w.Skip(3))); else go.SendMessage(w[2]);
				break;
			case "content": ShowContent(Find(string.Join(" ", w.Skip(1)))); break;
			case "find": TrackerHost.SetTargetStatus(w[1], true); break;
			case "lose": TrackerHost.SetTargetStatus(w[1], false); break;
			case "click": Host.ClickButton(string.Join(" ", w.Skip(1))); break;
			case "type": Host.TypeInto(int.Parse(w[1]), string.Join(" ", w.Skip(2))); break;
			// The key name is parsed without regard to case, so "key space" and "key Space" both
			// work.
			case "key": Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
			case "swipe": Host.Swipe(new Vector2(P(w[1]), P(w[2])), new Vector2(P(w[3]), P(w[4]))); break;
			case "list": foreach (GameObject o in Host.AllObjects()) Console.WriteLine(PathOf(o.transform) + (o.activeInHierarchy ? "" : " (inactive)")); break;
			case "gui": foreach (var c in Host.GuiControls) Console.WriteLine(c); break;
			// If the object has no renderer, material or Texture2D, an ArgumentException is thrown
			// and Main logs it.
			case "save": Save(Find(w[1]).renderer?.material?.mainTexture as Texture2D ?? throw new ArgumentException(w[1] + " shows no texture"), w[2]); break;
			case "pack":
				// Only a literal "1" selects version 1; any other or missing fourth word packs as
				// version 2.
				BundleVersion version = w.Length > 3 && w[3] == "1" ? BundleVersion.Ver1_0_0 : BundleVersion.Ver2_0_0;
				File.WriteAllBytes(w[2], BundleCryptography.PackAssetBundle(File.ReadAllBytes(w[1]), version));
				Debug.Log("Player: packed " + w[1] + " into " + w[2]);
				break;
			case "upload":
				// A fresh GameObject named after the asset with ".prefab" appended stands as the
				// uploaded asset.
				UnityEngine.Object[] assets = { new GameObject(w[1] + ".prefab") };
				if (w[2] == "ios") BundleUploader.UpdateBundleIOS(assets, 0, 0, "None", 0, "2013001", "None", "None", "None", null);
				else if (w[2] == "android") BundleUploader.UpdateBundleAndroid(assets, 0, 0, "None", 0, "2013001", "None", "None", "None", null);
				else BundleUploader.UpdateBundleStandalone(assets, 0, 0, "None", 0, "2013001", "None", "None", "None", null);
				break;
			case "load": AsyncLoadEasyARBundle.LoadAsset(w[1], bundle => Debug.Log("Player: " + w[1] + (bundle == null ? " holds no bundle" : " holds " + string.Join(", ", bundle.LoadAll().Select(o => o.name))))); break;
			// No physics runs: the host plays a collision (or a trigger entered from above) on the newest object of that name.
			case "hit": Find(w[1]).SendMessage("OnCollisionEnter", new Collision(Find(w[2]).GetComponent<Collider>())); break;
			case "trigger":
				GameObject other = Find(w[2]), mover = Find(w[1]);
				// The mover is placed half a unit above the other object before the message is
				// sent, so the trigger looks entered from above.
				mover.transform.position = other.transform.position + Vector3.up * 0.5f;
				mover.SendMessage("OnTriggerEnter", other.GetComponent<Collider>());
				break;
			// The last three words are the coordinates and the words before them form the name;
			// "move Target A 1 2 3" moves "Target A" to (1, 2, 3).
			case "move": Find(string.Join(" ", w.Skip(1).Take(w.Length - 4))).transform.position = new Vector3(P(w[^3]), P(w[^2]), P(w[^1])); break;
			case "show": Show(Find(w[1])); break;
			// Setting value selects the popup's item; the item text may contain spaces.
			case "pick": Find(w[1]).GetComponent<UIPopupList>().value = string.Join(" ", w.Skip(2)); break;
			case "quit": Host.QuitRequested = true; break;
			default: Console.WriteLine(Help); break;
		}
		return resumeAt;
	}

	// The newest active object of that name (a clone, such as a shot ball), else one by path, else the first whose
	// name ends with it (target objects have spaces in their names).
	static GameObject Find(string name)
	{
		// The lookup tries three ways in order: the newest active exact match, then
		// GameObject.Find, then the first object whose name ends with the text. If all of these
		// fail, it throws.
		return Host.AllObjects().LastOrDefault(o => o.name == name && o.activeInHierarchy) ?? GameObject.Find(name)
			?? Host.AllObjects().FirstOrDefault(o => o.name.EndsWith(name)) ?? throw new ArgumentException("no object " + name);
	}

	// What content on a target shows: the pose, the renderers, a video's state and volume.
	static void ShowContent(GameObject go)
	{
		// Passing true includes inactive children, which are marked as such in the output.
		foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
		{
			Console.WriteLine(PathOf(t) + (t.gameObject.activeInHierarchy ? "" : " (inactive)") + " position " + t.position + " scale " + t.localScale
				+ " rotation " + t.localRotation.eulerAngles + string.Concat(t.GetComponents<Renderer>().Select(r => " renderer " + (r.enabled ? "on" : "off"))));
			DynamicVideoPlaybackBehaviour v = t.GetComponent<DynamicVideoPlaybackBehaviour>();
			if (v != null) Console.WriteLine("  video " + v.m_path + " " + v.VideoPlayer.GetStatus() + " at " + v.VideoPlayer.GetCurrentPosition().ToString("0.0") + "s volume " + v.VideoPlayer.Volume.ToString("0.00"));
		}
	}

	/// <summary>
	/// The invariant culture makes "0.5" parse the same under any system locale.
	/// </summary>
	static float P(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }


	// An object's state for the host's eye: place, motion, sound, animator triggers and shown digits.
	static void Show(GameObject go)
	{
		string s = PathOf(go.transform) + (go.activeInHierarchy ? "" : " (inactive)") + " at " + go.transform.position;
		if (go.rigidbody != null) s += " velocity " + go.rigidbody.velocity;
		if (go.audio != null) s += " clip " + (go.audio.clip != null ? go.audio.clip.name : "none") + " volume " + go.audio.volume + (go.audio.isPlaying ? " playing" : "");
		Animator anim = go.GetComponent<Animator>();
		if (anim != null) s += " Shoot " + anim.GetBool("Shoot");
		foreach (TweenAlpha t in go.GetComponents<TweenAlpha>()) s += " alpha(group " + t.tweenGroup + ") " + t.value + (t.enabled ? " playing" : "");
		UIPopupList popup = go.GetComponent<UIPopupList>();
		if (popup != null) s += " items " + string.Join(",", popup.items) + " value " + popup.value + " language " + Localization.instance?.currentLanguage;
		// A child with exactly ten children counts as a digit place, and the names of its active
		// children are joined. For example, a place whose only active child is "7" contributes
		// "7".
		string shown = string.Concat(go.transform.Cast<Transform>().Where(place => place.childCount == 10).Select(place => string.Concat(place.Cast<Transform>().Where(g => g.gameObject.activeSelf).Select(g => g.name))));
		if (shown.Length > 0) s += " shows " + shown;
		Console.WriteLine(s);
	}

	// A texture as a PNG file.
	static void Save(Texture2D tex, string file)
	{
		File.WriteAllBytes(file, tex.EncodeToPNG());
		Debug.Log("Player: saved " + tex.width + "x" + tex.height + " into " + file);
	}

	/// <summary>
	/// The path is built recursively from the root down, for example "Root/Child/Leaf".
	/// </summary>
	static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
}
