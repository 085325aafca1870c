// The host: starts the player on scene 0 and reads commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Parses with the invariant culture, so a command writes 0.5 with a dot whatever the machine's
	/// locale.
	/// </summary>
	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static void Main()
	{
		// Register comes before Boot, which starts the player on scene 0, the first scene Register
		// adds.
		Obdemex.Scenes.BuildSettings.Register();
		Host.Boot();
		BlockingCollection<string> lines = new BlockingCollection<string>();
		// Standard input is read on a background thread so the main loop can keep running frames
		// while no command arrives; CompleteAdding at end of input lets IsCompleted end the loop
		// once every queued line has been taken.
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		while (!lines.IsCompleted)
		{
			string line;
			// With no command queued, one frame of Host.FrameTime runs, so components keep
			// updating between commands, and every command runs on this thread between frames.
			if (!lines.TryTake(out line)) { Host.Run(Host.FrameTime); continue; }
			string[] a = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0) continue;
			Console.WriteLine("> " + line.Trim());
			switch (a[0])
			{
				case "wait": Host.Run(F(a[1])); break;
				case "screen": Console.Write(Host.Look()); break;
				// Substring(6) drops "click " from the trimmed line, so the object's name may hold
				// spaces: "click Sign In" clicks "Sign In".
				case "click": if (!Host.Click(line.Trim().Substring(6))) Console.WriteLine("no such object"); break;
				case "tap": Host.Tap(F(a[1]), F(a[2])); break;
				case "drag": Host.Drag(F(a[1]), F(a[2]), F(a[3]), F(a[4])); break;
				case "pinch": Host.Pinch(F(a[1])); break;
				case "twofinger": Host.TwoFinger(F(a[1])); break;
				case "key": Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), a[1])); break;
				case "pause": Host.Pause(); break;
				case "resume": Host.Resume(); break;
				case "rotate": Host.Rotate((DeviceOrientation)Enum.Parse(typeof(DeviceOrientation), a[1], true)); break;
				case "dialog": EVDELIA.Android.AndroidDialog.Answer(a[1] == "positive"); break;
				case "add": if (Host.Add(a[1]) == null) Console.WriteLine("no such component"); break;
				case "inspect": if (Host.Find(a[1]) == null) Console.WriteLine("no such object"); else Console.Write(Host.Inspect(Host.Find(a[1]))); break;
				case "set": if (Host.Find(a[1]) == null || !Host.Set(Host.Find(a[1]), a[2], a[3])) Console.WriteLine("no such object or field"); break;
				// A fourth word is sent as a bool when it is true or false and as a float
				// otherwise, so "call Camera Zoom 2" sends 2f; without one, null is sent, and a
				// receiver lacking that method is no error.
				case "call": if (Host.Find(a[1]) == null) Console.WriteLine("no such object"); else Host.Find(a[1]).SendMessage(a[2], a.Length > 3 ? (a[3] == "true" || a[3] == "false" ? bool.Parse(a[3]) : F(a[3])) : null, SendMessageOptions.DontRequireReceiver); break;
				case "slow": Host.Slow(F(a[1])); break;
				case "online": AndroidDevice.MiscUtilities.SetOnline(a[1] != "off"); break;
				case "gui": Host.PressGui(a[1]); break;
				case "dragto": if (Host.Find(a[1]) == null || Host.Find(a[2]) == null) Console.WriteLine("no such object"); else Host.DragOnto(Host.Find(a[1]), Host.Find(a[2])); break;
				case "hold": if (Host.Find(a[1]) == null) Console.WriteLine("no such object"); else Host.Hold(Host.Find(a[1]), F(a[2])); break;
				case "quit": Environment.Exit(0); break;
				default: Console.WriteLine("unknown command"); break;
			}
		}
		// The phone kills the process: threads that components left running end with it.
		Environment.Exit(0);
	}
}
