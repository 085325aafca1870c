// Stand-in for the maker's plugin class com.cydafen.androidutils.capture.GLCaptureUtility2: video clips and screenshots, without GL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using StbImageWriteSharp;
using UnityEngine;

namespace AndroidDevice
{
	/// <summary>
	/// start..stop records one clip (its frame count, length and temp WAV). takeScreenshot writes a
	/// blank PNG; finishAsync writes a placeholder video file for the clips, with no GL to render
	/// them.
	/// </summary>
	[JavaClass("com.cydafen.androidutils.capture.GLCaptureUtility2")]
	public class GLCaptureUtility2
	{
		public class Clip { public int width, height, frames; public DateTime started; public double seconds; public string audio; }

		static int audioCount;

		/// <summary>The finished clips, oldest first.</summary>
		public readonly List<Clip> clips = new List<Clip>();

		Clip current;

		public void start(int x, int y, int width, int height, Activity activity)
		{
			current = new Clip { width = width, height = height, started = DateTime.UtcNow, audio = Path.Combine(Host.Folder("cache"), "capture_audio_" + Interlocked.Increment(ref audioCount) + ".wav") };
		}

		/// <summary>The WAV that the app writes the clip's sound to.</summary>
		public string getCurrentTempAudioFilename() { return current == null ? null : current.audio; }

		public void captureFromTexture(int textureId) { if (current != null) current.frames++; }

		public void stop()
		{
			if (current == null) return;
			current.seconds = (DateTime.UtcNow - current.started).TotalSeconds;
			lock (clips) clips.Add(current);
			Console.WriteLine("[device] clip " + clips.Count + " recorded: " + current.frames + " frames, " + current.seconds.ToString("0.0") + " s");
			current = null;
		}

		public void takeScreenshot(Activity activity, int width, int height, int textureId, string path)
		{
			using (MemoryStream png = new MemoryStream())
			{
				new ImageWriter().WritePng(new byte[width * height * 3], width, height, ColorComponents.RedGreenBlue, png);
				Save(path, png.ToArray());
			}
			Console.WriteLine("[device] screenshot saved: " + path);
		}

		public void finishAsync(string path, int sampleRate, int channels, AndroidJavaRunnable onSuccess, AndroidJavaRunnable onFail)
		{
			finishAsync(path, sampleRate, channels, -1L, onSuccess, onFail);
		}

		/// <summary>On a background thread: writes the placeholder video and then runs onSuccess, or runs onFail when there are no clips.</summary>
		public void finishAsync(string path, int sampleRate, int channels, long durationUs, AndroidJavaRunnable onSuccess, AndroidJavaRunnable onFail)
		{
			Clip[] taken;
			lock (clips) { taken = clips.ToArray(); clips.Clear(); }
			new Thread(() =>
			{
				try
				{
					if (taken.Length == 0) throw new InvalidOperationException("no clips");
					string text = "placeholder video: " + taken.Length + " clips, " + taken.Sum(c => c.frames) + " frames, " + taken[0].width + "x" + taken[0].height
						+ ", " + (durationUs >= 0 ? durationUs / 1e6 : taken.Sum(c => c.seconds)).ToString("0.0") + " s, audio " + sampleRate + " Hz x" + channels + "\n";
					Save(path, System.Text.Encoding.UTF8.GetBytes(text));
					foreach (Clip c in taken) File.Delete(c.audio);
				}
				catch (Exception e)
				{
					Console.WriteLine("[device] video not saved: " + path + ": " + e.Message);
					onFail();
					return;
				}
				Console.WriteLine("[device] video saved: " + path);
				onSuccess();
			}) { IsBackground = true }.Start();
		}

		public void clear()
		{
			current = null;
			lock (clips) { foreach (Clip c in clips) File.Delete(c.audio); clips.Clear(); }
		}

		public void deleteLast()
		{
			lock (clips)
			{
				if (clips.Count == 0) return;
				File.Delete(clips.Last().audio);
				clips.RemoveAt(clips.Count - 1);
			}
		}

		/// <summary>Writes beside the folder and moves the file in whole, so a watcher never sees it half written.</summary>
		static void Save(string path, byte[] bytes)
		{
			string part = Path.Combine(Host.Folder("cache"), Guid.NewGuid().ToString("N") + ".part");
			File.WriteAllBytes(part, bytes);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Move(part, path, true);
		}
	}
}
