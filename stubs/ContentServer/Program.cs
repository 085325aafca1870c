// The content server stand-in: serves the API that ObdemexPaths names, and the files that its JSON names, from a data folder of sample packs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Obdemex.ContentServer
{
	/// <summary>
	/// Usage: dotnet run --project stubs/ContentServer -- PORT [DATA_FOLDER]. Port 0 takes a free port;
	/// "listening on PORT" is printed once the port is open, then one line per request.
	/// The app reaches http://obdemex.example through http_proxy=http://127.0.0.1:PORT, so requests
	/// come in proxy form ("GET http://obdemex.example/api/... HTTP/1.1") as well as origin form
	/// ("GET /api/..."); either way only the path and query count.
	///   /api/serverHappy             200, for the connectivity probe (SERVER_HAPPY_API)
	///   /api/v1/scene/actionPack     the pack list: a JSON array of DATA/packs/*.json (ALL_PACKS_API)
	///   /api/v1/scene                a JSON array of DATA/scenes/*.json (ALL_SCENES_API)
	///   /api/v1/scene/KEY            DATA/scenes/KEY.json (SINGLE_SCENE_API + key)
	///   any other path               the file at that path under DATA, e.g. /files/packs/1/thumbnail.png
	/// Nothing is cached: DATA is read again on every request. So a test can copy the data folder to
	/// a temporary folder, start the server on the copy, and delete packs/2.json there; from the next
	/// request on, the pack list no longer names pack 2.
	/// </summary>
	public static class Program
	{
		private static string dataFolder;

		public static void Main(string[] args)
		{
			dataFolder = Path.GetFullPath(args.Length > 1 ? args[1] : DefaultDataFolder());
			var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
			listener.Start();
			Console.WriteLine("listening on " + ((IPEndPoint)listener.LocalEndpoint).Port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Task.Run(() => Serve(client));
			}
		}

		/// <summary>
		/// The "data" folder beside ContentServer.csproj, found upwards from the build output.
		/// </summary>
		private static string DefaultDataFolder()
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				if (File.Exists(Path.Combine(dir.FullName, "ContentServer.csproj")))
				{
					return Path.Combine(dir.FullName, "data");
				}
			}
			return "data";
		}

		/// <summary>
		/// Reads the request line and headers (a GET has no body), answers, and closes.
		/// </summary>
		private static void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					var reader = new StreamReader(stream, Encoding.ASCII);
					string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
					while (!string.IsNullOrEmpty(reader.ReadLine()))
					{
					}
					if (request.Length != 3)
					{
						return;
					}
					Uri uri = new Uri(new Uri("http://obdemex.example"), request[1]);
					string path = Uri.UnescapeDataString(uri.AbsolutePath);
					bool get = request[0] == "GET" || request[0] == "HEAD";
					byte[] body = get ? Answer(path) : null;
					int status = body != null ? 200 : get ? 404 : 405;
					string type = status != 200 ? "text/plain" : path.EndsWith(".png") ? "image/png"
						: path.StartsWith("/api/") || path.EndsWith(".json") ? "application/json" : "application/octet-stream";
					string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Method Not Allowed";
					body = body ?? Encoding.ASCII.GetBytes(reason);
					string head = "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length
						+ "\r\nConnection: close\r\n\r\n";
					Console.WriteLine(request[0] + " " + path + " " + status + " " + body.Length + " bytes" + Account(uri.Query));
					stream.Write(Encoding.ASCII.GetBytes(head));
					stream.Write(request[0] == "HEAD" ? new byte[0] : body);
				}
				catch (Exception e)
				{
					Console.WriteLine("error: " + e.Message);
				}
			}
		}

		/// <summary>
		/// The body for a path, or null when there is nothing there (404).
		/// </summary>
		private static byte[] Answer(string path)
		{
			string text = path == "/api/serverHappy" ? "{\"happy\":true}"
				: path == "/api/v1/scene/actionPack" ? PackList().ToString()
				: path == "/api/v1/scene" ? new JArray(JsonFiles("scenes").Select(JObject.Parse)).ToString()
				: null;
			if (text != null)
			{
				return Encoding.UTF8.GetBytes(text);
			}
			string key = path.StartsWith("/api/v1/scene/") ? path.Substring("/api/v1/scene/".Length) : null;
			string file = key != null && !key.Contains('/') ? DataFile("scenes/" + key + ".json") : path.StartsWith("/api/") ? null : DataFile(path);
			return file != null ? File.ReadAllBytes(file) : null;
		}

		/// <summary>
		/// One entry per pack file, in file name order. EvdeliaJsonLoader reads the scene keys from
		/// "characters" and EvdeliaPack reads its holograms from "actionLists", so a pack file that
		/// gives only "actionLists" is sent with a copy of them under "characters" too.
		/// </summary>
		private static JArray PackList()
		{
			var packs = new JArray();
			foreach (string text in JsonFiles("packs"))
			{
				JObject pack = JObject.Parse(text);
				if (pack["characters"] == null)
				{
					pack["characters"] = pack["actionLists"]?.DeepClone() ?? new JArray();
				}
				packs.Add(pack);
			}
			return packs;
		}

		private static string[] JsonFiles(string folder)
		{
			string dir = Path.Combine(dataFolder, folder);
			if (!Directory.Exists(dir))
			{
				return new string[0];
			}
			return Directory.GetFiles(dir, "*.json").OrderBy(x => x, StringComparer.Ordinal).Select(File.ReadAllText).ToArray();
		}

		/// <summary>
		/// The full path of an existing file inside the data folder, or null.
		/// </summary>
		private static string DataFile(string relativePath)
		{
			string file = Path.GetFullPath(Path.Combine(dataFolder, relativePath.TrimStart('/')));
			return file.StartsWith(dataFolder + Path.DirectorySeparatorChar) && File.Exists(file) ? file : null;
		}

		/// <summary>
		/// " for EMAIL" from the id_token's payload (an unsigned JWT from the sign-in stand-in), for
		/// the log line only: every account gets the same packs.
		/// </summary>
		private static string Account(string query)
		{
			string token = HttpUtility.ParseQueryString(query).Get("id_token");
			if (string.IsNullOrEmpty(token))
			{
				return token == null ? string.Empty : " for no account";
			}
			try
			{
				string payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
				payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
				return " for " + JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["email"];
			}
			catch (Exception)
			{
				return " for an unreadable id_token";
			}
		}
	}
}
