// Stand-in for UnityEngine.WWW: real HTTP (honouring http_proxy) and file:// reads, done in the background
// and yieldable from a coroutine.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = MakeClient();
		volatile bool done;
		byte[] data = new byte[0];
		public string url { get; private set; }
		public string error { get; private set; }

		static HttpClient MakeClient()
		{
			HttpClientHandler h = new HttpClientHandler();
			string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
			if (!string.IsNullOrEmpty(proxy)) { h.Proxy = new WebProxy(proxy); h.UseProxy = true; }
			return new HttpClient(h) { Timeout = TimeSpan.FromSeconds(30) };
		}

		public WWW(string url)
		{
			this.url = url;
			Task.Run(async () =>
			{
				try
				{
					if (url.StartsWith("file://")) data = File.ReadAllBytes(url.Substring(7));
					else if (!Host.Online) error = "Unable to resolve host";
					else
					{
						HttpResponseMessage r = await client.GetAsync(url);
						data = await r.Content.ReadAsByteArrayAsync();
						if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
					}
				}
				catch (Exception e) { error = e.Message; }
				done = true;
			});
		}

		public bool isDone { get { return done; } }
		public override bool keepWaiting { get { return !done; } }
		/// <summary>
		/// Jumps from 0 to 1, unlike Unity's progress, which rises as data arrives.
		/// </summary>
		public float progress { get { return done ? 1 : 0; } }
		public byte[] bytes { get { return data; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		/// <summary>An audio clip of the downloaded file; a WAV file's samples are read, other files give an empty clip.</summary>
		public AudioClip audioClip { get { return Wav.Read(data, Path.GetFileNameWithoutExtension(url)); } }
		public void Dispose() { }
	}

	internal static class Wav
	{
		internal static AudioClip Read(byte[] d, string name)
		{
			if (d.Length < 44 || d[0] != 'R' || d[8] != 'W') return AudioClip.Create(name, 0, 1, 44100, false);
			int channels = BitConverter.ToInt16(d, 22), rate = BitConverter.ToInt32(d, 24), bits = BitConverter.ToInt16(d, 34);
			int n = (d.Length - 44) / Math.Max(bits / 8, 1);
			AudioClip c = AudioClip.Create(name, n / Math.Max(channels, 1), channels, rate, false);
			for (int i = 0; i < n && bits == 16; i++) c.data[i] = BitConverter.ToInt16(d, 44 + i * 2) / 32768f;
			return c;
		}
	}
}
