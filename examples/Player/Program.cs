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

public static class Program
{
	const string Help = "commands: run N | wait SECONDS | send OBJECT METHOD [ARG] | find TARGET | lose TARGET | click LABEL | type INDEX TEXT | key KEYCODE | swipe X1 Y1 X2 Y2 | list | gui | pack IN OUT [1|2] | upload ASSET standalone|ios|android | quit";

	public static int Main(string[] args)
	{
		CommandLineArgsParser parser = new CommandLineArgsParser("+");
		string scene, data, root;
		if (!parser.GetArgString("scene", out scene)) scene = "ar";
		if (!parser.GetArgString("data", out data)) data = Path.Combine(Path.GetTempPath(), "player-data");
		if (!parser.GetArgString("src", out root)) root = FindSrc();
		Host.Paced = !parser.GetArgBool("unpaced");
		Host.Reset();
		Host.SetPaths(Path.GetFullPath(root), Path.GetFullPath(data));
		Scenes.Build(scene);
		Debug.Log("Player: scene " + scene + " loaded. " + Help);

		var commands = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) commands.Add(l); commands.CompleteAdding(); }) { IsBackground = true }.Start();
		float resumeAt = 0;
		while (!Host.QuitRequested)
		{
			string line;
			if (Time.time >= resumeAt && commands.TryTake(out line))
			{
				try { resumeAt = Execute(line.Trim(), resumeAt); }
				catch (Exception e) { Debug.LogError("Player: " + e.Message); }
				continue;
			}
			if (commands.IsCompleted && Time.time >= resumeAt) break;
			Host.RunFrame();
		}
		return 0;
	}

	static string FindSrc()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources"))) return Path.Combine(d.FullName, "src");
		return "src";
	}

	static float Execute(string line, float resumeAt)
	{
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return resumeAt;
		switch (w[0])
		{
			case "run": Host.RunFrames(int.Parse(w[1])); break;
			case "wait": return Time.time + float.Parse(w[1], CultureInfo.InvariantCulture);
			case "send":
				GameObject go = GameObject.Find(w[1]);
				if (go == null) { Debug.LogError("Player: no object " + w[1]); break; }
				if (w.Length > 3) go.SendMessage(w[2], string.Join(" ", w.Skip(3))); else go.SendMessage(w[2]);
				break;
			case "find": TrackerHost.SetTargetStatus(w[1], true); break;
			case "lose": TrackerHost.SetTargetStatus(w[1], false); break;
			case "click": Host.ClickButton(string.Join(" ", w.Skip(1))); break;
			case "type": Host.TypeInto(int.Parse(w[1]), string.Join(" ", w.Skip(2))); break;
			case "key": Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
			case "swipe": Host.Swipe(new Vector2(P(w[1]), P(w[2])), new Vector2(P(w[3]), P(w[4]))); break;
			case "list": foreach (GameObject o in Host.AllObjects()) Console.WriteLine(PathOf(o.transform) + (o.activeInHierarchy ? "" : " (inactive)")); break;
			case "gui": foreach (var c in Host.GuiControls) Console.WriteLine(c); break;
			case "pack":
				BundleVersion version = w.Length > 3 && w[3] == "1" ? BundleVersion.Ver1_0_0 : BundleVersion.Ver2_0_0;
				File.WriteAllBytes(w[2], BundleCryptography.PackAssetBundle(File.ReadAllBytes(w[1]), version));
				Debug.Log("Player: packed " + w[1] + " into " + w[2]);
				break;
			case "upload":
				UnityEngine.Object[] assets = { new GameObject(w[1] + ".prefab") };
				if (w[2] == "ios") BundleUploader.UpdateBundleIOS(assets, 0, 0, "None", 0, "2013001", "None", "None", "None", null);
				else if (w[2] == "android") BundleUploader.UpdateBundleAndroid(assets, 0, 0, "None", 0, "2013001", "None", "None", "None", null);
				else BundleUploader.UpdateBundleStandalone(assets, 0, 0, "None", 0, "2013001", "None", "None", "None", null);
				break;
			case "quit": Host.QuitRequested = true; break;
			default: Console.WriteLine(Help); break;
		}
		return resumeAt;
	}

	static float P(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
}
