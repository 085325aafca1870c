// Stand-in for the maker's plugin class com.cydafen.androidutils.services.DownloadAndSaveService: real HTTP downloads in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace AndroidDevice
{
	/// <summary>
	/// A url starts a download of it to localPath, listed with DownloadReceiver from 0 up; the file
	/// appears at localPath whole, and only then is it listed at 100. A failed download is listed at
	/// 100 with no new file, so the app's size check fails it. While the device is offline a
	/// download waits. "!" drops a finished entry; "" cancels the download and drops its entry.
	/// </summary>
	[JavaClass("com.cydafen.androidutils.services.DownloadAndSaveService")]
	public static class DownloadAndSaveService
	{
		class Job { public string url, localPath; public readonly CancellationTokenSource cancel = new CancellationTokenSource(); }

		static readonly Dictionary<string, Job> jobs = new Dictionary<string, Job>();

		static readonly HttpClient client = MakeClient();

		static HttpClient MakeClient()
		{
			HttpClientHandler h = new HttpClientHandler();
			string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
			if (!string.IsNullOrEmpty(proxy)) { h.Proxy = new WebProxy(proxy); h.UseProxy = true; }
			return new HttpClient(h) { Timeout = TimeSpan.FromMinutes(5) };
		}

		public static void execute(Activity activity, string url, string localPath)
		{
			var d = DownloadReceiver.downloads;
			lock (d)
			{
				Job job;
				jobs.TryGetValue(localPath, out job);
				if (url == "!")
				{
					if (job != null && d.ContainsKey(localPath) && d[localPath] >= 100) { jobs.Remove(localPath); d.Remove(localPath); }
				}
				else if (url == string.Empty)
				{
					if (job != null) { job.cancel.Cancel(); jobs.Remove(localPath); }
					if (d.Remove(localPath)) Console.WriteLine("[device] download cancelled: " + localPath);
				}
				else if (job == null || !d.ContainsKey(localPath) || d[localPath] >= 100)
				{
					if (job != null) job.cancel.Cancel();
					job = new Job { url = url, localPath = localPath };
					jobs[localPath] = job;
					d[localPath] = 0;
					Console.WriteLine("[device] download started: " + url);
					Task.Run(() => Download(job));
				}
			}
		}

		static async Task Download(Job job)
		{
			string part = Path.Combine(Host.Folder("downloads"), Guid.NewGuid().ToString("N") + ".part");
			bool ok = false;
			try
			{
				while (!Host.Online) await Task.Delay(200, job.cancel.Token);
				using (HttpResponseMessage response = await client.GetAsync(job.url, HttpCompletionOption.ResponseHeadersRead, job.cancel.Token))
				{
					response.EnsureSuccessStatusCode();
					long total = response.Content.Headers.ContentLength ?? -1, done = 0;
					using (Stream from = await response.Content.ReadAsStreamAsync(job.cancel.Token))
					using (FileStream to = File.Create(part))
					{
						byte[] buffer = new byte[65536];
						for (int n; (n = await from.ReadAsync(buffer, 0, buffer.Length, job.cancel.Token)) > 0; )
						{
							to.Write(buffer, 0, n);
							done += n;
							if (total > 0) Progress(job, Math.Min(99.9, done * 100.0 / total));
						}
					}
				}
				ok = true;
			}
			catch (OperationCanceledException) when (job.cancel.IsCancellationRequested) { }
			catch (Exception e) { Console.WriteLine("[device] download failed: " + job.url + ": " + e.Message); }
			lock (DownloadReceiver.downloads)
			{
				if (ok && !job.cancel.IsCancellationRequested)
				{
					try
					{
						Directory.CreateDirectory(Path.GetDirectoryName(job.localPath));
						File.Move(part, job.localPath, true);
						Console.WriteLine("[device] download finished: " + job.localPath);
					}
					catch (Exception e) { Console.WriteLine("[device] download failed: " + job.localPath + ": " + e.Message); }
				}
				Progress(job, 100);
			}
			File.Delete(part);
		}

		static void Progress(Job job, double percent)
		{
			lock (DownloadReceiver.downloads)
			{
				Job current;
				if (jobs.TryGetValue(job.localPath, out current) && current == job && !job.cancel.IsCancellationRequested)
					DownloadReceiver.downloads[job.localPath] = percent;
			}
		}
	}
}
