// Stand-in for the EVDELIA SDK's EvdeliaAsset: a plain player clock that plays, pauses, seeks and loops over a duration.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace EVDELIA
{
	/// <summary>
	/// A volumetric clip. A small JSON file may give "duration" (seconds) and "size" ([x, y, z], a
	/// box standing on the actor's origin); any other file plays for 10 s in a person-sized box.
	/// </summary>
	public class EvdeliaAsset
	{
		public enum eRenderMethod
		{
			pointSprite
		}

		internal Bounds bounds = new Bounds(new Vector3(0f, 0.9f, 0f), new Vector3(0.6f, 1.8f, 0.6f));

		private float duration = 10f;

		private bool looping;

		private bool playing;

		// The clip time at the last play, pause or seek, and the game time it was taken at.
		private float position;

		private float positionTakenAt;

		public EvdeliaAsset(string localFilePath)
		{
			if (!File.Exists(localFilePath))
			{
				Debug.LogWarning("EvdeliaAsset: no file at " + localFilePath);
				return;
			}
			if (new FileInfo(localFilePath).Length > 65536)
			{
				return;
			}
			try
			{
				JObject header = JObject.Parse(File.ReadAllText(localFilePath));
				float seconds = (float?)header["duration"] ?? 0f;
				if (seconds > 0f)
				{
					this.duration = seconds;
				}
				JArray size = header["size"] as JArray;
				if (size != null && size.Count == 3)
				{
					Vector3 extent = new Vector3((float)size[0], (float)size[1], (float)size[2]);
					this.bounds = new Bounds(new Vector3(0f, extent.y / 2f, 0f), extent);
				}
			}
			catch (Exception)
			{
				// Not a JSON header (a real capture): the defaults stand.
			}
		}

		public void SetLooping(bool loop)
		{
			this.Mark(this.GetCurrentTime());
			this.looping = loop;
		}

		public void Play()
		{
			if (this.IsPlaying())
			{
				return;
			}
			float time = this.GetCurrentTime();
			this.Mark(time >= this.duration ? 0f : time);
			this.playing = true;
		}

		public void Pause()
		{
			this.Mark(this.GetCurrentTime());
			this.playing = false;
		}

		public void Seek(float seconds)
		{
			this.Mark(Mathf.Clamp(seconds, 0f, this.duration));
		}

		public bool IsPlaying()
		{
			return this.playing && (this.looping || this.Elapsed() < this.duration);
		}

		public float GetCurrentTime()
		{
			float elapsed = this.Elapsed();
			return this.looping ? elapsed % this.duration : Mathf.Min(elapsed, this.duration);
		}

		public float GetDuration()
		{
			return this.duration;
		}

		private void Mark(float time)
		{
			this.position = time;
			this.positionTakenAt = Time.time;
		}

		private float Elapsed()
		{
			return this.playing ? this.position + (Time.time - this.positionTakenAt) : this.position;
		}
	}
}
