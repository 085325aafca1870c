using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The app as a user starts it: the content server on a loopback port (reached through http_proxy),
/// a fresh device data folder, and the player booted on scene 0.
/// </summary>
public class App : IDisposable
{
	public static readonly string ServerData = Path.Combine(Path.GetTempPath(), "obdemex-server-" + Guid.NewGuid().ToString("N"));
	/// <summary>One device for the run, as the app caches its folders per process; each App starts it afresh.</summary>
	public static readonly string Device = Path.Combine(Path.GetTempPath(), "obdemex-device-" + Guid.NewGuid().ToString("N"));

	static App()
	{
		CopyFolder(Path.Combine(Host.ProjectFolder, "stubs", "ContentServer", "data"), ServerData);
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		new Thread(() => Obdemex.ContentServer.Program.Main(new[] { port.ToString(), ServerData })) { IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
		Environment.SetEnvironmentVariable("OBDEMEX_DATA", Device);
		Obdemex.Scenes.BuildSettings.Register();
		// Type initializers run here may queue work on the dispatcher, as AndroidGalleryWatcher's does.
		MainThreadDispatcher.Initialize();
		TakeStatics();
	}

	/// <summary>
	/// The app's and the device's static state as a new process has it, taken before the first start:
	/// each mutable static field with a factory for its first value.
	/// </summary>
	static readonly List<KeyValuePair<FieldInfo, Func<object>>> statics = new List<KeyValuePair<FieldInfo, Func<object>>>();

	static void TakeStatics()
	{
		foreach (Type t in typeof(Obdemex.Core.Bootstrapper).Assembly.GetTypes().Concat(typeof(Host).Assembly.GetTypes()))
		{
			if (t.ContainsGenericParameters || (t.Namespace ?? "").StartsWith("UnityEngine")) continue;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsLiteral || f.IsInitOnly || f.Name.Contains("<")) continue;
				object v;
				try { v = f.GetValue(null); }
				catch (TargetInvocationException) { continue; }
				Func<object> first = () => v;
				if (v is System.Collections.ICollection || (v != null && !(v is string) && !(v is UnityEngine.Object) && !v.GetType().IsValueType && !(v is Delegate)))
					first = () => Activator.CreateInstance(v.GetType(), true);
				else if (v is UnityEngine.Object) first = () => null;
				statics.Add(new KeyValuePair<FieldInfo, Func<object>>(f, first));
			}
		}
	}

	/// <summary>Starts the process afresh: the engine, and the app's and device's static state.</summary>
	static void NewProcess()
	{
		Host.Reset();
		// The fresh state may queue work (a new AndroidGalleryWatcher lists its folder), which this
		// process's dispatcher runs once the player starts.
		MainThreadDispatcher.Initialize();
		foreach (var s in statics) s.Key.SetValue(null, s.Value());
	}

	static void CopyFolder(string from, string to)
	{
		foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(d.Replace(from, to));
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(f, f.Replace(from, to), true);
	}

	/// <summary>A device setting for the length of a using block.</summary>
	public static IDisposable Setting(string name, string value)
	{
		Environment.SetEnvironmentVariable(name, value);
		return new Unset { name = name };
	}
	class Unset : IDisposable
	{
		public string name;
		public void Dispose() { Environment.SetEnvironmentVariable(name, null); }
	}

	public App(string account = "ann@example.com", bool online = true)
	{
		NewProcess();
		// A fresh install: no files. The folders stay, as the app makes them once per process.
		if (Directory.Exists(Device)) foreach (string f in Directory.GetFiles(Device, "*", SearchOption.AllDirectories)) File.Delete(f);
		Environment.SetEnvironmentVariable("OBDEMEX_ACCOUNT", account);
		Host.Online = online;
	}

	/// <summary>Starts the app again on the same device, as after the process was stopped.</summary>
	public App Boot()
	{
		NewProcess();
		Host.Boot();
		return this;
	}

	/// <summary>Waits for the login screen and presses the sign-in button.</summary>
	public void SignIn()
	{
		Assert.True(WaitFor(() => Shows("SignInButton")));
		Host.Click("SignInButton");
	}

	/// <summary>The pack titles of the main menu, top to bottom.</summary>
	public string[] Packs()
	{
		GameObject menu = Host.Find("MainMenu");
		return menu == null ? new string[0] : menu.GetComponentsInChildren<Obdemex.Hologram.Evdelia.EvdeliaPackButton>().Select(p => p.title.text).ToArray();
	}

	/// <summary>The hologram button of the named hologram.</summary>
	public Obdemex.Hologram.Evdelia.EvdeliaHologramButton Hologram(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<Obdemex.Hologram.Evdelia.EvdeliaHologramButton>().FirstOrDefault(b => b.hologram != null && b.hologram.name == name);
	}

	/// <summary>Signs in, and downloads the named hologram's files with its downloader's button.</summary>
	public Obdemex.Hologram.Evdelia.EvdeliaHologramButton Download(string name)
	{
		SignIn();
		Assert.True(WaitFor(() => Hologram(name) != null && Hologram(name).GetComponentInChildren<Obdemex.Network.FileGroupDownloader>() != null));
		Obdemex.Network.FileGroupDownloader downloader = Hologram(name).GetComponentInChildren<Obdemex.Network.FileGroupDownloader>();
		Host.Click(downloader.gameObject);
		Assert.True(WaitFor(() => !downloader.gameObject.activeSelf));
		return Hologram(name);
	}

	public bool WaitFor(Func<bool> condition, float seconds = 20) { return Host.RunUntil(condition, seconds); }
	public bool Shows(string name) { return Host.Find(name) != null; }

	public void Dispose()
	{
		Host.Reset();
	}
}
