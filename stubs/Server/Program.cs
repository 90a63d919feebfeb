// The game server's stand-in: serves www/ over HTTP; a POST to X.html answers X.xml filtered by the form fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

public static class GameServer
{
	static string root;

	static int Main(string[] args)
	{
		int port = 80;
		string env = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		if (!string.IsNullOrEmpty(env)) port = int.Parse(env);
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--port") port = int.Parse(args[++i]);
			else if (args[i] == "--root") root = Path.GetFullPath(args[++i]);
		}
		if (Start(port, root) == null) { Console.Error.WriteLine("www folder not found; pass --root DIR"); return 1; }
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	/// <summary>Starts serving on a background thread (the tests call it too); null when no www folder is found.</summary>
	public static HttpListener Start(int port = 80, string wwwRoot = null)
	{
		root = wwwRoot ?? root ?? FindRoot();
		if (root == null) return null;
		var listener = new HttpListener();
		listener.Prefixes.Add("http://localhost:" + port + "/");
		listener.Start();
		Console.WriteLine("Serving " + root + " on http://localhost:" + port + "/");
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				Task.Run(() => Handle(context));
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	// The www folder beside Server.csproj, searched upwards from the current directory and from the binary.
	static string FindRoot()
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				if (File.Exists(Path.Combine(dir.FullName, "Server.csproj")) && Directory.Exists(Path.Combine(dir.FullName, "www")))
					return Path.Combine(dir.FullName, "www");
				string nested = Path.Combine(dir.FullName, "stubs", "Server", "www");
				if (Directory.Exists(nested)) return nested;
			}
		return null;
	}

	static void Handle(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		int status = 200;
		try
		{
			string relative = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
			string path = Path.GetFullPath(Path.Combine(root, relative));
			string script = path.EndsWith(".html") ? Path.ChangeExtension(path, ".xml") : null;
			byte[] body = null;
			if (!path.StartsWith(root)) status = 404;
			else if (script != null && request.HttpMethod == "POST" && Saves.Scripts.Contains(Path.GetFileName(path)))
			{
				body = Saves.Answer(Path.GetFileName(path), ReadForm(request), Path.Combine(Path.GetDirectoryName(root), "data"));
				if (body == null) status = 404;
			}
			else if (script != null && (request.HttpMethod == "POST" || !File.Exists(path)))
			{
				if (File.Exists(script))
					body = Filter(File.ReadAllText(script), request.HttpMethod == "POST" ? ReadForm(request) : new List<KeyValuePair<string, string>>());
				else status = 404;
			}
			else if (File.Exists(path))
				body = path.EndsWith(".xml") ? Filter(File.ReadAllText(path), new List<KeyValuePair<string, string>>()) : File.ReadAllBytes(path);
			else status = 404;

			response.StatusCode = status;
			if (body != null)
			{
				response.ContentType = path.EndsWith(".png") ? "image/png" : path.EndsWith(".unity3d") ? "application/octet-stream"
					: path.EndsWith(".gsdata") ? "text/plain" : "text/xml; charset=utf-8";
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
			}
		}
		catch (Exception e)
		{
			status = 500;
			Console.Error.WriteLine(e);
			try { response.StatusCode = status; } catch (InvalidOperationException) { }
		}
		Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " " + status);
		response.Close();
	}

	// The form fields of a WWWForm body: application/x-www-form-urlencoded or multipart/form-data.
	static List<KeyValuePair<string, string>> ReadForm(HttpListenerRequest request)
	{
		var fields = new List<KeyValuePair<string, string>>();
		string body;
		using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
		string type = request.ContentType ?? "";
		int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
		if (type.StartsWith("multipart/form-data") && b >= 0)
		{
			string boundary = "--" + type.Substring(b + 9).Trim('"', ' ');
			foreach (string part in body.Split(boundary))
			{
				int split = part.IndexOf("\r\n\r\n");
				if (split < 0) continue;
				string headers = part.Substring(0, split);
				int n = headers.IndexOf("name=\"");
				if (n < 0) continue;
				string name = headers.Substring(n + 6, headers.IndexOf('"', n + 6) - n - 6);
				string value = part.Substring(split + 4);
				if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
				fields.Add(new KeyValuePair<string, string>(name, value));
			}
		}
		else
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split('=', 2);
				fields.Add(new KeyValuePair<string, string>(Decode(kv[0]), kv.Length > 1 ? Decode(kv[1]) : ""));
			}
		return fields;
	}

	static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

	// Keeps the root's child elements that match every sent field they carry: an attribute or child element named
	// like the field (partIds and bundleIds compare with "id"); both sides are comma lists (parentheses dropped)
	// and match when they share a value. Within a kept entry, an element whose attribute is named like a field
	// (a maker's FullGun and its gunId) is kept the same way. The result is written compact, without declaration or BOM.
	static byte[] Filter(string xml, List<KeyValuePair<string, string>> fields)
	{
		var document = new XmlDocument();
		document.LoadXml(xml);
		foreach (XmlElement entry in document.DocumentElement.ChildNodes.OfType<XmlElement>().ToList())
		{
			if (!Matches(entry, fields, true))
				document.DocumentElement.RemoveChild(entry);
			else
				foreach (XmlElement item in entry.ChildNodes.OfType<XmlElement>().ToList())
					if (!Matches(item, fields, false))
						entry.RemoveChild(item);
		}
		var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false) };
		using var stream = new MemoryStream();
		using (var writer = XmlWriter.Create(stream, settings)) document.Save(writer);
		return stream.ToArray();
	}

	static bool Matches(XmlElement entry, List<KeyValuePair<string, string>> fields, bool topLevel)
	{
		foreach (var field in fields)
		{
			string key = topLevel && (field.Key == "partIds" || field.Key == "bundleIds") ? "id" : field.Key;
			string value = entry.HasAttribute(key) ? entry.GetAttribute(key) : topLevel ? entry[key]?.InnerText : null;
			if (value != null && !List(value).Intersect(List(field.Value)).Any())
				return false;
		}
		return true;
	}

	static IEnumerable<string> List(string value) =>
		value.Trim('(', ')', ' ').Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
