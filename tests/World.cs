// Test helpers: a fresh engine world (the engine stand-in's state is static, so tests run one at a time),
// and the content service stand-in on a loopback port, reached as the HTTP proxy as the Player reaches it.
using System;
using System.IO;
using ContentServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
	public static readonly string Src = FindSrc();
	public static string Data;

	// Resets the world with an empty persistent data folder (or the one given, to see a previous run's files).
	public static void Start(string data = null)
	{
		Host.Reset();
		Host.Paced = false;
		Data = data ?? Directory.CreateTempSubdirectory("player-data").FullName;
		Host.SetPaths(Src, Data);
	}

	// Runs frames until the condition holds, for at most the given game seconds; returns the condition. Each frame
	// gives the service some milliseconds to answer, so an answer takes a few frames however busy the machine.
	public static bool RunUntil(Func<bool> condition, float seconds = 60, int sleep = 5)
	{
		for (float end = Time.time + seconds; !condition() && Time.time < end;)
		{
			Host.RunFrame();
			System.Threading.Thread.Sleep(sleep);
		}
		return condition();
	}

	// Standard output (the engine's Debug and the service's log) while Logged runs its action.
	public static StringWriter Log;

	public static string Logged(Action action)
	{
		TextWriter was = Console.Out;
		Console.SetOut(Log = new StringWriter());
		try { action(); }
		finally { Console.SetOut(was); }
		return Log.ToString();
	}

	public static void RunSeconds(float seconds) { RunUntil(() => false, seconds, 1); }

	static string FindSrc()
	{
		for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources"))) return Path.Combine(d.FullName, "src");
		throw new DirectoryNotFoundException("src");
	}
}

// The content service on a copy of its sample folder; the world's WWW requests reach it through HTTP_PROXY.
public sealed class Service : IDisposable
{
	public readonly ContentService Content;
	public readonly string Dir;

	public Service()
	{
		Dir = Directory.CreateTempSubdirectory("content").FullName;
		foreach (string f in Directory.GetFiles(ContentService.SampleDir, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(Dir, Path.GetRelativePath(ContentService.SampleDir, f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		Content = new ContentService(Dir);
		Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + Content.Start());
	}

	public string PathOf(string relative) { return Path.Combine(Dir, relative); }

	public void Dispose() { Content.Stop(); }
}
