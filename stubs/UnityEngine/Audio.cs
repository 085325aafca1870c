// Stand-in for UnityEngine's audio, animation, canvas and immediate-mode GUI types: plain holders with
// the state their callers read back. The GUI draws its labels and buttons as lines the host prints.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioSpeakerMode { Raw = 0, Mono = 1, Stereo = 2 }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

	public struct AudioConfiguration
	{
		public AudioSpeakerMode speakerMode;
		public int sampleRate;
		public int dspBufferSize;
	}

	public static class AudioSettings
	{
		/// <summary>Stereo output, or mono on a device set with OBDEMEX_SPEAKERS=mono.</summary>
		public static AudioConfiguration GetConfiguration() { return new AudioConfiguration { speakerMode = Environment.GetEnvironmentVariable("OBDEMEX_SPEAKERS") == "mono" ? AudioSpeakerMode.Mono : AudioSpeakerMode.Stereo, sampleRate = 48000, dspBufferSize = 1024 }; }
	}

	public class AudioClip : Object
	{
		internal float[] data = new float[0];
		public int channels { get; internal set; } = 1;
		public int frequency { get; internal set; } = 44100;
		public int samples { get { return data.Length / Math.Max(channels, 1); } }
		public float length { get { return (float)samples / frequency; } }
		public bool GetData(float[] buffer, int offsetSamples)
		{
			for (int i = 0; i < buffer.Length && offsetSamples * channels + i < data.Length; i++) buffer[i] = data[offsetSamples * channels + i];
			return true;
		}
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] }; }
	}

	public class AudioSource : Behaviour
	{
		float started = -1, offset;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float volume { get; set; } = 1;
		public bool isPlaying { get { return started >= 0 && (loop || clip == null || time < clip.length); } }
		public float time
		{
			get { float t = started < 0 ? offset : offset + Time.time - started; return clip == null || clip.length <= 0 ? t : loop ? t % clip.length : Math.Min(t, clip.length); }
			set { offset = value; if (started >= 0) started = Time.time; }
		}
		public void Play() { offset = 0; started = Time.time; }
		public void Pause() { if (started >= 0) { offset = time; started = -1; } }
		public void Stop() { offset = 0; started = -1; }
	}

	public class AudioListener : Behaviour { }

	public static class Microphone
	{
		static readonly Dictionary<string, AudioClip> recording = new Dictionary<string, AudioClip>();
		/// <summary>The microphone records silence into a clip of the asked length.</summary>
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			AudioClip c = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
			recording[deviceName ?? ""] = c;
			return c;
		}
		public static void End(string deviceName) { recording.Remove(deviceName ?? ""); }
	}

	public class AnimationState
	{
		public float time { get; set; }
		public float speed { get; set; } = 1;
		public float length { get; internal set; } = 1;
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public string name { get; internal set; }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1;
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip { get; set; }
		public bool isPlaying { get; private set; }
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name };
				return s;
			}
		}
		public bool Play() { return Play(clip != null ? clip.name : ""); }
		/// <summary>
		/// Always succeeds and creates the state on demand; Unity returns false when no animation
		/// of that name can be played.
		/// </summary>
		public bool Play(string name) { isPlaying = true; this[name].enabled = true; return true; }
		public void Stop() { isPlaying = false; foreach (AnimationState s in states.Values) s.enabled = false; }
		/// <summary>
		/// Does nothing in this stub; Unity applies the enabled states at their current time to the
		/// animated objects.
		/// </summary>
		public void Sample() { }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		public string currentState { get; private set; }
		public void SetInteger(string name, int value) { ints[name] = value; }
		public void Play(string stateName) { currentState = stateName; }
	}

	public class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1;
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
	}

	public class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public class GUIStyleState { public Color textColor { get; set; } }
	public class GUIStyle
	{
		public int fontSize { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	/// <summary>
	/// Immediate-mode GUI: each call is one printed line while the host draws a frame's GUI, indented
	/// one space per 24 pixels of its x, so that what is drawn further right shows further right.
	/// </summary>
	public static class GUI
	{
		internal static List<string> lines;
		internal static string pressed;
		static string Indent(Rect position) { return new string(' ', Math.Max(0, (int)(position.x / 24))); }
		public static void Label(Rect position, string text, GUIStyle style) { if (lines != null) lines.Add(Indent(position) + "label " + text.TrimEnd('\n')); }
		public static bool Button(Rect position, string text)
		{
			if (lines == null) return false;
			// Unity returns true when the user clicks the button; here it returns true only once
			// the host has set pressed to this id, the button's line index in the frame, and the
			// press is then cleared.
			string id = "button#" + lines.Count;
			lines.Add(Indent(position) + id + " " + text);
			if (pressed != id) return false;
			pressed = null;
			return true;
		}
	}
}
