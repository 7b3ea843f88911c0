// Stand-in for the content web service: a loopback HTTP server (the app reaches it as its HTTP proxy) that
// answers scene and resource queries (naive-bit encrypted), serves files, logs reports and stores uploads.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using EvlaVik;

namespace ContentServer
{
	// Layout of a content folder: scenes/APPID/SCENEID.json and resources/TYPE/ID.json hold plain JSON;
	// any other file is served by its URL path (e.g. /files/x.mp4 -> files/x.mp4); uploads go to files/uploads/.
	// A plain TcpListener, not HttpListener: HttpListener matches the Host of the proxy-style absolute URIs
	// against its prefixes and would only accept them when bound to every interface.
	public class ContentService
	{
		public static string SampleDir => typeof(ContentService).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
			.First(a => a.Key == "SampleContentDir").Value;

		public string ContentDir { get; }
		public int Port { get; private set; }
		readonly List<string> requests = new List<string>();
		TcpListener listener;

		public ContentService(string contentDir) { ContentDir = Path.GetFullPath(contentDir); }

		// Every request line received ("GET http://host/path?query"), oldest first.
		public string[] Requests { get { lock (requests) return requests.ToArray(); } }

		public int Start(int port = 0)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			_ = Accept(listener);
			return Port;
		}

		public void Stop() { listener?.Stop(); listener = null; }

		async Task Accept(TcpListener l)
		{
			while (true)
			{
				TcpClient client;
				try { client = await l.AcceptTcpClientAsync(); } catch { return; }
				new Thread(() => Serve(client)) { IsBackground = true }.Start(); // its own thread: reads block
			}
		}

		void Serve(TcpClient client)
		{
			using (client)
			using (var stream = new BufferedStream(client.GetStream()))
			{
				try
				{
					string[] line = ReadLine(stream).Split(' ');
					var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					for (string h; (h = ReadLine(stream)).Length > 0;)
					{
						int c = h.IndexOf(':');
						if (c > 0) headers[h.Substring(0, c).Trim()] = h.Substring(c + 1).Trim();
					}
					byte[] body = ReadBody(stream, headers);
					lock (requests) requests.Add(line[0] + " " + line[1]);
					var (status, type, data) = Handle(line[0], line[1], headers, body);
					Console.WriteLine("[ContentServer] " + line[0] + " " + line[1] + " -> " + status);
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found")
						+ "\r\nContent-Type: " + type + "\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(data, 0, data.Length);
					stream.Flush();
				}
				catch (Exception e) { Console.WriteLine("[ContentServer] request failed: " + e.Message); }
			}
		}

		static string ReadLine(Stream s)
		{
			var sb = new StringBuilder();
			for (int b; (b = s.ReadByte()) != '\n';)
			{
				if (b < 0) throw new EndOfStreamException();
				if (b != '\r') sb.Append((char)b);
			}
			return sb.ToString();
		}

		static byte[] ReadBody(Stream s, Dictionary<string, string> headers)
		{
			var ms = new MemoryStream();
			if (headers.TryGetValue("Transfer-Encoding", out string te) && te.Contains("chunked"))
			{
				for (int n; (n = Convert.ToInt32(ReadLine(s).Split(';')[0].Trim(), 16)) > 0; ReadLine(s)) Copy(s, ms, n);
				while (ReadLine(s).Length > 0) { }
			}
			else if (headers.TryGetValue("Content-Length", out string cl)) Copy(s, ms, long.Parse(cl));
			return ms.ToArray();
		}

		static void Copy(Stream s, Stream to, long n)
		{
			var buf = new byte[8192];
			for (int r; n > 0; n -= r)
			{
				if ((r = s.Read(buf, 0, (int)Math.Min(buf.Length, n))) <= 0) throw new EndOfStreamException();
				to.Write(buf, 0, r);
			}
		}

		(int, string, byte[]) Handle(string method, string target, Dictionary<string, string> headers, byte[] body)
		{
			// Proxy requests carry absolute URIs; plain paths come from direct requests. The host is ignored.
			Uri uri = new Uri(target.StartsWith("/") ? "http://localhost" + target : target);
			NameValueCollection q = HttpUtility.ParseQueryString(uri.Query);
			string route = q["r"];
			headers.TryGetValue("Content-Type", out string contentType);
			if (method == "POST" && contentType != null && contentType.StartsWith("multipart/form-data"))
				return Json(Upload(body, contentType));
			if (route == null)
				return ServeFile(Uri.UnescapeDataString(uri.AbsolutePath));
			if (route.Equals(SceneQueryRoute, StringComparison.OrdinalIgnoreCase))
				return Encrypted(Stored("scene", "scenes", q[SceneAppIdParam], q[SceneIdParam]));
			if (route.Equals(ResourceQueryRoute, StringComparison.OrdinalIgnoreCase))
				return Encrypted(Stored("resInfo", "resources", q[ResourceTypeParam], q[ResourceIdParam]));
			return Json("{\"errorCode\":\"0\"}");
		}

