using System;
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
	public readonly string device = Path.Combine(Path.GetTempPath(), "obdemex-device-" + Guid.NewGuid().ToString("N"));

	static App()
	{
		CopyFolder(Path.Combine(Host.ProjectFolder, "stubs", "ContentServer", "data"), ServerData);
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		new Thread(() => Obdemex.ContentServer.Program.Main(new[] { port.ToString(), ServerData })) { IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
		Obdemex.Scenes.BuildSettings.Register();
	}

	static void CopyFolder(string from, string to)
	{
		foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(d.Replace(from, to));
		Directory.CreateDirectory(to);
		foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(f, f.Replace(from, to), true);
	}

	public App(string account = "ann@example.com", bool online = true)
	{
		Host.Reset();
		Environment.SetEnvironmentVariable("OBDEMEX_DATA", device);
		Environment.SetEnvironmentVariable("OBDEMEX_ACCOUNT", account);
		Host.Online = online;
	}

	/// <summary>Starts the app again on the same device, as after the process was stopped.</summary>
	public App Boot()
	{
		Host.Reset();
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

	public bool WaitFor(Func<bool> condition, float seconds = 20) { return Host.RunUntil(condition, seconds); }
	public bool Shows(string name) { return Host.Find(name) != null; }

	public void Dispose()
	{
		Host.Reset();
		try { Directory.Delete(device, true); } catch (IOException) { }
	}
}
