// Stand-in for the maker's plugin class com.cydafen.androidutils.files.DirectoryWatcher: lists a folder and reports its changes.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace AndroidDevice
{
	/// <summary>A background thread looks at the folder four times a second and runs onChange when its files changed.</summary>
	[JavaClass("com.cydafen.androidutils.files.DirectoryWatcher")]
	public class DirectoryWatcher
	{
		readonly string dir;

		public DirectoryWatcher(string dir, AndroidJavaRunnable onChange)
		{
			this.dir = dir;
			if (!isValid()) return;
			new Thread(() =>
			{
				string last = Snapshot();
				while (true)
				{
					Thread.Sleep(250);
					string now = Snapshot();
					if (now != last) { last = now; onChange(); }
				}
			}) { IsBackground = true, Name = "DirectoryWatcher " + dir }.Start();
		}

		public bool isValid() { return Directory.Exists(dir); }

		/// <summary>Full paths, newest first.</summary>
		public string[] getFiles()
		{
			if (!isValid()) return new string[0];
			return new DirectoryInfo(dir).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).ThenByDescending(f => f.Name).Select(f => f.FullName).ToArray();
		}

		string Snapshot()
		{
			try { return string.Join("\n", new DirectoryInfo(dir).GetFiles().Select(f => f.Name + " " + f.Length + " " + f.LastWriteTimeUtc.Ticks).OrderBy(s => s)); }
			catch (IOException) { return string.Empty; }
		}
	}
}