		// The answer to a scene or resource query: the stored JSON under KEY, or a non-zero errorCode.
		string Stored(string key, string folder, string group, string id)
		{
			string path = IsPlainName(group) && IsPlainName(id) ? Path.Combine(ContentDir, folder, group, id + ".json") : null;
			if (path == null || !File.Exists(path)) return "{\"errorCode\":\"1\",\"message\":\"no " + key + " stored\"}";
			return "{\"errorCode\":\"0\",\"" + key + "\":" + File.ReadAllText(path).Trim() + "}";
		}

		static bool IsPlainName(string s) =>
			!string.IsNullOrEmpty(s) && s != "." && s != ".." && s.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;

		static (int, string, byte[]) Json(string s) => (200, "application/json", Encoding.UTF8.GetBytes(s));

		static (int, string, byte[]) Encrypted(string s) =>
			(200, "application/octet-stream", DataCryptography.NaiveBitEncryptData(Encoding.UTF8.GetBytes(s), BundleCryptoConfig.Naive_Bit_Crypto_Key_Ver2_0_0));

		(int, string, byte[]) ServeFile(string path)
		{
			string full = Path.GetFullPath(Path.Combine(ContentDir, path.TrimStart('/')));
			if (!full.StartsWith(ContentDir + Path.DirectorySeparatorChar) || !File.Exists(full))
				return (404, "text/plain", Encoding.UTF8.GetBytes("not found"));
			return (200, "application/octet-stream", File.ReadAllBytes(full));
		}

		// BundleUploader's form: Model3dInfo[...] fields and the bundle file; the file goes to files/uploads/.
		string Upload(byte[] body, string contentType)
		{
			string boundary = Attr(contentType, "boundary");
			bool stored = false;
			foreach (var (name, file, data) in Multipart(body, boundary))
			{
				if (string.IsNullOrEmpty(file)) { Console.WriteLine("[ContentServer] upload field " + name + "=" + Encoding.UTF8.GetString(data)); continue; }
				string fileName = Path.GetFileName(file);
				string dir = Path.Combine(ContentDir, "files", "uploads");
				Directory.CreateDirectory(dir);
				File.WriteAllBytes(Path.Combine(dir, fileName), data);
				Console.WriteLine("[ContentServer] upload stored files/uploads/" + fileName + " (" + data.Length + " bytes)");
				stored = true;
			}
			return stored ? "{\"errorCode\":\"0\"}" : "{\"errorCode\":\"1\",\"message\":\"no file posted\"}";
		}

		static List<(string, string, byte[])> Multipart(byte[] body, string boundary)
		{
			var parts = new List<(string, string, byte[])>();
			if (string.IsNullOrEmpty(boundary)) return parts;
			ReadOnlySpan<byte> all = body, delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			int at = all.IndexOf(delimiter);
			while (at >= 0)
			{
				int start = at + delimiter.Length;
				if (start + 2 > all.Length || all.Slice(start, 2).SequenceEqual("--"u8)) break;
				start += 2;
				int next = all.Slice(start).IndexOf(delimiter);
				if (next < 0) break;
				next += start;
				ReadOnlySpan<byte> part = all.Slice(start, Math.Max(0, next - start - 2));
				int split = part.IndexOf("\r\n\r\n"u8);
				if (split >= 0)
				{
					string head = Encoding.UTF8.GetString(part.Slice(0, split));
					parts.Add((Attr(head, "name"), Attr(head, "filename"), part.Slice(split + 4).ToArray()));
				}
				at = next;
			}
			return parts;
		}

		static string Attr(string header, string key)
		{
			Match m = Regex.Match(header, @"[;\s]" + key + @"=(""([^""]*)""|[^;\r\n]*)", RegexOptions.IgnoreCase);
			return !m.Success ? null : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value.Trim();
		}

		// The query shapes of QCARExt.WebAPI; any other index.php route (the reports) is logged and answered ok.
		const string SceneQueryRoute = "SceneAPI/QueryScene", SceneAppIdParam = "appId", SceneIdParam = "sceneId";
		const string ResourceQueryRoute = "ResAPI/QueryRes", ResourceTypeParam = "type", ResourceIdParam = "id";
	}
}
