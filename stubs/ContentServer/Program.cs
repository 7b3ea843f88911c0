// Stand-in for the content web service: command line (serve a content folder on a loopback port).
using System;
using System.Threading;

namespace ContentServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1 || !int.TryParse(args[0], out int port))
			{
				Console.Error.WriteLine("usage: ContentServer PORT [CONTENT_DIR]");
				return 2;
			}
			var service = new ContentService(args.Length > 1 ? args[1] : ContentService.SampleDir);
			port = service.Start(port);
			Console.WriteLine("Content server on 127.0.0.1:" + port + " serving " + service.ContentDir
				+ "; run the app with HTTP_PROXY=http://127.0.0.1:" + port + " (Ctrl+C stops)");
			var done = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
			done.Wait();
			service.Stop();
			return 0;
		}
	}
}
